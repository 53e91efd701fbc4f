/*
 * Runs a day clock in which CurrentTime counts seconds up to DayLength and wraps, and CurrentHour
 * maps it onto 0 to 24. Each Update picks a phase from the fraction of the day, lerps sun and sky
 * colors from the Sky* and Sun* fields, pitches the sun and moon, and pushes the results into
 * shader globals, RenderSettings, the Sky material and the RenderGIPlane on GI. Those color fields
 * are read fresh each frame, so other components may rewrite them between frames. Static fields
 * publish the time and colors to other scripts.
 */
using UnityEngine;
[ExecuteInEditMode]
public class DayNightCycle : MonoBehaviour 
{
	public bool ShowTime = true;
	public bool EnableControl = false;

	public Flare SunFlare;

	public bool Sleeping;
	private float lastdayl;
	private float SaveDayLength;
	public float CurrentTime; //in seconds
	public float CurrentHour; //counts to 23
	public static float TheTime;
	private float LastHour;
	public float AmbientMult = 1.5f;
	public Light Sun;
	public float SunIncrement = 0.01f;
	public Light SunRep;
	public Light MoonLight;
	
	public Color SkyMorningTop;
	public Color SkyMorningHor;
	public Color SkyDayTop;
	public Color SkyDayHor;
	public Color SkyNightTop;
	public Color SkyNightHor;
	
	public Color SunMorning;
	public Color SunAfternoon;
	public Color SunNight;
	private float LastTime;
	public float DayLength = 300; //duration of a day in seconds
	public float SleepDayLength = 30; //duration of a day in seconds
	
	public Vector3 SunRotation;
	public Vector3 MoonRotation;
	public Color CurrentSunColor;
	
	public Material Sky;
	public Transform GI;
	
	
	public Color SkyTintMorning;
	public Color SkyTintAfternoon;
	public Texture RainMap;
	
	public Material mat;
	
	public float HighSnow;
	public float LowSnow = 1;
	public float NorthSnow = 1;
	public float SouthSnow;
	public Color SnowTint;
	/// <summary>
	/// Speed relative to a 1440 second day, truncated to an int for display: a DayLength of 300
	/// gives 4, not 4.8.
	/// </summary>
	int TimeMult;
	public static Color CloudColor;
	
	public static float DayScale;
	public static Color CurrentSkyHor;

	public static bool SetTime;
	public static float TimeSet;
	
	
	void Awake () 
	{
		if(SetTime)
		{
			SetTime = false;
			// One hour is added: TimeSet 5 with DayLength 300 gives 6/24*300 = 75 seconds, which
			// reads as hour 6.
			CurrentTime =  ((TimeSet+1)/24)*DayLength;
		}
		
		//adjust snow 
		Shader.SetGlobalFloat("HighSnow", HighSnow);
		Shader.SetGlobalFloat("LowSnow", LowSnow);
		Shader.SetGlobalFloat("NorthSnow", NorthSnow);
		Shader.SetGlobalFloat("SouthSnow", SouthSnow);
		Shader.SetGlobalColor("SnowTint", SnowTint);

		lastdayl = DayLength;
	}
	void Start () 
	{
		if(Application.isPlaying)
		{
			TimeMult = (int)(1440/DayLength);
		}
	}	
	
	void Update () 
	{
		DayScale = 1440/DayLength;
		TheTime = CurrentHour;
		if(EnableControl)
		{
			if(Input.GetKeyUp(KeyCode.T)&&DayLength<1440)
			{
				// T doubles the day length and Y halves it, with TimeMult following against the
				// 1440 s reference day.
				DayLength=DayLength+DayLength;
				TimeMult=(int)(1440/DayLength);
			}
			if(Input.GetKeyUp(KeyCode.Y))
			{
				DayLength = DayLength-(DayLength*0.5f);
				TimeMult=(int)(1440/DayLength);
			}
		}
		
		Color tempSkyTop = new Color(0,0,0);
		Color tempSkyHor = new Color(0,0,0);
		
		if(Application.isPlaying==false)
		{
			Shader.SetGlobalFloat("Wetness", 0);
		}
		
		Shader.SetGlobalFloat("HighSnow", HighSnow);
		Shader.SetGlobalFloat("LowSnow", LowSnow);
		Shader.SetGlobalFloat("NorthSnow", NorthSnow);
		Shader.SetGlobalFloat("SouthSnow", SouthSnow);
		Shader.SetGlobalColor("SnowTint", SnowTint);
		
		if(CurrentHour<20&&CurrentHour>5.3f)
		{
			Shader.SetGlobalVector ("DirectLight", -Sun.transform.forward);
			Shader.SetGlobalVector ("DirectLightCol", Sun.color*Sun.intensity);
		}
		else
		{
			Shader.SetGlobalVector ("DirectLight", -MoonLight.transform.forward);
			Shader.SetGlobalVector ("DirectLightCol", MoonLight.color*MoonLight.intensity);
		}
		if(lastdayl!=DayLength)
		{
			// Rescales so the same fraction of the day is kept: 150 of 300 seconds (noon) becomes
			// 300 of 600 when the length doubles.
			CurrentTime = (CurrentTime/lastdayl)*DayLength;
			lastdayl = DayLength;
		}
		if(Application.isPlaying)
			CurrentTime += Time.deltaTime;
		if(CurrentTime>=DayLength)
		{
			CurrentTime = 0;
			LastHour = 0;
			
		}
		if(CurrentTime<0)
		{
			CurrentTime = DayLength;
		}
		
		// DayPer is 0 at midnight, 1 at noon and 2 at the end of the day, and drives the rotations
		// below.
		float DayPer = (CurrentTime/(DayLength*0.5f));
		
		
		CurrentHour = (CurrentTime/DayLength)*24;
		
		float cT = 0;
		if(CurrentTime<DayLength*0.25f)
		{	
			// cT runs from -1 at midnight through 0 at hour 3 to 1 at hour 6; Color.Lerp clamps
			// it, so colors stay at night until hour 3, while the moon level is capped at 0.5 and
			// sinks to -0.05.
			cT = ((CurrentTime-DayLength*0.125f)*2)/(DayLength*0.25f);
			
			MoonLight.intensity = Mathf.Min(0.5f, ((1 - cT)*0.4f) - 0.05f);
			CurrentSunColor =  Color.Lerp(SunNight, SunMorning, cT);
			tempSkyTop =  Color.Lerp(SkyNightTop, SkyMorningTop, cT);
			tempSkyHor = Color.Lerp(SkyNightHor, SkyMorningHor, cT);
		}
		if(CurrentTime>=DayLength*0.25f && CurrentTime<DayLength*0.5)
		{	
			MoonLight.intensity = 0;
			Sun.intensity = 1;
			SunRep.intensity = 1;
			// This cT reaches 1 at three eighths of the day (hour 9), after which the afternoon
			// colors hold.
			cT = ((CurrentTime-DayLength*0.25f)*4)/(DayLength*0.5f);
			CurrentSunColor =  Color.Lerp(SunMorning, SunAfternoon, cT);
			tempSkyTop =  Color.Lerp(SkyMorningTop, SkyDayTop, cT);
			tempSkyHor = Color.Lerp(SkyMorningHor, SkyDayHor, cT);
		}
		if(CurrentTime>=DayLength*0.5f && CurrentTime<DayLength*0.84f)
		{	
			MoonLight.intensity = 0;
			Sun.intensity = 1;
			SunRep.intensity = 1;
			// Dividing by 0.84 of the day, not the phase length, makes cT reach 1 at 0.71 of the
			// day, about hour 17.
			cT = ((CurrentTime-DayLength*0.5f)*4)/(DayLength*0.84f);
			CurrentSunColor =  Color.Lerp(SunAfternoon, SunMorning, cT);
			tempSkyTop =  Color.Lerp(SkyDayTop, SkyMorningTop, cT);
			tempSkyHor = Color.Lerp(SkyDayHor, SkyMorningHor, cT);
		}
		// This band starts at 0.8 while the previous one runs to 0.84, so from about hour 19.2 to
		// 20.2 both run and this later block wins; here cT reaches 1 near hour 21.4.
		if(CurrentTime>=DayLength*0.8f)
		{	
			cT = ((CurrentTime-DayLength*0.8f)*10)/(DayLength*0.9f);
			MoonLight.intensity = Mathf.Min(0.5f, (cT*0.6f) - 0.05f);
			CurrentSunColor =  Color.Lerp(SunMorning, SunNight, cT);
			tempSkyTop =  Color.Lerp(SkyMorningTop, SkyNightTop, cT);
			tempSkyHor = Color.Lerp(SkyMorningHor, SkyNightHor, cT);
		}
		if(CurrentHour<12)
		{
			// Before noon the pitch rises from -30 at midnight through 15 at hour 6 toward 60;
			// after noon it falls from 55 to 10 at hour 18 and -35 at midnight. At exactly hour 12
			// neither branch runs and the last pitch stays.
			SunRotation.x = ((DayPer*90) - 30);		
		}
		if(CurrentHour>12)
		{
			SunRotation.x = (((DayPer-1)*-90) + 55);		
		}
		SunRotation.y = -90;
		SunRotation.z = 0;

		MoonRotation.y = ((DayPer*180) - 270);
		MoonRotation.x = 50;


		SunRotation.y -= ((DayPer*160) - 270);

		// The sun and moon transforms move only once the hour has changed by more than
		// SunIncrement, so they step instead of turning every frame; SunRep is turned every frame
		// below.
		if(Mathf.Abs((CurrentHour-LastHour))>SunIncrement)
		{	
			LastHour = CurrentHour;
			Sun.transform.localEulerAngles = SunRotation;
			Vector3 Euler = MoonLight.transform.eulerAngles;
			Euler.y = MoonRotation.y;
			MoonLight.transform.eulerAngles=Euler;
		}
		if(SunRep)
		{
			SunRep.transform.localEulerAngles = SunRotation;
		}
		Sun.color = CurrentSunColor;
		SunRep.color = CurrentSunColor;
		RenderSettings.ambientSkyColor = tempSkyTop*AmbientMult;
		RenderSettings.ambientEquatorColor = (tempSkyHor)*AmbientMult;
		RenderSettings.ambientGroundColor = (tempSkyHor*0.5f);
		RenderSettings.fogColor = (tempSkyTop*0.55f) + (tempSkyHor*0.45f);
		
		RenderGIPlane gi = (RenderGIPlane)GI.GetComponent("RenderGIPlane");
		gi.Skycolor = tempSkyTop*AmbientMult;
		gi.SkycolorHor = (tempSkyHor)*AmbientMult;
		
		
		Sky.SetColor("_SunColor",CurrentSunColor*0.6f);

		
        CloudColor = tempSkyHor;
		CurrentSkyHor = (tempSkyHor+tempSkyTop)/2.0f;
		
		CloudColor.r = Mathf.Pow(CloudColor.r, 3);
		CloudColor.g = Mathf.Pow(CloudColor.g, 3);
		CloudColor.b = Mathf.Pow(CloudColor.b, 3);
		CloudColor.a = 1;
		// Intensity climbs 0.1 per degree of pitch and is full from 10 degrees; above 120 it
		// mirrors around 180, so 175 gives 0.5. At exactly 120 neither branch sets it.
		if(SunRotation.x<120)
		{
			Sun.intensity = Mathf.Min(1, SunRotation.x*0.1f);		
			SunRep.intensity = Mathf.Min(1, SunRotation.x*0.1f);
		}
		if(SunRotation.x>120)
		{
			Sun.intensity = Mathf.Min(1, (180-SunRotation.x)*0.1f);		
			SunRep.intensity = Mathf.Min(1, (180-SunRotation.x)*0.1f);
		}
		
		if(Sun.intensity<0.03f)
		{
			SunRep.enabled = false;
			Sun.intensity = Sun.intensity - (Time.deltaTime*0.2f);
			if(Sun.intensity<0.005f)
			{
				Sun.enabled = false;
			}
		}
		else
		{
			Sun.enabled = true;
			SunRep.enabled = true;
		}
		if(MoonLight.intensity<0.05f)
		{
			MoonLight.intensity = MoonLight.intensity - (Time.deltaTime*0.2f);
			if(MoonLight.intensity<0.005f)
			{
				MoonLight.enabled = false;
			}
		}
		else
		{
			MoonLight.enabled = true;
		}

		// Through the night hours the sun light stands in for moonlight: SunRep takes the moon's
		// rotation, and the sun takes the moon's intensity and SunAfternoon scaled down more in
		// red and green than blue.
		if (CurrentHour <= 4||CurrentHour>=19.5f)
		{
			SunRep.transform.localEulerAngles = MoonRotation;
			Sun.intensity = MoonLight.intensity;
			Sun.color = SunAfternoon*(new Color(0.7f,0.7f,0.9f,1));
		}
		
		
		
	}
	void OnGUI()
	{
		float aH = CurrentHour;
		string pm = " AM";
		// From 12 the hour reads PM, and from 13 it counts on from 1.
		if(aH>=12)
		{
			if(aH>=13) aH = aH-12;
			pm = " PM";
		}
		if(ShowTime&&InGameMenu.Cinimatic==false)
		{
			GUI.Label(new Rect(4, 300, 200, 33), "Time: " + (int)aH + pm);
			if(EnableControl)
			{
				GUI.Label(new Rect(4, 330, 200, 33), "Time Scale: " + TimeMult + "X");
			}
		}
	}
}
