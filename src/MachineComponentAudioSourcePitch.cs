/*
 * Attaches to a machine as a client component through IClientMachineComponent and exposes an
 * AudioSource, pitch and speed ranges, and a chase rate as inspector settings. The interface calls
 * and Unity callbacks here take no action.
 */
using UnityEngine;

public class MachineComponentAudioSourcePitch : HurtMonoBehavior, IClientMachineComponent {

	public AudioSource Source;

	public EMachineMessage MessageType = EMachineMessage.Speed;
	public Vector2 PitchRange = new Vector2(0.75f, 1.25f);
	public Vector2 SpeedRange = new Vector2(0, 100f);
	public float ChaseSpeed = 0.1f;

	#region MonoBehaviour
	
	public void Awake() {



	}

	public void OnEnable() {



	}

	#endregion

	#region IClientMachineComponent implementation

	public void SetPowered(bool powered) {



	}

	public void SendMachineMessage(EMachineMessage message, object param = null) {



	}

	#endregion

	public void Update() {



	}
}
