/*
 * Plays other players' emotes from the server's RPCs. It restarts the inherited coroutines by
 * name, so a new start or end replaces any same-named coroutine still running.
 */
using uLink;

public class EmoteManagerProxy : EmoteManagerCommon
{
    [RPC]
    public void RPCStartEmote(int index)
    {
        EmoteConfiguration emote = Emotes.Data[index];
        CurrentEmote = emote;
        
        StopCoroutine("BeginEmote");
        StartCoroutine("BeginEmote", emote);
    }

    [RPC]
    public void RPCEndEmote(double exitTime)
    {
        StopCoroutine("ExitEmote");
        StartCoroutine("ExitEmote", exitTime);
    }
}
