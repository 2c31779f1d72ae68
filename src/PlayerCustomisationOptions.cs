/*
 * Editor-created asset that holds an array of player customisation configs.
 */
using UnityEngine;

[SDKScript(Full = true), CreateAssetMenu(fileName = "PlayerCustomisationOptions", menuName = "Player/Player Customisation Options")]
public class PlayerCustomisationOptions : ScriptableObject
{
	public PlayerCustomisationConfig[] Configs;
}
