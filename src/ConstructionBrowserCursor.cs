/*
 * A highlight cursor that eases each frame toward a target transform, offset 32 units right with
 * its x held to at least 16, and tints by validity: white when valid, and pulsing between white
 * and red when invalid. SetTargetTransform must be called before the first Update.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ConstructionBrowserCursor : HurtMonoBehavior
{

    protected const float MoveSpeed = 100;
    private Transform _targetSelectedTransform;
    private RectTransform _rectTransform;
    private Image _image;

    private bool _isValid;

    public void Awake()
    {
        _image = GetComponent<Image>();
        _rectTransform = GetComponent<RectTransform>();
    }

    public void SetTargetTransform(Transform t)
    {
        _targetSelectedTransform = t;
    }

    public void Update()
    {
        var position = _targetSelectedTransform.position;

        // The x is clamped to at least 16 and then shifted right by 32, so a target at x = 0 gives
        // 48.
        position = new Vector3(Math.Max(position.x, 16), position.y, position.z) + new Vector3(32, 0);
        // The factor is clamped to 1, so any frame of 0.01 s or longer (all frames at 60 fps)
        // moves the cursor straight onto its target.
        _rectTransform.position = Vector3.Lerp(_rectTransform.position, position, Mathf.Clamp01(MoveSpeed * Time.deltaTime));

        if (_isValid)
        {
            if (position.x > 16)
            {
                _image.color = Color.Lerp(_image.color, Color.white, 0.5f);
            }
            else
            {
                _image.color = Color.Lerp(_image.color, new Color(1, 1, 1, 0.5f), 0.5f);
            }
        }
        else
        {
            // Color.Lerp clamps its factor, so the negative half of the sine stays plain white and
            // the positive half pulses toward red.
            _image.color = Color.Lerp(Color.white, Color.red, Mathf.Sin(Time.time * 10));
        }
    }

    public void SetValid(bool isValid)
    {
        _isValid = isValid;
    }
}
