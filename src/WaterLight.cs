using UnityEngine;

[ExecuteInEditMode]
public class WaterLight : MonoBehaviour {
	public Light MyLight;
	// Use this for initialization

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		// Copies the shared horizon sky colour every frame, in edit mode too.
		MyLight.color=DayNightCycle.CurrentSkyHor;
	}
}
