/*
 * Holds references to a name label, its canvas and a voice-chat icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayProxyNameRenderer : HurtMonoBehavior
{
    public Text DisplayText;
    public GameObject CanvasContainter;
    public GameObject VoiceChatIcon;
}
