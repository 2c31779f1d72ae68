/*
 * Serializable pairing of a mixer group enum value with its mixer group asset.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

[Serializable]
public class AudioMixerGroupReference
{
	public EAudioMixerGroup Type;
	public AudioMixerGroup MixerGroup;
}
