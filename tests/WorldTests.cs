/*
 * Runs the day, weather, lighting, water, occlusion and visibility behaviours frame by frame and
 * checks what they leave on transforms, lights, materials, RenderSettings and shader globals. Day
 * gives DayNightCycle its sun, moon, GI object and sky material. Weather and Generator put
 * WeatherSystem or WeatherGenerator beside it, and SunScene and GiPlane set up the shadow and GI
 * cameras. Near compares colours and vectors within a summed tolerance. Static switches such as
 * DayNightCycle.SetTime and WeatherGenerator.GenerateRandom are set after TestWorld.Fresh by the
 * tests that depend on them. With a 240 s day, ten seconds make an hour.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 7: day and night, weather, mood zones, sun, sky and GI, water, occlusion, rooms and visibility.
public class WorldTests
{
	/// <summary>
	/// Sums the absolute differences of all four components and requires under 0.002; colours,
	/// Vector2s and Vector3s convert implicitly (missing components as 0), so one helper serves
	/// colours, directions and positions.
	/// </summary>
	static void Near(Vector4 e, Vector4 a)
	{
		float d = Mathf.Abs(e.x - a.x) + Mathf.Abs(e.y - a.y) + Mathf.Abs(e.z - a.z) + Mathf.Abs(e.w - a.w);
		Assert.True(d < 2e-3f, "expected " + e + ", got " + a);
	}

	static Camera MainCam(Vector3 pos)
	{
		// The MainCamera tag is what makes Camera.main return this camera, as the storm test reads
		// it.
		GameObject g = new GameObject("main camera") { tag = "MainCamera" };
		g.transform.position = pos;
		return g.AddComponent<Camera>();
	}

	static Light NewLight(string name) { return new GameObject(name).AddComponent<Light>(); }

	// DayNightCycle as the scene wires it: sun, its stand-in, moon, the GI plane object and the sky material.
	static DayNightCycle Day(GameObject g, float dayLength)
	{
		DayNightCycle d = g.AddComponent<DayNightCycle>();
		d.DayLength = dayLength;
		d.Sun = NewLight("sun"); d.SunRep = NewLight("sunrep"); d.MoonLight = NewLight("moon");
		d.GI = new GameObject("gi").transform;
		// Disabled, so none of its own updates run; DayNightCycle still writes its Skycolor, as
		// the sun and sky test checks.
		d.GI.gameObject.AddComponent<RenderGIPlane>().enabled = false;
		d.Sky = new Material(Shader.Find("sky"));
		return d;
	}

	[Fact]
	public void DayNightCycle_ClockRunsFromMenuTimeAndWrapsAndKeysChangeSpeed()
	{
		TestWorld.Fresh();
		InGameMenu.Cinimatic = false;
		DayNightCycle.SetTime = true; DayNightCycle.TimeSet = 5;
		DayNightCycle d = null;
		Host.Build(() => d = Day(new GameObject("world"), 240));
		// SetTime with TimeSet requests a start hour; SetTime reading false right after Build
		// shows the request was consumed during it.
		Assert.False(DayNightCycle.SetTime);
		Host.Frame(1);
		// One second of a 240 s day is 24 / 240 = 0.1 hour.
		Assert.Equal(6.1f, d.CurrentHour, 3);
		Assert.Contains("Time: 6 AM", Host.Labels);

		Host.Press(KeyCode.Y, 0);
		Assert.Equal(240f, d.DayLength);   // keys off without EnableControl
		d.EnableControl = true;
		Host.Press(KeyCode.Y, 0);
		Assert.Equal(120f, d.DayLength);
		Assert.Equal(6.1f, d.CurrentHour, 3);
		// 12X here and 6X below both equal 1440 / DayLength, the minutes of a day per second of
		// play; the 0 passed with each press keeps the hour at 6.1 across the speed change.
		Assert.Contains("Time Scale: 12X", Host.Labels);
		Host.Press(KeyCode.T, 0);
		Assert.Equal(240f, d.DayLength);
		Assert.Contains("Time Scale: 6X", Host.Labels);

		// Ten-second frames carry the clock past the end of the day, yet the hour after the wrap
		// is exactly 0, and one 6 s frame then gives 0.6.
		Assert.True(Host.RunUntil(() => d.CurrentTime < 60, 30, 10));
		Assert.Equal(0f, d.CurrentHour);
		Host.Frame(6);
		Assert.Equal(0.6f, d.CurrentHour, 3);
	}

	[Fact]
	public void DayNightCycle_SunMoonAndSkyFollowTheHour()
	{
		TestWorld.Fresh();
		DayNightCycle.SetTime = false;
		DayNightCycle d = null; Light water = null;
		Color night = new Color(0, 0, 0.2f), morning = new Color(1, 0.5f, 0), day = new Color(0, 0.5f, 1);
		Color sunMorning = new Color(1, 0.5f, 0.2f), sunDay = new Color(1, 1, 0.9f);
		Host.Build(() =>
		{
			GameObject g = new GameObject("world");
			d = Day(g, 240);
			d.SkyNightTop = night; d.SkyMorningTop = morning; d.SkyDayTop = day; d.SkyDayHor = Color.white;
			d.SunMorning = sunMorning; d.SunAfternoon = sunDay;
			g.AddComponent<WaterLight>().MyLight = water = NewLight("water");
		});

		// Two frames of zero length apply the set time without moving the clock.
		d.CurrentTime = 20; Host.Frames(2, 0); // 2:00
		Assert.False(d.Sun.enabled || d.SunRep.enabled);
		Assert.Equal(0.4833f, d.MoonLight.intensity, 3);
		Near(sunDay * new Color(0.7f, 0.7f, 0.9f, 1), d.Sun.color);
		Near(night * 1.5f, RenderSettings.ambientSkyColor);
		// At night both sun lights are off, the sun's colour is the afternoon colour scaled by
		// (0.7, 0.7, 0.9), ambient is the night top times 1.5, and DirectLight follows the moon.
		Near(-d.MoonLight.transform.forward, Shader.GetGlobalVector("DirectLight"));

		d.CurrentTime = 45; Host.Frames(2, 0); // 4:30, the sun just above the horizon
		Assert.True(d.Sun.enabled && d.SunRep.enabled);
		Assert.Equal(3.75f, d.Sun.transform.localEulerAngles.x, 2);
		Assert.Equal(0.375f, d.Sun.intensity, 3);
		// Between 4:30 and 7:00 the sun's pitch rises 18.75 degrees, 7.5 per hour, while the moon
		// has dropped from 0.4833 at 2:00 to 0.15.
		Assert.Equal(0.15f, d.MoonLight.intensity, 3);

		d.CurrentTime = 70; Host.Frames(2, 0); // 7:00
		// At 7:00 the top colour is a third of the way from morning to day; SkyMorningHor is left
		// at clear black, so the horizon is a third of the way from (0, 0, 0, 0) to SkyDayHor.
		Color top = Color.Lerp(morning, day, 1 / 3f), hor = Color.Lerp(new Color(0, 0, 0, 0), Color.white, 1 / 3f);
		Near(top * 1.5f, RenderSettings.ambientSkyColor);
		Near(top * 1.5f, d.GI.GetComponent<RenderGIPlane>().Skycolor);
		Near(Color.Lerp(sunMorning, sunDay, 1 / 3f) * 0.6f, d.Sky.GetColor("_SunColor"));
		Assert.Equal(22.5f, d.Sun.transform.localEulerAngles.x, 2);
		Near(-d.Sun.transform.forward, Shader.GetGlobalVector("DirectLight"));
		// The same top times 1.5 goes to ambient and to the GI plane, the sky's sun colour is
		// scaled by 0.6, DirectLight now follows the sun, and WaterLight takes the mean of horizon
		// and top.
		Near((hor + top) / 2, water.color);

		d.CurrentTime = 210; Host.Frames(2, 0); // 21:00
		Near(Color.Lerp(morning, night, 180 / 216f) * 1.5f, RenderSettings.ambientSkyColor);
	}

	[Fact]
	public void Calender_PlansTheDayFromTheMonthPMovesOnAMonthAndMidnightOnADay()
	{
		TestWorld.Fresh();
		DayNightCycle.SetTime = false;
		Calender c = null; WeatherSystem ws = null; DayNightCycle d = null;
		Host.Build(() =>
		{
			GameObject g = new GameObject("weather");
			c = g.AddComponent<Calender>();
			(ws = g.AddComponent<WeatherSystem>()).enabled = false;
			d = Day(g, 240);
			c.MonthTempProbabilities = new Vector2[12];
			c.MonthWeatherProbabilities = new Vector4[12];
			// Month 0 plans 10 to 20 degrees with weather 0, and month 1 plans -20 to -10 with
			// weather 2, the position of the single 1 in each Vector4.
			c.MonthTempProbabilities[0] = new Vector2(10, 20); c.MonthWeatherProbabilities[0] = new Vector4(1, 0, 0, 0);
			c.MonthTempProbabilities[1] = new Vector2(-20, -10); c.MonthWeatherProbabilities[1] = new Vector4(0, 0, 1, 0);
		});
		Assert.All(ws.Scheduale, h => { Assert.Equal(0f, h.x); Assert.InRange(h.z, 0f, 1.5f); });
		// Each planned hour carries the weather in x and the temperature in y; hour 10 may run up
		// to 6 degrees above the month's top of 20.
		Assert.InRange(ws.Scheduale[10].y, 19f, 26f);
		Assert.Equal(0, ws.CurrentWeather);
		Assert.Equal((int)ws.Scheduale[0].y, ws.CurrentTemp);

		Host.Press(KeyCode.P);
		Assert.Equal(1, c.CurrentMonth);
		Assert.All(ws.Scheduale, h => { Assert.Equal(2f, h.x); Assert.InRange(h.z, 1f, 4f); });
		Assert.InRange(ws.Scheduale[0].y, -20f, -13f);
		Assert.Equal(2, ws.CurrentWeather);
		// After P, hour 0's temperature becomes GoalTemp, not CurrentTemp as at start.
		Assert.Equal((int)ws.Scheduale[0].y, ws.GoalTemp);

		c.CurrentMonth = 11;
		Host.Press(KeyCode.P);
		// P from month 11 wraps to month 0 and plans weather 0 again.
		Assert.Equal(0, c.CurrentMonth);
		Assert.Equal(0, ws.CurrentWeather);

		// The DayNightCycle's midnight starts a new day with a new plan; the thirtieth turns the month.
		Vector4[] plan = ws.Scheduale;
		// 230 plus twelve 1 s frames passes the 240 s midnight, so the day count goes up and
		// Scheduale becomes a new array.
		d.CurrentTime = 230; Host.Frames(12, 1);
		Assert.Equal(1, c.CurrentDayMonth);
		Assert.NotSame(plan, ws.Scheduale);
		Assert.All(ws.Scheduale, h => Assert.Equal(0f, h.x));
		c.CurrentDayMonth = 29; Host.Frame();
		// Crossing midnight on day 29 wraps to day 0 and turns to month 1, whose plan is all
		// weather 2.
		d.CurrentTime = 230; Host.Frames(12, 1);
		Assert.Equal(0, c.CurrentDayMonth);
		Assert.Equal(1, c.CurrentMonth);
		Assert.All(ws.Scheduale, h => Assert.Equal(2f, h.x));
	}

	// DayNightCycle and WeatherSystem together, a main camera (turned 30 degrees), the player, rain and snow pools
	// of 4+1 and the view slider at 1000; every hour is `plan`, and hour 0 is current, as Calender sets it.
	static WeatherSystem Weather(Vector4 plan, Vector3 cam, out DayNightCycle day)
	{
		DayNightCycle d = null; WeatherSystem ws = null;
		Host.Build(() =>
		{
			MainCam(cam).transform.eulerAngles = new Vector3(0, 30, 0);
			GameObject g = new GameObject("weather");
			d = Day(g, 240);
			ws = g.AddComponent<WeatherSystem>();
			GameObject prefab = new GameObject("particle");
			prefab.SetActive(false);
			// One inactive object serves as all four particle prefabs; the pools of 4 drops and 1
			// group are why the rain count reaches 5.
			ws.RainDrop = ws.RainGroup = ws.SnowFlake = ws.SnowGroup = prefab;
			ws.MaxRainDrops = 4; ws.MaxRainGroups = 1; ws.MaxSnowFlakes = 4; ws.MaxSnowGroups = 1;
			ws.Player = new GameObject("player").transform;
			(ws.redndst = new GameObject("slider").AddComponent<Slider>()).value = 1000;
			ws.Scheduale = Enumerable.Repeat(plan, 24).ToArray();
			// Hour 0 is made current here because no Calender sits on this object to do it.
			ws.CurrentWeather = (int)plan.x; ws.CurrentTemp = plan.y;
		});
		day = d;
		return ws;
	}

	[Fact]
	public void WeatherSystem_StartsInPlannedWeatherAndFadesToTheNextHoursWeather()
	{
		TestWorld.Fresh();
		DayNightCycle.SetTime = true; DayNightCycle.TimeSet = 6;
		WeatherSystem ws = Weather(new Vector4(1, 20, 1, 0), Vector3.zero, out DayNightCycle d);
		// Weather 1 holds until 8:00 and weather 0 follows, so from the 6:00 start the change
		// comes 2 hours, or 20 s, later.
		for (int h = 8; h < 24; h++) ws.Scheduale[h].x = 0;
		ws.OvercastDayTop = new Color(0.5f, 0.5f, 0.5f); ws.OvercastSunDawn = new Color(0.6f, 0.5f, 0.4f); ws.OvercastSunDay = new Color(0.8f, 0.8f, 0.8f);
		ws.ClearDayTop = new Color(0, 0.4f, 1); ws.ClearSunDawn = new Color(1, 0.6f, 0.2f); ws.ClearSunDay = new Color(1, 1, 0.9f);
		ws.OvercastFogDens = 0.5f; ws.ClearFogDens = 2;

		Host.Frame(0.25f);
		Near(ws.OvercastDayTop, d.SkyDayTop);
		Near(ws.OvercastSunDawn, d.SunMorning);
		// Fog end is the slider's 1000 times the weather's fog value: 1000 x 0.5 = 500 overcast,
		// 2000 clear and 1250 halfway.
		Assert.Equal(500f, RenderSettings.fogEndDistance, 2);

		Assert.True(Host.RunUntil(() => ws.change, 60, 0.25f));
		Assert.Equal(8, ws.CurrentSched);
		Host.Frames(9, 0.25f);
		// Nine quarter-second frames after the change begins, the dawn sun colour is halfway from
		// overcast to clear.
		Near(Color.Lerp(ws.OvercastSunDawn, ws.ClearSunDawn, 0.5f), d.SunMorning);
		Assert.Equal(1250f, RenderSettings.fogEndDistance, 1);
		Assert.True(Host.RunUntil(() => !ws.change, 20, 0.25f));
		Near(ws.ClearDayTop, d.SkyDayTop); Near(ws.ClearSunDawn, d.SunMorning);
		Assert.Equal(2000f, RenderSettings.fogEndDistance, 2);

		for (int h = 10; h < 24; h++) ws.Scheduale[h].x = 1;
		// Setting hours 10 to 23 back to weather 1 brings a second fade, which ends on the
		// overcast colours.
		Assert.True(Host.RunUntil(() => ws.change, 100, 0.25f));
		Assert.True(Host.RunUntil(() => !ws.change, 30, 0.25f));
		Near(ws.OvercastSunDawn, d.SunMorning);
	}

	[Fact]
	public void WeatherSystem_StormRainFollowsTheCameraAndStopsUnderCover()
	{
		TestWorld.Fresh();
		DayNightCycle.SetTime = false;
		WeatherSystem ws = Weather(new Vector4(2, 20, 1, 0), Vector3.zero, out DayNightCycle d);
		Host.Frames(12, 0.25f);
		Assert.Equal(5, ws.CurrentRainDrops);
		Vector3 ahead = Camera.main.transform.forward * 20;
		// All five pooled drops are active, no higher than 10, and within 20 on x and z of a point
		// 20 ahead of the camera, which sits at the origin turned 30 degrees.
		Assert.All(ws.RainDrops, r => Assert.True(r.gameObject.activeSelf && r.position.y <= 10 && Mathf.Abs(r.position.x - ahead.x) <= 20 && Mathf.Abs(r.position.z - ahead.z) <= 20));

		GameObject roof = null;
		Host.Build(() => { roof = new GameObject("roof"); roof.transform.position = new Vector3(0, 8, 0); roof.AddComponent<BoxCollider>().size = new Vector3(30, 1, 30); });
		Host.Frames(8, 0.25f);
		// A 30 x 30 roof at height 8 over the camera switches every drop off, and removing it lets
		// them back on.
		Assert.All(ws.RainDrops, r => Assert.False(r.gameObject.activeSelf));
		Object.DestroyImmediate(roof);
		Host.Frames(8, 0.25f);
		Assert.All(ws.RainDrops, r => Assert.True(r.gameObject.activeSelf));
	}

	[Fact]
	public void WeatherSystem_TemperatureFollowsPlanWithHeightChillAndRainTurnsToSnow()
	{
		TestWorld.Fresh();
		DayNightCycle.SetTime = false;
		// 20 degrees planned, the camera 310 high: 30 degrees of chill, so the goal is -10.
		WeatherSystem ws = Weather(new Vector4(2, 20, 1, 0), new Vector3(0, 310, 0), out DayNightCycle d);
		Host.Frames(30, 0.25f);
		Assert.Equal(-10f, ws.GoalTemp, 3);
		// Thirty quarter-second frames are 7.5 s, and the temperature has fallen 7.5 degrees from
		// 20 toward the goal; the label reads 12 for 12.5.
		Assert.Equal(12.5f, ws.CurrentTemp, 3);
		Assert.Contains("Temp: 12 °c", Host.Labels);
		Assert.Equal(5, ws.CurrentRainDrops);
		Assert.All(ws.RainDrops, r => Assert.True(r.gameObject.activeSelf));
		Assert.Equal(1f, Shader.GetGlobalFloat("Wetness"));

		Host.Frames(130, 0.25f);
		Assert.Equal(-10f, ws.CurrentTemp, 3);
		// 130 more frames (32.5 s) reach -10; below zero the rain pool empties, the 5 flakes take
		// over turned to the camera's yaw of 30, and Wetness falls below 1.
		Assert.Equal((0, 5), (ws.CurrentRainDrops, ws.CurrentSnowFlakes));
		Assert.All(ws.RainDrops, r => Assert.False(r.gameObject.activeSelf));
		Assert.All(ws.SnowFlakes, f => { Assert.True(f.gameObject.activeSelf); Assert.Equal(30f, f.eulerAngles.y, 2); });
		Assert.True(Shader.GetGlobalFloat("Wetness") < 1);
	}

	static WeatherGenerator.WeatherColor Kind(string name, Color sky, int rain, params int[] links)
	{
		// Both names and both sky tops are equal, and Connections starts with only the listed
		// indices before WeatherGenerator adds to it.
		return new WeatherGenerator.WeatherColor { WeatherName = name, WeatherName2 = name, DaySkyTop = sky, MornSkyTop = sky, Connections = new List<int>(links), RainAmount = rain, Common = 1 };
	}

	// WeatherGenerator beside a DayNightCycle (240 s day); clear, cloudy and rain linked 0->1->2->0.
	static WeatherGenerator Generator(bool random, out DayNightCycle day)
	{
		DayNightCycle d = null; WeatherGenerator w = null;
		Host.Build(() =>
		{
			d = Day(new GameObject("weather"), 240);
			w = d.gameObject.AddComponent<WeatherGenerator>();
			w.DayNight = d; w.GI = d.GI.GetComponent<RenderGIPlane>();
			w.Weathers = new[] { Kind("Clear", new Color(0, 0, 0, 0), 0, 1), Kind("Cloudy", Color.white, 0, 2), Kind("Rain", new Color(0.3f, 0.3f, 0.3f), 8000, 0) };
			GameObject rain = new GameObject("rain");
			w.RainPrefab = rain.transform; w.RainPart = rain.AddComponent<ParticleSystem>(); w.RainSound = rain.AddComponent<AudioSource>();
			w.RandomWeather = random;
		});
		day = d;
		return w;
	}

	[Fact]
	public void WeatherGenerator_LinksWeathersAndPlansARandomOrFixedDay()
	{
		TestWorld.Fresh();
		InGameMenu.Cinimatic = false; DayNightCycle.SetTime = false;
		WeatherGenerator.GenerateRandom = true;
		WeatherGenerator w = Generator(true, out DayNightCycle d);
		// Each list begins with the link given in Kind and has grown by the end of Build; the
		// checks pin the exact lists.
		Assert.Equal(new[] { 1, 0, 0, 1, 2 }, w.Weathers[0].Connections);
		Assert.Equal(new[] { 2, 0, 1, 1, 2 }, w.Weathers[1].Connections);
		Assert.Equal(new[] { 0, 1, 2, 2 }, w.Weathers[2].Connections);
		// Each hour's weather must be one that the previous hour's weather links to, so the random
		// day walks the connection lists.
		for (int h = 1; h < 24; h++) Assert.Contains(w.Scheduale[h], w.Weathers[w.Scheduale[h - 1]].Connections);
		Near(w.Weathers[w.Scheduale[0]].DaySkyTop, d.SkyDayTop);
		// TodaysDomWeather has the largest AmountToday, and the next frame names it in the summary
		// label.
		Assert.Equal(w.Weathers.Max(k => k.AmountToday), w.Weathers[w.TodaysDomWeather].AmountToday);
		Host.Frame();
		Assert.Contains(Host.Labels, l => l.StartsWith("Todays Weather: Mostly " + w.Weathers[w.TodaysDomWeather].WeatherName + " With Some "));

		WeatherGenerator.GenerateRandom = false; WeatherGenerator.StaticWeather = 2;
		// With GenerateRandom off, GenerateWeatherNow fills every hour with StaticWeather, 2 here,
		// and the sky and rain volume follow it at once.
		w.GenerateWeatherNow = true;
		Host.Frame();
		WeatherGenerator.GenerateRandom = true;
		Assert.All(w.Scheduale, h => Assert.Equal(2, h));
		Near(w.Weathers[2].DaySkyTop, d.SkyDayTop);
		Assert.Equal(1f, w.RainSound.volume);
	}

	[Fact]
	public void WeatherGenerator_FadesSkyToTheHoursWeatherAndBringsRainSoundAndWetness()
	{
		TestWorld.Fresh();
		DayNightCycle.SetTime = true; DayNightCycle.TimeSet = 6;
		WeatherGenerator w = Generator(false, out DayNightCycle d);
		// Clear until 8:00 and rain after, so from the 6:00 start the switch comes 20 s in.
		w.Scheduale = Enumerable.Range(0, 24).Select(h => h < 8 ? 0 : 2).ToArray();
		Host.Frames(4, 0.25f);
		Assert.False(w.RainPart.maxParticles > 0 || w.RainPrefab.gameObject.activeSelf);

		Assert.True(Host.RunUntil(() => w.CurrentWeather == 2, 60, 0.25f));
		Host.Frames(3, 0.25f);
		Assert.True(w.RainPrefab.gameObject.activeSelf);
		Assert.InRange(d.SkyDayTop.r, 0.01f, 0.29f);
		// A few frames after the switch the sky top's red is between clear (0) and rain (0.3), and
		// the particle count is between 0 and rain's 8000.
		Assert.InRange(w.RainPart.maxParticles, 1, 7999);   // the rain comes in with the sky
		Assert.True(Host.RunUntil(() => d.SkyDayTop == w.Weathers[2].DaySkyTop, 200, 0.25f));
		Host.Frames(200, 0.25f);
		Assert.InRange(w.RainPart.maxParticles, 7000, 8000);
		Assert.Equal(0.4f, w.RainSound.volume, 2);
		// Once the sky has fully turned, rain settles near 8000, the sound at 0.4 and GI wetness
		// between 0.5 and 0.7.
		Assert.InRange(w.GI.Wetness, 0.5f, 0.7f);

		// A new plan starting dry sets its sky at once; the rain still dies away.
		WeatherGenerator.GenerateRandom = false; WeatherGenerator.StaticWeather = 0;
		w.GenerateWeatherNow = true;
		Host.Frames(100, 0.25f);
		WeatherGenerator.GenerateRandom = true;
		Assert.False(w.RainPart.maxParticles > 0 || w.RainPrefab.gameObject.activeSelf);
	}

	[Fact]
	public void Moods_TintsSkyAndFogWhilePlayerIsInsideAndLetsGoAfterLeaving()
	{
		TestWorld.Fresh();
		// The fog density outside the zone, which Moods must restore.
		RenderSettings.fogDensity = 0.002f;
		DayNightCycle d = null; Moods m = null; GameObject player = null;
		Color sky = new Color(0.4f, 0.6f, 0.8f);
		Host.Build(() =>
		{
			(d = new GameObject("day").AddComponent<DayNightCycle>()).enabled = false;
			d.SkyDayTop = sky; d.SkyNightHor = sky;
			GameObject zone = new GameObject("cave");
			BoxCollider box = zone.AddComponent<BoxCollider>();
			box.isTrigger = true; box.size = new Vector3(10, 10, 10);
			m = zone.AddComponent<Moods>();
			m.TimeDay = d; m.TintDay = new Color(0.5f, 0.5f, 0.5f); m.TintNight = new Color(0, 0, 1); m.FogDens = 0.02f;
			player = new GameObject("player");
			player.transform.position = new Vector3(50, 0, 0);
			player.AddComponent<BoxCollider>();
			// A trigger reports contacts only when one side has a rigidbody, so the player gets a
			// kinematic one with its box.
			player.AddComponent<Rigidbody>().isKinematic = true;
			m.Player = player.transform;
		});
		Host.Frame(0.5f);
		player.transform.position = Vector3.zero;
		Host.Frames(2, 0.5f);
		Color tint = new Color(0.5f, 0.5f, 0.5f);
		Near(Color.Lerp(sky, sky * tint, 0.5f), d.SkyDayTop);
		// One second inside is half the fade: the sky is halfway to its tinted colour and fog is
		// 0.011, halfway from 0.002 to 0.02.
		Assert.Equal(0.011f, RenderSettings.fogDensity, 4);
		Host.Frames(4, 0.5f);
		Near(sky * tint, d.SkyDayTop);
		// SkyNightHor takes the night tint, so each colour gets the tint of its own time.
		Near(sky * new Color(0, 0, 1), d.SkyNightHor);

		player.transform.position = new Vector3(50, 0, 0);
		Host.Frames(5, 0.5f);
		Near(sky, d.SkyDayTop);
		Assert.Equal(0.002f, RenderSettings.fogDensity, 4);
		d.SkyDayTop = Color.red;
		Host.Frames(2, 0.5f);
		// 2.5 s after leaving, sky and fog are back, and a colour set afterwards is not
		// overwritten, so Moods stops writing once it has let go.
		Near(Color.red, d.SkyDayTop);
	}

	// A light turned to (50, 30, 0), a main camera at (10, 0, 20) and the shadow camera object holding `T`.
	static T SunScene<T>(out Camera cam, out Light light, out Camera main) where T : MonoBehaviour
	{
		Camera c = null, mc = null; Light l = null; T s = null;
		Host.Build(() =>
		{
			mc = MainCam(new Vector3(10, 0, 20));
			l = NewLight("sun");
			l.transform.rotation = Quaternion.Euler(50, 30, 0);
			l.intensity = 0.8f;
			GameObject g = new GameObject("shadow camera");
			c = g.AddComponent<Camera>();
			s = g.AddComponent<T>();
			// dynamic lets one helper set the same-named fields on either SunLight or SunLightGI.
			dynamic ds = s;
			ds.MyLight = l; ds.Cam = c; ds.DepthShader = Shader.Find("depth"); ds.Res = 64; ds.StaticSetting = (LayerMask)8;
		});
		cam = c; light = l; main = mc;
		return s;
	}

	[Fact]
	public void SunLight_PlacesShadowCameraAndTakesNearAndFarPassesOnTheirTimers()
	{
		TestWorld.Fresh();
		DayNightCycle.DayScale = 2;
		SunLight s = SunScene<SunLight>(out Camera cam, out Light light, out Camera main);
		Host.Frames(2, 0.1f);
		Vector3 fwd = light.transform.forward;
		Assert.True(cam.enabled && cam.targetTexture == s.CloseDepth && cam.replacementShader == s.DepthShader);
		// A close pass uses orthographic size 50 and culling mask 8, the StaticSetting; the camera
		// sits 250 back along the light's direction from the main camera.
		Assert.Equal((50f, 8), (cam.orthographicSize, cam.cullingMask));
		Near(main.transform.position - fwd * 250, s.transform.position);
		Near(fwd, Shader.GetGlobalVector("SunDirection"));
		Assert.Same(s.CloseDepth, Shader.GetGlobalTexture("SunDepth"));
		Assert.Equal(0.8f, Shader.GetGlobalFloat("SunBrightness"));
		Assert.True(Shader.IsKeywordEnabled("ShadOn") && Shader.IsKeywordEnabled("SunOn") && Shader.IsKeywordEnabled("DistShadOn"));
		Assert.False(Shader.IsKeywordEnabled("FarOn"));

		// Count the passes as they begin (the camera stays on for the frame after a close pass too).
		int close = 0, far = 0;
		RenderTexture last = cam.targetTexture;
		for (int f = 0; f < 195; f++)
		{
			bool was = cam.enabled;
			Host.Frame(0.1f);
			if (!cam.enabled || (was && cam.targetTexture == last)) continue;
			last = cam.targetTexture;
			if (last == s.CloseDepth) close++;
			if (last == s.FarDepth) { far++; Assert.True(Shader.IsKeywordEnabled("FarOn") && cam.orthographicSize == 250); }
		}
		Assert.Equal((3, 3), (close, far));
		// 19.7 is all frame time so far, 2 + 195 frames of 0.1 s, and cloudoff has moved -40 for
		// each second of it.
		Assert.Equal(-40f * 19.7f, s.cloudoff, 1);

		Vector3 at = s.transform.position;
		main.transform.position += new Vector3(3, 0, 0);
		Host.Frame(0.1f);
		// A 3-unit move of the main camera leaves the shadow camera in place; at 13 units it
		// catches up by the whole offset.
		Near(at, s.transform.position);
		main.transform.position += new Vector3(10, 0, 0);
		Host.Frame(0.1f);
		Near(at + new Vector3(13, 0, 0), s.transform.position);
	}

	[Fact]
	public void SunLightGI_TakesTheGIPassEveryFifthFrameAndHoldsDepthPassesBack()
	{
		TestWorld.Fresh();
		SunLightGI s = SunScene<SunLightGI>(out Camera cam, out Light light, out Camera main);
		var seen = new List<(bool on, RenderTexture target, Shader shader)>();
		for (int f = 0; f < 10; f++) { Host.Frame(0.1f); seen.Add((cam.enabled, cam.targetTexture, cam.replacementShader)); }
		Assert.Equal((true, s.CloseDepth, s.DepthShader), seen[1]);
		Assert.Equal((true, s.GI, (Shader)null), seen[4]);
		Assert.Equal((true, s.FarDepth, s.DepthShader), seen[5]);
		// Frames 4 and 9 take the GI pass with no replacement shader, and frame 5 takes the far
		// depth pass right after, so a GI frame pushes a depth pass to the frame that follows.
		Assert.Equal((true, s.GI, (Shader)null), seen[9]);
		Assert.Same(s.GI, Shader.GetGlobalTexture("SunGI"));
		// SunPosGI lies 250 ahead of the main camera along the light, on the opposite side from
		// the shadow camera's position.
		Near(main.transform.position + light.transform.forward * 250, Shader.GetGlobalVector("SunPosGI"));
	}

	// The GI probe object: an orthographic camera with RenderGIPlane (render textures, 32 px, layers 1/2/4).
	static RenderGIPlane GiPlane(out Camera cam)
	{
		GameObject g = new GameObject("gi probe");
		cam = g.AddComponent<Camera>();
		RenderGIPlane gi = g.AddComponent<RenderGIPlane>();
		gi.UseRenderTexture = true; gi.resolution = 32;
		gi.ColorShader = Shader.Find("colour"); gi.NormShader = Shader.Find("normal"); gi.PosShader = Shader.Find("position");
		// Masks 1, 2 and 4 select the layers of the colour, normal and position passes, and the
		// pass test reads them back from cullingMask.
		gi.original = 1; gi.Occluders = 2; gi.DiffuseDepth = 4;
		return gi;
	}

	[Fact]
	public void RenderGIPlane_PublishesSkyAndGIGlobalsFadesOcclusionAndCyclesThreePasses()
	{
		TestWorld.Fresh();
		RenderGIPlane gi = null; Camera cam = null;
		Host.Build(() =>
		{
			gi = GiPlane(out cam);
			gi.transform.position = new Vector3(5, 100, 5);
			gi.Sky = new Material(Shader.Find("sky"));
			gi.Skycolor = new Color(0.2f, 0.3f, 0.9f); gi.Wetness = 0.3f;
		});
		var passes = new List<(RenderTexture target, Shader shader, int mask)>();
		for (int f = 1; f <= 12; f++)
		{
			Host.Frame(0.1f);
			if (f == 2) Assert.Equal(0.5f, Shader.GetGlobalFloat("SkyOC"), 4);
			if (cam.enabled) passes.Add((cam.targetTexture, cam.replacementShader, cam.cullingMask));
		}
		// Twelve frames hold exactly one of each pass, in colour, normal, position order, each
		// with its own target, shader and mask.
		Assert.Equal(new[] { (gi.RendTex, gi.ColorShader, 1), (gi.RendTexNorm, gi.NormShader, 2), (gi.RendTexPos, gi.PosShader, 4) }, passes);
		Assert.Equal(0.35f, gi.OCAmount, 2);
		Near(gi.Skycolor, Shader.GetGlobalVector("Skycolor")); Near(gi.Skycolor, gi.Sky.GetColor("_TopColor"));
		Assert.Equal(0.3f, Shader.GetGlobalFloat("Wet"));
		Assert.Same(gi.RendTex, Shader.GetGlobalTexture("OrthRend"));
		// OrthRend publishes the colour pass's target, and ProbPos the probe's position.
		Near(gi.transform.position, Shader.GetGlobalVector("ProbPos"));

		// A six-sided sky gives the environment map each image on its own face (+X -X +Y -Y +Z -Z).
		string[] sides = { "_RightTex", "_LeftTex", "_UpTex", "_DownTex", "_FrontTex", "_BackTex" };
		Color[] colours = { Color.red, Color.green, Color.blue, Color.white, Color.yellow, Color.black };
		RenderSettings.skybox = new Material(Shader.Find("six sided"));
		for (int i = 0; i < 6; i++)
		{
			Texture2D t = new Texture2D(2, 2);
			t.SetPixels(Enumerable.Repeat(colours[i], 4).ToArray());
			RenderSettings.skybox.SetTexture(sides[i], t);
		}
		gi.generatrmap = true;
		Host.Frame(0.1f);
		// Every pixel of a 2 x 2 side image has one colour, so pixel 3 of a face shows which image
		// landed there; Unity's CubemapFace counts +X, -X, +Y, -Y, +Z, -Z in the same order as
		// sides.
		for (int i = 0; i < 6; i++) Near(colours[i], gi.generated.GetPixels((CubemapFace)i)[3]);
		Assert.Same(gi.generated, Shader.GetGlobalTexture("CubeM"));

		// Without render textures each pass is read back, the last read-back of that pass destroyed.
		gi.UseRenderTexture = false;
		Assert.True(Host.RunUntil(() => gi.RendTexStatic, 30, 0.1f));
		Texture2D read = gi.RendTexStatic;
		Assert.True(Host.RunUntil(() => gi.RendTexStatic != read, 30, 0.1f));
		// A destroyed Texture2D compares equal to null, which is how the previous read-back is
		// shown destroyed.
		Assert.True(read == null);
	}

	[Fact]
	public void CamFollowGI_KeepsProbeAbovePlayerAndRestartsItOnceAfterAMove()
	{
		TestWorld.Fresh();
		RenderGIPlane gi = null; Camera cam = null; CamFollowGI follow = null;
		Host.Build(() =>
		{
			gi = GiPlane(out cam);
			gi.Player = new GameObject("player").transform;
			(follow = gi.gameObject.AddComponent<CamFollowGI>()).GiScript = gi;
		});
		// Before any frame, the probe already sits 100 above the player at the origin.
		Near(new Vector3(0, 100, 0), follow.transform.position);
		// Counts the frames, out of the given number, in which the GI camera is enabled.
		int Renders(int frames) { int n = 0; for (int f = 0; f < frames; f++) { Host.Frame(); if (cam.enabled) n++; } return n; }
		Host.Frames(90);
		Assert.Equal(1, Renders(120));  // back to one render in FrameSave+4 frames

		gi.Player.position = new Vector3(60, 0, 0);
		Host.Frame();
		Near(new Vector3(60, 100, 0), follow.transform.position);
		Assert.Equal(1, Renders(5));
		// A 60-unit move shifts the probe and brings one render, then it stays idle for 100
		// frames.
		Assert.Equal(0, Renders(100));
		gi.Player.position = new Vector3(100, 0, 0);
		Host.Frame();
		// A further 40-unit move leaves the probe at x 60, so 40 units is below the distance that
		// shifts it.
		Near(new Vector3(60, 100, 0), follow.transform.position);
	}

	[Fact]
	public void SmallPublishers_SetTheirGlobalsReplacementShadersTargetsAndWaterOffsets()
	{
		TestWorld.Fresh();
		LightCam lc = null; Camera lightCam = null, replaced = null; WaterDepthRender wd = null; AnimateWater water = null;
		Host.Build(() =>
		{
			MainCam(new Vector3(30, 10, 40));
			(lightCam = new GameObject("light cam").AddComponent<Camera>()).orthographicSize = 10;
			lc = lightCam.gameObject.AddComponent<LightCam>();
			lc.MyCam = lightCam; lc.RenderWith = Shader.Find("lit");
			new GameObject("sky").AddComponent<SkyCol>().SkyTop = new Color(0.2f, 0.3f, 0.4f, 0.5f);
			SphereOcclude sphere = new GameObject("sphere").AddComponent<SphereOcclude>();
			sphere.transform.position = new Vector3(1, 2, 3); sphere.transform.localScale = new Vector3(4, 4, 4);
			replaced = new GameObject("replaced").AddComponent<Camera>();
			replaced.gameObject.AddComponent<RenderWithShader>().shader = Shader.Find("replacement");
			wd = new GameObject("water depth").AddComponent<WaterDepthRender>();
			wd.gameObject.AddComponent<Camera>();
			wd.Res = 64; wd.shad = Shader.Find("depth"); wd.Depth = 3;
			water = new GameObject("water").AddComponent<AnimateWater>();
			water.transform.position = new Vector3(0, -5, 0);
			water.Water = new Material(Shader.Find("water"));
			water.Speed = new Vector2(1, 0); water.Speed2 = new Vector2(0, 2); water.CurrentDepth = 10;
		});
		// The replacement shader is already set during Build, before any frame.
		Assert.Equal("replacement", replaced.replacementShader.name);
		Host.Frame(0.5f);
		Camera depthCam = wd.GetComponent<Camera>();
		RenderTexture first = lc.RendTex;
		Assert.True(lightCam.targetTexture == first && first.width == 512 && lightCam.replacementShader == lc.RenderWith);
		Assert.Same(first, Shader.GetGlobalTexture("Lightstex"));
		// GridSize is the light camera's orthographic size over the 512 texture width: 10 / 512.
		Assert.Equal(10f / 512, Shader.GetGlobalFloat("GridSize"), 6);
		// SkyCol publishes its top colour with alpha set to 1.
		Near(new Color(0.2f, 0.3f, 0.4f, 1), Shader.GetGlobalVector("Skycolor"));
		Near(new Vector3(1, 2, 3), Shader.GetGlobalVector("SpherePos"));
		// SphereScale is half the sphere's uniform scale of 4.
		Assert.Equal(2f, Shader.GetGlobalFloat("SphereScale"));
		Assert.True(depthCam.targetTexture == wd.texx && wd.texx.width == 64 && depthCam.replacementShader == wd.shad);
		Assert.Same(wd.texx, Shader.GetGlobalTexture("_WATT"));
		// The water follows the main camera on x and z, (30, 40), and keeps its own height of -5.
		Near(new Vector3(30, -5, 40), water.transform.position);

		Host.Frames(3, 0.5f);
		Assert.Same(first, lc.RendTex);
		// Three more frames keep the same light texture, while the water depth renderer has
		// switched itself and its camera off.
		Assert.False(depthCam.enabled || wd.enabled);
		Assert.Equal(0.5f, Shader.GetGlobalFloat("DepthTest"));
		Near(new Vector2(1, 0), water.Water.GetVector("off1"));
		Near(new Vector2(0, -4), water.Water.GetVector("off3"));
		Assert.Equal((1.5f, 4f), (water.Water.GetFloat("xoff"), water.Water.GetFloat("xoff2")));
	}

	[Fact]
	public void Flipnorm_And_VertexColor_BakeMeshUVsAndVertexColours()
	{
		TestWorld.Fresh();
		MeshFilter flip = null, groups = null, textured = null; Flipnorm fn = null; VertexColor vc = null;
		Host.Build(() =>
		{
			flip = new GameObject("flip").AddComponent<MeshFilter>();
			flip.mesh = new Mesh { vertices = new Vector3[2], uv = new[] { new Vector2(0.2f, 0.5f), new Vector2(1, 0) } };
			fn = flip.gameObject.AddComponent<Flipnorm>();

			groups = new GameObject("armour").AddComponent<MeshFilter>();
			groups.mesh = new Mesh { vertices = new[] { new Vector3(0, 0, 2), new Vector3(0, 0, 0.5f) } };
			vc = groups.gameObject.AddComponent<VertexColor>();
			vc.VertCol = Color.red; vc.Metallic1 = 0.5f; vc.UseTeamColor = true;
			vc.VertCol2 = Color.green; vc.Metallic2 = 1; vc.GroupStart2 = new Vector3(0, 0, 1); vc.GroupWidth2 = new Vector3(0, 0, 1);

			textured = new GameObject("cloth").AddComponent<MeshFilter>();
			textured.mesh = new Mesh { vertices = new Vector3[1], uv = new[] { new Vector2(0.75f, 0.25f) } };
			VertexColor t = textured.gameObject.AddComponent<VertexColor>();
			t.Texture = new Texture2D(2, 2);
			t.Texture.SetPixel(1, 0, new Color(0.8f, 1, 0.5f));
			t.VertCol = new Color(0.5f, 1, 1); t.DynamicRange = 2;
		});
		fn.FlipNormals = true;
		Host.Frame();
		Assert.False(fn.FlipNormals);
		// FlipNormals is cleared after one frame; each u becomes 1 - u, so (0.2, 0.5) turns into
		// (0.8, 0.5) and (1, 0) into (0, 0).
		Near(new Vector4(0.8f, 0.5f, 0, 0), new Vector4(flip.sharedMesh.uv[0].x, flip.sharedMesh.uv[0].y, flip.sharedMesh.uv[1].x, flip.sharedMesh.uv[1].y));

		Near(new Color(1, 0, 0, 0.745f), groups.sharedMesh.colors[0]);
		Near(new Color(0, 1, 0, 0.49f), groups.sharedMesh.colors[1]);
		Near(new Color(0.32f, 0.9f, 0.25f, 0), textured.sharedMesh.colors[0]);

		vc.VertCol = Color.blue; vc.UseTeamColor = false; vc.UpdateColor = true;
		Host.Frame();
		Assert.False(vc.UpdateColor);
		// UpdateColor is cleared the same way; the rebuild uses blue without team colour, and the
		// first vertex's alpha goes from 0.745 to 0.245.
		Near(new Color(0, 0, 1, 0.245f), groups.sharedMesh.colors[0]);
	}

	[Fact]
	public void OcclusionMapGen_BakesRoomOcclusionFromLinecastsOntoThePlane()
	{
		TestWorld.Fresh();
		OcclusionMapGen o = null; MeshRenderer plane = null;
		Host.Build(() =>
		{
			o = new GameObject("room").AddComponent<OcclusionMapGen>();
			o.length = 4; o.Width = 4; o.CubeSize = 1;
			plane = new GameObject("plane").AddComponent<MeshRenderer>();
			plane.material = new Material(Shader.Find("map"));
			o.PlaneOb = plane.transform;
		});
		o.GenerateMap = true;
		Host.Frame();
		Assert.False(o.GenerateMap);
		Assert.Same(o.Map, plane.material.mainTexture);
		Near(new Vector3(0, -200, 0), plane.transform.position);
		// GenerateMap is cleared after one bake; the plane is moved to y -200 and scaled to 4.
		Near(new Vector3(4, 4, 4), plane.transform.localScale);
		// Cell 5 of the 4 x 4 room is row 1, column 1, at (1, 0, -1).
		Near(new Vector3(1, 0, -1), o.Grid[5]);
		float open = o.Colors[5].r;
		Assert.True(open > 0 && o.Colors[5].b == open);
		// Cell 0 gets alpha 1 and cell 5 alpha 0; in the 4-wide map, pixel 10 of 16 is at (2, 2).
		Assert.Equal((1f, 0f), (o.Colors[0].a, o.Colors[5].a));
		Assert.Equal(open, o.Map.GetPixel(2, 2).r);   // cell 5 lands on pixel 10 of the reversed map

		// A wall between the first two rows and the rest.
		BoxCollider wall = new GameObject("wall").AddComponent<BoxCollider>();
		wall.transform.position = new Vector3(0, 0, -0.5f); wall.size = new Vector3(10, 1, 0.2f);
		o.GenerateMap = true;
		Host.Frame();
		// The wall across the room blocks the paths reaching cell 5, lowering its red by at least
		// 0.1.
		Assert.InRange(o.Colors[5].r, 0.01f, open - 0.1f);

		// A room 6 cells along its rows and 4 rows deep: every row starts on the same side, one cell after the last.
		o.length = 6; o.Width = 4;
		o.GenerateMap = true;
		Host.Frame();
		for (int row = 0; row < 4; row++) Near(new Vector3(3, 0, row - 2), o.Grid[row * 6]);
		Near(new Vector3(-2, 0, 1), o.Grid[23]);
	}

	[Fact]
	public void OCRoom_ShowsRoomWhilePlayerIsInsidePartnersHoldAndPositionRoomFollows()
	{
		TestWorld.Fresh();
		Transform head = null, body = null;
		OCRoom a = null;
		MeshRenderer aIn = null, aLamp = null, aOut = null, bIn = null, bOut = null;
		MeshRenderer Part() { return new GameObject("part").AddComponent<MeshRenderer>(); }
		OCRoom Room(float x, MeshRenderer inside, MeshRenderer outside)
		{
			BoxCollider box = new GameObject("room").AddComponent<BoxCollider>();
			box.transform.position = new Vector3(x, 0, 0); box.isTrigger = true; box.size = new Vector3(10, 10, 10);
			OCRoom r = box.gameObject.AddComponent<OCRoom>();
			// Each room shows its Visible objects and hides its NotVisible ones while the body is
			// inside its trigger box, and does the reverse otherwise.
			r.Player = body; r.Visible = new[] { inside.gameObject }; r.NotVisible = new[] { outside.gameObject };
			return r;
		}
		Host.Build(() =>
		{
			head = new GameObject("head").transform;
			body = new GameObject("body").transform;
			body.position = new Vector3(60, 0, 0);
			body.gameObject.AddComponent<BoxCollider>();
			body.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			PositionRoom pr = body.gameObject.AddComponent<PositionRoom>();
			// PositionRoom keeps the body under the head: YOff -1.5 brings a head at height 1.5
			// down to 0.
			pr.Player = head; pr.YOff = -1.5f;
			aIn = Part(); aLamp = Part(); aLamp.transform.parent = aIn.transform; aOut = Part(); bIn = Part(); bOut = Part();
			a = Room(0, aIn, aOut);
			OCRoom b = Room(20, bIn, bOut);
			a.Partners = new[] { b }; b.Partners = new[] { a };
		});
		// Moves the head and runs two frames so the body and both rooms have updated before the
		// checks.
		void Go(float x) { head.position = new Vector3(x, 1.5f, 0); Host.Frames(2); }
		Go(60);
		Near(new Vector3(60, 0, 0), body.position);
		Assert.False(aIn.enabled || aLamp.enabled || bIn.enabled);
		Assert.True(aOut.enabled && bOut.enabled);
		Go(0);
		// The lamp is a child of aIn and is switched with it.
		Assert.True(a.PlayerPresent && aIn.enabled && aLamp.enabled);
		Assert.False(aOut.enabled || bIn.enabled);
		Go(20);
		Assert.True(bIn.enabled && aIn.enabled);   // a is held while its partner has the player
		Assert.False(bOut.enabled || aOut.enabled);
		Go(50);
		// Leaving both rooms releases the hold, and each room falls back to its outside parts.
		Assert.False(aIn.enabled || aLamp.enabled || bIn.enabled);
		Assert.True(aOut.enabled && bOut.enabled);
	}

	[Fact]
	public void ObjectVisibility_SumsTaggedLightsWithShadowLinecastsOnItsIndicator()
	{
		TestWorld.Fresh();
		ObjectVisibility v = null;
		Host.Build(() =>
		{
			Light sun = NewLight("sun");
			sun.gameObject.tag = "light"; sun.type = LightType.Directional;
			// Pitch 90 points the sun straight down, so only blocks above the player can shade it.
			sun.transform.rotation = Quaternion.Euler(90, 0, 0);
			Light lamp = NewLight("lamp");
			lamp.gameObject.tag = "light"; lamp.range = 10; lamp.shadows = LightShadows.Hard;
			lamp.transform.position = new Vector3(5, 0, 0);
			v = new GameObject("player").AddComponent<ObjectVisibility>();
			v.Layers = 1 << 8;
			v.BrightIndicate = new Material(Shader.Find("meter"));
			v.Brightest = Color.white; v.Darkest = Color.black;
		});
		Host.Frames(2);
		Assert.Equal(0.5f + 0.125f + 0.05f, v.Visibility, 4);
		// The indicator is 0.675 of the way from Darkest (black) to Brightest (white).
		Near(new Color(0.675f, 0.675f, 0.675f, 1), v.BrightIndicate.color);

		void Block(Vector3 at, Vector3 size, int layer)
		{
			BoxCollider b = new GameObject("block") { layer = layer }.AddComponent<BoxCollider>();
			b.transform.position = at; b.size = size;
		}
		Block(new Vector3(0, 5, 0), new Vector3(4, 1, 4), 0);
		Host.Frame();
		Assert.Equal(0.675f, v.Visibility, 4);   // not on a shadow layer
		Block(new Vector3(0, 6, 0), new Vector3(4, 1, 4), 8);
		Host.Frame();
		// A block above the player on shadow layer 8 removes 0.5, the sun's share.
		Assert.Equal(0.175f, v.Visibility, 4);
		Block(new Vector3(2.5f, 0, 0), new Vector3(0.2f, 2, 2), 8);
		Host.Frame();
		// A layer-8 block between the player and the lamp at x 5 removes the lamp's 0.125; the
		// remaining 0.05 is shaded by neither block.
		Assert.Equal(0.05f, v.Visibility, 4);
	}
}
