/*
 * Four small message types carry AI events between creatures: movement, being threatened,
 * relationship experience and attacks. Each stores the sender's UID in a private field exposed
 * through a read-only Sender property, while its payload fields stay public and writable.
 * GetMessageType returns a fixed EAIIMessageType tag, so a receiver can switch on it and then cast
 * to the matching class.
 */
using UnityEngine;


public class AIMessage_Moving : AIIMessage
{
    // Fields
    public Vector3 Location;
    public float Magnitude;
    private int _sender;

    // Methods
    public AIMessage_Moving(int sender, Vector3 location, float magnitude)
    {
        this._sender = sender;
        this.Location = location;
        this.Magnitude = magnitude;
    }

    // Properties
    public int Sender
    {
        get
        {
            return this._sender;
        }
    }

    public EAIIMessageType GetMessageType()
    {
        return EAIIMessageType.Moving;
    }
}
public class AIMessage_Threatened : AIIMessage
{
    // Fields
    public int Target;
    private int _sender;
    public float Magnitude;

    // Methods
    public AIMessage_Threatened(int sender, int attacker, float magnitude)
    {
        this._sender = sender;
        this.Target = attacker;
        this.Magnitude = magnitude;
    }

    // Properties
    public int Sender
    {
        get
        {
            return this._sender;
        }
    }

    /// <summary>
    /// Reports the Damaged tag rather than a Threatened one, so a receiver switching on Damaged
    /// must cast to AIMessage_Threatened.
    /// </summary>
    public EAIIMessageType GetMessageType()
    {
        return EAIIMessageType.Damaged;
    }
}
public class AIMessage_Experience : AIIMessage
{
    // Fields
    public int Target;
    public float RelationshipDelta;
    private int _sender;

    // Methods
    public AIMessage_Experience(int sender, int target, float delta)
    {
        this._sender = sender;
        this.Target = target;
        this.RelationshipDelta = delta;
    }

    // Properties
    public int Sender
    {
        get
        {
            return this._sender;
        }
    }

    public EAIIMessageType GetMessageType()
    {
        return EAIIMessageType.Experience;
    }
}
public class AIMessage_Attacking : AIIMessage
{
    // Fields
    public int Target;
    public Vector3 AttackDirection;
    private int _sender;
    public float Magnitude;

    // Methods
    public AIMessage_Attacking(int sender, int target, Vector3 dir, float magnitude)
    {
        this._sender = sender;
        this.Target = target;
        this.AttackDirection = dir;
        this.Magnitude = magnitude;
    }

    // Properties
    public int Sender
    {
        get
        {
            return this._sender;
        }
    }

    public EAIIMessageType GetMessageType()
    {
        return EAIIMessageType.Attacking;
    }
}
