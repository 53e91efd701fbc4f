/*
 * Schedules the same close and far sun depth passes as SunLight and adds a GI pass. On every fifth
 * Update, Cam renders with the scene's own shaders into the GI texture, exposed globally as SunGI,
 * and that Update skips both depth passes. Keywords, cloud values, the sun basis and SunPosGI are
 * published as global shader state. CloseDepth, FarDepth and GI are rebuilt together when Cam has
 * no target or NewRenderTex is set, and all three are released in OnDestroy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SunLightGI : MonoBehaviour {
	//SC settings
	public bool UpdateGI;
	int upgi;
	public float GILOD=4;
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
	public RenderTexture GI;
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
		// upgi counts 1 to 5. On the fifth Update it exceeds 4, UpdateGI turns true and upgi
		// restarts, so GI renders every fifth Update. Any value set from outside is overwritten
		// here.
		upgi++;
		if(upgi>4)
		{UpdateGI=true;
			upgi=0;
		}
		else
		{UpdateGI=false;}
		
		
		if (MyLight) {
			
			transform.rotation = MyLight.transform.rotation;
		}
		if (Vector3.Distance (LastCam, Camera.main.transform.position) > DistChange) {
			LastCam = Camera.main.transform.position;
		}
		transform.position = LastCam;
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
		Shader.SetGlobalFloat ("GILOD", GILOD);
		
		Vector3 posgi = Camera.main.transform.position;
		// The live main camera position pushed 250 units (with defaults) along the sun direction,
		// on the opposite side from the shadow camera.
		posgi+=transform.forward*(CloseShadowRange*DistantShadowSizeMult);
		Shader.SetGlobalVector("SunPosGI", posgi);

		if (Application.isPlaying) {
			cloudoff -= CloudMoveSpeed * DayNightCycle.DayScale * Time.deltaTime;
		}
		if (TexTest) {
			TexTest.mainTexture = Cam.targetTexture;
		}
		
		if (counter > 0) {
			// Runs before counter advances, so after a static close pass Cam stays on for that
			// Update and the next. The same check turns Cam off after a GI frame unless Dynamic is
			// set.
			if (Cam.enabled && !Dynamic) {
				Cam.enabled = false;
			}
		}
		
		
		
		if (!Application.isPlaying) {
			counter+= UpdateTime;
			// In edit mode a close pass is due every Update and a far pass every second one, apart
			// from GI frames.
			dcounter+= DistantShadowUpdateTime*0.5f;
		} else {
			counter+= Time.deltaTime;
			dcounter+= Time.deltaTime;
		}
		bool closePass = false;
		if (DistantShadows) {
			if(dcounter<DistantShadowUpdateTime)
			{
				closePass=true;
			}
		}
		else{closePass=true;}
		
		// A GI frame takes Cam for itself. The close pass is skipped here and the far pass by its
		// !UpdateGI test. counter and dcounter keep growing, so both passes run on later frames.
		if(UpdateGI){closePass=false;}
		
		if (UpdateGI) {
			Cam.enabled = true;
			Cam.orthographicSize = CloseShadowRange;
			Cam.targetTexture = GI;
			// Without the replacement shader, Cam renders the scene's own materials into GI, and
			// other frames restore the depth shader. The culling mask stays as the last depth pass
			// left it.
			Cam.GetComponent<Camera>().ResetReplacementShader();
			Shader.SetGlobalTexture("SunGI",GI);
		}
		else{
			Cam.GetComponent<Camera>().SetReplacementShader (DepthShader, "RenderType");
		}
		
		if (closePass) {
			//update close shadows
			if (counter >= UpdateTime || Dynamic) {//update every UpdateTimes
				Shader.SetGlobalVector ("PlayerPos", Camera.main.transform.position);
				
				// FarOn is cleared only when a close pass is set up, so after a far pass it stays
				// on through GI and idle frames.
				Shader.DisableKeyword ("FarOn");
				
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

		if (!UpdateGI && dcounter >= DistantShadowUpdateTime && DistantShadows) {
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
		{if (!Cam.targetTexture || NewRenderTex) {//if using a texture, set up texture
				if (CloseDepth) {
					DestroyImmediate (CloseDepth);
				}
				if (FarDepth) {
					DestroyImmediate (FarDepth);
				}
				if (GI) {
					DestroyImmediate (GI);
				}
				// Rebuilding also points Cam back at CloseDepth, even on a GI frame. All three
				// textures share Res and format.
				counter = UpdateTime;
				// A close pass is due next Update, and in play mode a far pass follows about 0.4
				// seconds later.
				dcounter = DistantShadowUpdateTime-0.4f;
				CloseDepth = new RenderTexture (Res, Res, 1, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Default);
				CloseDepth.useMipMap = true;
				CloseDepth.filterMode = FilterMode.Point;
				
				FarDepth = new RenderTexture (Res, Res, 1, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Default);
				FarDepth.useMipMap = true;
				FarDepth.filterMode = FilterMode.Point;
				
				GI = new RenderTexture (Res, Res, 1, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Default);
				GI.useMipMap = true;
				GI.filterMode = FilterMode.Point;
				
				
				Cam.targetTexture = CloseDepth;
				NewRenderTex = false;
			}
			
			// counter is 0 only right after this Update's close pass, so the sun basis goes out
			// with each close render.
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
	// The depth and GI textures go with the component.
	void OnDestroy() {
		if (CloseDepth) DestroyImmediate (CloseDepth);
		if (FarDepth) DestroyImmediate (FarDepth);
		if (GI) DestroyImmediate (GI);
	}
}
