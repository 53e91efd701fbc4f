using UnityEngine;

/// <summary>
/// Hides every child MeshFilter and redraws them as one combined mesh on the Combined transform.
/// </summary>
public class CombineUnitMeshes : MonoBehaviour {
	public Transform Combined;
	public bool Combine;
	public bool CombineOnce;
	MeshFilter[] meshs;
	bool once;
	CombineInstance[] com;
	//for observation
	public Matrix4x4[] obs;
	void Start () {
		if(!Combined){
			Combined=transform;
		}
		// This includes a MeshFilter on this object itself; Combined's own object stays on to
		// draw the result, and its first mesh is combined with the rest.
		meshs=GetComponentsInChildren<MeshFilter>();//the meshes to combine
		for(int i=0;i<meshs.Length;i++){
			if(meshs[i].transform!=Combined) meshs[i].gameObject.SetActive(false);//turn off the meshes
		}
		Transform[] trans=GetComponentsInChildren<Transform>();//the transform inside
		// Meshes are captured once here; children added after Start are never combined.
		com=new CombineInstance[meshs.Length];
		obs=new Matrix4x4[meshs.Length];
		once=true;
		for(int i=0;i<meshs.Length;i++){
			com[i].mesh=meshs[i].mesh;
			com[i].transform=meshs[i].transform.localToWorldMatrix;
			if(meshs[i].transform!=Combined) meshs[i].gameObject.SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Combine rebuilds every frame; CombineOnce rebuilds a single frame and then clears
		// itself.
		if(Combine|CombineOnce){
			CombineOnce=false;
			for(int i=0;i<meshs.Length;i++){
				// Matrices are refreshed so moved children show at their current pose, taken into
				// Combined's space since the result is drawn under Combined's transform.
				com[i].transform=Combined.worldToLocalMatrix*meshs[i].transform.localToWorldMatrix;
			}
			// A fresh Mesh is assigned each rebuild; the one the last rebuild made is destroyed,
			// and the first rebuild leaves the mesh Combined held alone.
			if(!once){
				Destroy(Combined.GetComponent<MeshFilter>().sharedMesh);
			}
			once=false;
			Combined.GetComponent<MeshFilter>().mesh=new Mesh();
			Combined.GetComponent<MeshFilter>().mesh.CombineMeshes(com);
		}
	}
}
