/*
 * Carries an ExplosionConfiguration for a vehicle rocket item, with no equip hooks and no network
 * data. Clone shares the configuration object, CopyTo gives the target the result of TryClone on
 * it, and Reset sets it to null.
 */
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[ParadoxNotion.Design.Name("Vehicles/Vehicle Rocket Config")]
public class ItemComponentRocektConfig : ItemComponentBase
{
    /// <summary>
    /// Starts as a fresh instance, but Reset leaves it null, so code that reads it after a Reset
    /// must handle null.
    /// </summary>
    public ExplosionConfiguration ExplosionConfig = new ExplosionConfiguration();

    public override ItemComponentBase Clone()
    {
        var item = new ItemComponentRocektConfig();
        item.ExplosionConfig = ExplosionConfig;
        return item;
    }

    public void CopyTo(ItemComponentRocektConfig target)
    {
        var mathcingTarget = target as ItemComponentRocektConfig;
        if (mathcingTarget == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentRocektConfig");
            return;
        }
        // The target gets TryClone's result rather than the shared reference that Clone hands
        // over.
        mathcingTarget.ExplosionConfig = ExplosionConfig.TryClone();
    }

    public override void Reset()
    {
        ExplosionConfig = null;
    }

    public override void WriteFrequent(BitStream stream)
    {

    }

    public override void ReadFrequent(BitStream stream)
    {

    }

    public override void WriteFull(BitStream stream)
    {

    }

    public override void ReadFull(BitStream stream)
    {

    }
}
