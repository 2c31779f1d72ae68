/*
 * Finds the replacement identifier for a given one in a four-level mapping keyed by its PrefabKey,
 * PlacementMode, SizeKey and MaterialKey, in that order.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConstructionIdentifierMapping : TieredDictionary<string, string, string, string, ConstructionAttachmentIdentifier>
{
    public ConstructionIdentifierMapping()
    {

    }

    /// <summary>
    /// Returns default(ConstructionAttachmentIdentifier) as soon as any tier lacks the key; all
    /// four keys must be non-null, since Dictionary lookups throw on a null key.
    /// </summary>
    public ConstructionAttachmentIdentifier Resolve(ConstructionAttachmentIdentifier currentIdentifier)
    {
        Dictionary<string, Dictionary<string, Dictionary<string, ConstructionAttachmentIdentifier>>> placementMap;

        if (!this.Mapping.TryGetValue(currentIdentifier.PrefabKey, out placementMap))
        {
            return default(ConstructionAttachmentIdentifier);
        }

        Dictionary<string, Dictionary<string, ConstructionAttachmentIdentifier>> sizeMap;

        if (!placementMap.TryGetValue(currentIdentifier.PlacementMode, out sizeMap))
        {
            return default(ConstructionAttachmentIdentifier);
        }

        Dictionary<string, ConstructionAttachmentIdentifier> materialMap;

        if (!sizeMap.TryGetValue(currentIdentifier.SizeKey, out materialMap))
        {
            return default(ConstructionAttachmentIdentifier);
        }

        // The out argument overwrites the parameter with the stored identifier, and that value is
        // returned; the caller's own variable is not reassigned.
        if (!materialMap.TryGetValue(currentIdentifier.MaterialKey, out currentIdentifier))
        {
            return default(ConstructionAttachmentIdentifier);
        }


        return currentIdentifier;
    }
}
