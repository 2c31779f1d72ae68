/*
 * Flashes a hit marker whose color shows the kind of hit and then fades it out. Each hit method
 * sets the color and restores full opacity, and Update lowers opacity by FadeSpeed per second.
 * With the default speed of 2, a marker fades out in half a second.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrosshairHitIndicator : Singleton<CrosshairHitIndicator>
{
    public float       FadeSpeed = 2;
    public float       AlphaValue;
    
    private Image       _image;
    
    public void Start()
    {
        _image = GetComponent<Image>();
    }

    public void Update()
    {
        if (AlphaValue > 0)
        {
            AlphaValue -= FadeSpeed * Time.deltaTime;
            // Clamps at 0 because the last frame's subtraction can overshoot below zero.
            _image.color = _image.color.WithAlpha(Mathf.Max(0, AlphaValue));
        }
    }

    internal void Denied()
    {
        _image.color = Color.blue;
        AlphaValue   = 1f;
    }

    internal void BodyHit()
    {
        _image.color = Color.white;
        AlphaValue   = 1f;
    }

    internal void CriticalHit()
    {
        _image.color = Color.red;
        AlphaValue   = 1f;
    }
}
