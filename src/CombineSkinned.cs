using UnityEngine;

/// <summary>
/// Empty component; both Start and Update have no body, so attaching it changes nothing.
/// </summary>
public class CombineSkinned : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
