using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Units add to the static tallies every frame. Update copies them into the instance fields and
/// zeroes them. With several instances, whichever updates first reads and clears them.
/// </summary>
public class CrowdSounds : MonoBehaviour{


	public Transform Cam;
	//These sounds are the various layers of the crowd sound
	public AudioSource CheerMed,CheerLoud,CheerFight,CheerFightSmall,Running,Swords, SwordsSmall;
	//These are various settings
	public float VolumeScale = 1f;
	public float VolumeRadius = 100f;
	public float RadiusFade = 500f;
	public float CheerFadeSpeed = 1f, MaxCheerVolume = 1f, MaxCheerLoudVolume = 1f, MaxSwordVolume = 1f, RunFadeSpeed = 0.5f, SwordFadeSpeed = 0.1f;
	public int MaxWalking = 10000;

	//These are variables to keep track of changes from the units
	public static bool CheeringMedium, CheeringLoud, CheeringFight, PlayRunning, PlaySwords;
	public bool cheeringMedium, cheeringLoud;
	//These are set to true when units cheer (and fight/run when they do)
	//Which then tells the sound to update, they are then set back to false
	float loudcheertimer;

	/// <summary>
	/// With several instances, whichever updates first reads and clears these shared tallies.
	/// </summary>
	public static int UnitsFighting,UnitsRunning,UnitsTotal;
	public static float UnitsInRange;
	public int unitsFighting, unitsRunning, unitsTotal;
	public float unitsInRange;
	//Fights and Runs work similar, but they are set every frame by each unit
	//The sound then checks at the end of the frame how many units they got, and clears it
	public static List<int> WalkingAmount;
	public float stereo;
	public static Vector3 AveragePosition;
	public static float AverageDistance, AverageTotal, AverageVolume;
	//Because all units move together, the sound averages their positions, net distance from the camera, and amount of people
	//These are then processed in late update, which calculates the average position, distance, and volume
	public Vector3 averagePosition;
	public float averageDistance, averageVolume;
	public float CheerMedp, CheerLoudp, CheerFightp, CheerFightSmallp, Runningp, Swordsp, SwordsSmallp;




	// Use this for initialization
	void Start () {
	
		// Keeps the authored pitches so Update scales them by timeScale without compounding.
		CheerMedp = CheerMed.pitch;
		CheerLoudp = CheerLoud.pitch;
		CheerFightp = CheerFight.pitch;
		CheerFightSmallp = CheerFightSmall.pitch;
		Runningp = Running.pitch;
		Swordsp = Swords.pitch;
		SwordsSmallp = SwordsSmall.pitch;

		averagePosition = transform.position;
		CheerLoud.volume = 0;
		CheerMed.volume = 0;
		Running.volume = 0;
		Swords.volume = 0;
		SwordsSmall.volume = 0;
		CheerFight.volume = 0;
		CheerFightSmall.volume = 0;
	}
	
	// Update is called once per frame
	void Update () {

		//The Pitches have to be set to the time scale, as the crowd sound plays regardless
		float TimeS = Time.timeScale;
		CheerMed.pitch = CheerMedp * TimeS;
		CheerLoud.pitch = CheerLoudp * TimeS;
		CheerFight.pitch = CheerFightp * TimeS;
		CheerFightSmall.pitch = CheerFightSmallp * TimeS;
		Running.pitch = Runningp * TimeS;
		Swords.pitch = Swordsp * TimeS;
		SwordsSmall.pitch = SwordsSmallp * TimeS;

		// Averages are only taken once AverageTotal reaches the previous frame's unitsTotal, since
		// unitsTotal is refreshed further down. Until then averagePosition keeps its old value.
		if (AverageTotal >=unitsTotal && unitsTotal > 0) {
			unitsInRange = UnitsInRange;
			UnitsInRange = 0;
			averagePosition = AveragePosition/unitsInRange;
			AverageTotal = 0;
			AveragePosition = new Vector3 (0f, 0f, 0f);
			AverageDistance = 0f;
			averageVolume = AverageVolume;
			AverageVolume = 0;
		}
		//Once all units are accounted for, the averages are calculated, Position, distance, and volume is updated
		Debug.DrawLine (transform.position, averagePosition, Color.green);

		float distanceAveraged = Vector3.Distance (transform.position, averagePosition);
		//The trans.po - average is used to get the distance to the average
		//AVG volume and AVG pos are used to pull the camera towards the units, as the camera gets closer the units are harder to tell apart visually
		//This prevents that, as well as adds weight to the argument that the camera moving closer should get louder
		float towards = Mathf.Min(1f,averageVolume/2500f);
		float towardsVol = Mathf.Min(1f,averageVolume/1000f);
		Vector3 AvgPos = averagePosition;
		AvgPos = Vector3.Lerp (AvgPos, Cam.position, towards);
		AvgPos = averagePosition;
		//Moves the sound closer to the average position, as well as moving faster if farther away
		transform.position = Vector3.MoveTowards(transform.position, AvgPos,((6+distanceAveraged*2)*Time.deltaTime));

		//Slightly weakens the sound for being above, but not at the same hight as the averaged position
		float followdistOffset = Mathf.Min(1f,(1-Mathf.Abs(Cam.position.y - AvgPos.y)/60));
		//Units towards, prevents it from getting too loud, based on how many units there are
		float unitsTowards = unitsTotal/3000 * towards;
		unitsTowards = towards + 0.1f;
		stereo = 0f;
		Vector3 campos = Cam.position;

		//Distance of the camera to this, used to set the spatial blend, and distance progress
		float distanceCamera = Vector3.Distance (campos, transform.position);
		// Within VolumeRadius the distance counts as zero, so the layers stay fully 2D there.
		distanceCamera = Mathf.Max (0f,distanceCamera - VolumeRadius);
		//Various calculations from distance to desired stereo of sounds
		stereo = Mathf.Max (0f,distanceCamera /RadiusFade);

		// The 0.4 power ramps the blend quickly near the radius. For example, 100 past it with
		// RadiusFade 500 gives 0.2^0.4 ≈ 0.53.
		stereo = Mathf.Min (1f, Mathf.Pow(stereo,0.4f));
		CheerMed.spatialBlend = stereo;
		CheerLoud.spatialBlend = stereo;
		CheerFight.spatialBlend = stereo;
		CheerFightSmall.spatialBlend = stereo*2; //Small doesn't need to be as close to be heard
		Running.spatialBlend = stereo;
		Swords.spatialBlend = stereo;


		//Cache the amount units from the (Unity Static) Fighting/Running
		cheeringLoud = CheeringLoud;
		cheeringMedium = CheeringMedium;
		unitsFighting = UnitsFighting;
		unitsRunning = UnitsRunning;
		// unitsTotal here is still last frame's count; it is refreshed on the next line.
		unitsRunning = (int)(unitsRunning*(averageVolume/unitsTotal)); //Depending on units size, running also needs to increase
		unitsTotal = UnitsTotal;
		//Clear them to be added too against later
		UnitsFighting = 0;
		UnitsRunning = 0;
		UnitsTotal = 0;
		//If running, gets louder with more units actually moving
		if (unitsRunning >10) {
			// For example, 250 running units gives 0.5 before the cap.
			float vol = unitsRunning/500f;

			Running.volume = Mathf.Min(0.6f * VolumeScale *towards *followdistOffset, vol);
		} else 
			//Otherwise fades out over time
			Running.volume = Mathf.Max (0f, Running.volume - RunFadeSpeed * Time.deltaTime);
		
		// At 10 or fewer fighters both sword layers fade out instead of cutting to zero.
		if (unitsFighting >10) {
			//More fighting = louder, but can't exceed max volume
			float vol = Mathf.Min(1f,unitsFighting/400f);
			Swords.volume = Mathf.Min(MaxSwordVolume*VolumeScale*towards, vol);
			//Extra fights sword is more noticeable as more are fighting, so this equation helps gradually add more
			float volsmall = Mathf.Min(1f,unitsFighting/20f);
			SwordsSmall.volume = Mathf.Min(MaxSwordVolume*VolumeScale,volsmall);
		} else {
			//Otherwise fades out over time
			Swords.volume = Mathf.Max (0f, Swords.volume - SwordFadeSpeed * Time.deltaTime);
			SwordsSmall.volume = Mathf.Max (0f, SwordsSmall.volume - SwordFadeSpeed * Time.deltaTime);
		}


		//Cheer sounds
		if (CheeringLoud) {
			//Loud cheering, fades in, and fades out the medium cheer
			CheerLoud.volume = Mathf.Min(MaxCheerLoudVolume * VolumeScale*unitsTowards,CheerLoud.volume + 2 * Time.deltaTime);
			CheerMed.volume = Mathf.Max (0f,CheerMed.volume -CheerFadeSpeed*Time.deltaTime);

			//the Loud cheering is meant for certain points in units
			//So they are set to false when called, this timers depletes that when loud cheering to keep it playing
			loudcheertimer += Time.deltaTime;
			// CheeringLoud is cleared after 2 seconds of continuous loud cheering. The timer
			// resets only on a frame where it is false.
			if (loudcheertimer >=2) {
				CheeringLoud = false;
			}
		} else {
			//Resets the loud cheering
			loudcheertimer = 0;

			// Medium and fight cheering are only handled on frames without loud cheering.
			if (CheeringMedium) {
				//Fades out the loud cheer, and fades in the medium cheer
				CheerLoud.volume = Mathf.Max (0f,CheerLoud.volume - CheerFadeSpeed*0.5f*Time.deltaTime);
				CheerMed.volume = Mathf.Min (MaxCheerVolume * VolumeScale*unitsTowards,CheerMed.volume+CheerFadeSpeed*Time.deltaTime);

			} else {
				//Fades out both
				CheerLoud.volume = Mathf.Max (0f,CheerLoud.volume - CheerFadeSpeed*Time.deltaTime);
				CheerMed.volume = Mathf.Max (0f,CheerMed.volume -CheerFadeSpeed*Time.deltaTime);
			}

			//Cheering fight works much like running and sword clash
			if (CheeringFight && unitsTotal >= 600) {
				//Slowly adds cheering fight as a layer (over falg charge for example)
				CheerFight.volume = Mathf.Min (MaxCheerVolume * VolumeScale *unitsTowards, CheerFight.volume+2*Time.deltaTime);
				//Again, makes a distinction of how many units, but only after a large amount
				//Very few seem unrealistic, so adds a second layer of cheering that informs of larger armies
				CheerFightSmall.volume =  Mathf.Min (MaxCheerVolume*towardsVol*VolumeScale*0.5f, CheerFightSmall.volume+CheerFadeSpeed*0.5f*Time.deltaTime);
			} else {
				// This branch is also reached with CheeringFight set but fewer than 600 units. The
				// small layer fades at about a quarter of the main rate.
				CheerFight.volume = Mathf.Max (0f,CheerFight.volume- CheerFadeSpeed*Time.deltaTime);
				CheerFightSmall.volume = Mathf.Max (0f,CheerFightSmall.volume- CheerFadeSpeed*0.24f*Time.deltaTime);
			}
		}
	}
		

}
