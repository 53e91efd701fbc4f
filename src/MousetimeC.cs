using UnityEngine;

public class MousetimeC : MonoBehaviour {
	public float Sensitivity = 3;

	// Turns the view by the mouse: "Mouse X" yaws about world up, "Mouse Y" pitches about the own right
	// axis (mouse up looks up).
	void Update () {
		float yaw = Input.GetAxis("Mouse X") * Sensitivity;
		float pitch = Input.GetAxis("Mouse Y") * Sensitivity;
		transform.rotation = Quaternion.Euler(0, yaw, 0) * transform.rotation * Quaternion.Euler(-pitch, 0, 0);
	}
}
