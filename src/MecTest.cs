using UnityEngine;

/// <summary>
/// Test harness that plays Clips[CurrentAnim] whenever CurrentAnim is changed in the inspector.
/// </summary>
public class MecTest : MonoBehaviour
{
	public Animator Anim;
	public AnimationClip[] Clips;
	public AnimationClip Idle;
	public int CurrentAnim;
	public float Speed;
	public bool CrossFade = true;
	private int last = -1;

    // Update is called once per frame
    void Update()
    {
		// CurrentAnim has to be a valid index into Clips, or the lookup throws.
		if (Clips.Length > 0 && last != CurrentAnim)
		{
			if (CrossFade)
			{
				// PlayAnimationFrame plays clip; fromclip names the Idle clip the change comes from.
				PlayAnimationFrame(Anim, Idle, Clips[CurrentAnim], 0, Speed);
			}
			else
			{
				PlayAnimationFrame(Anim, Clips[CurrentAnim], Clips[CurrentAnim], 0, Speed);
			}
			last = CurrentAnim;
			Debug.Log("Animation is: " + Clips[CurrentAnim].name);
		}
    }
	public static void PlayAnimationFrame(Animator anim, AnimationClip fromclip, AnimationClip clip, float time, float speed)
	{
		anim.Play(clip.name, 0, time);
		anim.speed = speed;
	}
}
