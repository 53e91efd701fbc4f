using UnityEngine;

/// <summary>
/// Plays or stops tex only when PlayMovie changes, not every frame.
/// </summary>
public class PlayVideo : MonoBehaviour {
	public MovieTexture tex;
	public bool PlayMovie;
	/// <summary>
	/// last starts false, so PlayMovie already true at startup triggers Play on the first frame.
	/// </summary>
	bool last;
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(last!=PlayMovie){
			last=PlayMovie;
			if(PlayMovie){
				tex.Play();
			}
			else{
				tex.Stop();
			}
		}
	}
}
