/*
 * Displays the shared static loading text and progress on a Text and a Slider, translating and
 * upper-casing the text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelLoadingText : HurtMonoBehavior
{
	private Text _text;
    
    public Slider Slider;


    public static string LoadingText { get; set; }

    private static float _loadingProgress = 0f;

		public static float LoadingProgress
    {
        get
        {
            return _loadingProgress;
        }

        set
        {
            // Progress wraps to a value below one: 1.25 is stored as 0.25, and 1.0 is stored as 0.
            _loadingProgress = value % 1f;   
        }
    }


	private void Start ()
	{
		_text = GetComponent<Text>();
    }
	
	private void Update ()
	{
        _text.text = LocalizationUtilities.TryTranslation(LoadingText).ToUpper();

        while(Slider.value > 1f)
        {
            Slider.value -= 1f;
        }

        Slider.value = LoadingProgress; 
	}
}
