using UnityEngine;

public class DisableAtStart : MonoBehaviour {

	private int counter;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		counter++;
		// Waits 13 frames before the object and its children are deactivated.
		if(counter>12){
			gameObject.SetActiveRecursively(false);
		}
	
	}
}
