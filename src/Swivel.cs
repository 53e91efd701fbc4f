using UnityEngine;

/// <summary>
/// Keeps only the Y rotation opposite the camera's, leaving X and Z untouched.
/// </summary>
public class Swivel : MonoBehaviour {
	public Transform Cam;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 rot=transform.eulerAngles;
		// The sign is negated, so this mirrors the camera yaw rather than copying it.
		rot.y=-Cam.eulerAngles.y;
		transform.eulerAngles=rot;
	}
}
