/*
 * Projects testob's offset onto this object's forward, right and up axes, and draws a ray from
 * testob back along the forward distance to the plane.
 */
using UnityEngine;
[ExecuteInEditMode]
public class PlanePosTest : MonoBehaviour {

// Use this for initialization
	public Transform testob;
	public float size=5;
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(testob){
		float distance= Vector3.Distance(transform.position,testob.position);
		
		
		float forward = Vector3.Dot(testob.position-transform.position,transform.forward);
		float right = Vector3.Dot(testob.position-transform.position,transform.right);
		float up = Vector3.Dot(testob.position-transform.position,transform.up);
		
		Debug.DrawRay(testob.position,-transform.forward*forward);
		// Maps the in-plane offset into 0..1 across a square of side size; for example, right 2.5
		// with size 5 gives x = 1.
		Vector2 planePos= new Vector2(right/size+.5f,up/size+.5f);
		}
	}
}
