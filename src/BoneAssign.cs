using UnityEngine;

/// <summary>
/// Each frame of animation, every saved vertex is moved by the world offset between ModelTarg and
/// this transform, taken into this transform's space. The rend mesh must keep the vertex count it
/// had in Awake.
/// </summary>
public class BoneAssign : MonoBehaviour {


	public MeshFilter rend;
	public MeshFilter target;

	public Transform ModelTarg;

	private GameObject newtrans;
	private Mesh made;
	public Vector3 [] Vpossave;

	public Animation anim;

	private void Awake()
	{
		Mesh meshCopy = Object.Instantiate(rend.sharedMesh);
		Vpossave = meshCopy.vertices;
		Destroy(meshCopy);
		newtrans = new GameObject("NEWTRANS");
		newtrans.transform.position = transform.position;
		newtrans.transform.rotation = transform.rotation;
		newtrans.transform.parent = transform.parent;
	}

	private void OnDestroy()
	{
		Destroy(newtrans);
	}

	/// <summary>
	/// This runs in LateUpdate so that ModelTarg already holds this frame's animated pose.
	/// </summary>
	private void LateUpdate()
	{
		if(anim.isPlaying)
		{
			newtrans.transform.position = ModelTarg.position;
			newtrans.transform.rotation = ModelTarg.rotation;

			Vector3 vdiff = newtrans.transform.localPosition - transform.localPosition;


			// A new mesh copy is made every animated frame; the previous frame's copy is destroyed.
			Mesh meshCopy = Object.Instantiate(rend.sharedMesh);

			Vector3[] vertices = meshCopy.vertices;


			for(int n = 0;n < vertices.Length;n++)
			{
				Vector3 p1 = ModelTarg.TransformPoint(Vpossave[n]);
				Vector3 p2 = transform.TransformPoint(Vpossave[n]);
				vertices[n] = Vpossave[n] + transform.InverseTransformVector(p1 - p2);
			}

			meshCopy.vertices = vertices;
			meshCopy.RecalculateBounds ();
			Destroy(made);
			made = meshCopy;
			rend.sharedMesh = meshCopy;
		
		}
	
	}
}
