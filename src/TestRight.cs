/*
 * Draws the object's right, forward, and a right vector rebuilt from forward, in edit mode too.
 */
using UnityEngine;
[ExecuteInEditMode]
public class TestRight : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		Vector3 forward=transform.forward;
		// A level forward (0,0,1) gives (1,0,0), matching transform.right.
		Vector3 rightFromForward=new Vector3(forward.z,forward.y,-forward.x);
		Debug.DrawRay(transform.position,transform.right,Color.yellow);
		Debug.DrawRay(transform.position,rightFromForward,Color.red);
		Debug.DrawRay(transform.position,forward,Color.green);
	}
}
