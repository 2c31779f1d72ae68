/*
 * Keeps a GUID as a serialized string field and converts it implicitly to and from System.Guid. A
 * null or unparsable string converts to Guid.Empty. The typed Equals compares the stored strings
 * exactly.
 */
using System;

using JetBrains.Annotations;

using UnityEngine;

[Serializable]
public struct HGuid
{
    [SerializeField]
    private string _storage;

    public HGuid( [NotNull] string storage )
    {
        _storage = storage;
    }

    public bool HasValue()
    {
        return !string.IsNullOrEmpty( _storage );
    }

    [NotNull]
    public static implicit operator HGuid( Guid rhs )
    {
        // The "D" format writes 32 hex digits with hyphens, so equal Guids give equal strings.
        return new HGuid( rhs.ToString( "D" ) );
    }

    [NotNull]
    public static implicit operator Guid( HGuid rhs )
    {
        if ( rhs._storage == null )
        {
            return Guid.Empty;
        }

        try
        {
            return new Guid( rhs._storage );
        }
        catch ( FormatException )
        {
            return Guid.Empty;
        }
    }
    public override bool Equals( object obj )
    {
        return base.Equals( obj );
    }
    public bool Equals( HGuid other )
    {
        // Ordinal comparison: the same GUID stored with different letter case counts as unequal.
        return string.Equals( _storage, other._storage );
    }

    public override int GetHashCode()
    {
        return _storage == null ? 0 : _storage.GetHashCode();
    }
}
