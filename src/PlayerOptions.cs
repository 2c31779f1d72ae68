/*
 * Keeps a player's options on both sides. The owning client sends its options as JSON when
 * instantiated and on each change, and the server replaces its copy when one arrives.
 */
using ParadoxNotion.Serialization;
using UnityEngine;
using uLink;

[SDKScript(Full = true)]
public class PlayerOptions : HurtMonoBehavior
{
    public OptionsConfiguration CurrentConfig = new OptionsConfiguration();

    public void OnNetInstantiate()
    {
        // simply corespond our configurations with the server..
        if (!uLink.Network.isServer && networkView.isMine)
        {
            OptionsChangedClient(Singleton<OptionsManager>.Instance.CurrentOptions);
        }
    }

    public void OptionsChangedClient(OptionsConfiguration newConfig)
    {
        CurrentConfig = newConfig;

		var serializedText = JSONSerializer.Serialize(typeof(OptionsConfiguration), newConfig, false, null);

        RPC("SetConfigServer", uLink.RPCMode.Server, serializedText);
    }

    [RPC]
    public void SetConfigServer(string settings)
    {
        // Replaces the whole configuration with the deserialized one instead of merging.
        CurrentConfig = JSONSerializer.Deserialize<OptionsConfiguration>(settings);
    }
}
