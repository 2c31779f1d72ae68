/*
 * Singleton that holds the container transforms and the bold font for other code to read, plus
 * Click, which plays one click sound through this object's AudioSource.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UIReferenceTracker keeps references to existing container classes to make adding UI elements simpler.
/// </summary>
public class UIReferenceTracker : Singleton<UIReferenceTracker>
{
	public RectTransform LeftColumnContainer;
	public RectTransform RightColumnContainer;
	public RectTransform FloatingWindowContainer;
	public RectTransform EventPanelContainer;

	private AudioSource _soundSource;
	public List<string> UIClickSounds;

	public Font BoldFont;

	public override void Awake()
	{
		base.Awake();

		_soundSource = GetComponent<AudioSource>();
	}

	public void Click()
	{
		if (UIClickSounds.Count == 0)
		{
			return;
		}

		// The clip name that Random() picks from UIClickSounds is loaded through
		// AudioClipResourceLoader, and the Count check above keeps an empty list silent.
		_soundSource.PlayOneShot(Singleton<AudioClipResourceLoader>.Instance.GetClip(UIClickSounds.Random()));
	}
}
