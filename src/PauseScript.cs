/*
 * Escape toggles pause, with cursor visibility as the only pause flag: pausing disables
 * longbowScript, shows the cursor and sets the panel image to 75% opacity; resuming undoes all
 * three.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseScript : MonoBehaviour {

	public LongbowShoot longbowScript;
	public Transform panel;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// If other code shows the cursor, the next Escape resumes instead of pausing.
			if (Cursor.visible == false)
			{
				longbowScript.enabled = false;
				Cursor.visible = true;
				Image panelAlpha = panel.GetComponent<Image>();
				// Color is a struct, so alpha is changed on a copy and assigned back.
				Color c = panelAlpha.color;
				c.a = .75f;
				panelAlpha.color = c;
			}
			else
			{
				longbowScript.enabled = true;
				Cursor.visible = false;
				Image panelAlpha = panel.GetComponent<Image>();
				Color c = panelAlpha.color;
				c.a = 0;
				panelAlpha.color = c;
			}

		}
	}
}
