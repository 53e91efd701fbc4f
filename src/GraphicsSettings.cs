/*
 * Reads graphics levels from saved PlayerPrefs or, when OverRideLoaded is set, from the inspector
 * fields, stores them in static fields, and applies terrain, shadow and anisotropic presets once
 * in Awake through SetGraphics. Character and animation levels become multipliers through
 * ConvertToDecimal, while terrain, shadow and post levels select fixed presets. A level outside 1
 * to 5 matches no preset and leaves those settings as they were.
 */
using UnityEngine;



public class GraphicsSettings : MonoBehaviour {
	public bool OverRideLoaded;
	static public float animationResolution=1;
	static public float CharacterLOD=1;
	public Terrain terrain;
	public static int TerrainQuality;
	public int terrainQuality=4;
	public int shadowQual=4;
	public static int ShadowQual=4;
	public int postQuality;
	public static int PostQuality;
	public float AnimationResolution=1;
	public float characterLOD=4;
	
	
	/// <summary>
	/// If no "TQ" or "Post" key is saved, the current static value is kept as the default.
	/// TerrainQuality starts at 0, so on a fresh install no terrain preset applies until a level is
	/// saved. Missing "CA" and "CD" default to 4, which converts to a multiplier of 1.
	/// </summary>
	void Awake () {
		if(!OverRideLoaded){
			float AR= PlayerPrefs.GetInt("CA",4);
			float CL= PlayerPrefs.GetInt("CD",4);
			AnimationResolution=ConvertToDecimal(AR);
			animationResolution=AnimationResolution;
			CL= PlayerPrefs.GetInt("CD",4);
			CharacterLOD=ConvertToDecimal(CL);
			TerrainQuality= PlayerPrefs.GetInt("TQ",TerrainQuality);
			PostQuality= PlayerPrefs.GetInt("Post",PostQuality);
			ShadowQual=     PlayerPrefs.GetInt("Shad",ShadowQual);
		}	
		else{
			// On this path the inspector values go straight to the statics and only characterLOD
			// is converted, so its default of 4 gives CharacterLOD 1, while AnimationResolution is
			// copied unconverted.
			animationResolution=AnimationResolution;
			CharacterLOD=ConvertToDecimal(characterLOD);
			TerrainQuality=terrainQuality;
			ShadowQual=shadowQual;
			PostQuality=postQuality;
		}	
		SetGraphics();
		
		
	}
	
	void Update () {
	
	}
	
	/// <summary>
	/// Maps levels 1 to 5 to multipliers 0.3, 0.6, 0.8, 1 and 1.5. Any other input, such as 0 or
	/// 2.5, comes back unchanged.
	/// </summary>
	public float ConvertToDecimal(float inp){
		
		float level=inp;
		if(level==1){inp=.3f;}
		if(level==2){inp=.6f;}
		if(level==3){inp=.8f;}
		if(level==4){inp=1;}
		if(level==5){inp=1.5f;}
		return inp;
	}
	
	
	/// <summary>
	/// Needs terrain assigned whenever TerrainQuality is 1 to 5. Higher levels lower the heightmap
	/// pixel error and push billboard and detail distances out; for example, level 3 uses error 16,
	/// billboards at 60 and details at 50.
	/// </summary>
	void SetGraphics(){
		//terrain quality
		if(TerrainQuality==1){
			terrain.heightmapPixelError=30;
			terrain.treeBillboardDistance=10;
			terrain.detailObjectDistance=0;
		}
		if(TerrainQuality==2){
			terrain.heightmapPixelError=20;
			terrain.treeBillboardDistance=30;
			terrain.detailObjectDistance=10;
		}
		if(TerrainQuality==3){
			terrain.heightmapPixelError=16;
			terrain.treeBillboardDistance=60;
			terrain.detailObjectDistance=50;
		}
		if(TerrainQuality==4){
			terrain.heightmapPixelError=10;
			terrain.treeBillboardDistance=100;
			terrain.detailObjectDistance=100;
		}
		if(TerrainQuality==5){
			terrain.heightmapPixelError=4;
			terrain.treeBillboardDistance=200;
			terrain.detailObjectDistance=150;
		}
			//====SHADOWS qual
		 if(ShadowQual==1){
			QualitySettings.shadows=UnityEngine.ShadowQuality.Disable;
				
		}
		if(ShadowQual==2){
			QualitySettings.shadows=ShadowQuality.All;
			QualitySettings.shadowDistance=60;
			QualitySettings.shadowCascades=1;
			QualitySettings.shadowResolution=ShadowResolution.Low;
				
		}
		if(ShadowQual==3){
			QualitySettings.shadows=ShadowQuality.All;
			QualitySettings.shadowDistance=100;
			QualitySettings.shadowCascades=1;
			QualitySettings.shadowResolution=ShadowResolution.High;
				
		}
		if(ShadowQual==4){
			QualitySettings.shadows=ShadowQuality.All;
			QualitySettings.shadowDistance=200;
			QualitySettings.shadowCascades=2;
			QualitySettings.shadowResolution=ShadowResolution.VeryHigh;
				
		}
		if(ShadowQual==5){
			QualitySettings.shadows=ShadowQuality.All;
			QualitySettings.shadowDistance=200;
			QualitySettings.shadowCascades=2;
			QualitySettings.shadowResolution=ShadowResolution.VeryHigh;
	
		}
			//====Texture ANiso
		if(PostQuality==1){
			QualitySettings.anisotropicFiltering=AnisotropicFiltering.Disable;
				
		}
		if(PostQuality==2){
			QualitySettings.anisotropicFiltering=AnisotropicFiltering.Disable;
		}
		if(PostQuality==3){
			QualitySettings.anisotropicFiltering=AnisotropicFiltering.ForceEnable;
		}
		if(PostQuality==4){
			QualitySettings.anisotropicFiltering=AnisotropicFiltering.ForceEnable;
		}
		if(PostQuality==5){
			QualitySettings.anisotropicFiltering=AnisotropicFiltering.ForceEnable;
		}
		
	}
}
