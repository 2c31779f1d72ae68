/*
 * Except in headless builds, copies the terrain's tree billboard distance into the global shader
 * float "_JalvavoTerrainBillboardDistance" every frame, in edit mode as well. The first frame only
 * caches the Terrain and sets a fixed 100, so the real distance is sent from the next frame on.
 */
using UnityEngine;

[SDKScript(Full = true)]
[ExecuteInEditMode]
public class TerrainShaderManager : Singleton<TerrainShaderManager> {
    private Terrain _terrain;

    void Update() {
        if (GameManager.HasInstance() && GameManager.Instance.HeadlessBuild)
            return;

        if (!_terrain) {
            _terrain = GetComponent<Terrain>();

            Shader.SetGlobalFloat("_JalvavoTerrainBillboardDistance", 100);

            return; // Stop on first run to delay something, this is important
        }

        Shader.SetGlobalFloat("_JalvavoTerrainBillboardDistance", _terrain.treeBillboardDistance);
    }
}
