/*
 * Writes one colour per mesh vertex, with alpha holding the metallic value times 0.49, plus 0.5
 * for team colour. With a Texture, each vertex takes the texel under its UV, shaped by TexMult and
 * DynamicRange, capped at 0.9 and tinted by VertCol. Without one, vertices in the group 2 and
 * group 3 ranges take those colours. It runs at start and whenever UpdateColor is set.
 */
using UnityEngine;

public class VertexColor : MonoBehaviour {

	public Texture2D Texture;

	public Color VertCol;
	public float Metallic1 = 0;
	public bool UseTeamColor;
	public Color VertCol2;
	public float Metallic2 = 0;
	public Vector3 GroupStart2;
	public Vector3 GroupWidth2;

	public Color VertCol3;
	public float Metallic3 = 0;
	public Vector3 GroupStart3;
	public Vector3 GroupWidth3;


	public bool UpdateColor;
	public float DynamicRange = 1f;
	public float TexMult = 1f;
	public bool Skinned;

	



	void Start () {

		ColorVerts();
	}
	
	// Update is called once per frame
	void Update () {
		if(UpdateColor){
			ColorVerts();
		}
	}

	void ColorVerts(){

		UpdateColor = false;

		Mesh mesh = new Mesh();

		if(Skinned){
			// The skinned path edits the shared mesh; MeshFilter.mesh gives this object its own
			// instance.
			mesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
		}else{
			mesh = GetComponent<MeshFilter>().mesh;
		}

		Vector3[] vertices = mesh.vertices;

		Color[] colors = new Color[vertices.Length];

		VertCol.a = Metallic1 * 0.49f;
		if(UseTeamColor==true){
			VertCol.a += 0.5f;
		}
		VertCol2.a = Metallic2 * 0.49f;
		VertCol3.a = Metallic3 * 0.49f;

		for(int i = 0; i < vertices.Length; i++){
			colors[i] = VertCol;
			if(Texture){//texture mode or grouping mode
				int U = 0;
				int V = 0;
				// A UV of 0.5 on a 256-wide texture picks column 128.
				U = Mathf.FloorToInt(mesh.uv[i].x * Texture.width);
				V = Mathf.FloorToInt(mesh.uv[i].y * Texture.height);
				Color col = Texture.GetPixel(U,V);
				col *= TexMult;
				col.r = Mathf.Min(0.9f,Mathf.Pow(col.r,DynamicRange)) * colors[i].r;
				col.g = Mathf.Min(0.9f,Mathf.Pow(col.g,DynamicRange)) * colors[i].g;
				col.b = Mathf.Min(0.9f,Mathf.Pow(col.b,DynamicRange)) * colors[i].b;
				col.a = colors[i].a;
				colors[i] = col;

			}else{
				// Each axis is tested on its own, so one coordinate inside (start - width, start)
				// is enough. Group 3 is checked later and wins overlaps.
				if(vertices[i].z < GroupStart2.z && vertices[i].z > GroupStart2.z - GroupWidth2.z){
					colors[i] = VertCol2;
				}
				if(vertices[i].x < GroupStart2.x && vertices[i].x > GroupStart2.x - GroupWidth2.x){
					colors[i] = VertCol2;
				}
				if(vertices[i].y < GroupStart2.y && vertices[i].y > GroupStart2.y - GroupWidth2.y){
					colors[i] = VertCol2;
				}
				
				if(vertices[i].z < GroupStart3.z && vertices[i].z > GroupStart3.z - GroupWidth3.z){
					colors[i] = VertCol3;
				}
				if(vertices[i].x < GroupStart3.x && vertices[i].x > GroupStart3.x - GroupWidth3.x){
					colors[i] = VertCol3;
				}
				if(vertices[i].y < GroupStart3.y && vertices[i].y > GroupStart3.y - GroupWidth3.y){
					colors[i] = VertCol3;
				}

			}
			 
		
		}
		

		mesh.colors = colors;
	}
}
