/*
 * Snaps this object 100 units above the player whenever the player moves over UpdateDistance from
 * the last snap on the XZ plane, then keeps GiScript.thecounter at zero for three frames.
 */
using UnityEngine;

public class CamFollowGI : MonoBehaviour 
{
	public RenderGIPlane GiScript;
	public Vector2 lastpos;
	public float Dist;
	public float UpdateDistance = 50;
	private bool force;
	private int cnt = 0;
	
	private void Awake()
	{
		UpdateCamPos();
	}
	// Update is called once per frame
	void Update () 
	{
		Dist = Vector2.Distance(lastpos, new Vector2(GiScript.Player.position.x, GiScript.Player.position.z));
		if(Dist>UpdateDistance)
		{
			UpdateCamPos();
		}
		if(force)
		{
			if(GiScript.thecounter>0)
			{
				GiScript.thecounter = 0;
			}
			cnt++;
			// After three frames of zeroing, force clears until the next snap.
			if(cnt>2)
			{
				force = false;
				cnt = 0;
			}
		}
	}
	private void UpdateCamPos()
	{
		GiScript.thecounter = 0;
		transform.position = GiScript.Player.position + (Vector3.up*100);
		Debug.Log("Cam pos Updated");
		lastpos = new Vector2(GiScript.Player.position.x, GiScript.Player.position.z);
		force = true;
	}
}
