/*
 * Spins this object about its chosen local axis at TurnSpeed degrees per second, scaled by frame
 * time; it runs in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TurnTable : HurtMonoBehavior
{
	public TurntableAxis Axis;
	public float TurnSpeed;

	private void Update()
	{	
		switch (Axis)
		{
			case TurntableAxis.X:
				transform.Rotate(new Vector3(TurnSpeed * Time.deltaTime, 0, 0));
				break;
			case TurntableAxis.Y:
				transform.Rotate(new Vector3(0, TurnSpeed * Time.deltaTime, 0));
				break;
			case TurntableAxis.Z:
				transform.Rotate(new Vector3(0, 0, TurnSpeed * Time.deltaTime));
				break;
		}
	}
}
