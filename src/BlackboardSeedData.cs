/*
 * Holds a named seed value for a blackboard variable; the base class exposes the name, the value's
 * type and an untyped Value, and the generic subclass stores the value as T.
 */
using System;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using UnityEngine;

public abstract class BlackboardSeedData
{
    public string Name;

    public abstract Type GetVarType();

    [UnityEngine.SerializeField]
    public abstract object Value { get; set; }
}

[Serializable]
[SDKScript(Full = true)]
public class BlackboardSeedData<T> : BlackboardSeedData
{
    private T _value;

    public BlackboardSeedData<T> Clone()
    {
        return (BlackboardSeedData<T>)MemberwiseClone();
    }

    public override Type GetVarType()
    {
        return typeof(T);
    }

    public override object Value
    {
        get { return _value; }
        // Casting to T throws InvalidCastException when the assigned object is not a T.
        set { _value = (T) value; }
    }
}
