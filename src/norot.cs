/*
 * Resets the X and Z Euler angles to their Start values every LateUpdate, so only yaw changes.
 */
using UnityEngine;

public class norot : MonoBehaviour {
	float startx;
	float startz;
	void Start () {
		startx = transform.eulerAngles.x;
		startz = transform.eulerAngles.z;
	
	}
	void LateUpdate () {
		Vector3 rot = transform.eulerAngles;
		rot.x = startx;
		rot.z = startz;
		transform.eulerAngles = rot;
	}
}
