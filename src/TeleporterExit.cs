/*
 * A server-side coroutine that moves an entity to a random point in a box around this exit. It can
 * drop the point onto the ground below, and it retries on later frames until the spot is clear.
 */
using System.Collections;
using UnityEngine;

[SDKScript(Full = true), StripComponentOnClient()]
public class TeleporterExit : HurtMonoBehavior {

    public LayerMask CastMask = LayerMaskManager.TerrainConstructionsMachines;
    public bool CastToGround;
    public LayerMask CheckMask = LayerMaskManager.TerrainConstructionsMachines;
    public bool CheckBox;
    public Vector3 Offset;
    public Vector3 Size = new Vector3(1f, 2f, 1f);

    public virtual IEnumerator TeleportObject(NetworkEntityManagerBase obj) {
        while (true) {
            // Each axis is uniform in [-Size/2, +Size/2] around the rotated Offset. With the
            // default Size (1, 2, 1), the vertical offset ranges from -1 to 1. Only Offset is
            // rotated, not the box.
            var pos = transform.position + transform.rotation * Offset + new Vector3(Random.value * Size.x - Size.x / 2f, Random.value * Size.y - Size.y / 2f, Random.value * Size.z - Size.z / 2f);
            RaycastHit info;
            if (CastToGround && Physics.Raycast(pos, Vector3.down, out info, 100f, (int) CastMask)) {
                pos = info.point + new Vector3(0f, 0.1f, 0f);
            }

            // The test box is 1 by 2 by 1 and centred one unit above the point, so it covers a
            // standing body. A blocked spot waits one frame and picks a new random point; the loop
            // ends only when a clear spot is found.
            if (CheckBox && Physics.CheckBox(pos + Vector3.up, new Vector3(0.5f, 1f, 0.5f), Quaternion.identity, (int) CheckMask)) {
                Debug.Log("Teleporter exit position blocked at " + pos);
                DebugHelper.DrawCube(pos + Vector3.up, new Vector3(0.5f, 1f, 0.5f), Quaternion.identity, Color.red, 5f);
                yield return null;
            } else {
                obj.transform.position = pos;
                break;
            }
        }
    }

    new public void OnDrawGizmos() {
        GizmoExtensions.DrawWireCube(transform.position + transform.rotation * Offset, Size / 2f, Quaternion.identity, Color.blue);
    }
}
