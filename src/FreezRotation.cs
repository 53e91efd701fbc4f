/*
 * Keeps an object upright while one of the listed clips plays on animator layer 1, and otherwise
 * restores its starting local rotation.
 */
using UnityEngine;

public class FreezRotation : MonoBehaviour
{
	public AnimationClip[] Animations;
	public Animator anim;	
	private AnimationClip last;

	public bool freeze = false;
	private Quaternion locrot;
	private Vector3 pos = new Vector3(0,0,0);
    // Start is called before the first frame update
    void Start()
    {
		locrot = transform.localRotation;
    }

    // Update is called once per frame
    void LateUpdate()
    {
		var clipInfo0 = anim.GetCurrentAnimatorClipInfo(1);
		for(int i = 0; i < clipInfo0.Length; i++)
		{
			// last holds the previous clip, so the Animations list is searched only when the clip
			// changes, and freeze keeps its value in between.
			if (clipInfo0[i].clip != last)
			{
				last = clipInfo0[i].clip;
				freeze = false;
				for(int a = 0; a < Animations.Length; a++)
				{
					if(Animations[a] == clipInfo0[i].clip)
					{
						freeze = true;
					}
				}
			}
		}
		if (freeze)
		{
			Vector3 cloneRot = transform.eulerAngles;
			if (pos == new Vector3(0,0,0))
			{
				pos = transform.position;
			}
			// Running in LateUpdate, after animation, this zeroes pitch and roll so only the yaw
			// of the animated pose remains.
			cloneRot.z = 0;
			cloneRot.x = 0;

			transform.eulerAngles = cloneRot;
		}
		else
		{
			transform.localRotation = locrot;
			pos = new Vector3(0, 0, 0);
		}

    }

}
