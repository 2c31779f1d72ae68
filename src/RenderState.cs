/*
 * Captures and reapplies global RenderSettings (skybox, reflections, ambient lighting), plus which
 * tracked lights are enabled and how large the tracked reflection probes are. SnapshotScene
 * records the current values and prunes destroyed entries from the static tracker lists. Apply
 * writes the values back, turns off every tracked light missing from the snapshot and gives every
 * missing probe zero size. Unity does not serialize Dictionary fields, so the per-light and
 * per-probe state exists only in memory.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[System.Serializable, SDKScript(Full = true)]
public class RenderState
{
    [Range(0, 1)]
    public float ReflectionIntensity = 1f;
    public Material Skybox;
    public DefaultReflectionMode ReflectionMode;
    public Cubemap ReflectionMap;
    public AmbientMode AmbientMode;
    public Color AmbientSky;
    public Color AmbientEquator;
    public Color AmbientGround;

    private Dictionary<Light, bool> _lightStates = new Dictionary<Light, bool>();
    private Dictionary<ReflectionProbe, Vector3> _probeStates = new Dictionary<ReflectionProbe, Vector3>();
    
    public void Apply()
    {
        RenderSettings.defaultReflectionMode = ReflectionMode;
        RenderSettings.customReflection = ReflectionMap;
        RenderSettings.ambientMode = AmbientMode;
        RenderSettings.ambientGroundColor = AmbientGround;
        RenderSettings.ambientEquatorColor = AmbientEquator;
        RenderSettings.ambientSkyColor = AmbientSky;
        RenderSettings.reflectionIntensity = ReflectionIntensity;
        RenderSettings.skybox = Skybox;

        for (int i = 0; i < TrackedLight.Lights.Count; i++)
        {
            var trackedLight = TrackedLight.Lights[i];
            // Destroyed trackers, or trackers that lost their light, are skipped here but not
            // removed; pruning happens only in SnapshotScene.
            if (!trackedLight || !trackedLight.Light) continue;
            if (_lightStates.ContainsKey(trackedLight.Light))
            {
                trackedLight.Light.enabled = _lightStates[trackedLight.Light];
            }
            else
            {
                // A tracked light that appeared after the snapshot is switched off, so only lights
                // known at snapshot time can stay lit.
                trackedLight.Light.enabled = false;
            }
        }

        for (int i = 0; i < TrackedReflectionProbe.Probes.Count; i++)
        {
            var trackedProbe = TrackedReflectionProbe.Probes[i];
            if (!trackedProbe || !trackedProbe.Probe) continue;
            if (_probeStates.ContainsKey(trackedProbe.Probe))
            {
                trackedProbe.Probe.size = _probeStates[trackedProbe.Probe];
            }
            else
            {
                // Likewise, a probe added after the snapshot is shrunk to zero size.
                trackedProbe.Probe.size = Vector3.zero;
            }
        }
    }

    public void SnapshotScene()
    {
        ReflectionMode = RenderSettings.defaultReflectionMode;
        ReflectionMap = RenderSettings.customReflection;
        AmbientMode = RenderSettings.ambientMode;
        AmbientGround = RenderSettings.ambientGroundColor;
        AmbientEquator = RenderSettings.ambientEquatorColor;
        AmbientSky = RenderSettings.ambientSkyColor;
        ReflectionIntensity = RenderSettings.reflectionIntensity;
        Skybox = RenderSettings.skybox;
        
        _lightStates.Clear();
        // Iterates backwards so that RemoveAt on destroyed entries does not shift indices still to
        // be visited.
        for (int i = TrackedLight.Lights.Count - 1; i >= 0; --i)
        {
            var trackedLight = TrackedLight.Lights[i];
            if (!trackedLight)
            {
                TrackedLight.Lights.RemoveAt(i);
                continue;
            }
            _lightStates.Add(trackedLight.Light, trackedLight.Light.enabled);
        }
            
        _probeStates.Clear();
        for (int i = TrackedReflectionProbe.Probes.Count - 1; i >= 0; --i)
        {
            var trackedProbe = TrackedReflectionProbe.Probes[i];
            if (!trackedProbe)
            {
                TrackedReflectionProbe.Probes.RemoveAt(i);
                continue;
            }
            _probeStates.Add(trackedProbe.Probe, trackedProbe.Probe.size);
        }
    }
}
