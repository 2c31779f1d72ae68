/*
 * Shows a sign's label on clients. The label arrives through the buffered UpdateSignProxy RPC, and
 * edits are forwarded to the server's UpdateSignServer.
 */
using UnityEngine;
using UnityEngine.UI;
using uLink;
using RPCMode = uLink.RPCMode;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

#pragma warning disable CS0067

[UsedImplicitly]
public class SignProxy : HurtMonoBehavior {
    public string Label;

    public GameObject LabelContainer;
    private Text _text;

    public void Awake()
    {
        _text = LabelContainer.GetComponentInChildren<Text>();
    }

    public void OnNetInstantiate() {
        LabelContainer.SetActive(false);
        Label = string.Empty;
    }

    [uLink.RPC]
    private void UpdateSignProxy(string value, NetworkMessageInfo info) {
        Label = value;
        // An empty label hides the whole label container rather than showing a blank sign.
        LabelContainer.SetActive(!string.IsNullOrEmpty(Label));

        if (_text) {
            _text.text = Label;
        }
    }

    public void UpdateSign(string newLabel) {
        // Only a request is sent; the label changes here when the server answers through
        // UpdateSignProxy.
        RPC("UpdateSignServer", RPCMode.Server, newLabel);
    }
}
