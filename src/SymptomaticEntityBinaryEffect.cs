/*
 * Binary effect asset that always reports itself as not removable.
 */
using ParadoxNotion.Serialization;
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/EntityStats/Symptomatic Binary Effect")]
[SDKScript(Full = false)]
public class SymptomaticEntityBinaryEffect : EntityBinaryEffect
{
    public override bool IsRemovable()
    {
        return false;
    }
    

}
