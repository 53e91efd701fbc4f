/*
 * Drives a VR bow. While the other hand's trigger is held, the arrow is shown and the draw clip is
 * scrubbed to match how far the hand has pulled. Releasing the trigger spawns an arrow whose speed
 * scales with the last draw fraction, then plays the shoot clip.
 */
using UnityEngine;

public class BowDraw : MonoBehaviour {

	public GameObject ArrowFly;
	public Animation BowAnim;
	public AnimationClip Draw;
	public AnimationClip Shoot;
	public float DrawAmount;

	public SteamVR_TrackedObject OtherHand;
	public GameObject ArrowShow;
	public float MaxForce= 200;
	public Transform StartDraw;
	public Transform EndDraw;
	public Transform HandLoc;
	float drawdist;
	public bool Drawing;
	bool Fire;
	public float Lastframe = 0.41f;
	void Start () {
		// This is the local z span between the rest point and the full-draw point, used to turn
		// hand position into a fraction.
		drawdist = StartDraw.localPosition.z - EndDraw.localPosition.z;
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 loc = StartDraw.position;
		loc += StartDraw.forward * 0.15f;
		Debug.DrawLine(OtherHand.transform.position,loc);
		float Dist =Vector3.Distance(OtherHand.transform.position,loc);
		bool CanDraw = true;
		if(!Drawing){
			// A draw can only begin within 0.155 of a point 0.15 along StartDraw's forward; once
			// drawing, distance no longer matters.
			if(Dist > 0.155f){
				CanDraw = false;
			}	
		}
		var device = SteamVR_Controller.Input((int)OtherHand.index);

		if(device.GetHairTrigger() && CanDraw){
			Drawing = true;
		}else{
			Drawing = false;
		}


		if(Drawing){
			ArrowShow.SetActive(true);
			Fire = true;

			HandLoc.position = OtherHand.transform.position;
			// With drawdist 0.5 and the hand 0.1 past EndDraw in z, this gives 1 - 0.2 = 0.8, so
			// the clip is held at 0.8 * Lastframe.
			float percdraw = 1f- (HandLoc.localPosition.z - EndDraw.localPosition.z)/drawdist;
			DrawAmount = percdraw;
				
			BowAnim[Draw.name].time = percdraw *  Lastframe;
			// A near-zero speed freezes the clip at the time just set.
			BowAnim[Draw.name].speed = 0.000001f;
			BowAnim.CrossFade(Draw.name,0);
		}else {
			if(Fire){
			GameObject newarrow = Instantiate(ArrowFly, ArrowShow.transform.position,ArrowShow.transform.rotation);
			Rigidbody rb = newarrow.GetComponent<Rigidbody>();
			rb.velocity = newarrow.transform.forward * MaxForce* DrawAmount;
			ArrowShow.SetActive(false);
			// Scaling speed by length / 0.14 makes the shoot clip finish in 0.14 seconds.
			BowAnim[Shoot.name].speed = BowAnim[Shoot.name].length/ 0.14f;
			BowAnim.CrossFade(Shoot.name,0.01f);
			Fire = false;
		}
		}



	}

	
}
