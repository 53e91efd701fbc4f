/*
 * While the Player is inside this trigger, fades the DayNightCycle sky colors toward copies
 * multiplied by TintDay, TintDawn and TintNight, and fog density toward FogDens; leaving fades
 * them back. The untinted colors and fog density are captured once in Start, and one CurrentFade
 * from 0 to 1 serves both directions, so leaving mid-fade reverses from where it stopped. During a
 * fade FadeToTint rewrites TimeDay's six sky fields every frame, replacing other writes to them.
 */
using UnityEngine;

public class Moods : MonoBehaviour 
{
	public DayNightCycle TimeDay;
	//These colors will be tints applied to the sky
	public Color TintDay;
	public Color TintDawn;
	public Color TintNight;
	private Color SkyDayHor;
	private Color SkyDayTop;
	private Color SkyMorningHor;
	private Color SkyMorningTop;
	private Color SkyNightHor;
	private Color SkyNightTop;

	public Transform Player;
	
	/// <summary>
	/// CurrentFade moves FadeMult per second, so 0.5 makes a full fade take two seconds.
	/// </summary>
	public float FadeMult = 0.5f;	
	private float CurrentFade = 0;
	//Use Only These!
	private Color SkyDayHorTint;
	private Color SkyDayTopTint;
	private Color SkyMorningHorTint;
	private Color SkyMorningTopTint;
	private Color SkyNightHorTint;
	private Color SkyNightTopTint;
	
	private bool FadeInTint;
	private bool FadeOutTint;
	private float Fogdns;
	public float FogDens = 0.01f; // density for cave-style mood. Half as thick for day-night mood
	
	
	// Use this for initialization
	void Start () 
	{
		
		Fogdns = RenderSettings.fogDensity;
		SkyDayHor = TimeDay.SkyDayHor;
		SkyDayTop = TimeDay.SkyDayTop;
		SkyMorningHor = TimeDay.SkyMorningHor;
		SkyMorningTop = TimeDay.SkyMorningTop;
		SkyNightHor = TimeDay.SkyNightHor;
		SkyNightTop = TimeDay.SkyNightTop;
		
		SkyDayHorTint = SkyDayHor * TintDay;
		SkyDayTopTint = SkyDayTop * TintDay;
		SkyMorningHorTint = SkyMorningHor * TintDawn;
		SkyMorningTopTint = SkyMorningTop * TintDawn;
		SkyNightHorTint = SkyNightHor * TintNight;
		SkyNightTopTint = SkyNightTop * TintNight;
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		if(FadeInTint)
		{
			if(CurrentFade<=1)
			{
				CurrentFade = CurrentFade + (Time.deltaTime*FadeMult);
			}
			// The step can overshoot 1, so it is clamped before FadeToTint uses it.
			if(CurrentFade>=1)
			{
				CurrentFade = 1;
			}
			FadeToTint();
			if(CurrentFade>=1)
			{
				FadeInTint= false;
			}
		}
		
		if(FadeOutTint)
		{
			if(CurrentFade>0)
			{
				CurrentFade = CurrentFade - (Time.deltaTime*FadeMult);
			}
			if(CurrentFade<=0)
			{
				CurrentFade = 0;
			}
			FadeToTint();
			if(CurrentFade<=0)
			{
				FadeOutTint = false;
			}
		}
	}
	void OnTriggerEnter(Collider other)
	{
		if(other.transform==Player)
		{
			// Clearing the opposite flag keeps only one fade running.
			FadeInTint = true;	
			FadeOutTint = false;
		}
	}
	void OnTriggerExit(Collider other)
	{
		if(other.transform==Player)
		{
			FadeOutTint = true;
			FadeInTint = false;
		}
	}
	void FadeToTint()
	{
		// At CurrentFade 0 this restores the density seen in Start; at 1 it is FogDens.
		RenderSettings.fogDensity = Mathf.Lerp(Fogdns,FogDens,CurrentFade);
		TimeDay.SkyDayHor = Color.Lerp(SkyDayHor, SkyDayHorTint, CurrentFade);
		TimeDay.SkyDayTop = Color.Lerp(SkyDayTop, SkyDayTopTint, CurrentFade);
		TimeDay.SkyMorningHor = Color.Lerp(SkyMorningHor, SkyMorningHorTint, CurrentFade);
		TimeDay.SkyMorningTop = Color.Lerp(SkyMorningTop, SkyMorningTopTint, CurrentFade);
		TimeDay.SkyNightHor = Color.Lerp(SkyNightHor, SkyNightHorTint, CurrentFade);
		TimeDay.SkyNightTop = Color.Lerp(SkyNightTop, SkyNightTopTint, CurrentFade);
	}
}
