/*
 * Handles AI messages between creatures on the server and shows their effects on clients.
 * ReceiveMessage stores incoming messages in a queue capped at five, dropping the oldest.
 * BroadcastMessage walks the UIDs the AIPerception perceived in its latest pass, looks up their
 * relationships and resolves friendly ones through the EntityTracker. Two RPCs run only on
 * clients: one spawns a hearts effect over the entity, the other logs.
 */
using System;
using System.Collections.Generic;


using UnityEngine;



public class SimpleCommunicator : HurtMonoBehavior, AIICommunicator
{
    private AIPerception _perception;
    private AIEntity _entity;
    private FixedSizedQueue<AIIMessage> _messageQueue;
    private GameObject _loveParticleEffect;
    public float MoveOdds = 0.5f;
    public float DmgOdds = 0.5f;
    public float ExpOdds = 0.5f;
    public float AttackOdds = 0.75f;

    // Methods
    private void Awake()
    {
        // The queue is created before the client check so OnNetInstantiate can clear it on clients
        // as well.
        this._messageQueue = new FixedSizedQueue<AIIMessage>(5);
        this._perception = gameObject.GetComponent<AIPerception>();
        this._entity = base.GetComponent<AIEntity>();
        if (uLink.Network.isClient)
        {
            return;
        }
    }

    public void OnNetInstantiate()
    {
        this._messageQueue.Clear();
    }

    public void BroadcastMessage(AIIMessage message)
    {
        if (uLink.Network.isClient)
        {
            return;
        }
        List<int> perceptionBuffer = this._perception.GetCurrentPerceptionBuffer();
        for (int i = 0; i < perceptionBuffer.Count; i++)
        {
            AIIRelationship relationship = this._perception.GetRelationship(perceptionBuffer[i]);
            if (relationship != null && relationship.RelationshipType == ERelationshipTag.Friend)
            {
                ITrackedObject objectByUID = Singleton<EntityTracker>.Instance.GetObjectByUID(perceptionBuffer[i]);
                if (objectByUID != null && objectByUID.GetGameObject() != null)
                {
                }
            }
        }
        if (message.GetMessageType() == EAIIMessageType.Experience)
        {
        }
    }

    public void ReceiveMessage(AIIMessage message)
    {
        if (uLink.Network.isClient)
        {
            return;
        }
        this._messageQueue.Enqueue(message);
    }

    private Vector3 RandomVec()
    {
        // Each of x and z is 1 or -1, and the result is scaled by an integer from 1 to 4, giving
        // for example (-3, 0, 3).
        Vector3 offset = new Vector3(Flip(), 0f, Flip());
        offset = offset * UnityEngine.Random.Range(1, 5);
        return offset;
    }

    public static int Flip()
    {
        if (UnityEngine.Random.value > 0.5f)
        {
            return -1;
        }
        return 1;
    }

    [uLink.RPC]
    public void ShowClientPositiveExp(uLink.NetworkMessageInfo info)
    {
        if (!uLink.Network.isClient)
        {
            return;
        }
        // The Hearts prefab is loaded from Resources once and reused by later calls.
        if (!this._loveParticleEffect)
        {
            this._loveParticleEffect = Resources.Load<GameObject>("Hearts");
        }
        // The effect spawns half a unit above the entity's cached position.
        GameObject.Instantiate(this._loveParticleEffect, this._entity.TrackedObject.GetCachedPosition() + new Vector3(0f, 0.5f, 0f), Quaternion.identity);
    }

    [uLink.RPC]
    public void ShowClientNegativeExp(uLink.NetworkMessageInfo info)
    {
        if (!uLink.Network.isClient)
        {
            return;
        }
        Debug.Log("Got negative exp from the server");
    }
}
