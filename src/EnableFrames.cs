using UnityEngine;

/// <summary>
/// Counts frames and turns on the particle object and its renderer after EnableAt frames, then
/// disables itself.
/// </summary>
public class EnableFrames : MonoBehaviour
{
	/// <summary>
	/// Disabled on start, allows particle prefabs to load properly.
	/// </summary>
	public GameObject Part;
	public PartielRender PartScript;

	private int fcounter = 0;
	public int EnableAt = 10;
    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
		fcounter++;
		if (fcounter > EnableAt)
		{
			Part.SetActive(true);
			PartScript.enabled = true;
			enabled = false;
		}
    }
}
