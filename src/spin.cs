using UnityEngine;

public class spin : MonoBehaviour {
	float timer;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		timer += Time.deltaTime;
		// Every half second the object turns by 2 degrees, about 4 degrees per second in visible
		// steps.
		if (timer > 0.5f) {
			timer=0;
			Vector3 rot=transform.eulerAngles;
			rot.y+=2;
			transform.eulerAngles=rot;
		}	
	}
}
