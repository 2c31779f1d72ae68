/*
 * Finds the ground material under a world point on a terrain. The point is converted to
 * terrain-local x and z and scaled to a cell of a byte grid. The byte in that cell is an index
 * into _layerTypeLookup. Points outside the grid log a warning and give Dirt.
 */
using MadMaps.Common.Collections;
using UnityEngine;

[SDKScript(Full = true)]
public class TerrainMaterialLookup : MonoBehaviour
{
    private Terrain _terrain;

    [SerializeField]
    private EMaterialType[] _layerTypeLookup;
    [SerializeField]
    private Serializable2DByteArray _data;

    private void Awake()
    {
        _terrain = GetComponent<Terrain>();
    }

    public EMaterialType GetMaterialAtPoint(Vector3 worldPosition)
    {
        // The xz() result keeps local z in its y component.
        Vector2 relativePosition = transform.InverseTransformPoint(worldPosition).xz();
        float x = relativePosition.x;
        // Scales local x from terrain size to grid cells. With a terrain 1000 wide and 512 cells,
        // x 250 gives floor(250 / 1000 * 512) = 128.
        int flooredX = (int)Mathf.Floor(x / _terrain.terrainData.size.x * _data.Width);
        int flooredZ = (int)Mathf.Floor(relativePosition.y / _terrain.terrainData.size.z * _data.Height);
        // A point exactly on the far edge, where x equals the terrain width, gives index Width and
        // falls into this branch.
        if (flooredX < 0 || flooredZ < 0 || flooredX > _data.Width - 1 || flooredZ > _data.Height - 1)
        {
            Debug.LogWarning(string.Format("position {0} was out of range for {1}\nx:{2} y:{3}", worldPosition, name, flooredX, flooredZ));
            return EMaterialType.Dirt;
        }
        EMaterialType mat = _layerTypeLookup[_data[flooredX, flooredZ]];
        return mat;
    }
}
