/*
 * A UnityEvent carrying the EmoteConfiguration of a pressed emote button.
 */
using UnityEngine.Events;

[SDKScript(Full = true)]
public class EmoteEvent : UnityEvent<EmoteConfiguration> { }
