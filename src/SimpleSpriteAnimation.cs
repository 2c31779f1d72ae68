/*
 * Shows the frame at index floor(Time.time / AnimationSpeed) mod the frame count, so
 * AnimationSpeed is seconds per frame. For example, 4 frames at 0.5 and time 3.2 give 6.4 mod 4 =
 * 2.4, which is frame 2.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleSpriteAnimation : HurtMonoBehavior
{
    private Image _image;

    public Sprite[] Frames;

    public bool SetNativeFrame = true;
    public float AnimationSpeed = 1.0f;

    private void Start()
    {
        _image = GetComponent<Image>();
    }

    private void Update()
    {
        float animationTime = Time.time / AnimationSpeed;
        float t = animationTime % Frames.Length;
        int index = Mathf.FloorToInt(t);

        _image.sprite = Frames[index];
        if (SetNativeFrame)
        {
            _image.SetNativeSize();
        }
    }

}
