/*
 * Plain data holder for a vehicle's type key, self-destruct time and dead flag.
 */
using uLink;

public class VehicleOwnershipClientData
{
	public string TypeKey;

	public float SelfDestructTime;

	public bool Dead;
}
