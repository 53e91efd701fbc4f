using UnityEngine;

/// <summary>
/// Follows the player's position each frame, raised by YOff, without copying rotation.
/// </summary>
public class PositionRoom : MonoBehaviour {
	public Transform Player;
	public float YOff;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 pos=Player.position;
		pos.y+=YOff;
		transform.position=pos;
	}
}
