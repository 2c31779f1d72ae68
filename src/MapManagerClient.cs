/*
 * Client-side map hub. It supplies the map texture, which is taken lazily from the level's
 * MapCreator or set by a download from the server config URL. It stores the MapCreator's
 * background colour as opaque when a level finishes loading. It forwards marker registration to
 * the MapWindow's component manager and, for compass markers, to the compass as well.
 */
using System.Collections;
using UnityEngine;

public class MapManagerClient : Singleton<MapManagerClient> {

    public string MapURL {
        get { return Singleton<GameManager>.Instance.ServerConfig.MapURL; }
    }

    private Texture2D __mapTexture;
    public Texture2D MapTexture {
        get {
            // Lookup runs only while the cache is null, so a downloaded texture is kept. With no
            // MapCreator, null is returned and the lookup repeats on the next access.
            if (__mapTexture == null) {
                var mapCreator = LevelSingleton<MapCreator>.LevelInstance;
                if (mapCreator == null) {
                    return null;
                }
                __mapTexture = mapCreator.MapTexture;
            }
            return __mapTexture;
        }
    }

    public Color MapBackgroundColor { get; private set; }

    public override void Awake() {
        base.Awake();
        Singleton<GameManager>.Instance.OnLevelLoadFinish += OnLevelLoadFinish;
    }

    void OnLevelLoadFinish() {
        var mapCreator = LevelSingleton<MapCreator>.LevelInstance;
        if (mapCreator != null) {
            MapBackgroundColor = mapCreator.MapBackgroundColor.WithAlpha(1f);
        }
    }

    IEnumerator DownloadMapFromWWW() {

        var mapURL = MapURL;
        if (string.IsNullOrEmpty(mapURL)) { yield break; }
        Debug.Log("Attempting to download map from " + mapURL);

        var www = new WWW(mapURL);
        // The coroutine resumes here once the request has finished.
        yield return www;
        if (string.IsNullOrEmpty(www.error)) {
            __mapTexture = www.texture;
        } else {
            Debug.LogError($"Failed to download map texture from {mapURL}!\n{www.error}");
        }
    }

    public void RegisterClientsideMarker(MapMarkerData data) {
        var gui = WindowManager.GetWindow<MapWindow>(false);
        gui.ComponentManager.CreateMapMarkerComponent(data);
        if (data.ShowInCompass) {
            gui.Compass.CreateMapMarkerComponent(data);
        }
    }

    public void DeregisterClientsideMarker(MapMarkerData data) {
        var gui = WindowManager.GetWindow<MapWindow>(false);
        gui.ComponentManager.DestroyMapMarkerComponent(data);
        if (data.ShowInCompass) {
            gui.Compass.DestroyMapMarkerComponent(data);
        }
    }
}
