/*
 * Flies the object it is attached to like a free camera. Each frame the mouse movement since the
 * last frame turns it, and the W, A, S and D keys move it along its own local axes. Holding left
 * shift builds a run multiplier over time for faster movement. Holding space keeps the current
 * height. Start spawns an FPS counter prefab loaded from Resources.
 */
using UnityEngine;

public class FlyCamera : HurtMonoBehavior
{
    /// <summary>
    /// Holds the previous frame's mouse position, but inside Update it is briefly reused for the
    /// delta and then the new angles; the first frame measures from this starting value.
    /// </summary>
    private Vector3 _lastMouse = new Vector3( 255, 255, 255 );
    private float _totalRun = 1.0f;
    private float _mainSpeed = 100.0f;
    private float _shiftAdd = 250.0f;
    private float _maxShift = 1000.0f;
    private float _camSens = 0.25f;

    private void Start()
    {
        Instantiate( Resources.Load( "FPSCounter" ) );
    }

    private void Update()
    {
        _lastMouse = Input.mousePosition - _lastMouse;
        // Mouse y turns pitch, negated so moving up looks up, and mouse x turns yaw; a delta of
        // (4, 2) at sensitivity 0.25 gives (-0.5, 1, 0).
        _lastMouse = new Vector3( -_lastMouse.y * _camSens, _lastMouse.x * _camSens, 0 );
        _lastMouse = new Vector3( transform.eulerAngles.x + _lastMouse.x, transform.eulerAngles.y + _lastMouse.y, 0 );
        transform.eulerAngles = _lastMouse;
        _lastMouse = Input.mousePosition;
        //Mouse  camera angle done.  

        //Keyboard commands
        Vector3 p = GetBaseInput();
        if ( Input.GetKey( KeyCode.LeftShift ) )
        {
            _totalRun += Time.deltaTime;
            // _totalRun grows by the frame time while shift is held, so after about 2 seconds a
            // unit axis becomes 3 * 250 = 750 per second, and each axis is clamped to 1000.
            p = p * _totalRun * _shiftAdd;
            p.x = Mathf.Clamp( p.x, -_maxShift, _maxShift );
            p.y = Mathf.Clamp( p.y, -_maxShift, _maxShift );
            p.z = Mathf.Clamp( p.z, -_maxShift, _maxShift );
        }
        else
        {
            // Releasing shift halves the multiplier every frame, floored at 1, so the ramp resets
            // within a few frames.
            _totalRun = Mathf.Clamp( _totalRun * 0.5f, 1f, 1000f );
            p = p * _mainSpeed;
        }

        p = p * Time.deltaTime;
        Vector3 newPosition = transform.position;
        if ( Input.GetKey( KeyCode.Space ) )
        { //If player wants to move on X and Z axis only
            // Translate moves in local space; restoring the old y afterwards keeps the height
            // while still following the heading on x and z.
            transform.Translate( p );
            newPosition.x = transform.position.x;
            newPosition.z = transform.position.z;
            transform.position = newPosition;
        }
        else
        {
            transform.Translate( p );
        }
    }

    /// <summary>
    /// Opposite keys cancel out, and W with D gives (1, 0, 1).
    /// </summary>
    private Vector3 GetBaseInput()
    { //returns the basic values, if it's 0 than it's not active.
        Vector3 pVelocity = new Vector3();
        if ( Input.GetKey( KeyCode.W ) )
        {
            pVelocity += new Vector3( 0, 0, 1 );
        }

        if ( Input.GetKey( KeyCode.S ) )
        {
            pVelocity += new Vector3( 0, 0, -1 );
        }

        if ( Input.GetKey( KeyCode.A ) )
        {
            pVelocity += new Vector3( -1, 0, 0 );
        }

        if ( Input.GetKey( KeyCode.D ) )
        {
            pVelocity += new Vector3( 1, 0, 0 );
        }

        return pVelocity;
    }
}
