using UnityEngine;

public class quit : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
		}
	
	// Update is called once per frame
	void Update () {
	
		}

	/// <summary>
	/// Application.Quit has no effect in the editor, so only the log line shows there.
	/// </summary>
	public void exitgame(){
		Debug.Log ("game quit");
		Application.Quit();
			}
	}
