using UnityEngine;



/// <summary>
/// Detaches and holds a point offset right and down from HeadPos each frame.
/// </summary>
public class Poshand : MonoBehaviour {
		public Transform HeadPos;
	public Transform HandPos;
	public Transform Forearm;
	public Transform Hand;
	public float right=0.3f;
	public float down=0.3f;
	public float ArmLength=1.0f;
	// Use this for initialization
	void Start () {
		// Unparenting makes the world position follow HeadPos only, not the former parent.
		transform.parent=null;
	}
	
	// Update is called once per frame
	void Update () {
		transform.position=HeadPos.position;
		// Offsets use HeadPos's own axes, so they tilt with the head.
		transform.position-=HeadPos.up*down;
		transform.position+=HeadPos.right*right;
	}
}
