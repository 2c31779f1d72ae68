/*
 * Wraps an integer network view id and bases equality, ordering and hashing on Id alone. On a
 * uLink BitStream it is serialized as a 16-bit unsigned value. Id 0 is the unassigned id. The
 * nested comparers pass through to the type's own Equals, GetHashCode and CompareTo for use in
 * dictionaries and sorts.
 */
using System;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

public struct HNetworkViewID : IEquatable<HNetworkViewID>, IComparable<HNetworkViewID>, IComparable
{
    #region Comparers
    /// <summary>
    /// The struct constraint with IEquatable and IComparable lets Equals and CompareTo be called
    /// without boxing, and internalComparer is the only instance because the constructor is
    /// private.
    /// </summary>
    public sealed class Comparer<T> : System.Collections.Generic.IEqualityComparer<T>, System.Collections.Generic.IComparer<T>, System.Collections.IComparer where T : struct, IEquatable<T>, IComparable<T>, IComparable
    {
        public static readonly Comparer<T> internalComparer = new Comparer<T>();

        private Comparer() { }

        public bool Equals(T a, T b)
        {
            return a.Equals(b);
        }

        public int GetHashCode(T value)
        {
            return value.GetHashCode();
        }

        public int Compare(T a, T b)
        {
            return a.CompareTo(b);
        }

        public int Compare(object a, object b)
        {
            return Compare((T)a, (T)b);
        }
    }

    public sealed class EqualityComparer<T> : System.Collections.Generic.IEqualityComparer<T> where T : struct, IEquatable<T>
    {
        public static readonly EqualityComparer<T> internalComparer = new EqualityComparer<T>();

        private EqualityComparer() { }

        public bool Equals(T a, T b)
        {
            return a.Equals(b);
        }

        public int GetHashCode(T value)
        {
            return value.GetHashCode();
        }
    }
    #endregion

    public static readonly Comparer<HNetworkViewID> comparer = Comparer<HNetworkViewID>.internalComparer;
    /// <summary>
    /// The id must fit in 0..65535 to cross the network, because WriteToStream casts to ushort:
    /// 65536 arrives as 0, the unassigned id, and -1 arrives as 65535.
    /// </summary>
    public readonly int Id;
    public static readonly HNetworkViewID unassigned = new HNetworkViewID(0);

    public HNetworkViewID(int manualViewID)
    {
        Id = manualViewID;
    }

    public HNetworkViewID(BitStream stream)
    {
        Id = stream.ReadUInt16();
    }

    public bool isUnassigned
    {
        get
        {
            return Id == unassigned.Id;
        }
    }

    internal void WriteToStream(BitStream stream)
    {
        stream.WriteUInt16((ushort)Id);
    }

    public static bool operator ==(HNetworkViewID lhs, HNetworkViewID rhs)
    {
        return lhs.Id == rhs.Id;
    }

    public static bool operator !=(HNetworkViewID lhs, HNetworkViewID rhs)
    {
        return lhs.Id != rhs.Id;
    }

    public static bool operator >=(HNetworkViewID lhs, HNetworkViewID rhs)
    {
        return lhs.Id >= rhs.Id;
    }

    public static bool operator <=(HNetworkViewID lhs, HNetworkViewID rhs)
    {
        return lhs.Id <= rhs.Id;
    }

    public static bool operator >(HNetworkViewID lhs, HNetworkViewID rhs)
    {
        return lhs.Id > rhs.Id;
    }

    public static bool operator <(HNetworkViewID lhs, HNetworkViewID rhs)
    {
        return lhs.Id < rhs.Id;
    }

    public override int GetHashCode()
    {
        // The id is its own hash, so equal ids always hash equally.
        return Id;
    }

    public override bool Equals(object other)
    {
        return other is HNetworkViewID && Equals((HNetworkViewID)other);
    }

    public bool Equals(HNetworkViewID other)
    {
        return (this.Id == other.Id);
    }

    public int CompareTo(HNetworkViewID other)
    {
        return Id.CompareTo(other.Id);
    }

    /// <summary>
    /// The cast throws for a boxed value of another type, and unboxing null throws
    /// NullReferenceException.
    /// </summary>
    public int CompareTo(object other)
    {
        return this.CompareTo((HNetworkViewID)other);
    }

    public override string ToString()
    {
        // Prints "ViewID 42" for id 42, or "ViewID Unassigned" for id 0.
        if (isUnassigned)
        {
            return "ViewID Unassigned";
        }
        return "ViewID " + Id;
    }

    /// <summary>
    /// This object-typed read and write pair takes a codec option array that both ignore, and uses
    /// the same 16-bit format as the constructor and WriteToStream.
    /// </summary>
    internal static object _ReadNetworkViewID(BitStream stream, object[] codecOptions)
    {
        return new HNetworkViewID(stream);
    }

    internal static void _WriteNetworkViewID(BitStream stream, object value, object[] codecOptions)
    {
        ((HNetworkViewID)value).WriteToStream(stream);
    }
}
