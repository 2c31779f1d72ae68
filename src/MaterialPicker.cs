/*
 * Level-banded weighted picker of Material assets. After proxy references are resolved on a
 * headless build with DestroyOnServer set, it destroys every material in every band.
 */
using System;
using UnityEngine;

[Serializable]
public class MaterialPicker : UnityObjectPicker<Material>
{
    public bool DestroyOnServer = true;
    public void OnPostProxyResolution()
    {
        if(DestroyOnServer && Singleton<GameManager>.Instance.HeadlessBuild)
        {
            foreach (var levelObject in Mapping)
            {
			    foreach(var probabilityPair in levelObject.ProbabilityPairs)
			    {
				    probabilityPair.Value.TryDestroyImmediate();
			    }
            }
        }
    }
}
