using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class Flipnorm : MonoBehaviour {

	// Use this for initialization
	public bool FlipNormals;
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		// Inspector toggle that runs once and then clears itself.
		if(FlipNormals){
			FlipNorms();	
			FlipNormals=false;
		}
	}
	void FlipNorms(){
		
		 
		
		Mesh M = (transform.GetComponent("MeshFilter") as MeshFilter).mesh;
        var map = M.uv;
        // Mirrors the UVs horizontally, so u becomes 1 - u. The normals are not changed.
        map = map.Select(o => new Vector2(1 - o.x, o.y)).ToArray();
        M.uv = map;
	}
}
