/*
 * Turns this object's yaw by the Head's yaw plus 90 degrees, and repeats whenever head yaw jumps
 * over 160 degrees.
 */
using UnityEngine;

public class RotateView : MonoBehaviour {

	public Transform Head;
	int DR;
	float last;

	void Start () {
		CorrectView();
		
	}
	void LateUpdate () {
		if(Mathf.Abs(Mathf.DeltaAngle(last, Head.eulerAngles.y)) > 160){
			CorrectView();
		}
	}

	void CorrectView(){
		Vector3 Euler = transform.eulerAngles;
		Euler.y -= Head.eulerAngles.y +(90f);
		transform.eulerAngles = Euler;
		last = Head.eulerAngles.y;
	}
}
