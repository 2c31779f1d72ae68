// Stand-in for SEF_lowpass (audio low-pass filter component, origin unknown): keeps its cutoff and resonance;
// no audio is processed.
using UnityEngine;

public class SEF_lowpass : MonoBehaviour
{
	public int cutoffFrequency = 5000;
	public float resonance = 1f;
}
