/*
 * Wires the Easy Anti-Cheat client runtime into the game loop. StartInit registers three callbacks
 * and resets the connection, and load progress is copied into the loading screen's progress value.
 * After the load callback reports success, Update polls the runtime every frame. While this peer
 * is a client, Update also drains each outbound runtime message into a pooled bit stream, prefixes
 * it with its length and sends it to the server by RPC. Messages from the server enter through
 * PushNetworkMessage. An integrity-violation state change disconnects the game and raises an error
 * prompt, and the runtime is released when the application quits.
 */
using System;
using uLink;
using UnityEngine;
using EasyAntiCheat.Client;
using EasyAntiCheat.Client.Hydra;
using Network = uLink.Network;
using RPCMode = uLink.RPCMode;

public class EACClientManager : Singleton<EACClientManager>
{
    /// <summary>
    /// Null until the first load callback; after that it holds the reported status whether or not
    /// the load succeeded.
    /// </summary>
    public LoadResult? Result;
    public string ResultMessage;

    /// <summary>
    /// Set only when a load succeeds and never cleared here, so Update does nothing before then and
    /// keeps polling afterwards, even after Reset.
    /// </summary>
    private bool _hasCompleteLoad;

    public void StartInit()
    {
        // Initialize runs before any other Runtime call in this class, and ConnectionReset then
        // starts from a fresh connection state.
        Runtime.Initialize(OnStateChanged, OnLoadCompleted, OnLoadProgress);
        Runtime.ConnectionReset();
    }

    public void Reset()
    {
        Runtime.ConnectionReset();
    }

    private void OnApplicationQuit()
    {
        Runtime.Release();
    }

    void OnLoadProgress(object sender, LoadProgressEventArgs eventArgs)
    {
        LevelLoadingText.LoadingProgress = eventArgs.Progress;
    }

    void OnLoadCompleted(object sender, LoadCompletedEventArgs eventArgs)
    {
        Result = eventArgs.Status;
        ResultMessage = eventArgs.Message;
        switch (eventArgs.Status)
        {
            case LoadResult.Success:
                _hasCompleteLoad = true;
                print(string.Format("OnLoadCompleted() :: {0}", eventArgs.Message));
                break;
            default:
                print(string.Format("OnLoadCompleted() :: ERROR: {0}", eventArgs.Message));
                break;
        }
    }

    void OnStateChanged(object sender, StateChangedEventArgs eventArgs)
    {
        switch (eventArgs.Type)
        {
            case StateChangeType.GameIntegrityViolation:
                // It's possible for the game to still be running since the client user is allowed to decide when to quit the game.
                Debug.LogFormat("Game Client Violation: {0}", eventArgs.Message);
                {
                    Singleton<GameManager>.Instance.Disconnect();
                    Singleton<PromptPanel>.Instance.EACError(String.Format("Game Client Violation: {0}", eventArgs.Message));
                    LevelLoadingText.LoadingText = String.Empty;
                }
                break;
            default:
                Debug.LogFormat("Unhandled game callback :: {0} {1}", eventArgs.Type.ToString(), eventArgs.Message);
                break;
        }
    }

    public void Update()
    {
        if (!_hasCompleteLoad)
            return;
        Runtime.PollStatus();

        if (Network.isClient)
        {
            // Poll for the messages we need to send
            try
            {
                byte[] client_message;
                int message_length;
                // Loops until the runtime has nothing left, so several queued messages all go out
                // in the same frame.
                while (Runtime.PopNetworkMessage(out client_message, out message_length))
                {
                    BitStreamPooled stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
                    // The length goes first as an unsigned 16-bit prefix so the receiver can tell
                    // how many payload bytes follow.
                    stream.Stream.WriteUInt16((ushort)message_length);
                    stream.Stream.WriteBytes(message_length, client_message);
                    Singleton<GameManager>.Instance.RPCS("EACFromClientMessage", RPCMode.Server, false, stream, null);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Exception in EAC client update");
                Debug.LogException(ex);
            }
        }
    }

    public void PushNetworkMessage(byte[] _buffer, short length)
    {
        Runtime.PushNetworkMessage(_buffer, length);
    }
}
