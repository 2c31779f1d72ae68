using UnityEngine;

/// <summary>
/// Applies movement to the gameObject position using perlin noise
/// </summary>
public class NoiseWobble : HurtMonoBehavior
{
    public Vector2 Magnitude1, Magnitude2;
    public float Speed1, Speed2;

    private Vector3 _originalPos;

    /// <summary>
    /// Base position is captured once. Moving the object elsewhere later is overwritten every
    /// Update.
    /// </summary>
    public void Awake()
    {
        _originalPos = transform.position;
    }

    private void Update()
    {
        // finds the perlin noise for two different amplitudes and two different speeds
        float noise1 = Mathf.PerlinNoise(Time.time * Speed1, 0.0f);
        // The +120 offset samples a distant part of the noise so x and y move independently. Noise
        // is roughly 0 to 1, so the offset is biased positive. Z never changes.
        float noise1Alt = Mathf.PerlinNoise(Time.time * Speed1 + 120, 0.0f);

        float noise2 = Mathf.PerlinNoise(Time.time * Speed2, 0.0f);
        float noise2Alt = Mathf.PerlinNoise(Time.time * Speed2 + 120.0f, 0.0f);

        transform.position = _originalPos
            + new Vector3(noise1 * Magnitude1.x + noise2 * Magnitude2.x,
            noise1Alt * Magnitude1.y + noise2Alt * Magnitude2.y);
    }
}
