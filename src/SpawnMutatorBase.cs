/*
 * Base for spawn mutators. Process runs the subclass effect through ProcessBase only when every
 * mask accepts the spawn event, handing it the same random instance the masks used. ToString
 * builds a short label from the Name attribute plus each mask.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;

[SDKScript(CopyToString = true)]
public abstract class SpawnMutatorBase : ISpawnMutator
{
    [ParadoxNotion.Design.AllowDerived]
    public List<IMutatorMask> Masks = new List<IMutatorMask>();

    public void Process(GameObject target, SpawnEventSourceData sourceData, HurtRandom random)
    {
        // Masks are checked in order and the first rejection stops processing; an empty list
        // admits every event.
        for (var i = 0; i < Masks.Count; ++i)
        {
            if (!Masks[i].SatisfiedBy(sourceData, random))
            {
                return;
            }
        }

        ProcessBase(target, sourceData, random);
    }
    public override string ToString()
    {
        object[] nameAttr = GetType().GetCustomAttributes(typeof(ParadoxNotion.Design.NameAttribute), true);
        if (nameAttr.Length == 0)
        {
            return "No Name";
        }
        string nameText = (nameAttr[0] as ParadoxNotion.Design.NameAttribute).name;
        // Only the text after the last '/' is kept, so "Stats/Add Impact Offset" becomes "Add
        // Impact Offset". Each mask is then appended as " (mask)".
        int lastSlash = nameText.LastIndexOf('/');
        if (lastSlash >= 0)
        {
            nameText = nameText.Substring(lastSlash + 1);
        }
        StringBuilder builder = new StringBuilder(nameText);
        for (int i = 0; i < Masks.Count; i++)
        {
            builder.Append(" (");
            builder.Append(Masks[i]);
            builder.Append(")");
        }
        return builder.ToString();
    }

    public abstract void ProcessBase(GameObject target, SpawnEventSourceData sourceData, HurtRandom random);
}
