using UnityEngine;

[ExecuteInEditMode]
public class SkyCol : MonoBehaviour {

	public Color SkyTop;
	public Color SkyHor;

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Alpha is forced to 1 every frame so the inspector alpha never reaches the shaders.
		SkyTop.a = 1;
		SkyHor.a = 1;
		Shader.SetGlobalColor("Skycolor",SkyTop);
		Shader.SetGlobalColor("SkycolorHor",SkyHor);

	}


}
