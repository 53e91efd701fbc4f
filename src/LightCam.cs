/*
 * On the first Update after Start (edit mode included), builds Res×Res HDR point-filtered render
 * textures and points MyCam, with the RenderWith replacement shader, at RendTex. Every frame it
 * then publishes that texture, the camera's position, axes and orthographic size, and the sky
 * colour as shader globals. Setting CreateTextures again rebuilds both textures at the current
 * Res, destroying the old ones first.
 */
using UnityEngine;
[ExecuteInEditMode]
public class LightCam : MonoBehaviour {
	public Camera MyCam;
	public RenderTexture RendTex;
	public RenderTexture PosTex;
	public bool CreateTextures;
	public Color SkyColor;
	public int Res=512;
	public Shader RenderWith;
		// Use this for initialization
		void Start () {
		CreateTextures=true;	
	}
	
	// Update is called once per frame
	void Update () {
	
	
	
		if(CreateTextures){
			MyCam.SetReplacementShader(RenderWith,"RenderType");
			if(RendTex) DestroyImmediate(RendTex);
			if(PosTex) DestroyImmediate(PosTex);
			RendTex= new RenderTexture(Res,Res,1,RenderTextureFormat.DefaultHDR,RenderTextureReadWrite.Default);
			PosTex= new RenderTexture(Res,Res,1,RenderTextureFormat.DefaultHDR,RenderTextureReadWrite.Default);
			RendTex.useMipMap=false;
			PosTex.useMipMap=false;
				PosTex.filterMode=FilterMode.Point;
				RendTex.filterMode=FilterMode.Point;
			MyCam.targetTexture=RendTex;
			
			CreateTextures=false;
		}
		Debug.Log (transform.forward);
		Shader.SetGlobalTexture("Lightstex",RendTex);
		Shader.SetGlobalVector("lcampos",transform.position);
		Shader.SetGlobalVector("lcamright",transform.right);
		Shader.SetGlobalVector("lcamup",transform.up);
		Shader.SetGlobalFloat("lcsize",MyCam.orthographicSize);
		Shader.SetGlobalColor("SkyColor",SkyColor);
		// This is the world size of one texel; for example, an orthographic size of 10 at Res 512
		// gives about 0.0195.
		float GS= MyCam.orthographicSize/Res;
		Shader.SetGlobalFloat("GridSize",GS);
		
	}
	// The textures go with the component.
	void OnDestroy(){
		if(RendTex) DestroyImmediate(RendTex);
		if(PosTex) DestroyImmediate(PosTex);
	}
}
