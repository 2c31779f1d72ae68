/*
 * Tunes one Unity terrain's rendering from the player's options and answers height queries. In
 * non-headless builds, Awake caches the terrain and collider and subscribes to option changes. On
 * headless servers with stripping enabled, it strips render data instead. In both cases it then
 * loads the tree shaders and links neighbouring terrains by raycasting. Start replays the current
 * options, so quality settings and tree shaders are applied right away. The static
 * GetTerrainHeightAtPoint searches all registered instances for the terrain under a point.
 */
using System;
using UnityEngine;

[SDKScript(Full = true, InheritOveride = "MonoBehavior")]
public class TerrainSettingsManager : SlowUpdaterRefTracked<TerrainSettingsManager> {
    public int MinTerrainDetail;
    private Shader _goodBarkShader;
    private Shader _goodLeavesShader;
    private Shader _mediumBarkShader;
    private Shader _mediumLeavesShader;
    private Terrain _terrain;
    private TerrainCollider _terrainCollider;
    private EMaterialType[] SplatMaterials;

    private const string GoodBarkShader          = "assets/sharedsdk/shaders/resources/custombark.shader";
    private const string MediumBarkShader        = "assets/sharedsdk/shaders/resources/custombark.shader";
    private const string MediumLeavesShader      = "assets/sharedsdk/shaders/resources/customleaveslow.shader";
    private const string GoodLeavesShader        = "assets/sharedsdk/shaders/resources/customleaveshigh.shader";

    public Terrain Terrain {
        get { return _terrain; }
    }

    void Awake() {
        _terrain = GetComponent<Terrain>();
        _terrainCollider = GetComponent<TerrainCollider>();

        // Headless builds never subscribe, so OnDestroy checks the same flag before removing the
        // listener.
        if (!GameManager.Instance.HeadlessBuild) {
            OptionsManager.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);
        }
        else if (GameManager.Instance.StrippingEnabled) {
            StripForServer();
        }

        _mediumBarkShader    = GameManager.Instance.ShaderBundle.LoadAsset<Shader>(MediumBarkShader);
        _mediumLeavesShader = GameManager.Instance.ShaderBundle.LoadAsset<Shader>(MediumLeavesShader);
        _goodBarkShader      = GameManager.Instance.ShaderBundle.LoadAsset<Shader>(GoodBarkShader);
        _goodLeavesShader    = GameManager.Instance.ShaderBundle.LoadAsset<Shader>(GoodLeavesShader);

        if (_mediumBarkShader == null)
            Debug.LogError("_mediumBarkShader was null!");
        if (_mediumLeavesShader == null)
            Debug.LogError("_mediumLeavesShader was null!");
        if (_goodBarkShader == null)
            Debug.LogError("_goodBarkShader was null!");
        if (_goodLeavesShader == null)
            Debug.LogError("_goodLeavesShader was null!");

        // This cross-fade length is overwritten once options are applied: 5 normally, 0 in potato
        // mode.
        _terrain.treeCrossFadeLength = 15f;
        _terrain.terrainData.thickness = 100f;
        FindNeighbours();
    }

    public void StripForServer() {
        // Removing splat textures, shrinking the alphamap and turning off trees drops render data;
        // the heightmap is not changed.
        _terrain.terrainData.splatPrototypes = new SplatPrototype[0];
        _terrain.terrainData.alphamapResolution = 64;
        _terrain.drawTreesAndFoliage = false;

        for (int i = 0; i < Terrain.terrainData.treePrototypes.Length; i++) {
            var proto = Terrain.terrainData.treePrototypes[i];
            if (proto.prefab == null)
                continue;

            // This changes the shared prefab assets, so every terrain using these prototypes loses
            // their meshes and materials. UnloadUnusedAssets can then free them.
            proto.prefab.GetComponent<MeshRenderer>().sharedMaterials = new Material[0];
            proto.prefab.GetComponent<MeshFilter>().sharedMesh = null;
        }

        _terrain.Flush();
        Resources.UnloadUnusedAssets();
    }

    public override void Start() {
        base.Start();

        if (!GameManager.Instance.HeadlessBuild) {
            // Invoking the shared event re-applies the current options to every listener, not only
            // to this terrain.
            OptionsManager.Instance.OnInvalidated.Invoke(OptionsManager.Instance.CurrentOptions);
        }
    }

    private void OnOptionsInvalidated(OptionsConfiguration newOptions) {
        // All distances are scaled to three quarters. For example, High gives a tree distance of
        // 2000 × 0.75 = 1500 and a billboard distance of 250 × 0.75 = 187.5.
        var distanceModifier = 3f / 4f;

        switch (newOptions.TerrainQuality) {
            case OptionsConfiguration.ETerrainQuality.High:
                _terrain.treeDistance = 2000 * distanceModifier;
                _terrain.treeBillboardDistance = 250 * distanceModifier;
                // Math.Max means MinTerrainDetail can only raise the pixel error. A value of 20
                // raises High from 10 to 20, which gives a coarser heightmap.
                _terrain.heightmapPixelError = Math.Max(MinTerrainDetail, 10);
                _terrain.detailObjectDensity = 1.0f;
                _terrain.basemapDistance = 1000 * distanceModifier;
                break;
            case OptionsConfiguration.ETerrainQuality.Medium:
                _terrain.treeDistance = 1000 * distanceModifier;
                _terrain.treeBillboardDistance = 100 * distanceModifier;
                _terrain.heightmapPixelError = Math.Max(MinTerrainDetail, 15);
                _terrain.detailObjectDensity = 0.75f;
                _terrain.basemapDistance = 1000 * distanceModifier;
                break;
            case OptionsConfiguration.ETerrainQuality.Low:
                _terrain.treeDistance = 700 * distanceModifier;
                _terrain.treeBillboardDistance = 50 * distanceModifier;
                _terrain.heightmapPixelError = Math.Max(MinTerrainDetail, 30);
                _terrain.detailObjectDensity = 0.50f;
                _terrain.basemapDistance = 500 * distanceModifier;
                break;
        }

        // Potato mode overrides parts of the quality switch: the basemap distance becomes 200 and
        // detail objects are turned off, whatever the quality level.
        if (newOptions.PotatoMode) {
            _terrain.basemapDistance = 200;
            _terrain.treeBillboardDistance = 50 * distanceModifier;
            _terrain.collectDetailPatches = false;
            _terrain.detailObjectDistance = 0;
            _terrain.treeCrossFadeLength = 0;
        }
        else {
            _terrain.treeCrossFadeLength = 5f;
            _terrain.collectDetailPatches = true;
            _terrain.detailObjectDistance = 199 * distanceModifier;
        }

        // Outside the editor, tree shaders are chosen by material count. One material is treated
        // as leaves; two are treated as bark then leaves. Low quality uses the medium shaders, and
        // every other level uses the good ones.
        if (!Application.isEditor) {
            for (int i = 0; i < _terrain.terrainData.treePrototypes.Length; i++) {
                TreePrototype proto = _terrain.terrainData.treePrototypes[i];

                MeshRenderer rend = proto.prefab.GetComponent<MeshRenderer>();

                if (rend.sharedMaterials.Length == 1) {
                    if (newOptions.TerrainQuality != OptionsConfiguration.ETerrainQuality.Low) {
                        rend.sharedMaterials[0].shader = _goodLeavesShader;
                    }
                    else {
                        rend.sharedMaterials[0].shader = _mediumLeavesShader;
                    }
                }
                else if (rend.sharedMaterials.Length == 2) {
                    if (newOptions.TerrainQuality != OptionsConfiguration.ETerrainQuality.Low) {
                        rend.sharedMaterials[0].shader = _goodBarkShader;
                        rend.sharedMaterials[1].shader = _goodLeavesShader;
                    }
                    else {
                        rend.sharedMaterials[0].shader = _mediumBarkShader;
                        rend.sharedMaterials[1].shader = _mediumLeavesShader;
                    }

                }
            }
        }

        // Pushes the changed prototypes and settings to the terrain.
        _terrain.terrainData.RefreshPrototypes();
        _terrain.Flush();
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        if (OptionsManager.HasInstance() && !GameManager.Instance.HeadlessBuild)
            OptionsManager.Instance.OnInvalidated.RemoveListener(OnOptionsInvalidated);
    }

    public static Collider[] GetCollidersAt(Bounds b, LayerMask m) {
        // The sphere encloses the box, with radius equal to the extents' length. Extents of (3, 4,
        // 0) give a radius of 5, so colliders beyond the box edges can also be returned.
        return Physics.OverlapSphere(b.center, b.extents.magnitude,(int) m);
    }

    public bool IsBelowGround(Vector3 position) {
        if (_terrainCollider == null)
            return false;

        // Don't do terrain things above the terrain itself;
        var bounds = _terrainCollider.bounds;
        // Growing the size along y by float.MaxValue makes the vertical extent effectively
        // unlimited. Only the horizontal footprint then decides whether the point lies over this
        // terrain.
        bounds.Expand(Vector3.up * float.MaxValue);
        if (!bounds.Contains(position))
            return false;

        var height = _terrain.SampleHeight(position);
        // SampleHeight is relative to the terrain, so the terrain's own y is added before
        // comparing.
        return (position.y < height + transform.position.y);
    }

    public EMaterialType GetMaterialTypeAt(Vector2 worldSpacePoint) {
        return EMaterialType.Dirt;
    }

    private void FindNeighbours() {
        var size = Terrain.terrainData.size;

        // Rays start over the terrain centre, 1.5 terrain heights above its base. They are shifted
        // one terrain length to each side in the order left, forward, right, back, matching the
        // left, top, right, bottom order that SetNeighbors expects.
        var rayStart = transform.position + (size / 2f) + (Vector3.up * size.y);

        var rayOffsets = new[] {
            Vector3.left*size.z,
            Vector3.forward*size.x,
            Vector3.right*size.z,
            Vector3.back*size.x
        };

        var hits = new RaycastHit[4][];

        for (int i = 0; i < rayOffsets.Length; i++) {
            hits[i] = Physics.RaycastAll(rayStart + rayOffsets[i], Vector3.down, size.y * 2f, 2097152);
        }

        var neighbors = new Terrain[4];

        for (int i = 0; i < hits.Length; i++) {
            foreach (RaycastHit rayHit in hits[i]) {
                // If several terrain colliders are hit on one side, the last one in the hit array
                // wins. A side with no hit stays null.
                if (rayHit.collider is TerrainCollider) {
                    neighbors[i] = rayHit.collider.GetComponent<Terrain>();
                }
            }
        }

        Terrain.SetNeighbors(neighbors[0], neighbors[1], neighbors[2], neighbors[3]);
    }

    public static bool GetTerrainHeightAtPoint(Vector3 position, out float height) {
        var enumerator = RefTrackedBehavior<TerrainSettingsManager>.GetEnumerator();
        while (enumerator.MoveNext()) {
            TerrainSettingsManager terrainManager = enumerator.Current.Value;
            TerrainData terrainData = terrainManager.Terrain.terrainData;
            Vector3 terrainPos = terrainManager.Terrain.GetPosition();
            Vector3 localPos = position - terrainPos;
            // Setting y to the bounds centre means only x and z decide whether the point is
            // inside.
            localPos.y = terrainData.bounds.center.y;
            if (!terrainData.bounds.Contains(localPos)) {
                continue;
            }
            // The first terrain that covers the point wins, and the height is returned in world
            // space. If no terrain covers the point, the method returns false with a height of 0.
            height = terrainManager.Terrain.SampleHeight(position) + terrainPos.y;
            return true;
        }

        height = 0;
        return false;
    }
}
