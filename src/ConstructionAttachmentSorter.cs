/*
 * Orders construction attachments by ordinal comparison of PrefabKey, PlacementMode, SizeKey and
 * then MaterialKey, letting the first key that differs decide; unlike the browser ordering,
 * Priority plays no part.
 */
using System.Collections.Generic;

public class ConstructionAttachmentSorter : IComparer<IConstructionAttachment>
{
    public int Compare(IConstructionAttachment x, IConstructionAttachment y)
    {
        ConstructionAttachmentIdentifier xIdentifier = x.GetIdentifier();
        ConstructionAttachmentIdentifier yIdentifier = y.GetIdentifier();

        // Ordinal comparison goes by character code, so "Z" sorts before "a".
        int result = string.CompareOrdinal(xIdentifier.PrefabKey, yIdentifier.PrefabKey);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(xIdentifier.PlacementMode, yIdentifier.PlacementMode);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(xIdentifier.SizeKey, yIdentifier.SizeKey);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(xIdentifier.MaterialKey, yIdentifier.MaterialKey);
        if (result != 0)
        {
            return result;
        }

        return 0;
    }
}
