/*
 * Chooses one builder: the first MaskedSubGroup whose masks all pass for this spawn, or Fallback
 * when none does. It then calls BuildPrefab on the chosen builder with the same object, data and
 * seed.
 */
using ParadoxNotion.Design;
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full = true)]
[Name("Groups/Masked subgroup picker with fallback")]
public class SpawnMutatorMaskedSubgroupPickerWithFallback : SpawnMutatorBase
{
    public SpawnObjectBuilder Fallback;

    [AllowDerived]
    [ReorderableList]
    public List<MaskedSubGroup> MaskedOptions = new List<MaskedSubGroup>();

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom seed)
    {
        var builder = Fallback;
        // Entries are tried in list order and the first match wins. An entry with an empty Masks
        // list passes at once, so entries after it are never reached.
        for (int i = 0; i < MaskedOptions.Count; i++)
        {
            bool isSatisfied = true;

            for (int k = 0; k < MaskedOptions[i].Masks.Count; k++)
            {
                var mask = MaskedOptions[i].Masks[k];

                // Evaluation of a group stops at its first failing mask, so later masks in that
                // group are not called.
                if (!mask.SatisfiedBy(sourceData, seed))
                {
                    isSatisfied = false;
                    break;
                }
            }

            if (isSatisfied)
            {
                // A matching group with a null Builder still ends the search. Nothing is built and
                // Fallback is not used.
                builder = MaskedOptions[i].Builder;
                break;
            }
        }

        if (builder != null)
        {
            builder.BuildPrefab(go, sourceData, seed);
        }
    }

    public override string ToString()
    {
        return string.Format("Masked Picker : {0} - {1} items", base.ToString(), MaskedOptions == null ? "0" : MaskedOptions.Count.ToString());
    }


    /// <summary>
    /// Pairs a builder with the masks that must all be satisfied for it to be chosen.
    /// </summary>
    [Serializable]
    public class MaskedSubGroup
    {
        public SpawnObjectBuilder Builder;
        [AllowDerived]
        [ReorderableList]
        public List<IMutatorMask> Masks = new List<IMutatorMask>();

        public override string ToString()
        {
            return string.Format("{0} - {1} masks", Builder != null ? Builder.name : "null builder", Masks == null ? "0" : Masks.Count.ToString());
        }
    }
}
