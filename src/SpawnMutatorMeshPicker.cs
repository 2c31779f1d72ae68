/*
 * Generates one mesh and assigns it as sharedMesh to every SkinnedMeshRenderer and every
 * MeshFilter under the object whose name passes NameRegex.
 */
using ParadoxNotion.Design;
using System.Text.RegularExpressions;
using UnityEngine;

[Name("Appearance/Skinned Mesh Picker")]
public class SpawnMutatorMeshPicker : SpawnMutatorBase
{
    public string NameRegex;
    public IMutatorGenerator<Mesh> MeshPicker;
    public bool Static = true;
    public bool Skinned = true;

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (this.MeshPicker == null)
            return;

        Mesh value = this.MeshPicker.GenerateValue(sourceData, random);

        var skinned = go.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var skinnedRenderer in skinned)
        {
            if (!SatisfiesName(skinnedRenderer.name))
                continue;

            skinnedRenderer.sharedMesh = value;
        }
		{
		    // Second pass over MeshFilters, with the same name filter as the skinned renderers
		    // above.
		    var rendereres = go.GetComponentsInChildren<MeshFilter>();
		    foreach (var skinnedRenderer in rendereres)
		    {
		        if (!SatisfiesName(skinnedRenderer.name))
		            continue;

		        skinnedRenderer.sharedMesh = value;
		    }
		}
    }

    /// <summary>
    /// An empty pattern accepts every name. Otherwise the name is upper-cased before a
    /// case-sensitive match, so "HEAD" matches "Head_01" but "Head" does not. A new Regex is built
    /// on each call.
    /// </summary>
    public bool SatisfiesName(string name)
    {
        if (string.IsNullOrEmpty(NameRegex))
            return true;

        name = name.ToUpperInvariant();
        Regex r = new Regex(NameRegex);
        return r.IsMatch(name);
    }
}
