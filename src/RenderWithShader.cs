using UnityEngine;

[ExecuteInEditMode]
public class RenderWithShader : MonoBehaviour {
	public Shader shader;
	// Use this for initialization
	void Awake () {
		// Cameras with this component draw every object with a shader whose RenderType tag
		// matches; objects whose type has no match are skipped.
		GetComponent<Camera>().SetReplacementShader (shader, "RenderType");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
