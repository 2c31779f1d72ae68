/*
 * Eases a RectTransform's position and sizeDelta toward target values each frame. Positions are
 * local or world depending on Local. The Set methods change a target and mark that channel
 * unstable, the Instant methods jump straight to it, and each channel stops updating once it snaps
 * within its tolerance.
 */
using UnityEngine;

using Object = System.Object;

public class UILerp : HurtMonoBehavior
{
    private RectTransform _transform;

    public float Speed = 0.1f;
    public float PositionTolerance = 1f;
    public float SizeTolerance = 1f;

    public Vector3 TargetPosition;
    public Vector2 TargetSizeDelta;
    public bool Local;

    /// <summary>
    /// When true, Update skips that channel until a new, different target is set.
    /// </summary>
    public bool _isPositionStable;
    public bool _isSizeDeltaStable;

    bool _isInit;

    /// <summary>
    /// Returns zero, or ignores writes, when there is no RectTransform.
    /// </summary>
    Vector3 Position
    {
        get
        {
            if (!_transform)
            {
                return Vector3.zero;
            }

            if (Local)
            {
                return _transform.localPosition;
            }
            else
            {
                return _transform.position;
            }
        }
        set
        {
            if (!_transform)
            {
                return;
            }

            if (Local)
            {
                _transform.localPosition = value;
            }
            else
            {
                _transform.position = value;
            }
        }
    }

    Vector2 SizeDelta
    {
        get
        {
            if (!_transform)
            {
                return Vector2.one;
            }
            return _transform.sizeDelta;
        }
        set
        {
            if (!_transform)
            {
                return;
            }
            _transform.sizeDelta = value;
        }
    }

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// Runs once. It seeds the targets from the current values, so the first Update snaps to them
    /// and marks both channels stable.
    /// </summary>
    private void Init()
    {
        if (_isInit)
        {
            return;
        }

        _transform = GetComponent<RectTransform>();
        TargetPosition = Position;
        TargetSizeDelta = SizeDelta;

        _isInit = true;
    }

    /// <summary>
    /// Setting the same target again leaves the stable flag unchanged.
    /// </summary>
    public void SetTargetSizeDelta(Vector2 vec)
    {
        if (vec != TargetSizeDelta)
        {
            _isSizeDeltaStable = false;
            TargetSizeDelta = vec;
        }
    }

    public void SetTargetSizeDeltaInstant(Vector2 vec)
    {
        SizeDelta = vec;
        TargetSizeDelta = vec;
        _isSizeDeltaStable = true;
    }

    public void SetTargetPosition(Vector3 vec)
    {
        if (vec != TargetPosition)
        {
            _isPositionStable = false;
            TargetPosition = vec;
        }
    }

    public void SetPositionInstant(Vector3 position)
    {
        Position = position;
        TargetPosition = position;
        _isPositionStable = true;
    }

    private void Update()
    {
        UpdatePosition();
        UpdateScale();
    }

    private void UpdatePosition()
    {
        if (_isPositionStable)
        {
            return;
        }
        float dist = Mathf.Abs((TargetPosition - Position).magnitude);

        // Within PositionTolerance the position jumps exactly to the target and stops updating.
        // Without this the lerp would keep approaching and never settle.
        if (dist > PositionTolerance)
        {
            // The position and size factors are both scaled by 100. Speed 0.1 at 60 fps covers
            // about 17% of the remaining gap per frame.
            Position = Vector3.Lerp(Position, TargetPosition, Speed * Time.deltaTime * 100);
        }
        else
        {
            Position = TargetPosition;
            _isPositionStable = true;
        }
    }

    private void UpdateScale()
    {
        if (_isSizeDeltaStable)
        {
            return;
        }

        // Same pattern as UpdatePosition, but using SizeTolerance.
        float dist = Mathf.Abs((SizeDelta - TargetSizeDelta).magnitude);
        if (dist > SizeTolerance)
        {
            SizeDelta = Vector2.Lerp(SizeDelta, TargetSizeDelta, Speed * Time.deltaTime * 100);
        }
        else
        {
            SizeDelta = TargetSizeDelta;
            _isSizeDeltaStable = true;
        }
    }
}
