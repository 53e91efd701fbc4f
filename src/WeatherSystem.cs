/*
 * Runs the scene's weather from an hourly table of Vector4 entries. It sets the weather code, a
 * temperature and a cloud value, then blends the sky and sun colors of a DayNightCycle component
 * on the same object, plus the fog end distance, toward the palette of that weather. Rain and snow
 * use pools of inactive instances built in Start. Update turns on a prefix of each pool to match a
 * target count, respawns particles that drift out of range into a box in front of the camera, and
 * moves them down. InitializeStartWeather must run once before Update, because it records the
 * starting colors that every later blend begins from.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Timers;
using UnityEngine.UI;
using System.Diagnostics.Contracts;

public class WeatherSystem : MonoBehaviour
{
	/// <summary>
	/// Last RenderDistance used for fog. It starts at 0, so the first Update with a nonzero
	/// distance always rewrites the fog.
	/// </summary>
	float lastdist;

	/// <summary>
	/// Weather code. The palettes below use 0 for clear, 1 for overcast and 2 for storm. The static
	/// copy is refreshed at the top of each Update.
	/// </summary>
	public int CurrentWeather;
	public static int currentweather;
	/// <summary>
	/// Temperature with a height offset included. It moves toward the hour's table temperature
	/// minus that offset.
	/// </summary>
	public float CurrentTemp;
	float curtmp;
	public float GoalTemp;
	public float FadeTimeHours = 1;
	public float tdiff; //time difference
	int lastweather;

	public Color ClearDayTop;
	public Color ClearDayHor;
	public Color ClearNightTop;
	public Color ClearNightHor;
	public Color ClearDawnTop;
	public Color ClearDawnHor;
	public Color ClearSunDay;
	public Color ClearSunDawn;
	/// <summary>
	/// Multiplier on RenderDistance that gives the fog end distance. With the defaults, 900 *
	/// 0.0016 = 1.44.
	/// </summary>
	public float ClearFogDens = 0.0016f;

	public Color OvercastDayTop;
	public Color OvercastDayHor;
	public Color OvercastNightTop;
	public Color OvercastNightHor;
	public Color OvercastDawnTop;
	public Color OvercastDawnHor;
	public Color OvercastSunDay;
	public Color OvercastSunDawn;
	public float OvercastFogDens = 0.0016f;

	public Color StormDayTop;
	public Color StormDayHor;
	public Color StormNightTop;
	public Color StormNightHor;
	public Color StormDawnTop;
	public Color StormDawnHor;
	public Color StormSunDay;
	public Color StormSunDawn;
	public float StormFogDens = 0.0016f;

	/// <summary>
	/// Start colors and fog for the current blend. A new snapshot is taken only when a blend
	/// finishes or the weather is set up at startup.
	/// </summary>
	Color CurrentSkyDayTop;
	Color CurrentSkyDayHor;
	Color CurrentSkyDawnTop;
	Color CurrentSkyDawnHor; 
	Color CurrentSkyNightTop;
	Color CurrentSkyNightHor;
	Color CurrentSunDay;
	Color CurrentSunDawn;
	float CurrentFogDens;

	/// <summary>
	/// Blend factor, advanced from 0 while change is true and reset to 0 once it reaches 1.
	/// </summary>
	float transition = 0;
	public bool change=false;

	public GameObject RainDrop;
	public GameObject RainGroup;
	public GameObject SnowFlake;
	public GameObject SnowGroup;
	/// <summary>
	/// Target count of active snow instances. LastSnowFlakes is the count that has already been
	/// applied to the pool.
	/// </summary>
	public int CurrentSnowFlakes;
	int LastSnowFlakes;
	public List<Transform> RainDrops;
	public List<Transform> SnowFlakes;
	/// <summary>
	/// Active prefix of SnowFlakes, kept in sync with CurrentSnowFlakes by index range.
	/// </summary>
	public List<Transform> CurSnowFlakes;

	public int MaxSnowFlakes = 60;
	public int MaxSnowGroups = 20;
	/// <summary>
	/// Cap on the DayNightCycle.LowSnow value, derived each frame from the hour's temperature.
	/// </summary>
	public float MaxSnow;

	public List<Transform> CurRainDrops;
	public float RainRange=20;
	public int CurrentRainDrops;
	int LastDrops;
	public Transform Cam;
	public Transform Player;
	int checkdrop;

	public int MaxRainDrops = 60;
	public int MaxRainGroups = 20;
	int totalrain=0;
	float raintimer;
	float snowtimer;
	/// <summary>
	/// Wetness from 0 to 1, sent to shaders as the global "Wetness" every frame.
	/// </summary>
	public float ShaderWetness;

	/// <summary>
	/// Indexed every frame by CurrentSched, so it needs at least CurrentSched + 1 entries. The
	/// hourly lookup below is used only when there are 24 or more. x is the weather code, y the
	/// temperature and z the cloud visibility.
	/// </summary>
	public Vector4[] Scheduale;

	public int CurrentSched;
	float lasttime;
	bool startrain;

	public Slider redndst;

	/// <summary>
	/// Static, so every instance and the fog math share one value, taken from the slider.
	/// </summary>
	public static float RenderDistance = 900;

	public static float CloudVisibility;

	void Start ()
	{
		// Reads the slider, so redndst must be assigned before the first frame.
		changerender(); // change view distance when game starts
		DayNightCycle mydaynight = (DayNightCycle)GetComponent ("DayNightCycle");
		// Sets the baseline hour, so the table's weather is not reloaded until more than an hour
		// has passed.
		lasttime = mydaynight.CurrentHour;
		lastweather = CurrentWeather;
		Cam = Camera.main.transform;
		// Drops are added before groups into the same list. Indices 0 to MaxRainDrops - 1 are
		// single drops, and counts above that turn on groups. The same holds for snow.
		PoolParticles (RainDrop, MaxRainDrops, 0);
		PoolParticles (RainGroup, MaxRainGroups, 0);
		PoolParticles (SnowFlake, MaxSnowFlakes, 1);
		PoolParticles (SnowGroup, MaxSnowGroups, 1);
		// Runs after pooling and sets the palette without a blend.
		InitializeStartWeather ();

	}

	void Update ()
        {
        currentweather = CurrentWeather;

		if (lastdist != RenderDistance) { // change fog encdistance with view distance (render distance)
			// Fog end follows the current weather's density. For example, 900 * 0.0016 gives 1.44.
			// A running blend overwrites this value again in the same frame.
			RenderSettings.fogEndDistance = RenderDistance * (CurrentWeather == 2 ? StormFogDens : CurrentWeather == 1 ? OvercastFogDens : ClearFogDens);
			lastdist = RenderDistance;
		}
		RaycastHit wheretocutrain = new RaycastHit ();
		RaycastHit wheretocutrain2 = new RaycastHit ();

		Vector3 Playerpos = Player.position;
		Vector3 Camrotplat = Cam.forward;
		Camrotplat.y = 0;
		// Camera forward with y zeroed is not normalized, so the probe point lies up to 5 units
		// ahead of the player, and closer when the camera pitches.
		Playerpos = Playerpos + Camrotplat * 5;
		Physics.Raycast (Playerpos, Vector3.up, out wheretocutrain, 200);
		// When both upward rays hit something within 200 units, the spot counts as covered, and
		// respawned particles are hidden.
		Physics.Raycast (Player.position, Vector3.up, out wheretocutrain2, 200);

		Shader.SetGlobalFloat ("Wetness", ShaderWetness);

		// Turns on or off only the indices between the old and new counts. For example, going from
		// 10 to 14 turns on 10 through 13. CurrentSnowFlakes must not exceed the pool size.
		if (CurrentSnowFlakes != LastSnowFlakes) {
			if (CurrentSnowFlakes > LastSnowFlakes) {
				for (int i=LastSnowFlakes; i<CurrentSnowFlakes; i++) {
					SnowFlakes [i].gameObject.SetActive (true);
					CurSnowFlakes.Add (SnowFlakes [i]);
				}
			}
			if (CurrentSnowFlakes < LastSnowFlakes) {
				for (int i=CurrentSnowFlakes; i<LastSnowFlakes; i++) {
					SnowFlakes [i].gameObject.SetActive (false);
					CurSnowFlakes.Remove (SnowFlakes [i]);
				}
			}
			LastSnowFlakes = CurrentSnowFlakes;
		}
		if (CurSnowFlakes.Count > 0) {
			checkdrop++;
			Vector3 obpos = Cam.position;
			// Respawn center sits 1.1 ranges in front of the camera.
			obpos += Cam.forward * RainRange * 1.1f;
			obpos.y += RainRange / 2;
			for (int i = 0; i<CurSnowFlakes.Count; i++) {

				checkdrop = 0;
				float distanceRob = Vector3.Distance (Cam.position, CurSnowFlakes [i].position);
				float reducerendVar = RainRange * 1.3f;
				// Flakes beyond 1.3 * RainRange (26 with the default 20) jump to a random point in
				// a square 2 * 26 wide around the center, 10.4 units above the camera.
				if (distanceRob > reducerendVar) {
					Vector3 eval = obpos;
					eval.y = Cam.position.y + reducerendVar / 2.5f;
					eval.x = eval.x - reducerendVar + Random.value * reducerendVar * 2;
					eval.z = eval.z - reducerendVar + Random.value * reducerendVar * 2;
					CurSnowFlakes [i].position = eval;
					// A flake hidden here stays in the active list and keeps falling, so it is
					// checked again after its next respawn.
					if (wheretocutrain.transform && wheretocutrain2.transform) {
						CurSnowFlakes [i].gameObject.SetActive (false);
					} else if (!CurSnowFlakes [i].gameObject.activeInHierarchy) {
						CurSnowFlakes [i].gameObject.SetActive (true);
					}

				}
				// Snow falls at 8 units per second and rain at 40.
				CurSnowFlakes [i].position += Vector3.down * 8 * Time.deltaTime;

				Vector3 lookrot = Cam.eulerAngles;
				// Flakes copy the camera's rotation every frame. Drops copy it only when they
				// respawn.
				CurSnowFlakes [i].eulerAngles = lookrot;
			}

		}

		if (CurrentRainDrops != LastDrops) {
			if (CurrentRainDrops > LastDrops) {
				for (int i=LastDrops; i<CurrentRainDrops; i++) {
					RainDrops [i].gameObject.SetActive (true);
					CurRainDrops.Add (RainDrops [i]);
				}
			}
			if (CurrentRainDrops < LastDrops) {
				for (int i=CurrentRainDrops; i<LastDrops; i++) {
					RainDrops [i].gameObject.SetActive (false);
					CurRainDrops.Remove (RainDrops [i]);
				}
			}
			LastDrops = CurrentRainDrops;
		}

		if (CurRainDrops.Count > 0) {
			checkdrop++;
			Vector3 obpos = Cam.position;
			obpos += Cam.forward * RainRange;
			obpos.y += RainRange/2;
			for (int i = 0; i<CurRainDrops.Count; i++) {
			
				checkdrop = 0;
				float distanceRob = Vector3.Distance (Cam.position, CurRainDrops [i].position);
				// Drops respawn within RainRange of a center one range ahead, at half a range
				// above the camera.
				if (distanceRob > RainRange) {
					Vector3 eval = obpos;
					eval.y = Cam.position.y + RainRange/2;
					eval.x = eval.x - RainRange + Random.value * RainRange * 2;
					eval.z = eval.z - RainRange + Random.value * RainRange * 2;
					CurRainDrops [i].position = eval;
					if (wheretocutrain.transform && wheretocutrain2.transform) {
						CurRainDrops [i].gameObject.SetActive (false);
					} else if (!CurRainDrops [i].gameObject.activeInHierarchy) {
						CurRainDrops [i].gameObject.SetActive (true);
					}
					Vector3 lookrot = Cam.eulerAngles;
					CurRainDrops [i].eulerAngles = lookrot;
				}
				CurRainDrops [i].position += Vector3.down * 40 * Time.deltaTime;
			}
				
		}

		DayNightCycle mydaynight = (DayNightCycle)GetComponent ("DayNightCycle");
		// Height offset: (y + 40) / 350 * 30. For example, a camera at y = 310 makes it 30 degrees
		// colder.
		float heigth = (((Cam.position.y + 40)/350)*30);
		GoalTemp = Scheduale [CurrentSched].y - heigth;
		float schedtemp = Mathf.Max (0, Scheduale [CurrentSched].y);
		MaxSnow = 1 - (schedtemp / 30);
		// For table temperatures from 0 to 30, the cap is (1 - t/30)^16. At t = 0 it is 1, and at
		// t = 15 it is about 0.000015.
		MaxSnow = Mathf.Pow (MaxSnow, 16);

		if (CurrentTemp != GoalTemp) {
			// Rate scales inversely with day length. The height offset is removed before comparing
			// with the table and added back afterward.
			float ChangeRate = 24/mydaynight.DayLength*10;
			curtmp = CurrentTemp + heigth;
			if (curtmp > Scheduale [CurrentSched].y) {
				curtmp -= Time.deltaTime * ChangeRate;
			}
			if (curtmp < Scheduale [CurrentSched].y) {
				curtmp += Time.deltaTime * ChangeRate;
			}
			CurrentTemp = curtmp-heigth;
		}
		AddSnow ();

		// Recomputed each frame. It is true only in storm weather while no blend is running or a
		// blend is past 0.9.
		startrain = false;
		// These equal the pool sizes, so the counts never index past a pool.
		int rainamount = MaxRainDrops + MaxRainGroups;
		int snowamount = MaxSnowFlakes + MaxSnowGroups;

		if (CurrentWeather == 2) {
			if (transition == 0 || transition>0.9f) {
				startrain = true;
			}
		}


		// Above 5 degrees only rain builds and snow drains. Above 1 degree both aim at fixed
		// shares of their pools and wetness stays unchanged. Otherwise rain drains, and snow grows
		// during a storm or else drains.
		if (startrain && CurrentTemp>5) {
			if (CurrentSnowFlakes > 0) {
				// Each timer grows at 750 / DayLength per second. A count step fires when it
				// passes its threshold, and the timer then resets.
				snowtimer += Time.deltaTime * (750/mydaynight.DayLength);
				if (snowtimer > 0.05f) {
					// Each step changes the count by at least one instance. The cast drops the
					// fraction.
					float amount = Mathf.Max (1, 24 / mydaynight.DayLength * 100);
					CurrentSnowFlakes -= (int)amount;
					if (CurrentSnowFlakes <= 0) {
						CurrentSnowFlakes = 0;
					}
					snowtimer = 0;
				}
			}
			if (ShaderWetness < 1) {
				ShaderWetness += 40 / mydaynight.DayLength * Time.deltaTime;
			} else {
				ShaderWetness = 1;
			}
			if (CurrentRainDrops < rainamount) {
				raintimer += Time.deltaTime * (750/mydaynight.DayLength);
				if (raintimer > 0.1) {
					float amount = Mathf.Max (1, 24 / mydaynight.DayLength * 40);
					CurrentRainDrops += (int)amount;
					if (CurrentRainDrops > rainamount) {
						CurrentRainDrops = rainamount;
					}
					raintimer = 0;
				}
			}
		} else if(startrain && CurrentTemp>1) { // mix
			// Pulls rain toward half the pool, which is 40 of 80 with the defaults. Nothing
			// changes when the count sits exactly there.
			if (CurrentRainDrops < rainamount*0.5f) {
				raintimer += Time.deltaTime * (750/mydaynight.DayLength);
				if (raintimer > 0.1) {
					float amount = Mathf.Max (1, 24 / mydaynight.DayLength * 40);
					CurrentRainDrops += (int)amount;
					if (CurrentRainDrops > rainamount) {
						CurrentRainDrops = rainamount;
					}
					raintimer = 0;
				}
			} else if (CurrentRainDrops > rainamount*0.5f) {
                    raintimer += Time.deltaTime * (750 / mydaynight.DayLength);
                    if (raintimer > 0.05f) {
                        float amount = Mathf.Max (1, 24 / mydaynight.DayLength * 10);
                        CurrentRainDrops -= (int)amount;
                        if (CurrentRainDrops <= 0) {
                            CurrentRainDrops = 0;
                        }
                        raintimer = 0;
					}
				}
			// Pulls snow toward 60 percent of its pool, which is 48 of 80 with the defaults.
			if (CurrentSnowFlakes < snowamount*0.6f) {
				snowtimer += Time.deltaTime * (750/mydaynight.DayLength);
				if (snowtimer > 0.1) {
					float amount = Mathf.Max (1, 24 / mydaynight.DayLength * 100);
					CurrentSnowFlakes += (int)amount;
					if (CurrentSnowFlakes > snowamount) {
						CurrentSnowFlakes = snowamount;
					}
					snowtimer = 0;
				}
			} else if (CurrentSnowFlakes > snowamount*0.6f) {
                    snowtimer += Time.deltaTime * (750 / mydaynight.DayLength);
                    if (snowtimer > 0.05f) {
                        float amount = Mathf.Max (1, 24 / mydaynight.DayLength * 80);
                        CurrentSnowFlakes -= (int)amount;
                        if (CurrentSnowFlakes <= 0) {
                            CurrentSnowFlakes = 0;
                        }
                        snowtimer = 0;
                    }
                }

			} else {
			if (ShaderWetness > 0) {
				// Drying runs at half the wetting rate.
				ShaderWetness -= 40 / mydaynight.DayLength *0.5f* Time.deltaTime;
			} else {
				ShaderWetness = 0;
			}
			if (CurrentRainDrops > 0) {
				raintimer += Time.deltaTime * (750/mydaynight.DayLength);
				if (raintimer > 0.05f) {
					float amount = Mathf.Max (1, 24 / mydaynight.DayLength * 10);
					CurrentRainDrops -= (int)amount;
					if (CurrentRainDrops <= 0) {
						CurrentRainDrops = 0;
					}
					raintimer = 0;
				}
			}
			if (startrain) {
				if (CurrentSnowFlakes < snowamount) {
					snowtimer += Time.deltaTime * (750/mydaynight.DayLength);
					if (snowtimer > 0.1) {
						float amount = Mathf.Max (1, 24 / mydaynight.DayLength * 100);
						CurrentSnowFlakes += (int)amount;
						if (CurrentSnowFlakes > snowamount) {
							CurrentSnowFlakes = snowamount;
						}
						snowtimer = 0;
					}
				}
			} else if (CurrentSnowFlakes > 0) {
				snowtimer += Time.deltaTime * (750/mydaynight.DayLength);
				if (snowtimer > 0.05f) {
					float amount = Mathf.Max (1, 24 / mydaynight.DayLength * 80);
					CurrentSnowFlakes -= (int)amount;
					if (CurrentSnowFlakes <= 0) {
						CurrentSnowFlakes = 0;
					}
					snowtimer = 0;
				}
			}
		}

	// Compared before the table update below, so a new weather from the table starts its blend on
	// the next frame.
	if(CurrentWeather != lastweather) {
		change = true;
		lastweather = CurrentWeather;
	}
		if (Scheduale.Length >= 24) {
			// Temperature follows the hour at once. Weather and clouds reload only when the hour
			// has moved more than 1 from the last reload, for example from 6.0 to after 7.0, or
			// from 23.5 to 0.2.
			CurrentSched = (int)mydaynight.CurrentHour;
	
			if (Mathf.Abs (mydaynight.CurrentHour - lasttime) > 1) {
				CurrentWeather = (int)Scheduale [CurrentSched].x;
				CloudVisibility = Scheduale [CurrentSched].z;
				lasttime = mydaynight.CurrentHour;
			}
		}

		if(change)
		{
			// Blend speed scales inversely with day length.
			float timediff = 24/mydaynight.DayLength*2;
			transition += timediff * Time.deltaTime;

			// Each branch blends from the stored snapshot. If the weather changes mid-blend, the
			// new target picks up the current transition value.
			if(CurrentWeather == 1)
			{
				mydaynight.SkyDayTop = Color.Lerp(CurrentSkyDayTop,OvercastDayTop,transition);
				mydaynight.SkyDayHor = Color.Lerp(CurrentSkyDayHor,OvercastDayHor,transition);
				mydaynight.SkyMorningTop = Color.Lerp(CurrentSkyDawnTop,OvercastDawnTop,transition);
				mydaynight.SkyMorningHor = Color.Lerp(CurrentSkyDawnHor,OvercastDawnHor,transition);
				mydaynight.SkyNightTop = Color.Lerp(CurrentSkyNightTop,OvercastNightTop,transition);
				mydaynight.SkyNightHor = Color.Lerp(CurrentSkyNightHor,OvercastNightHor,transition);
				mydaynight.SunAfternoon = Color.Lerp(CurrentSunDay,OvercastSunDay,transition);
				mydaynight.SunMorning = Color.Lerp(CurrentSunDawn,OvercastSunDawn,transition);

				float FogValue = RenderDistance * OvercastFogDens;
				RenderSettings.fogEndDistance = Mathf.Lerp(CurrentFogDens,FogValue,transition);
			}
			if(CurrentWeather == 0)
			{
				mydaynight.SkyDayTop = Color.Lerp(CurrentSkyDayTop,ClearDayTop,transition);
				mydaynight.SkyDayHor = Color.Lerp(CurrentSkyDayHor,ClearDayHor,transition);
				mydaynight.SkyMorningTop = Color.Lerp(CurrentSkyDawnTop,ClearDawnTop,transition);
				mydaynight.SkyMorningHor = Color.Lerp(CurrentSkyDawnHor,ClearDawnHor,transition);
				mydaynight.SkyNightTop = Color.Lerp(CurrentSkyNightTop,ClearNightTop,transition);
				mydaynight.SkyNightHor = Color.Lerp(CurrentSkyNightHor,ClearNightHor,transition);
				mydaynight.SunAfternoon = Color.Lerp(CurrentSunDay,ClearSunDay,transition);
				mydaynight.SunMorning = Color.Lerp(CurrentSunDawn,ClearSunDawn,transition);
				float FogValue = RenderDistance * ClearFogDens;
				RenderSettings.fogEndDistance = Mathf.Lerp(CurrentFogDens,FogValue,transition);
			}
			if(CurrentWeather == 2)
			{
				mydaynight.SkyDayTop = Color.Lerp(CurrentSkyDayTop,StormDayTop,transition);
				mydaynight.SkyDayHor = Color.Lerp(CurrentSkyDayHor,StormDayHor,transition);
				mydaynight.SkyMorningTop = Color.Lerp(CurrentSkyDawnTop,StormDawnTop,transition);
				mydaynight.SkyMorningHor = Color.Lerp(CurrentSkyDawnHor,StormDawnHor,transition);
				mydaynight.SkyNightTop = Color.Lerp(CurrentSkyNightTop,StormNightTop,transition);
				mydaynight.SkyNightHor = Color.Lerp(CurrentSkyNightHor,StormNightHor,transition);
				mydaynight.SunAfternoon = Color.Lerp(CurrentSunDay,StormSunDay,transition);
				mydaynight.SunMorning = Color.Lerp(CurrentSunDawn,StormSunDawn,transition);

				float FogValue = RenderDistance * StormFogDens;
				RenderSettings.fogEndDistance = Mathf.Lerp(CurrentFogDens,FogValue,transition);
			}

			// The finished colors become the start of the next blend. Resetting transition to 0
			// also allows rain to start again.
			if(transition >= 1)
			{
				transition = 0;
				change = false;
				CurrentSkyDayTop = mydaynight.SkyDayTop;
				CurrentSkyDayHor = mydaynight.SkyDayHor;
				CurrentSkyDawnTop = mydaynight.SkyMorningTop;
				CurrentSkyDawnHor = mydaynight.SkyMorningHor;
				CurrentSkyNightTop = mydaynight.SkyNightTop;
				CurrentSkyNightHor = mydaynight.SkyNightHor;
				CurrentSunDay = mydaynight.SunAfternoon;
				CurrentSunDawn = mydaynight.SunMorning;
				CurrentFogDens = RenderSettings.fogEndDistance;
			}
		}
	}

	/// <summary>
	/// Copies the palette for codes 0 to 2 directly into the DayNightCycle and fog. Any other code
	/// leaves those values alone, but the snapshot is still taken.
	/// </summary>
	void InitializeStartWeather()
	{
		DayNightCycle mydaynight = (DayNightCycle)GetComponent ("DayNightCycle");

		if(CurrentWeather == 0)
		{
			mydaynight.SkyDayTop = ClearDayTop;
			mydaynight.SkyDayHor = ClearDayHor;
			mydaynight.SkyMorningTop = ClearDawnTop;
			mydaynight.SkyMorningHor = ClearDawnHor;
			mydaynight.SkyNightTop = ClearNightTop;
			mydaynight.SkyNightHor = ClearNightHor;
			mydaynight.SunAfternoon = ClearSunDay;
			mydaynight.SunMorning = ClearSunDawn;
			RenderSettings.fogEndDistance = (ClearFogDens * RenderDistance);
		}

		if(CurrentWeather == 1)
		{
			mydaynight.SkyDayTop = OvercastDayTop;
			mydaynight.SkyDayHor = OvercastDayHor;
			mydaynight.SkyMorningTop = OvercastDawnTop;
			mydaynight.SkyMorningHor = OvercastDawnHor;
			mydaynight.SkyNightTop = OvercastNightTop;
			mydaynight.SkyNightHor = OvercastNightHor;
			mydaynight.SunAfternoon = OvercastSunDay;
			mydaynight.SunMorning = OvercastSunDawn;
			RenderSettings.fogEndDistance = (OvercastFogDens * RenderDistance);
		}

		if(CurrentWeather == 2)
		{
			mydaynight.SkyDayTop = StormDayTop;
			mydaynight.SkyDayHor = StormDayHor;
			mydaynight.SkyMorningTop = StormDawnTop;
			mydaynight.SkyMorningHor = StormDawnHor;
			mydaynight.SkyNightTop = StormNightTop;
			mydaynight.SkyNightHor = StormNightHor;
			mydaynight.SunAfternoon = StormSunDay;
			mydaynight.SunMorning = StormSunDawn;
			RenderSettings.fogEndDistance =(StormFogDens * RenderDistance);
		}

		CurrentSkyDayTop = mydaynight.SkyDayTop;
		CurrentSkyDayHor = mydaynight.SkyDayHor;
		CurrentSkyDawnTop = mydaynight.SkyMorningTop;
		CurrentSkyDawnHor = mydaynight.SkyMorningHor;
		CurrentSkyNightTop = mydaynight.SkyNightTop;
		CurrentSkyNightHor = mydaynight.SkyNightHor;
		CurrentSunDay = mydaynight.SunAfternoon;
		CurrentSunDawn = mydaynight.SunMorning;
		CurrentFogDens = RenderSettings.fogEndDistance;
	}

	/// <summary>
	/// Instances spawn inactive at this object's pose. Type 0 goes to the rain pool and type 1 to
	/// snow. Any other type is created but not tracked.
	/// </summary>
	void PoolParticles(GameObject Part, int Amount, int type) {
		for (int i = 0; i < Amount; i++) {
			GameObject Par = Instantiate (Part, transform.position, transform.rotation) as GameObject;
			Par.SetActive (false);
			if (type == 0) {
				RainDrops.Add (Par.transform);
			}
			if (type == 1) {
				SnowFlakes.Add (Par.transform);
			}
		
		}
	}

	/// <summary>
	/// Moves DayNightCycle.LowSnow toward MaxSnow. It grows only while storm precipitation is on,
	/// shrinks when above the cap, and also melts in proportion to a positive table temperature.
	/// </summary>
	void AddSnow() {
		DayNightCycle mydaynight = (DayNightCycle)GetComponent ("DayNightCycle");
		float RainSpeed = 24 / mydaynight.DayLength * 0.07f;
		if (mydaynight.LowSnow < MaxSnow && startrain) {
			mydaynight.LowSnow += RainSpeed * Time.deltaTime;
		}

		if (mydaynight.LowSnow > MaxSnow && mydaynight.LowSnow>0) {
			mydaynight.LowSnow -= RainSpeed * Time.deltaTime;
		}

		// For example, a table temperature of 20 gives 0.002, which is then scaled by RainSpeed.
		float melt = Mathf.Max (0, Scheduale [CurrentSched].y*0.0001f);
		if (mydaynight.LowSnow > 0) {
			mydaynight.LowSnow -= melt * Time.deltaTime * RainSpeed;
		}
	}



		void OnGUI(){
        // Cast truncates toward zero, so -0.7 shows as 0.
        GUI.Label(new Rect(4, 360, 200, 23), "Temp: " + (int) CurrentTemp +" °c"); 
			}

		public void changerender(){
		
		// Needs redndst to be assigned. The new value reaches the fog through the lastdist check
		// in Update.
		RenderDistance = redndst.value;
		}

}
