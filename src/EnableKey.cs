using UnityEngine;

public class EnableKey : MonoBehaviour {
	public AudioSource Ob;
	public AudioSource Ob2;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// GetKeyUp fires once per release, so holding K or C toggles a source only once.
		if(Input.GetKeyUp(KeyCode.K))
		{
			Ob.enabled=!Ob.enabled;
		}
		if(Input.GetKeyUp(KeyCode.C))
		{Ob2.enabled=!Ob2.enabled;}
	}
}
