/*
 * Drives this object's orthographic camera through three passes in rotation: colour into RendTex,
 * normals of Occluders into RendTexNorm, and positions of DiffuseDepth into RendTexPos. RTCount,
 * advanced in OnPostRender, picks which pass Update configures next. Update also publishes the
 * textures and many tuning values as shader globals, fades sky occlusion toward ChangeOCTo, and
 * can build a cubemap from the skybox faces. In play mode, thecounter and FrameSave throttle how
 * often the camera renders.
 */
using UnityEngine;
[ExecuteInEditMode]
public class RenderGIPlane : MonoBehaviour {

	public float Wetness;
	public float ChangeOCTo=.35f;
	public bool OCHotKey;
	private float LastOc;
	private int lastframesave;
	public int startcount=0;
	public bool UseStaticTextures;
	public Cubemap EnvironmentMap;
	public Cubemap generated;
	public LayerMask Occluders;
	public LayerMask DiffuseDepth;
	public LayerMask original;
	public Transform DirectionalLight;
 	public Transform Player;
 	public Material Sky;
 	public float GIMult;
 	public bool UseRenderTexture;
 	public Shader ColorShader;
 	public Shader NormShader;
 	public Shader PosShader;
 	
 	public RenderTexture RendTex;
 	public RenderTexture RendTexNorm;
 	public RenderTexture RendTexPos;
 	
 	public bool TestTexture;
 	private int CurrentRes;
 	public bool SetResolution;
 	private Texture2D Ref;
 	
 	public Texture2D RendTexStatic;
 	public Texture2D RendTexNormStatic;
 	public Texture2D RendTexPosStatic;
 	
 	int RTCount;
 	
 	public float LodStart=2.0f;
 	public float MaxLod=9;
 	public float OCGridSize=.2f;
 	
 	private Vector3 CamCorner;
	private Material lastsky;
 	public int FrameSave=100;
 	public bool generatrmap;
 	
 	public int CubeMapBlurMult=2;
 	//Probe Setup--
 	public int resolution=512;
 	public float Height=60;
 	public float RayLength=2;
 	
 	public int OCSoftness=5;
 	public float FadeSpeed=.5f;
 	
 	public float OCStrength=1f;
 	public float OCAmount=.6f;
 	public float OCRange=8f;
 	public Color Skycolor=Color.blue;
 	public Color SkycolorHor=Color.blue;
 	public float SkyIntensity=1;
 	public float SpecMult=1;
 	public int DiffuseBlur=4;
	public int thecounter;
 	public bool Assign;
	
	/// <summary>
	/// In play mode FrameSave is zeroed so the first frames render often, and Update restores it
	/// once startcount passes 80. The textures are created here so the globals set in Update point
	/// at existing textures.
	/// </summary>
	void Awake(){
		if(Application.isPlaying){
			lastframesave=FrameSave;
			FrameSave=0;
		}
		CurrentRes=resolution;
 		CreateRenderTextures();
		thecounter=0;
		startcount=0;
	}
	
	void Start(){
		LastOc=ChangeOCTo;
		
	}
	
	void Update () {
		if(Sky){
			Sky.SetColor("_TopColor",Skycolor);
			Sky.SetColor("_HorizonColor",SkycolorHor);
		}
		
		Shader.SetGlobalColor("Skycolor",Skycolor);
		Shader.SetGlobalColor("SkycolorHor",SkycolorHor);
		Shader.SetGlobalFloat("txres",resolution);
		Shader.SetGlobalFloat("maxlod",MaxLod);
		Shader.SetGlobalFloat("Wet",Wetness);
		if(OCHotKey){
			if(Input.GetKeyUp(KeyCode.O)){
				if(ChangeOCTo==LastOc){
				}
			}
		}
		//Set Occlusion
		if(OCAmount != ChangeOCTo){
			if(OCAmount<ChangeOCTo+.01f){
				OCAmount+= Time.deltaTime*FadeSpeed;
			}
			if(OCAmount>ChangeOCTo-.01f){
				OCAmount-= Time.deltaTime*FadeSpeed;
			}
		}
		Shader.SetGlobalFloat("SkyOC",OCAmount);
		Shader.SetGlobalTexture("NormRend",RendTexNorm);
		Shader.SetGlobalTexture("OrthRend",RendTex);
		Shader.SetGlobalFloat("lodstart",LodStart);
		// thecounter drops by one each frame. The camera is enabled on the frame it reaches -4 and
		// the counter is reset to FrameSave; in play mode the camera is disabled on every other
		// frame. It therefore renders once every FrameSave+4 frames, such as every 104 frames at
		// 100 or every 4 during startup. In edit mode nothing here disables it.
		thecounter--;
		if(startcount>80){
			FrameSave=lastframesave;	
		}
		if(Application.isPlaying){
			startcount++;	
		}
		if(thecounter==1){
			
		}
		if(thecounter<=-4){
			GetComponent<Camera>().enabled=true;
			thecounter=FrameSave;
		}
		else
			{
			if(Application.isPlaying){
			GetComponent<Camera>().enabled=false;
		}	
		}
	// In edit mode startcount stays 0, so this block runs every frame.
	if(thecounter<=0 || startcount <10){
		 
		// Needs RenderSettings.skybox to hold six readable, square face textures of equal size.
		// The cubemap takes its size from the front face and replaces any cubemap generated
		// earlier.
		if(generatrmap){
			Texture2D Front= RenderSettings.skybox.GetTexture("_FrontTex") as Texture2D;
			Texture2D Right= RenderSettings.skybox.GetTexture("_RightTex") as Texture2D;
			Texture2D Left= RenderSettings.skybox.GetTexture("_LeftTex") as Texture2D;
			Texture2D Back= RenderSettings.skybox.GetTexture("_BackTex") as Texture2D;
			Texture2D Up= RenderSettings.skybox.GetTexture("_UpTex") as Texture2D;
			Texture2D Down= RenderSettings.skybox.GetTexture("_DownTex") as Texture2D;
			Color[] FrontCol= Front.GetPixels();
			Color[] RightCol= Right.GetPixels();
			Color[] LeftCol= Left.GetPixels();
			Color[] BackCol= Back.GetPixels();
			Color[] UpCol=Up.GetPixels();
			Color[] DownCol=Down.GetPixels();
			if(generated) DestroyImmediate(generated);
			generated = new Cubemap(Front.height,TextureFormat.ARGB32,true);
			generated.SetPixels(RightCol,CubemapFace.PositiveX);
			generated.SetPixels(LeftCol,CubemapFace.NegativeX);
			generated.SetPixels(UpCol,CubemapFace.PositiveY);
			generated.SetPixels(DownCol,CubemapFace.NegativeY);
			generated.SetPixels(FrontCol,CubemapFace.PositiveZ);
			generated.SetPixels(BackCol,CubemapFace.NegativeZ);
			generated.Apply();
			EnvironmentMap=generated;
			  
			generatrmap=false;
		
				
			}
		// A new resolution takes effect only here, where all three render textures are rebuilt at
		// the new size.
		if(SetResolution){
			CurrentRes=resolution;
 			CreateRenderTextures();
 			SetResolution=false;
			}
		
		// CamCorner lies one orthographic size back on x and z, and two sizes down on y, from the
		// camera.
		CamCorner= transform.position;
		CamCorner.x-=GetComponent<Camera>().orthographicSize;
		CamCorner.y-=GetComponent<Camera>().orthographicSize*2;
		CamCorner.z-=GetComponent<Camera>().orthographicSize;
		Debug.DrawLine(transform.position,CamCorner);
		if(Player && RTCount<0){
		}

		float GridSize= GetComponent<Camera>().orthographicSize/CurrentRes;
		Vector3 Snap= transform.position;

		Snap.x=(Mathf.Round(transform.position.x/GridSize))*GridSize;
		Snap.y=(Mathf.Round(transform.position.y/GridSize))*GridSize;
		Snap.z=(Mathf.Round(transform.position.z/GridSize))*GridSize;
		// Pass 0 renders the original layers in colour over black and publishes the probe frame.
		// Pass 1 renders Occluders with NormShader over white. Pass 2 renders DiffuseDepth with
		// PosShader and keeps pass 1's white background.
		if(RTCount==0){
			Shader.SetGlobalVector("ProbPos",transform.position);
			Shader.SetGlobalVector("OCProbPos",transform.position);
			Shader.SetGlobalVector("CamCornPos",CamCorner);
			Shader.SetGlobalVector("ProbRight",transform.right);
			Shader.SetGlobalVector("ProbUp",transform.up);
			Shader.SetGlobalVector("ProbFor",transform.forward);
			Shader.SetGlobalFloat("CamHeight",Height);
			GetComponent<Camera>().backgroundColor= Color.black;
			GetComponent<Camera>().cullingMask=original;
			GetComponent<Camera>().SetReplacementShader(ColorShader,"RenderType");
			
			if(UseRenderTexture){
				GetComponent<Camera>().targetTexture=RendTex;
				}
			else{
				GetComponent<Camera>().targetTexture=null;
				}
			}
		if(RTCount==1){
			GetComponent<Camera>().backgroundColor= Color.white;
			GetComponent<Camera>().cullingMask=Occluders;
			GetComponent<Camera>().SetReplacementShader(NormShader,"RenderType");
			
			if(UseRenderTexture){
				GetComponent<Camera>().targetTexture=RendTexNorm;
				}
			else{
				GetComponent<Camera>().targetTexture=null;
				}
			}
		
		if(RTCount==2){
			GetComponent<Camera>().cullingMask=DiffuseDepth;
			GetComponent<Camera>().SetReplacementShader(PosShader,"RenderType");
			
			if(UseRenderTexture){
				GetComponent<Camera>().targetTexture=RendTexPos;
				}
			else{
				GetComponent<Camera>().targetTexture=null;
				}
			}
		if(RTCount==2){
			}
		// Keeps the viewport a CurrentRes square at the origin, which is the area the ReadPixels
		// calls in OnPostRender read back.
		if(GetComponent<Camera>().pixelRect !=(new Rect(0,0,CurrentRes,CurrentRes))){
			GetComponent<Camera>().pixelRect=new Rect(0,0,CurrentRes,CurrentRes);
		}
		if(!UseRenderTexture){
			GetComponent<Camera>().targetTexture=null;
		}
		// These globals are refreshed only when this block runs, so in play mode shaders keep the
		// last values between renders.
		Shader.SetGlobalFloat("size",GetComponent<Camera>().orthographicSize);
		Shader.SetGlobalFloat("GIMult",GIMult);
		Shader.SetGlobalFloat("SpecBoost",SpecMult);
		Shader.SetGlobalFloat("raylength",RayLength);
		if(EnvironmentMap){
			Shader.SetGlobalTexture("CubeM",EnvironmentMap);
    		}
		Shader.SetGlobalInt("CubeMapBlurMult",CubeMapBlurMult);
		Shader.SetGlobalFloat("DiffuseBlur",DiffuseBlur);
		Shader.SetGlobalFloat("OCGrid",OCGridSize);
		Shader.SetGlobalFloat("OCRange",OCRange);
		Shader.SetGlobalFloat("raylength",RayLength);
		Shader.SetGlobalFloat("SkyIntensity",SkyIntensity);
		Shader.SetGlobalTexture("PosRend",RendTexPos);
		Shader.SetGlobalFloat("size",GetComponent<Camera>().orthographicSize);
		Shader.SetGlobalFloat("GIMult",GIMult);
		Shader.SetGlobalFloat("SpecBoost",SpecMult);
		if(EnvironmentMap){
			Shader.SetGlobalTexture("CubeM",EnvironmentMap);
    		}
		Shader.SetGlobalInt("blur",OCSoftness);
		Shader.SetGlobalFloat("OCStrength",OCStrength);
		Shader.SetGlobalFloat("DiffuseBlur",DiffuseBlur);
		
		Shader.SetGlobalInt("CubeMapBlurMult",CubeMapBlurMult);
	}
	}
	/// <summary>
	/// Runs after each camera render. When not rendering into render textures, it copies the screen
	/// area of the pass just rendered into a new Texture2D for that pass, destroying the previous
	/// copy. RTCount then cycles 0, 1, 2, 0, so each render does the next pass and a full set takes
	/// three renders.
	/// </summary>
	void OnPostRender(){
		if(thecounter <=0 || startcount <10 || Application.isPlaying){
		if(!UseRenderTexture){
                
				if(RTCount==0){
		if(RendTexStatic) DestroyImmediate(RendTexStatic);
		RendTexStatic= new Texture2D(CurrentRes,CurrentRes);
		RendTexStatic.ReadPixels(new Rect(0,0,CurrentRes,CurrentRes),0,0);
		RendTexStatic.Apply();
				}
				if(RTCount==1){
		if(RendTexNormStatic) DestroyImmediate(RendTexNormStatic);
		RendTexNormStatic= new Texture2D(CurrentRes,CurrentRes);
		RendTexNormStatic.ReadPixels(new Rect(0,0,CurrentRes,CurrentRes),0,0);
		RendTexNormStatic.Apply();
				}
				if(RTCount==2){
		if(RendTexPosStatic) DestroyImmediate(RendTexPosStatic);
		RendTexPosStatic= new Texture2D(CurrentRes,CurrentRes);
		RendTexPosStatic.ReadPixels(new Rect(0,0,CurrentRes,CurrentRes),0,0);
		RendTexPosStatic.Apply();
				}
			}
		RTCount++;
		
		if(RTCount>2){
			RTCount=0;
			}
		}
	}

	/// <summary>
	/// Destroys any existing textures, then creates three float-format render textures of
	/// CurrentRes square with mipmaps, trilinear filtering and repeat wrapping.
	/// </summary>
	void CreateRenderTextures(){
		if(RendTex){
			DestroyImmediate(RendTex);
		}
		if(RendTex){
			DestroyImmediate(RendTex);
		}
		if(RendTexNorm){
			DestroyImmediate(RendTexNorm);
		}
		if(RendTexPos){
			DestroyImmediate(RendTexPos);
		}
		RendTex= new RenderTexture(CurrentRes,CurrentRes,1,RenderTextureFormat.ARGBFloat,RenderTextureReadWrite.Default);
			RendTex.useMipMap=true;
			RendTex.wrapMode=TextureWrapMode.Repeat;
			 RendTex.filterMode=FilterMode.Trilinear;
		RendTexNorm= new RenderTexture(CurrentRes,CurrentRes,1,RenderTextureFormat.ARGBFloat,RenderTextureReadWrite.Default);
			RendTexNorm.useMipMap=true;
			RendTexNorm.wrapMode=TextureWrapMode.Repeat;
			 RendTexNorm.filterMode=FilterMode.Trilinear;
			
		RendTexPos= new RenderTexture(CurrentRes,CurrentRes,1,RenderTextureFormat.ARGBFloat,RenderTextureReadWrite.Default);
			RendTexPos.useMipMap=true;
			 RendTexPos.filterMode=FilterMode.Trilinear;
			RendTexPos.wrapMode=TextureWrapMode.Repeat;
		
	}
	// The render textures go with the component.
	void OnDestroy(){
		if(RendTex) DestroyImmediate(RendTex);
		if(RendTexNorm) DestroyImmediate(RendTexNorm);
		if(RendTexPos) DestroyImmediate(RendTexPos);
	}
}
