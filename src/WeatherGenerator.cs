using UnityEngine;

/// <summary>
/// Drives DayNightCycle colours, rain particles, rain sound and GI wetness from an hourly schedule
/// of indices into Weathers.
/// </summary>
public class WeatherGenerator : MonoBehaviour 
{
	public DayNightCycle DayNight;
	public RenderGIPlane GI;
	public int CurrentWeather;
	public static int StaticWeather;
	public static bool GenerateRandom = true; 
	private int LastWeather;
	
	
	public WeatherColor[] Weathers;
	public WeatherColor LastWeatherCol;
	public WeatherColor CurrentWeatherCol;
	
	public float TransitionTime = 4;
	
	public Transform RainPrefab;
	public ParticleSystem RainPart;
	public AudioSource RainSound;
	public int MaxRain = 20000;
	public int CurrentRain;
	
	public int[] Scheduale;
	public bool RandomWeather;
	
	
	private bool GenWeather;
	
	[System.Serializable]
	public class WeatherColor
	{
		public string WeatherName;
		public string WeatherName2;
		public Color DaySkyTop;
		public Color DaySkyHor;
		public Color MornSkyTop;
		public Color MornSkyHor;
		public Color NightSkyTop;
		public Color NightSkyHor;
		public Color DaySunColor;
		public Color MornSunColor;
		public Color NightSunColor;
		public System.Collections.Generic.List<int> Connections;
		public int RainAmount;
		public int AmountToday;
		public int Common;
	}
	
	void Awake()
	{
		//This goes through the weather types and passes through it's connections and their connections to set up the weather system complete with chances of weighted weather
		for(int i = 0; i<Weathers.Length;i++)
		{
			// Back-links each connection Common times and then adds the entry itself Common+1
			// times. More repeats make a random pick of that weather more likely.
			for(int ii = 0; ii<Weathers[i].Connections.Count;ii++)
			{
				for(int iii = 0; iii<Weathers[i].Common;iii++)
				{
					// Adding to another entry's list while this loop reads its own list can
					// lengthen a list that is still to be read.
					if(i!=Weathers[i].Connections[ii])
					Weathers[Weathers[i].Connections[ii]].Connections.Add(i);
				}
			}
			for(int iv = 0; iv<Weathers[i].Common+1;iv++)
			{
				Weathers[i].Connections.Add(i);
			}
		}
		
		
		// Blend speed scales with day speed. Example: a 300 s day gives 0.67.
		TransitionTime = 200/DayNight.DayLength;
		
		CurrentWeatherCol = Weathers[CurrentWeather];
		
		GenWeather = true;
		
		//random weather system at start of the game
		if(RandomWeather)
		GenerateDayWeather();
	}
	
	
	// Update is called once per frame
	void Update () 
	{
	
		//bypassing the random weather system to allow scripting of weather
		CurrentWeather = Scheduale[(int)DayNight.CurrentHour];
		
		// Testing if weather changed so that it starts a transition
		if(LastWeather != CurrentWeather)
			ChangeWeather();
		
		//if changing weather, transition all tweakable variables
		if(DayNight.SkyDayTop != CurrentWeatherCol.DaySkyTop)
		{
			DayNight.SkyDayTop = Color.Lerp(DayNight.SkyDayTop, CurrentWeatherCol.DaySkyTop,Time.deltaTime*TransitionTime); 
			DayNight.SkyDayHor = Color.Lerp(DayNight.SkyDayHor, CurrentWeatherCol.DaySkyHor,Time.deltaTime*TransitionTime); 
			DayNight.SkyMorningTop = Color.Lerp(DayNight.SkyMorningTop, CurrentWeatherCol.MornSkyTop,Time.deltaTime*TransitionTime); 
			DayNight.SkyMorningHor = Color.Lerp(DayNight.SkyMorningHor, CurrentWeatherCol.MornSkyHor,Time.deltaTime*TransitionTime); 
			DayNight.SkyNightTop = Color.Lerp(DayNight.SkyNightTop, CurrentWeatherCol.NightSkyTop,Time.deltaTime*TransitionTime); 
			DayNight.SkyNightHor = Color.Lerp(DayNight.SkyNightHor, CurrentWeatherCol.NightSkyHor,Time.deltaTime*TransitionTime); 
			DayNight.SunAfternoon = Color.Lerp(DayNight.SunAfternoon, CurrentWeatherCol.DaySunColor,Time.deltaTime*TransitionTime); 
			DayNight.SunMorning = Color.Lerp(DayNight.SunMorning, CurrentWeatherCol.MornSunColor,Time.deltaTime*TransitionTime); 
			DayNight.SunNight = Color.Lerp(DayNight.SunNight, CurrentWeatherCol.NightSunColor,Time.deltaTime*TransitionTime);

			// Moves particles and volume toward the target while the particle cap differs from it.
			if(CurrentRain!=RainPart.maxParticles)
			{
				//transitions rain sound and rain at dusk and dawn, sharper during day and night.
				float perc = (float)CurrentRain/(float)MaxRain;
				RainSound.volume = Mathf.Lerp(RainSound.volume, perc , Time.deltaTime*TransitionTime);
				RainPart.maxParticles = (int)Mathf.Lerp(RainPart.maxParticles, CurrentRain , Time.deltaTime*TransitionTime*0.8f);
			}
		}
		//if social weather is not changing, adjust rain - going gate
		else
		{
			//if social weather is HDR, enable prettier wetness (wishful thinking)
			if(RainPart.maxParticles>2000)
			{
				GI.Wetness = Mathf.Lerp(GI.Wetness, 0.7f , TransitionTime*0.01f);
			}
			else
			{
				GI.Wetness = Mathf.Lerp(GI.Wetness, 0 , TransitionTime*0.05f);
			}
			//transition rain up to the amount, or down to it while above 1000 if rain is slowing down
			if(CurrentRain>RainPart.maxParticles || RainPart.maxParticles>1000)
			{
				float perc = (float)CurrentRain/(float)MaxRain;
				RainSound.volume = Mathf.Lerp(RainSound.volume, perc , Time.deltaTime*TransitionTime*0.2f);
				// The lerp factor is based on TransitionTime, so the cap sinks over time and not
				// in one frame.
				RainPart.maxParticles = (int)Mathf.Lerp(RainPart.maxParticles, CurrentRain , Time.deltaTime*TransitionTime);
			}
			//turn off rain fully
			else if(RainPart.maxParticles<=1000)
			{
				RainPart.maxParticles = 0;
				RainPrefab.gameObject.SetActive(false); 
			}
		}
		
		//very important - the day cycles 23-0 and will generate a new weather each midnight. 
		//if you program the weather yourself and you want a new random weather, manually make GenWeather true using debug or scripting
		if(DayNight.CurrentHour>23)
		{
			// Creates one new schedule when the hour passes 23, then waits for the hour to drop
			// back before it can run again.
			if(GenWeather)
			{
				GenerateDayWeather();
				GenWeather = false;
			}
		}
		else
		{
			GenWeather = true;
		}
		if(GenerateWeatherNow)
		{
			GenerateDayWeather();
			GenerateWeatherNow = false;
		}
	}
	
	public bool GenerateWeatherNow;
	
	//test if weather is changing
	private void ChangeWeather()
	{
		LastWeather = CurrentWeather;
		CurrentRain = Weathers[CurrentWeather].RainAmount;
		CurrentWeatherCol = Weathers[CurrentWeather];
		if(Weathers[CurrentWeather].RainAmount>0)
		RainPrefab.gameObject.SetActive(true); 
	}
	public int TodaysDomWeather;
	public int TodaysSecondWeather;

	//begin random weather system
	private void GenerateDayWeather()
	{
		Scheduale = new int[24];
		for(int i = 0; i<Weathers.Length;i++)
		{
			Weathers[i].AmountToday = 0;
		}
		//initialize weather system on new day change - manually do last and first hour starting weather and let the rest be defined by the weather connection lists earlier than get sent here.
		for(int i = 0; i<24;i++)
		{
			Scheduale[i] = StaticWeather;
			if(GenerateRandom)
			{
				if(i>0)
				{
					// Each hour is picked at random from the previous hour's connection list, so
					// repeated entries are more likely to be chosen.
					Scheduale[i] = Weathers[Scheduale[i-1]].Connections[Random.Range(0,Weathers[Scheduale[i-1]].Connections.Count)];
				}
				else
				{
					Scheduale[i] = Random.Range(0,Weathers.Length);
				}
				// Counts hours per weather to work out the day's leading two.
				Weathers[Scheduale[i]].AmountToday++;
			}
			else
			{
				Weathers[StaticWeather].AmountToday++;
			}
		}
		//live code that defines what weather is dominant today and the second most weather that exists on the planet today.;
		int mostweath = 0;
		int nextmostweath = 0;
		for(int i = 0;i<Weathers.Length;i++)
		{
			// The strict greater-than lets the lowest index win ties. If only one weather occurs,
			// the second one keeps its previous value.
			if(Weathers[i].AmountToday >mostweath)
			{
				TodaysDomWeather = i;
				mostweath = Weathers[i].AmountToday;
			}
		}
		for(int i = 0;i<Weathers.Length;i++)
		{
			if(Weathers[i].AmountToday >nextmostweath)
			{
				if(i!=TodaysDomWeather)
				{
					TodaysSecondWeather = i;
					nextmostweath = Weathers[i].AmountToday;
				}
			}
		}
		//fully initialize back to manual non-transitioning schedualized weather for one frame.
		CurrentWeather = Scheduale[(int)DayNight.CurrentHour];
		CurrentWeatherCol = Weathers[CurrentWeather];
		// Sets colours at once with no blend, so a fresh schedule does not fade in.
		IntializeW();
	}
	
	private void IntializeW()
	{
		DayNight.SkyDayTop = CurrentWeatherCol.DaySkyTop; 
		DayNight.SkyDayHor = CurrentWeatherCol.DaySkyHor; 
		DayNight.SkyMorningTop = CurrentWeatherCol.MornSkyTop; 
		DayNight.SkyMorningHor = CurrentWeatherCol.MornSkyHor; 
		DayNight.SkyNightTop = CurrentWeatherCol.NightSkyTop; 
		DayNight.SkyNightHor = CurrentWeatherCol.NightSkyHor; 
		DayNight.SunAfternoon = CurrentWeatherCol.DaySunColor; 
		DayNight.SunMorning = CurrentWeatherCol.MornSunColor; 
		DayNight.SunNight = CurrentWeatherCol.NightSunColor; 
		// Only index 2 forces full rain volume.
		if(CurrentWeather==2)
		{
			RainSound.volume = 1;
		}
	}
	void OnGUI()
	{
		if(InGameMenu.Cinimatic==false)
		{
			GUI.Label(new Rect(4, 400, 800, 33), "Todays Weather: Mostly " + Weathers[TodaysDomWeather].WeatherName + " With Some " + Weathers[TodaysSecondWeather].WeatherName2); 
		}
	}
}
