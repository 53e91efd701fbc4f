/*
 * Renders through its camera into a Res×Res render texture with the shad replacement shader,
 * published as _WATT, and updates the position and depth globals. On the third Update it disables
 * both the camera and itself, leaving the texture as last rendered.
 */
using UnityEngine;

public class WaterDepthRender : MonoBehaviour {
	
	public RenderTexture texx;
	public Transform WaterObject;
	public Shader shad;
	private int counter;
	public float Depth=2.0f;
	public int Res=2000;
	
void Start () {
		texx= new RenderTexture(Res,Res,1);
		GetComponent<Camera>().targetTexture= texx;
	GetComponent<Camera>().SetReplacementShader(shad,"RenderType");
	Shader.SetGlobalTexture("_WATT",texx);
	
}
	
	void Update () {
		counter++;
	Shader.SetGlobalVector ("ycpos",transform.position);
		Shader.SetGlobalFloat("depthh",Depth);
		
		
	if(counter>2){
		GetComponent<Camera>().enabled=false;
		enabled=false;
	}
	}
}
