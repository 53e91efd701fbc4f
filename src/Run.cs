/*
 * Cross-fades the Animation to the run clip over 0.2 seconds while W, A, S or D is held, and to
 * idle otherwise.
 */
using UnityEngine;

public class Run : MonoBehaviour {

	public AnimationClip run;
	public AnimationClip idle;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		if (Input.GetKey (KeyCode.W) || Input.GetKey (KeyCode.S) || Input.GetKey (KeyCode.A) || Input.GetKey (KeyCode.D)) {
			// A speed equal to the clip length makes one run cycle last one second.
			GetComponent<Animation>() [run.name].speed = GetComponent<Animation>() [run.name].length / 1;
			GetComponent<Animation>().CrossFade(run.name,0.2f);
		} else
			GetComponent<Animation>().CrossFade(idle.name,0.2f);

	}
}
