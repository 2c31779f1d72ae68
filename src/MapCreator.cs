/*
 * Renders a top-down map of the LevelRootRegister bounds into a texture by tiling. A temporary
 * downward-facing orthographic camera is moved over each of Slices by Slices cells, each cell is
 * rendered into a Resolution-square render texture, and its pixels are copied into the matching
 * block of the output. The camera is destroyed after the capture, and headless builds destroy the
 * stored MapTexture after proxy resolution.
 */
using UnityEngine;

[SDKScript(Full = true)]

public class MapCreator : LevelSingleton<MapCreator>, IPostProxyResolutionCallback {

    public Texture2D MapTexture;
    public int Resolution = 256;
    public int Slices = 8;
    public Color MapBackgroundColor = new Color32(77, 125, 135, 255);

    public Texture2D Capture(Texture2D tex) {
        var root = LevelSingleton<LevelRootRegister>.LevelInstance;
        if (root == null) {
            Debug.LogError("No LevelRootRegister Found!");
            return null;
        }

        var rt = RenderTexture.GetTemporary(Resolution, Resolution, 0);
        // With the defaults 256 and 8, the output is 2048 pixels square.
        int realRes = Resolution * Slices;
        if (tex == null) {
            tex = new Texture2D(realRes, realRes);
        } else if (tex.width != realRes || tex.height != realRes) {
            tex.Resize(realRes, realRes);
        }

        var camera = SetupCamera();

        Vector3 segmentSize = root.Size / Slices;
        camera.farClipPlane = root.Size.y;
        // Orthographic size is half the view height, so one tile spans segmentSize.z metres.
        camera.orthographicSize = segmentSize.z / 2;
        // View width is 2 × orthographicSize × aspect, which equals segmentSize.x, so each render
        // covers exactly one cell.
        camera.aspect = segmentSize.x / segmentSize.z;
        camera.targetTexture = rt;
        camera.pixelRect = new Rect(0, 0, Resolution, Resolution);
        RenderTexture.active = rt;

        Vector2 cornerStart = new Vector2(root.CenterOfMap.x - root.Size.x / 2,root.CenterOfMap.z - root.Size.z/2);

        for (int x = 0; x < Slices; x++) {
            for (int y = 0; y < Slices; y++) {
                var localPos = new Vector2(x*segmentSize.x + segmentSize.x/2, y*segmentSize.z + segmentSize.z/2);
                var worldPos = cornerStart + localPos;
                // The camera sits at the top of the bounds, and farClipPlane equals the level
                // height, so it sees down to the bottom.
                camera.transform.position = worldPos.x0z(root.CenterOfMap.y + root.Size.y / 2);
                camera.Render();

                // ReadPixels reads from the active render texture, which is why rt is made active
                // before the loop.
                tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), x * Resolution, y * Resolution);
            }
        }

        tex.Apply();
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);
        DestroyImmediate(camera.gameObject);
        return tex;
    }

    Camera SetupCamera() {
        var go = new GameObject();

        var cam = go.AddComponent<Camera>();

        cam.orthographic = true;
        cam.nearClipPlane = 1;
        cam.transform.rotation = Quaternion.LookRotation(Vector3.down);
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.clear;
        return cam;
    }

    public void OnPostProxyResolution() {
        if (Singleton<GameManager>.Instance.HeadlessBuild) {
            MapTexture.TryDestroyImmediate();
        }
    }
}
