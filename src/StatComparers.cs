/*
 * Equality and ordering comparers for dictionaries and sorting. Each enum comparer tests values
 * with == and uses the enum's integer value as its hash, so equal values always hash alike;
 * IntComparer does the same for int. GridPosComparerComparer compares both coordinates and mixes
 * them into one hash. DuplicateKeyComparer orders float-keyed pairs from largest key to smallest,
 * and EntityStats builds its hitbox dictionary with EHitboxItemComparer.
 */
using System.Collections.Generic;
using UnityEngine;

public class EHitboxItemComparer : IEqualityComparer<EHitboxItem>
{
    public bool Equals(EHitboxItem x, EHitboxItem y)
    {
        return x == y;
    }

    public int GetHashCode(EHitboxItem obj)
    {
        return (int) obj;
    }
}

public class IntComparer : IEqualityComparer<int>
{
    public bool Equals(int x, int y)
    {
        return x == y;
    }

    public int GetHashCode(int obj)
    {
        return obj;
    }
}

public class EStructureCostTypeComparer : IEqualityComparer<EStructureCostType>
{
    public bool Equals(EStructureCostType x, EStructureCostType y)
    {
        return x == y;
    }

    public int GetHashCode(EStructureCostType obj)
    {
        return (int) obj;
    }
}
public class ESlotTypeComparer : IEqualityComparer<ESlotType>
{
    public bool Equals(ESlotType x, ESlotType y)
    {
        return x == y;
    }


    public int GetHashCode(ESlotType obj)
    {
        return (int) obj;
    }

}

public class EStructureAttachmentPointTypeComparer : IEqualityComparer<EStructureAttachmentPointType>
{
    public bool Equals(EStructureAttachmentPointType x, EStructureAttachmentPointType y)
    {
        return x == y;
    }

    public int GetHashCode(EStructureAttachmentPointType obj)
    {
        return (int) obj;
    }
}

public class ESoundGroupTypeComparer : IEqualityComparer<ESoundGroupType>
{

    public bool Equals(ESoundGroupType x, ESoundGroupType y)
    {
        return x == y;
    }
    public int GetHashCode(ESoundGroupType obj)
    {
        return (int)obj;
    }
}

public class ECharacterMeshBodyPartComparer : IEqualityComparer<ECharacterMeshBodyPart>
{
    public bool Equals(ECharacterMeshBodyPart x, ECharacterMeshBodyPart y)
    {
        return x == y;
    }

    public int GetHashCode(ECharacterMeshBodyPart obj)
    {
        return (int) obj;
    }
}

public class EECharacterMeshAttachmentComparer : IEqualityComparer<ECharacterMeshAttachment>
{
    public bool Equals(ECharacterMeshAttachment x, ECharacterMeshAttachment y)
    {
        return x == y;
    }

    public int GetHashCode(ECharacterMeshAttachment obj)
    {
        return (int) obj;
    }
}

public class EToolTipPanelComparer : IEqualityComparer<EToolTipPanel>
{
    public bool Equals(EToolTipPanel x, EToolTipPanel y)
    {
        return x == y;
    }

    public int GetHashCode(EToolTipPanel obj)
    {
        return (int) obj;
    }
}

public class EInteractionVerbComparer : IEqualityComparer<EInteractionVerb>
{
    public bool Equals(EInteractionVerb x, EInteractionVerb y)
    {
        return x == y;
    }

    public int GetHashCode(EInteractionVerb obj)
    {
        return (int) obj;
    }
}

public class GridPosComparerComparer : IEqualityComparer<GridPos>
{
    public bool Equals(GridPos x, GridPos y)
    {
        return (x.X == y.X && x.Y == y.Y);
    }

    public int GetHashCode(GridPos obj)
    {
        // Overflow wraps instead of throwing. For X=1, Y=2: 23*37+1 = 852, then 852*37+2 = 31526.
        unchecked 
        {
            int res = 23;
            res = res * 37 + obj.X;
            res = res * 37 + obj.Y;
            return res;
        }
    }
}

/// <summary>
/// Sorts descending by key: keys 2 and 5 make Compare return 1, so 5 is ordered before 2. Equal
/// keys give 0, and a NaN key compares as equal to anything, since both tests are false.
/// </summary>
public class DuplicateKeyComparer : IComparer<KeyValuePair<float, ITrackedObject>>
{
    public int Compare(KeyValuePair<float, ITrackedObject> x, KeyValuePair<float, ITrackedObject> y)
    {
        if (x.Key < y.Key)
        {
            return 1;
        }
        if (x.Key > y.Key)
        {
            return -1;
        }
        return 0;
    }
}
