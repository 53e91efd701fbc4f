using UnityEngine;

/// <summary>
/// Pins the local position to its starting value after every Update, cancelling movement from
/// animation or scripts.
/// </summary>
public class StaticRoot : MonoBehaviour {
	Vector3 Orig;
	// Use this for initialization
	void Start () {
		Orig=transform.localPosition;
	}
	void LateUpdate () {
		transform.localPosition=Orig;
	}
	
}
