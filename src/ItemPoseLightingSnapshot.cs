/*
 * Records every Light in the scene, together with global render settings, into an asset, and later
 * rebuilds that lighting around a given camera. TakeSnapshot fills RenderState and one LightData
 * per light. RestoreSnapshot applies the render state, reuses or grows a light buffer that the
 * caller passes in, and configures one buffer light per recorded entry. It then deactivates any
 * surplus buffer lights.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SDKScript(Full = true)]
[CreateAssetMenu(menuName = "Items/Item Display/Lighting Snapshot")]
public class ItemPoseLightingSnapshot : HurtDataBaseScriptableObject
{
    [System.Serializable]
    public struct LightData
    {
        public float Intensity;
        public Color Color;
        public Matrix4x4 TRS;
        public LightType Type;
        public float SpotlightAngle;
        public bool RelativeToCamera;

        public LightData(Light light)
        {
            Intensity = light.intensity;
            Color = light.color;
            Type = light.type;
            SpotlightAngle = light.spotAngle;

            // When the light sits under a camera, TRS is stored in that camera's local space
            // (camera worldToLocal times light localToWorld), so on restore it is placed relative
            // to whichever camera is passed in; otherwise its global transform is kept.
            var parentCam = light.transform.GetComponentInAncestors<Camera>();
            RelativeToCamera = parentCam;
            TRS = parentCam
                ? parentCam.transform.worldToLocalMatrix * light.transform.localToWorldMatrix
                : light.transform.GetGlobalTRS();
        }

        public void Apply(Light light, Camera cam)
        {
            light.intensity = Intensity;
            light.color = Color;
            light.type = Type;
            light.spotAngle = SpotlightAngle;
            
            light.transform.SetParent(cam.transform);

            if (RelativeToCamera)
            {
                light.transform.ApplyLocalTRSMatrix(TRS);
            }
            else
            {
                light.transform.ApplyTRSMatrix(TRS);
            }
        }
    }

    public LightData[] Data;
    public RenderState RenderState;

    public void TakeSnapshot()
    {
        RenderState = new RenderState();
        RenderState.SnapshotScene();
        
        var sceneLights = Object.FindObjectsOfType<Light>();
        Data = new LightData[sceneLights.Length];
        for (int i = 0; i < sceneLights.Length; i++)
        {
            Data[i] = new LightData(sceneLights[i]);
        }
    }

    public void RestoreSnapshot(Camera cam, List<Light> lightBuffer)
    {
        RenderState.Apply();
        
        for (int i = 0; i < Data.Length; i++)
        {
            LightData data = Data[i];

            // The buffer grows only when index i has no entry yet, so its entries stay aligned
            // with Data by index; each new light also gets a TrackedLight component.
            if (lightBuffer.Count <= i)
            {
                GameObject go = new GameObject("Light");
                Light light = go.AddComponent<Light>();
                go.AddComponent<TrackedLight>();
                lightBuffer.Add(light);
            }

            lightBuffer[i].gameObject.SetActive(true);
            lightBuffer[i].enabled = true;
            lightBuffer[i].transform.SetParent(cam.transform);
            
            data.Apply(lightBuffer[i], cam);
        }

        // Surplus buffer lights are kept but deactivated, so a later restore with more lights can
        // reuse them instead of creating new objects.
        for (int i = Data.Length; i < lightBuffer.Count; i++)
        {
            lightBuffer[i].gameObject.SetActive(false);
        }
    }
}
