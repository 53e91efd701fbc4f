/*
 * Runs a shadow camera for the sun. Each Update it copies the light's rotation, sits behind a
 * camera anchor, sets global shader keywords and values, and sets up at most one pass for Cam. A
 * close pass renders depth into CloseDepth every UpdateTime seconds, or every Update when Dynamic
 * is set. A far pass renders a wider area into FarDepth every DistantShadowUpdateTime seconds and
 * takes that Update instead of the close pass. The render textures are built on demand and
 * released in OnDestroy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SunLight : MonoBehaviour {
	//SC settings
	public float UpdateTime=5;
	public float DistantShadowUpdateTime=8;
	public float DistantShadowSizeMult=5;
	public float CloseShadowRange=50;
	public float TerrainBias=10;
	public float DistChange=5;
	public bool EnableShadows = true;
	public bool EnableSun = true;
	public bool SoftShadows = true;
	public bool DistantShadows = true;
	public int ShadowSettings = 0;
	public bool Dynamic;
	public LayerMask StaticSetting;
	public LayerMask DynamicSetting;
	public int Res = 1024;
	float counter;
	float dcounter;
	public Light MyLight;
	public Camera Cam;
	public Shader DepthShader;
	public float CloudTile=0.001f;
	public float CloudMoveSpeed=20;
	public float CloudPower=1.8f;
	public float CloudStrength=0.2f;
	public float SoftnessSpread=2;
	public bool NewRenderTex;
	public Material TexTest;
	public GameObject UnityLight;
	public bool DisplayShadowType;
	float fps;


	int SunMode;
	public Texture CloudMap;
	public RenderTexture CloseDepth;
	public RenderTexture FarDepth;



	public float cloudoff;

	void Start () {
		if (Application.isPlaying) {
			NewRenderTex=true;
		}
		LastCam = Camera.main.transform.position;
	}
	// Update is called once per frame
	Vector3 LastCam;
 	void Update () {

		if (MyLight) {

			transform.rotation = MyLight.transform.rotation;
		}
		// The anchor moves only when the main camera gets more than DistChange away. With 5, the
		// shadow camera jumps in steps of just over 5 units instead of following every frame.
		if (Vector3.Distance (LastCam, Camera.main.transform.position) > DistChange) {
			LastCam = Camera.main.transform.position;
		}
		transform.position = LastCam;
		// With the defaults 50 and 5, the camera sits 250 units back along the sun direction, the
		// same as the far pass's orthographic size.
		transform.position -= transform.forward * (CloseShadowRange*DistantShadowSizeMult);
		fps = 1/ Time.unscaledDeltaTime;
		
				if (EnableShadows) {
						Shader.EnableKeyword ("ShadOn");
				} else {
						if (Cam.enabled) {
								Cam.enabled = false;
						}
						Shader.DisableKeyword ("ShadOn");
				}
				if (EnableSun) {
						Shader.EnableKeyword ("SunOn");
				} else {
						if (Cam.enabled) {
								Cam.enabled = false;
						}
						Shader.DisableKeyword ("SunOn");
				}
				if (SoftShadows) {
						Shader.EnableKeyword ("SoftShadOn");
				} else {
						Shader.DisableKeyword ("SoftShadOn");
				}
				if (DistantShadows) {
						Shader.EnableKeyword ("DistShadOn");
				} else {
						Shader.DisableKeyword ("DistShadOn");
				}
		Shader.SetGlobalTexture ("CloudShadows", CloudMap);
		Shader.SetGlobalFloat ("CloudMove", cloudoff);
		Shader.SetGlobalFloat ("CloudTile", CloudTile);
		Shader.SetGlobalFloat ("CloudPower", CloudPower);
		Shader.SetGlobalFloat ("CloudStrength", CloudStrength);
		Shader.SetGlobalFloat ("SoftSpread", SoftnessSpread);
		Shader.SetGlobalFloat ("TerrainBias", TerrainBias);
		
		
		
				if (Application.isPlaying) {
			// CloudMove was already set above, so shaders receive this offset on the next Update.
			cloudoff -= CloudMoveSpeed * DayNightCycle.DayScale * Time.deltaTime;
				}
				if (TexTest) {
						TexTest.mainTexture = Cam.targetTexture;
				}
		
				// This check runs before counter advances. After a static close pass resets
				// counter to 0, Cam stays enabled for that Update and the next, then is switched
				// off.
				if (counter > 0) {
						if (Cam.enabled && !Dynamic) {
								Cam.enabled = false;
						}
				}

				
		
		
		if (!Application.isPlaying) {
			// In edit mode counter gains a full UpdateTime per Update, so a close pass is due
			// every Update. dcounter gains half of DistantShadowUpdateTime, going 4 then 8 from 0,
			// so close and far passes alternate.
			counter+= UpdateTime;
			dcounter+= DistantShadowUpdateTime*0.5f;
				} else {
			counter+= Time.deltaTime;
			dcounter+= Time.deltaTime;
				}
		// closePass stays false once the far pass is due, so the close pass waits and the camera holds
		// one target for the frame.
		bool closePass = false;
		if (DistantShadows) {
			if(dcounter<DistantShadowUpdateTime)
			{
				closePass=true;
			}
		}
		else{closePass=true;}
		
				if (closePass) {
						//update close shadows
						if (counter >= UpdateTime || Dynamic) {//update every UpdateTimes
								Shader.SetGlobalVector ("PlayerPos", Camera.main.transform.position);
								counter = 0;
								Cam.orthographicSize = CloseShadowRange;
								Cam.targetTexture = CloseDepth;
								if (EnableShadows) {
										Cam.enabled = true;
								}
								if (Dynamic) {
										Cam.cullingMask = DynamicSetting;

								} else {
										Cam.cullingMask = StaticSetting;
				}
						}

			

				}

				// FarOn is on only after an Update that sets up a far pass.
				Shader.DisableKeyword ("FarOn");

		if (dcounter >= DistantShadowUpdateTime && DistantShadows) {
						Shader.SetGlobalTexture ("SunFarDepth", FarDepth);
						Shader.SetGlobalFloat ("DistantShadowSizeMult", DistantShadowSizeMult);
						Shader.SetGlobalVector ("SunFarDirection", transform.forward);
						Shader.SetGlobalVector ("SunFarPos", transform.position);
						Shader.SetGlobalVector ("SunFarRight", transform.right);
						Shader.SetGlobalVector ("SunFarUp", transform.up);
						Shader.EnableKeyword ("FarOn");
						Cam.enabled = true;
						Cam.orthographicSize = CloseShadowRange*DistantShadowSizeMult;
						Cam.targetTexture = FarDepth;

						dcounter = 0;
				}
		if(MyLight)
		{
						Cam.GetComponent<Camera>().SetReplacementShader (DepthShader, "RenderType");
						// Start sets NewRenderTex in play mode, so the textures are rebuilt once
						// on entering play. The previous pair is destroyed first.
						if (!Cam.targetTexture || NewRenderTex) {//if using a texture, set up texture
								if (CloseDepth) {
										DestroyImmediate (CloseDepth);
								}
								if (FarDepth) {
										DestroyImmediate (FarDepth);
								}
								counter = UpdateTime;
								// A close pass becomes due on the next Update. In play mode a far
								// pass follows about 0.4 seconds later: with 8, dcounter starts at
								// 7.6.
								dcounter = DistantShadowUpdateTime-0.4f;
								CloseDepth = new RenderTexture (Res, Res, 1, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Default);
								CloseDepth.useMipMap = true;
								CloseDepth.filterMode = FilterMode.Point;
			
								FarDepth = new RenderTexture (Res, Res, 1, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Default);
								FarDepth.useMipMap = true;
								FarDepth.filterMode = FilterMode.Point;
								Cam.targetTexture = CloseDepth;
								NewRenderTex = false;
						}
			
						// counter is 0 here only when a close pass reset it in this Update,
						// because it was advanced earlier. The sun basis therefore goes out
						// together with each close render.
						if (counter <= 0)//once per update pass the lights shadow properties for use in the shadows to the shader
			{
								Shader.SetGlobalVector ("SunDirection", transform.forward);
								Shader.SetGlobalVector ("SunPos", transform.position);
								Shader.SetGlobalVector ("SunRight", transform.right);
								Shader.SetGlobalVector ("SunUp", transform.up);
						}
						Shader.SetGlobalFloat ("SunBrightness", MyLight.intensity);
						Shader.SetGlobalFloat ("SunCamSize", CloseShadowRange);
						Shader.SetGlobalInt ("SunRes", Res);
						Shader.SetGlobalColor ("SunColor", MyLight.color);
						Shader.SetGlobalTexture ("SunDepth", CloseDepth);			
		}
	}
	private void OnGUI() {
		GUI.Label (new Rect (0, 60, 200, 30), "FPS: "+(int)fps);
	}
	// The depth textures go with the component.
	void OnDestroy() {
		if (CloseDepth) DestroyImmediate (CloseDepth);
		if (FarDepth) DestroyImmediate (FarDepth);
	}
}
