/*
 * Works as an automatic volume limiter on Unity's global AudioListener volume. Each frame, Update
 * reads the loudest current output sample through GetRMS. If that sample reaches Goal, Update cuts
 * the volume in proportion to itself, scaled by the urgency that GetRMS has just recomputed.
 * Otherwise it raises the volume linearly, never above Goal.
 */
using UnityEngine;

public class AudioLimit : MonoBehaviour 
{

	public int Resolution = 2048; // increase for higher precision
	public float Goal = .1f; // 0-1 volume limit
	public float ReactSpeed = 2f;
	public float MaxVolume = 2.0f;
	public float urgency;
	public bool FindPeaks;
	private float[] samples;	// current audio samples
	private float[] samples2; // current samples for audiolistnener
	public float AverageVolume;
	public float CurrentVolume;
	public float Reduction;

	void Start () 
	{
	}

	void Update () 
	{
		AverageVolume = GetRMS ();
		if (AverageVolume >= Goal) {
			// The cut is proportional to the current volume, so the volume decays exponentially.
			// The urgency factor is capped at 4: urgency 2 gives a factor of 3, and with
			// ReactSpeed 2 at 0.02 s per frame the volume drops 12% that frame.
			AudioListener.volume -= ReactSpeed * AudioListener.volume * Mathf.Min(4, (urgency + 1))* Time.deltaTime;
		} else {
			AudioListener.volume += ReactSpeed * Time.deltaTime;
			if (AudioListener.volume > Goal)
			{
				AudioListener.volume = Goal;
			}
		}
		CurrentVolume = AudioListener.volume;
		Reduction = AudioListener.volume - Goal;
	}

	/// <summary>
	/// Returns the largest absolute sample from channels 0 and 1, not a mean. It adds 0.1 to
	/// urgency for each sample at or above Goal, so 20 loud samples give an urgency of 2.
	/// </summary>
	float GetRMS()
	{
		urgency = 0f;
		samples = new float[Resolution];
		AudioListener.GetOutputData (samples, 0); // fill array with samples channel 0
		float sum = 0;
		for (int i = 0; i < samples.Length; i++) {
			float amp = Mathf.Abs (samples [i]);
			if (amp >= Goal)
			{
				urgency += .1f;
			}
			sum = Mathf.Max(sum, amp);
		}
		AudioListener.GetOutputData (samples, 1); // fill array with samples channel 1
		for (int i = 0; i < samples.Length; i++) 
		{
			float amp = Mathf.Abs(samples[i]);
			if (amp >= Goal)
			{
				urgency += .1f;
			}
			sum = Mathf.Max(sum, amp);
		}
		return sum;
	}

	/// <summary>
	/// Takes the largest signed sample over both channels without Mathf.Abs, so negative swings
	/// never raise the result above 0.
	/// </summary>
	float GetPeak()
	{
		samples = new float[Resolution];
		AudioListener.GetOutputData (samples, 0); // fill array with samples channel 0
		float max1 = 0;
		for (int i = 0; i < samples.Length; i++) {
			max1 = Mathf.Max (max1, samples [i]);
		}
		samples2 = new float[Resolution];
		AudioListener.GetOutputData (samples2, 1);
		float max2 = 0;
		for (int i = 0; i < samples2.Length; i++) {
			max2 = Mathf.Max (max2, samples2 [i]);
		}
		max1 = Mathf.Max (max1, max2);
		return max1;
	}

}
