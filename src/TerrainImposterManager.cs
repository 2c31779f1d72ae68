/*
 * At Awake, gives the imposter ground and wall meshes their own Standard specular materials with
 * no gloss, then applies the default colors through SetColors.
 */
using UnityEngine;

public class TerrainImposterManager : Singleton<TerrainImposterManager>
{
    public GameObject Terrain;
    public GameObject[] Walls;

    private Material GroundMat = null, WallsMat = null;

    private int propColorId;

    public Color DefaultTerrainColor, DefaultWallColor;

    public override void Awake() {
        base.Awake();
        GroundMat = new Material(Shader.Find("Standard (Specular setup)"));
        // Render queue 3000 puts both materials in the transparent range.
        GroundMat.renderQueue = 3000;
        Terrain.GetComponent<MeshRenderer>().sharedMaterial = GroundMat;
        propColorId = Shader.PropertyToID("_Color");

        WallsMat = new Material(Shader.Find("Standard (Specular setup)"));
        WallsMat.renderQueue = 3000;

        GroundMat.SetFloat("_Glossiness", 0.0f);
        WallsMat.SetFloat("_Glossiness", 0.0f);
        foreach (GameObject g in Walls) {
            g.GetComponent<MeshRenderer>().sharedMaterial = WallsMat;
        }

        SetColors(DefaultTerrainColor, DefaultWallColor);
    }

    public void SetColors(Color ground, Color wall) {
        // Colors are applied only when nearly opaque: the ground needs an alpha of at least 0.9,
        // and the wall needs more than 0.9. So a wall alpha of exactly 0.9 leaves both materials
        // unchanged.
        if(ground.a >= 0.9 && wall.a > 0.9)
        {
            GroundMat.SetColor(propColorId, ground);
            WallsMat.SetColor(propColorId, wall);
        }        
    }

    public void Update() {
        
    }
}
