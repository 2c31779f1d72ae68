/*
 * Asset holding the ordered emote list. An emote's position in the list is the index sent in RPCs.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
[CreateAssetMenu(menuName = "Assets/Player/Emote Collection")]
public class EmoteCollection : ScriptableObject
{
    public List<EmoteConfiguration> Data = new List<EmoteConfiguration>();
}
