/*
 * Aligns an object to the surface beneath it when it starts. It casts a ray down from each sample
 * point, averages the hit normals, faces the object along that average and optionally spins it to
 * a random yaw. The component then removes itself on its first Update, so the alignment runs only
 * once.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlignToCommonHits : MonoBehaviour
{
	public Vector3[] Points;
	public LayerMask Mask;
	public float RayDistance = 1f;
	public bool RandomSpin = true;

	void Start()
	{
		List<Vector3> normals = new List<Vector3>();

		foreach (Vector3 point in Points)
		{
			RaycastHit hit;

			if (Physics.Raycast(transform.position + point, -transform.up, out hit, RayDistance, Mask))
			{
				normals.Add(hit.normal);
			}
		}

		Vector3 normal = Vector3.zero;

		foreach (Vector3 v in normals)
		{
			normal += v;
		}

		// With no hits, this divides by zero and gives NaN components, which the next check
		// replaces with up.
		normal /= normals.Count;

		if (normals.Count == 0)
			normal = Vector3.up;

		// The object's forward axis points along the normal, with Vector3.back as the up hint.
		transform.rotation = Quaternion.LookRotation(normal, Vector3.back);

		// The spin keeps the tilt on X and Z and replaces only the Y angle.
		if (RandomSpin)
			transform.eulerAngles = new Vector3(transform.eulerAngles.x, Random.Range(0f, 360f), transform.eulerAngles.z);
	}

	void OnDrawGizmos()
	{
		if (Points == null)
			return;

		for (int i = 0; i < Points.Length; i++)
		{
			// Each gizmo line shows the ray cast from one sample point.
			Debug.DrawLine(transform.position + Points[i], transform.position + Points[i] - transform.up * RayDistance);
		}
	}

	void Update()
	{
		// Removing itself here limits the component to one alignment in Start.
		Destroy(this);
	}
}
