using UnityEngine;

/// <summary>
/// Muzzle flash of a held weapon: placed at the gun's muzzle offset and shown briefly per shot.
/// </summary>
public class MuzzleFlash : MonoBehaviour
{
	/// <summary>
	/// Shown for FlashDuration seconds after each shot; hidden otherwise.
	/// </summary>
	public GameObject Flash;

	public ParticleSystem Particles;

	public float FlashDuration = 0.05f;

	private float _hideTime;

	private bool _showing;

	public void SetOffset(Vector3 offset)
	{
		transform.localPosition = offset;
	}

	public void Shoot()
	{
		if (Particles != null)
		{
			Particles.Play();
		}
		if (Flash != null)
		{
			Flash.SetActive(true);
		}
		_showing = true;
		_hideTime = Time.time + FlashDuration;
	}

	private void Update()
	{
		if (_showing && Time.time >= _hideTime)
		{
			_showing = false;
			if (Flash != null)
			{
				Flash.SetActive(false);
			}
		}
	}
}
