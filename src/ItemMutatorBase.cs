/*
 * Base class for item mutators. Apply asks every mask in turn, and only if all of them accept does
 * it call ProcessBase, which subclasses override to change the item. An exception from ProcessBase
 * is logged with its message and stack trace, then rethrown to the caller. ToString builds a label
 * from the Name attribute's last path segment, followed by each mask in parentheses.
 */
using System.Collections.Generic;
using System.Text;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Full = true)]
public abstract class ItemMutatorBase : IItemMutator
{
  [AllowDerivedAttribute]
  public List<IMutatorMask> Masks = new List<IMutatorMask>();

  public void Apply(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    // Perform checks
    for (int i = 0; i < Masks.Count; i++)
    {
      // The first mask that rejects stops the mutator. An empty mask list always lets it run.
      // Masks get the same random source before ProcessBase does.
      if (!Masks[i].SatisfiedBy(sourceData, random))
        return;
    }

    try
    {
      ProcessBase(item, sourceData, random);
    }
    catch (System.Exception exception)
    {
      Debug.LogError(string.Format("Error in mutator application: {0} {1}", exception.Message, exception.StackTrace));
      // A bare throw keeps the original stack trace for the caller.
      throw;
    }
  }

  public virtual void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
  }

  private bool VerifyIntegrity()
  {
    return true;
  }

  public virtual string GetDescriptionText()
  {
    // A null result means "nothing to describe"; the mutator stack skips null texts.
    return null;
  }

  public override string ToString()
  {
    object[] customAttributes = GetType().GetCustomAttributes(typeof(NameAttribute), true);
    if (customAttributes.Length == 0)
      return base.ToString();

    string typeName = (customAttributes[0] as NameAttribute).name;

    // Only the part after the last slash is kept, so "Items/Add Comp" becomes "Add Comp", and with
    // one mask the label is "Add Comp (mask)".
    int index = typeName.LastIndexOf('/');
    if (index >= 0)
      typeName = typeName.Substring(index + 1);

    StringBuilder builder = new StringBuilder(typeName);
    for (int i = 0; i < Masks.Count; i++)
    {
      builder.Append(" (");
      builder.Append(Masks[i]);
      builder.Append(")");
    }

    return builder.ToString();
  }
}
