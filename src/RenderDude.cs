using UnityEngine;

/// <summary>
/// Renders cam into a square texture and shows it through mat.
/// </summary>
public class RenderDude : MonoBehaviour {
	public Camera cam;
	public RenderTexture tex;
	public Material mat;
	public int Res=128;
	// Use this for initialization
	void Start () {
		// Res by Res with a 24 bit depth buffer; Res must be positive.
		tex=new RenderTexture(Res,Res,24);
		tex.useMipMap=true;
		cam.targetTexture=tex;
		mat.mainTexture=tex;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
