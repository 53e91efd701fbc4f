/*
 * Scrolls a water material each frame by adding speed times frame time to two UV offsets and two
 * displacement values, then writes mirrored copies of them into the material. It also sends a
 * scaled depth to every shader. On start it can move the object under the main camera in x and z
 * while keeping its own height.
 */
using UnityEngine;

public class AnimateWater : MonoBehaviour {

	public Material Water;
	public Vector2 Speed;
	public Vector2 Speed2;
	public bool PositionOnCamera = true;
	public float DisplaceSpeed = 1f;
	public float MaxTrans = 0.6f;

	private float displace;
	private float displace2;
	private Vector2 off;
	private Vector2 off2;

	private Vector3 LastCam;

	public float CurrentDepth;

	public LayerMask GroundLayer;

	void Start () {
		Vector3 pos = transform.position;
		Vector3 cam = Camera.main.transform.position;
		LastCam = cam;
		pos.x = cam.x;
		pos.z = cam.z;

		if(PositionOnCamera){
			transform.position = pos;
		}

	}
	
	// Update is called once per frame
	void Update () {

		// Depth is divided by 20, so a depth of 10 sends 0.5 to DepthTest.
		float Diff = CurrentDepth/20f;
		Shader.SetGlobalFloat("DepthTest",Diff);

		off += Speed * Time.deltaTime;
		off2 += Speed2 * Time.deltaTime;
		displace += DisplaceSpeed *0.75f*  Time.deltaTime;
		displace2 += DisplaceSpeed *2 *  Time.deltaTime;
		Water.SetVector("off1",off * 0.5f);
		Water.SetVector("off2",-off * 0.5f);
		Water.SetVector("off3",-off2);
		Water.SetVector("off4",off2);
		Water.SetFloat("xoff",displace);
		Water.SetFloat("xoff2",displace2);
	}


}
