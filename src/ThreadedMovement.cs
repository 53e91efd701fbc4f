/*
 * Simulates every soldier in the shared Units list: damage and target picking, breadth-first path
 * searches, grid-cell occupancy, steering with crowd and wall avoidance, and the final position,
 * gravity and animation step. Update runs on the main thread and handles six jobs. For each job
 * whose finished flag is set, it records the real time since that job last started, derives the
 * job's time step, hands a coroutine with the camera position to the matching MagicThread class,
 * and clears the flag. Each coroutine sets its flag again as its last step, so a job restarts only
 * after its pass ends or after a RestartThread flag forces it. Steering and movement are split at
 * HalfUnits: MoveThread steers the units below it and MoreTasks2 the rest, while MoreTasks and
 * Move2 apply movement to those same two ranges. All jobs read and write the same Soldier objects
 * and UnitGrid cells; only OccupyPosition and UnoccupyPosition, which share the gp list, are
 * synchronized.
 */
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Linq;
using System.IO;
using UniExtensions.Async;
using System;

public class ThreadedMovement : MonoBehaviour 
{
	/// <summary>
	/// Static, so every job sees one list. Awake replaces it with an empty list, and jobs index it
	/// by position, which is also how HalfUnits divides the work.
	/// </summary>
	public static List<SpriteManager.Soldier> Units;
	public Transform Cam;

	/// <summary>
	/// MoveThread raises pfcounter once per pass and resets it to 0 once it exceeds this value, so
	/// with 10 it cycles through 0 to 10.
	/// </summary>
	public int PathFrameSave = 10;
	int pfcounter;
	public bool DebugShowPaths;

	void Awake()
	{
		// Placeholder soldier parked far away at (9999, -9999, 9999). MoreTasks2 makes it the
		// Enemy of a player-driven unit that leaves an attack, so Enemy stays non-null while any
		// distance to it is huge.
		Temp = new SpriteManager.Soldier ();
		Temp.Trans = new CharacterRenderer.CharacterTransform ();
		Temp.Trans.Position = new Vector3(9999,-9999,9999);

		gp = new List<UnitGrid.GridPoint> ();
		lastpth = MaxPathFinders;

		// Frontier buffers for PathFind. Each search round copies AStarNext into AStar and refills
		// AStarNext with the next ring, so their fixed length bounds the cells one round can hold.
		// PathFind reads only entries it has just copied, so the values written here are
		// overwritten before use.
		AStarNext = new int[700];
		AStar = new int[700];
		for (int i = 0; i < 600; i++) {
			AStar [i] = 1;
		}
		// Zero vector serves throughout as the "not set" value for GoalLocation, InputDirection,
		// RotationDirection and CollisionPoint, so a real target at the world origin reads as no
		// target.
		zero = new Vector3 (0, 0, 0);

		Threaded = true;



		if (!Cam) {
			Cam = Camera.main.transform;
		}
		rnd = new System.Random ();

		Units = new List<SpriteManager.Soldier>();
		// All six finished flags start true, so the first Update launches every job at once.
		MoveThreadFinished = true;
		MoveThreadFinished2 = true;
		MoveThreadFinished3 = true;
		MoveThreadFinished4 = true;

		MoveThreadFinished5 = true;

		MoveThreadFinished7 = true;


	}
	int lastpth;
	int pc;
	int lastpc;
	int CurrentPaths;
	public int MaxPathRange;
	/// <summary>
	/// PathFind is only offered units while pc, the count of searches that actually ran in this
	/// ComputePaths pass, is below this cap.
	/// </summary>
	public int MaxPathFinders = 100;
	public int MaxPathDraw = 20;
	int[] AStar;
	int [] AStarNext;
	int AStarCounter;
	List<int> AStarTracker;
	public int TotalUnits;

	/// <summary>
	/// One flag per job. Update clears it when starting the job and the job sets it as its last
	/// step; Update also sets it when a RestartThread flag arrives.
	/// </summary>
	static bool MoveThreadFinished;
	static bool MoveThreadFinished2;
	static bool MoveThreadFinished3;
	static bool MoveThreadFinished4;
	static bool MoveThreadFinished5;
	static bool MoveThreadFinished7;

	public bool NotThreaded;
	public bool StressTest;
	public float[] stuffs;
	public int StressAmount = 99;
	System.Random rnd;

	float lasttime;
	float lasttime2;
	float lasttime3;
	float lasttime4;
	float lasttime5;
	float lasttime7;

	float delttime;
	float delttime2;
	float delttime3;
	float delttime4;
	float delttime5;
	float delttime7;

	public int ThreadCalls1;
	public int ThreadCalls2;
	public int ThreadCalls3;
	public int ThreadCalls4;
	public int ThreadCalls5;
	public int ThreadCalls7;

	float forcethread;
	float forcethreadcount;
	float forcethread2;
	float forcethread3;
	float forcethread4;
	float forcethread5;
	float forcethread7;
	float forcethreadcount2;
	float forcethreadcount3;
	float forcethreadcount4;
	float forcethreadcount5;
	float forcethreadcount7;

	public static bool Threaded;
	/// <summary>
	/// While job 1 runs, Update keeps adding deltaTime to this. Each time the job starts it is
	/// replaced by 1 divided by the real seconds since the previous start, so 0.05 s gives 20.
	/// </summary>
	public static float ThreadFPS;
	public static float ThreadFPS2;
	public static float ThreadFPS3;
	public static float ThreadFPS4;
	public static float ThreadFPS5;
	public static float ThreadFPS7;

	/// <summary>
	/// Real seconds between two starts of a job, scaled by timeScale. Senses counts damage timers
	/// down by Thread5time, and GetMoveDirection smooths direction with Threadtime.
	/// </summary>
	float Thread2time;
	float Thread3time;
	float Thread4time;
	float Thread5time;
	float Thread7time;
	float Threadtime;

	Vector3 zero;
	public Material mat;
	/// <summary>
	/// framemlt feeds ApplyMove's proximity slowdown; frametime scales run and walk animation
	/// speeds and delttime.
	/// </summary>
	public float framemlt;
	public float frametime;
	/// <summary>
	/// Reset each time MoreTasks starts. ApplyMove, called from both MoreTasks and Move2, adds one
	/// per unit that finds a lightly filled cell ahead while jobs run slow.
	/// </summary>
	public int ClearPaths;

	public List<Vector3> SearchDebug;
	SpriteManager.Soldier Temp;

	void Update()
	{



		timesince += Time.deltaTime;

		// A grid cell's Position is a Vector2 whose x and y map to world x and z. Lines are drawn
		// 1 above GroundHeight: from the unit to Path[0], then between consecutive cells for
		// indices below Count - 3.
		if (DebugShowPaths) {
			for (int u = 0; u < Units.Count; u++) {
				if (Units [u].Path.Count > 0) {
					Vector3 pos = new Vector3 (UnitGrid.TheGrid [Units [u].Path [0]].Position.x, UnitGrid.TheGrid [Units [u].Path [0]].GroundHeight + 1, UnitGrid.TheGrid [Units [u].Path [0]].Position.y);

					Debug.DrawLine (Units [u].Trans.Position, pos, Color.green);

					for (int o = 0; o < Units [u].Path.Count; o++) {
						if (o < Units [u].Path.Count - 3) {
							Vector3 pos2 = new Vector3 (UnitGrid.TheGrid [Units [u].Path [o]].Position.x, UnitGrid.TheGrid [Units [u].Path [o]].GroundHeight + 1, UnitGrid.TheGrid [Units [u].Path [o]].Position.y);
							Vector3 pos3 = new Vector3 (UnitGrid.TheGrid [Units [u].Path [o+1]].Position.x, UnitGrid.TheGrid [Units [u].Path [o+1]].GroundHeight + 1, UnitGrid.TheGrid [Units [u].Path [o+1]].Position.y);

							Debug.DrawLine (pos2, pos3, Color.green);
						}
					}
				}
			}
		}


		TotalUnits = Units.Count;

		// While job 1 is still running, a set MagicThread.RestartThread1 is consumed and the job
		// is marked finished, so the launch block below starts a new pass in this same frame. The
		// next five blocks repeat this for the other jobs.
		if (!MoveThreadFinished) {
			ThreadFPS += Time.deltaTime;
			forcethread += Time.deltaTime;
			forcethreadcount++;
			if (MagicThread.RestartThread1) {
				MagicThread.RestartThread1 = false;
				MoveThreadFinished = true;
				forcethread = 0;
				forcethreadcount = 0;
				Debug.Log ("Thread forced");
			}
		}
		if (!MoveThreadFinished2) {
			ThreadFPS2 += Time.deltaTime;
			forcethread2 += Time.deltaTime;
			forcethreadcount2++;
			if (MagicThread2.RestartThread2) {
				MagicThread2.RestartThread2 = false;
				MoveThreadFinished2 = true;
				forcethread2 = 0;
				forcethreadcount2 = 0;
				Debug.Log ("Thread 2 forced");
			}
		}
		if (!MoveThreadFinished3) {

			forcethread3 += Time.deltaTime;
			forcethreadcount3++;
			if (MagicThread3.RestartThread3) {
				MagicThread3.RestartThread3 = false;
				MoveThreadFinished3 = true;
				forcethread3 = 0;
				forcethreadcount3 = 0;
				Debug.Log ("Thread 3 forced");
			}
		}
		if (!MoveThreadFinished4) {

			forcethread4 += Time.deltaTime;
			forcethreadcount4++;
			if (MagicThread4.RestartThread4) {
				MagicThread4.RestartThread4 = false;
				MoveThreadFinished4 = true;
				forcethread4 = 0;
				forcethreadcount4 = 0;
				Debug.Log ("Thread 4 forced");
			}
		}
		if (!MoveThreadFinished5) {

			forcethread5 += Time.deltaTime;
			forcethreadcount5++;
			if (MagicThread5.RestartThread5) {
				MagicThread5.RestartThread5 = false;
				MoveThreadFinished5 = true;
				forcethread5 = 0;
				forcethreadcount5 = 0;
				Debug.Log ("Thread 5 forced");
			}
		}
		if (!MoveThreadFinished7) {

			forcethread7 += Time.deltaTime;
			forcethreadcount7++;
			if (MagicThread7.RestartThread7) {
				MagicThread7.RestartThread7 = false;
				MoveThreadFinished7 = true;
				forcethread7 = 0;
				forcethreadcount7 = 0;
				Debug.Log ("Thread 7 forced");
			}
		}


		// Example with timeScale 1: if the last start was 0.1 s ago, Threadtime is 0.1 and
		// 1/(0.1*20) gives 0.5. Times 1.1 that is 0.55, so framemlt is 0.55 and frametime is
		// min(1, 1.1) = 1. At 0.025 s both clamp to 1. Dividing by timeScale lets framemlt exceed
		// 1 in slow motion.
		if (Threaded && MoveThreadFinished) {
			forcethread = 0;
			forcethreadcount = 0;
			ThreadFPS = 1f / (Time.realtimeSinceStartup - lasttime);
			Threadtime = ((Time.realtimeSinceStartup - lasttime)*Time.timeScale);
			framemlt = Mathf.Min (1, (1f / (Threadtime * 20f)));
			framemlt = Mathf.Min (1f, (Mathf.Pow (framemlt, 1f) * 1.1f));
			framemlt /= Time.timeScale;
			lasttime = Time.realtimeSinceStartup;
			frametime = Mathf.Min (1, (framemlt * 2f));
			// delttime is this main-thread frame's deltaTime, not the interval between passes.
			// ApplyMove and MoreTasks2 use it as their step.
			delttime = Time.deltaTime * frametime;
			// Cam.position is read here on the main thread, so the job receives a plain Vector3
			// copy.
			MagicThread.Start (MoveThread (Cam.position), true);




			MoveThreadFinished = false;
		}
		if (Threaded && MoveThreadFinished2) {
			forcethread2 = 0;
			forcethreadcount2 = 0;
			ThreadFPS2 = (1f / (Time.realtimeSinceStartup - lasttime2));
			Thread2time = (Time.realtimeSinceStartup - lasttime2)*Time.timeScale;
			lasttime2 = Time.realtimeSinceStartup;
			delttime2 = Time.deltaTime;

			ClearPaths = 0;
			MagicThread2.Start (MoreTasks (Cam.position), true);



			MoveThreadFinished2 = false;
		}
		if (Threaded && MoveThreadFinished3) {
			forcethread3 = 0;
			forcethreadcount3 = 0;
			ThreadFPS3 = (1f / (Time.realtimeSinceStartup - lasttime3));
			Thread3time = (Time.realtimeSinceStartup - lasttime3)*Time.timeScale;
			lasttime3 = Time.realtimeSinceStartup;
			delttime3 = Time.deltaTime;

			MagicThread3.Start (MoreTasks2 (Cam.position), true);



			MoveThreadFinished3 = false;
		}

		if (Threaded && MoveThreadFinished4) {
			forcethread4 = 0;
			forcethreadcount4 = 0;
			ThreadFPS4 = (1f / (Time.realtimeSinceStartup - lasttime4));
			Thread4time = (Time.realtimeSinceStartup - lasttime4)*Time.timeScale;
			lasttime4 = Time.realtimeSinceStartup;
			delttime4 = Time.deltaTime;

			MagicThread4.Start (ComputePaths (Cam.position), true);



			MoveThreadFinished4 = false;
		}
		if (Threaded && MoveThreadFinished5) {
			forcethread5 = 0;
			forcethreadcount5 = 0;
			ThreadFPS5 = (1f / (Time.realtimeSinceStartup - lasttime5));
			Thread5time = (Time.realtimeSinceStartup - lasttime5)*Time.timeScale;
			lasttime5 = Time.realtimeSinceStartup;
			delttime5 = Time.deltaTime;

			MagicThread5.Start (Senses (Cam.position), true);



			MoveThreadFinished5 = false;
		}
		if (Threaded && MoveThreadFinished7) {
			forcethread7 = 0;
			forcethreadcount7 = 0;
			ThreadFPS7 = (1f / (Time.realtimeSinceStartup - lasttime7));
			Thread7time = (Time.realtimeSinceStartup - lasttime7)*Time.timeScale;
			lasttime7 = Time.realtimeSinceStartup;
			delttime7 = Time.deltaTime;

			MagicThread7.Start (Move2 (Cam.position), true);



			MoveThreadFinished7 = false;
		}

		// Boundary between the two ranges: with 90 units, 90 / 1.8 = 50, so units 0 to 49 form the
		// lower range. Jobs read this field while they run, not when they are started.
		HalfUnits = (int)(Units.Count / 1.8f);



	}
	int HalfUnits;

	float SCounter;

	IEnumerator Senses(Vector3 cpos)
	{
		CompanyAI last = null;
		System.Random rnd1 = new System.Random();
		for (int u = 0; u < Units.Count; u++)
		{


			Units [u].Trans.PlayerDistance = Vector3.Distance (Units [u].Trans.Position, cpos);
			if (Units [u].HP > 0 && u < Units.Count) {


				// Zone damage applies only while the unit stands within 0.3 of its ground height.
				// damagetimer counts down by this job's interval; when it drops below zero, one
				// hit lands and the timer resets to 0.5 s. Example: HP 10 in a zone of 4 leaves HP
				// 6. A zone of 15 instead sets DeathOnLand, and HP becomes 0 once the unit's
				// gravity is under 6.
				if (UnitGrid.TheGrid[Units[u].Trans.GridPoint].DamageZone > 0 && Units[u].GroundHeight > Units[u].Trans.Position.y - 0.3f)
				{
					Units[u].damagetimer -= Thread5time;
					if (Units[u].damagetimer < 0)
					{
						if (UnitGrid.TheGrid[Units[u].Trans.GridPoint].DamageZone > Units[u].HP)
						{
							Units[u].Trans.DeathOnLand = true;
						}
						else
						{
							Units[u].HP -= UnitGrid.TheGrid[Units[u].Trans.GridPoint].DamageZone;
						}
						Units[u].BleedNow = true;
						Units[u].damagetimer = 0.5f;
					}
				}
				Units [u].MoveMagnitude = Units [u].MoveDirection.magnitude;


				// With a leader and no forced attack, the goal tracks the leader only when
				// FollowLeader is set; otherwise it is left as it was. With no leader, or with
				// ForceAttack, the goal is cleared to zero.
				if (Units [u].Leader != null && !Units[u].ForceAttack) {
					if (Units [u].FollowLeader) {
						Units [u].GoalLocation = Units [u].Leader.Position;
					}
				} else {
					Units [u].GoalLocation = zero;
				}

				if (Units [u].ForceAttack) {
					if (Units [u].Enemy == null) {
						Units [u].ForceAttack = false;
					} else {
						if (Units [u].Enemy.HP <= 0) {
							Units [u].ForceAttack = false;
						}
					}

				}
				if (Units [u].Enemy != null) {
					if (Units [u].Enemy.InputMove)
						Units [u].Trans.AttackingPlayer = true;
					else
						Units [u].Trans.AttackingPlayer = false;
				}

				if (Units [u].Trans.DeathOnLand) {
					if (Mathf.Abs (Units [u].Trans.CurrentGrav) < 6f) {
						Units [u].HP = 0;
					}
				}

				// Rally: a unit joins the player's command only if it is within playerinfluence,
				// on the player's team, not player-driven and leaderless, and the command list is
				// below maxai. It then follows the player soldier as its leader.
				if (PlayerControl.PlayerRally && Units[u].Trans.PlayerDistance < PlayerControl.playerinfluence && PlayerControl.Dude.Sold.Team == Units[u].Team && PlayerControl.AiToCommand.Count < PlayerControl.maxai && !Units[u].InputMove && Units[u].Leader == null) {
					PlayerControl.AiToCommand.Add(Units[u].Trans);
					Units[u].Leader = PlayerControl.Dude;
					Units[u].FollowLeader = true;
				}

			




				// Runs before targeting, so the cell lookups below use the unit's current cell.
				CheckGridPoint (u);


				// raycounter advances once for each run of consecutive units that share a company,
				// wrapping to 0 at MaxRays.
				if (last != Units [u].MyMaster) {
					last = Units [u].MyMaster;
					Units [u].MyMaster.raycounter++;

					if (Units [u].MyMaster.raycounter >= Units [u].MyMaster.MaxRays) {
						Units [u].MyMaster.raycounter = 0;
					}
				}
				if (!Units [u].ForceAttack) {


					// First pick: when the company is attacking or the unit is player-driven, one
					// random unit from a random enemy company is drawn. It replaces Enemy only if
					// it is nearer than the current EnemyDistance.
					if (Units [u].MyMaster.AttackNow || Units [u].InputMove) {
						int countenm = rnd1.Next (0, Units [u].MyMaster.EnemysAI.Count);
						countenm = Mathf.Min (countenm, Units [u].MyMaster.EnemysAI.Count);
						if (!Units [u].Trans.PlayOnce) {
							if (Units [u].MyMaster.EnemysAI [countenm].Units.Count > 0) {
								int countunt = Mathf.Min (Units [u].MyMaster.EnemysAI [countenm].Units.Count - 1, Mathf.Max (0, rnd1.Next (0, Units [u].MyMaster.EnemysAI [countenm].Units.Count - 1)));
								float dst1 = Vector3.Distance (Units [u].Trans.Position, Units [u].MyMaster.EnemysAI [countenm].Units [countunt].Trans.Position);

								if (dst1 < Units [u].EnemyDistance) {
									Units [u].Enemy = Units [u].MyMaster.EnemysAI [countenm].Units [countunt];
								}
							}
						}
					}


					// Two probes per pass: o = 0 samples the unit's own cell. o = 1 moves from the
					// cell centre forward along RotationDirection by a random 0 to 0.9 ×
					// VisibilityGridRange cells, then jitters each axis. With range 10 and
					// one-unit cells, forward is 0 to 8 and jitter is -5 to +4. A random unit
					// found there becomes Enemy if it is on another team, alive and closer than
					// the current enemy (9999 when there is none).
					for (int o = 0; o < 2; o++) {
						if ((!Units [u].Attacking && !Units [u].Trans.PlayOnce && Units [u].MyMaster.AttackNow) || Units [u].InputMove) {

							int tempgrid = Units [u].Trans.GridPoint;
							if (o > 0) {
								Vector3 temppos = new Vector3 (UnitGrid.TheGrid [tempgrid].Position.x, UnitGrid.TheGrid [tempgrid].GroundHeight, UnitGrid.TheGrid [tempgrid].Position.y);
								float divide = Units [u].MyMaster.VisibilityGridRange / 2;

								temppos += Units [u].RotationDirection.normalized * UnitGrid.us * rnd1.Next(0,(int)(Units [u].MyMaster.VisibilityGridRange * 0.9f));
								temppos.x -= UnitGrid.us * divide;
								temppos.z -= UnitGrid.us * divide;
								temppos.x += UnitGrid.us * (rnd1.Next (0, (int)Units [u].MyMaster.VisibilityGridRange));
								temppos.z += UnitGrid.us * (rnd1.Next (0, (int)Units [u].MyMaster.VisibilityGridRange));

								tempgrid = UnitGrid.GetGridPosition (temppos);
							}

							if (UnitGrid.TheGrid [tempgrid].AllUnits.Count > 0) {
								int rcount = rnd1.Next (0, UnitGrid.TheGrid [tempgrid].AllUnits.Count - 1);
								if (UnitGrid.TheGrid [tempgrid].AllUnits [rcount].Sold.Team != Units [u].MyMaster.Team && UnitGrid.TheGrid [tempgrid].AllUnits [rcount].Sold.HP > 0) {
									float dst1 = Vector3.Distance (Units [u].Trans.Position, UnitGrid.TheGrid [tempgrid].AllUnits [rcount].Position);
									float edst = 9999;
									if (Units [u].Enemy != null) {
										edst = Vector3.Distance (Units [u].Trans.Position, Units [u].Enemy.Trans.Position);
									}
									if (dst1 < edst) {
										Units [u].Enemy = UnitGrid.TheGrid [tempgrid].AllUnits [rcount].Sold;
									}
								}
							}
						}
					}
				}
			}
		}

		MoveThreadFinished5 = true;
		yield return new WaitForSeconds(0);
	}

	IEnumerator ComputePaths(Vector3 cpos)
	{

		PathesSearched = 0;
		NodesSearched = 0;
		for (int u = 0; u < Units.Count; u++)
		{

			// Units still on cell 0 are skipped; CheckGridPoint likewise treats cell 0 as having
			// no previous cell.
			if (Units [u].Trans.GridPoint != 0)
			{
				// Round robin: only units from lastunit onward are offered to PathFind, and
				// lastunit moves to every unit offered, even ones needing no search. pc counts
				// only searches that ran, so a pass performs at most MaxPathFinders searches, and
				// the next pass resumes at the last unit offered.
				if (u >= lastunit)
				{
					if (pc < MaxPathFinders)
					{
						
						lastunit = u;

						Profiler.BeginSample ("PathFind");

						PathFind (u);


						Profiler.EndSample ();
					}
				}
			}
		}
		pc = 0;
		// Once the last unit has been offered, the scan restarts from unit 0 and the per-sweep
		// total clears.
		if (lastunit >= Units.Count - 1) {
			lastunit = 0;
			PathesSearchedPass = 0;
		}

		// Running mean over passes that searched more than 2 nodes: totals of 30 and 50 over 2
		// passes give 40.
		if (NodesSearched > 2) {
			totalnodes += NodesSearched;
			ncounter++;
			AverageNodesSearched = (int)(((float)totalnodes) / ((float)ncounter));
		}
		PathesSearchedPass += PathesSearched;
		MoveThreadFinished4 = true;
		yield return new WaitForSeconds(0);
	}

	IEnumerator MoveThread(Vector3 cpos)
	{

		ThreadCalls1++;
		int drn = 0;
		// The unit loop repeats StressAmount times per pass, yielding a BackgroundTask between
		// repetitions. OccupyGrid is cleared when first handled, so later repetitions only redo
		// GetMoveDirection.
		while (drn < StressAmount) {
			for (int u = 0; u < Units.Count; u++)
			{
				// Moves the unit's cell registration from LastGridPoint to GridPoint using the
				// company's spread, doubled for player-driven units: GridSpaces 2 gives a spread
				// of 4.
				if (Units [u].OccupyGrid)
				{
					int csp = Units [u].MyMaster.GridSpaces;
					if (Units [u].InputMove) {
						csp *= 2;
					}

					if (Units [u].Trans.GridPoint != 0) {
						UnoccupyPosition (Units [u].Trans.LastGridPoint, Units [u].Trans, csp);
					}
					OccupyPosition (Units [u].Trans.GridPoint, Units [u].Trans, csp, Units [u].MyMaster.ShowGSpace);
					Units [u].OccupyGrid = false;
				}

				if (u < HalfUnits) {
					GetMoveDirection (u);
				}



			}
			yield return new BackgroundTask();
			drn++;
		}

		pfcounter++;
		if (pfcounter > PathFrameSave) {
			pfcounter = 0;
		}

		MoveThreadFinished = true;
		yield return new WaitForSeconds(0);
	}

	IEnumerator MoreTasks(Vector3 cpos)
	{
		System.Random rnd3 = new System.Random();
		for (int u = 0; u < Units.Count; u++)
		{
			// Dead units are hidden when they sink below their cell's ground, unless some
			// neighbour is within 0.5 of their height. A shown unit takes the result, so a
			// hidden unit stays hidden.
			if (Units [u].HP <= 0) {
				bool aboveground = true;
				// The cell's ground level includes GroundBoost. The unit counts as sunk when its
				// GroundHeight is more than 0.1 below it.
				float groundheight = UnitGrid.TheGrid [Units [u].Trans.GridPoint].GroundBoost + UnitGrid.TheGrid [Units [u].Trans.GridPoint].GroundHeight;
				if (Units [u].GroundHeight < groundheight - 0.1f) {
					bool at = false;
					// On the grid border, a connection off the grid is the unit's own cell.
					for (int y = 0; y < 8; y++) {
						// A single neighbour whose ground is less than 0.5 above the unit is
						// enough to keep the unit visible.
						float neighborheight = UnitGrid.TheGrid [UnitGrid.TheGrid[Units [u].Trans.GridPoint].Connections [y]].GroundBoost + UnitGrid.TheGrid [UnitGrid.TheGrid[Units [u].Trans.GridPoint].Connections [y]].GroundHeight;

						if (Units [u].GroundHeight > neighborheight - 0.5f) {
							at = true;
						}
					}
					if (!at) {
						aboveground = false;
					}

				}
				if (Units [u].Trans.RenderCharacter) {
					Units [u].Trans.RenderCharacter = aboveground;
				}
				// A visible dead unit also disappears once Groundmaxed is set while no PlayOnce
				// animation runs.
				if (Units [u].Trans.RenderCharacter && Units [u].Trans.Groundmaxed && !Units[u].Trans.PlayOnce) {
					Units [u].Trans.RenderCharacter = false;
					aboveground = false;
				}
			}
		}
		// Applies movement to living units below HalfUnits; Move2 handles the rest.
		for (int u = 0; u < HalfUnits; u++)
		{

			if (Units [u].HP > 0) {
				ApplyMove (u);
			}
		}







		MoveThreadFinished2 = true;
		yield return new WaitForSeconds(0);
	}

	IEnumerator Move2(Vector3 cpos)
	{

		for (int u = HalfUnits; u < Units.Count; u++)
		{

			if (Units [u].HP > 0) {
				ApplyMove (u);
			}
		}

		MoveThreadFinished7 = true;
		yield return new WaitForSeconds(0);
	}

	IEnumerator MoreTasks2(Vector3 cpos)
	{
		System.Random rnd2 = new System.Random();

		for (int u = 0; u < Units.Count; u++)
		{
			if (Units [u].HP > 0 ) {
				// Ramming: a living unit faster than RamSpeedMin, with no enemy or not attacking,
				// picks one random unit in its cell. The hit lands only on an enemy within
				// RamWidth whose transform weight is below three times this company's weight and
				// whose company weighs under two thirds of this one. Example: weights 10 against 6
				// pass, since 10 > 9. The victim loses 1000 HP and the rammer keeps 70% of its
				// speed.
				if (Units [u].CurrentSpeed > Units [u].MyMaster.RamSpeedMin) {
				
					if (Units [u].Enemy == null || !Units [u].Attacking) {
						if (UnitGrid.TheGrid [Units [u].Trans.GridPoint].AllUnits.Count > 0) {
							int rnum = rnd2.Next (0, UnitGrid.TheGrid [Units [u].Trans.GridPoint].AllUnits.Count - 1);
							if (UnitGrid.TheGrid [Units [u].Trans.GridPoint].AllUnits [rnum].Sold.Team != Units [u].MyMaster.Team && UnitGrid.TheGrid [Units [u].Trans.GridPoint].AllUnits [rnum].CWeight < Units [u].MyMaster.CharacterWeight * 3) {
								float udst = Vector3.Distance (Units [u].Trans.Position, UnitGrid.TheGrid [Units [u].Trans.GridPoint].AllUnits [rnum].Position);

								if (udst < Units [u].MyMaster.RamWidth) {

									if (Units [u].MyMaster.CharacterWeight > UnitGrid.TheGrid [Units [u].Trans.GridPoint].AllUnits [rnum].Sold.MyMaster.CharacterWeight * 1.5f) {
										
										UnitGrid.TheGrid [Units [u].Trans.GridPoint].AllUnits [rnum].Sold.HP -= 1000;
										Units [u].MoveDirection *= 0.7f;
										Units[u].LastDr *= 0.7f;

									}

								}
							}
						}
					}
				}
				if (Units [u].Trans.GridPoint != 0) {

					// ursur counts neighbours holding more than 4 units, and tempnum keeps the
					// smallest neighbour count. Counts 5,6,5,7,5,5,8,5 give Surrounded true and
					// SurroundFactor 5. A single neighbour holding 2 units gives false and 2.
					int ursur = 0;
					int tempnum = 999;
					for (int i = 0; i < 8; i++) {
						if (UnitGrid.TheGrid [UnitGrid.TheGrid [Units [u].Trans.GridPoint].Connections [i]].AllUnits.Count > 4) {
							ursur++;
						}
						tempnum = Mathf.Min (tempnum, UnitGrid.TheGrid [UnitGrid.TheGrid [Units [u].Trans.GridPoint].Connections [i]].AllUnits.Count);
					}


					if (ursur >= 8) {
						Units [u].Surrounded = true;
					} else {
						Units [u].Surrounded = false;
					}
					Units [u].SurroundFactor = tempnum;
				}
				if (u >= HalfUnits) {
					GetMoveDirection (u);
				}

				Units [u].GetRankPos = false;
				Vector3 postemp = Units [u].Trans.Position;

				{
					// The formation slot starts at the company's RankPosition for this unit's
					// RankFront. It shifts FrontRowDistance.x against SquadRight and
					// FrontRowDistance.y along SquadForward, keeps the unit's height, and snaps x
					// and z to the centre of the grid cell it falls in.
					postemp = Units [u].MyMaster.RankPosition [Units [u].RankFront];

					postemp -= Units [u].MyMaster.SquadRight * Units [u].FrontRowDistance.x;
					postemp += Units [u].MyMaster.SquadForward * Units [u].FrontRowDistance.y;
					postemp.y = Units [u].Trans.Position.y;
					Vector2 cposalt = UnitGrid.TheGrid [UnitGrid.GetGridPosition (postemp)].Position;

					postemp.x = cposalt.x;
					postemp.z = cposalt.y;

				}

				Units [u].RankPos = postemp;
				Units [u].RankDst = Vector3.Distance (postemp, Units [u].Trans.Position);

				//if there is no assigned path, rotate towards the squad right direction
				if (Units [u].WayPoints.Count <= 0 && !Units[u].MyMaster.AttackNow && !Units[u].Attacking) {

					Units [u].Trans.Rotation = Quaternion.Lerp (Units [u].Trans.Rotation, Quaternion.LookRotation (Units [u].MyMaster.SquadRight), Units [u].MyMaster.MaxTurn * delttime);

				}

				//if the target exists, determine the distance to it and set the target for direct dir
				if (Units [u].Enemy != null) {
					// EnemyDistance is the gap between edges rather than centres. It subtracts the enemy's
					// full width plus half of this unit's width.
					float mindst = (Units [u].Enemy.MyMaster.TrueWidth + Units [u].MyMaster.TrueWidth * 0.5f);

					Units [u].EnemyDistance = Vector3.Distance (Units [u].Enemy.Trans.Position, Units [u].Trans.Position) - mindst;

					Vector3 targetpos = Units [u].Enemy.Trans.Position;

					// Goal hysteresis: within 3 of the goal, or under HoldGround, the unit stops
					// heading there. Beyond 6 it resumes, and between 3 and 6 it keeps its
					// previous choice. Beyond 10, EnemyDistance is forced to 9999, so range checks
					// treat the enemy as out of reach.
					if (Units [u].GoalLocation != zero) {
						float goaldist = Vector3.Distance (Units [u].Trans.Position, Units [u].GoalLocation);
						if (goaldist < 3 || PlayerControl.HoldGround) {
							Units [u].GotoLocation = false;
						}
						if (goaldist > 6 && !PlayerControl.HoldGround) {
							Units [u].GotoLocation = true;
						}
						if (goaldist > 10 && !PlayerControl.HoldGround) {
							Units [u].EnemyDistance = 9999;
						}
						if (Units [u].GotoLocation) {
							targetpos = Units [u].GoalLocation;
						}
					}

					targetpos.y = Units [u].Trans.Position.y;

					// Path[0] is the unit's own start cell and Path[1] the next corner toward the
					// target, taken at the unit's ground height. Corners are followed only when
					// the path has more than two cells and the unit is neither attacking nor
					// attack-idle. Otherwise enemydr points straight at targetpos.
					if (Units [u].Path.Count > 2 && !Units [u].Attacking && !Units [u].AttackIdle) {
						Vector3 nev1 = new Vector3 (UnitGrid.TheGrid [Units [u].Path [1]].Position.x, Units [u].GroundHeight, UnitGrid.TheGrid [Units [u].Path [1]].Position.y);

						if (Units [u].Enemy != null) {
							// Line of sight is probed one world unit further each pass along the
							// line to the enemy. An occupied cell restarts the probe, and reaching
							// the enemy's cell marks TargetVisible. After 30 steps the probe
							// restarts with TargetVisible false.
							Units [u].EnemySightStep++;

							Vector3 draw = (Units[u].Enemy.Trans.Position - Units[u].Trans.Position).normalized;

							int g1 = UnitGrid.GetGridPosition (Units [u].Trans.Position + draw * Units [u].EnemySightStep);
							if (UnitGrid.TheGrid [g1].Occupied) {
								Units [u].EnemySightStep = 0;
							} else {
								if (Units [u].Enemy.Trans.GridPoint == g1) {
									Units [u].TargetVisible = true;
									Units [u].EnemySightStep = 0;
								}
								if (Units [u].EnemySightStep > 30) {
									Units [u].EnemySightStep = 0;
									Units [u].TargetVisible = false;
								}
							}
						}



						// Within one cell of Path[1], that corner is dropped and the next one
						// becomes Path[1]. Otherwise a second probe walks toward it, restarting on
						// occupied cells or after 50 steps. If the probe lands in Path[1]'s cell,
						// that corner is dropped as well.
						if (Vector3.Distance (nev1, Units [u].Trans.Position) < UnitGrid.us) {
							if (Units [u].Path.Count > 1) {
								Units [u].Path.RemoveAt (1);
							}
							Units [u].WaypointSightStep = 0;
						} else {
							Units [u].WaypointSightStep++;

							Vector3 draw = (nev1 - Units[u].Trans.Position).normalized;
							int g1 = UnitGrid.GetGridPosition (Units [u].Trans.Position + draw * Units [u].WaypointSightStep);
							if (UnitGrid.TheGrid [g1].Occupied) {
								Units [u].WaypointSightStep = 0;
							} else {
								if (Units [u].Path.Count > 1 && g1 == Units[u].Path[1]) {
									Units [u].Path.RemoveAt (1);
									Units [u].WaypointSightStep = 0;
								}
								if (Units [u].WaypointSightStep > 50) {
									Units [u].WaypointSightStep = 0;
								}
							}


						}
						Units [u].enemydr = Vector3.Normalize (nev1 - Units [u].Trans.Position);
					} else {
						Units [u].enemydr = Vector3.Normalize (targetpos - Units [u].Trans.Position);
					}
				} else {
					Units [u].EnemyDistance = 99999f;
					Units [u].enemydr = Units [u].MoveDirection;
				}
				// Unless the current animation is one of the company's attack animations, player
				// input switches the unit to looping movement. It stops attacking, takes the far
				// placeholder as Enemy, and cancels a PlayOnce with a Reset.
				if (Units [u].InputDirection != zero) {
					bool attack1 = false;
					for (int i = 0; i < Units [u].MyMaster.AttackAnimsId.Length; i++) {
						if (Units [u].Trans.Animation == Units [u].MyMaster.AttackAnimsId [i]) {
							attack1 = true;
						}
					}
					if (!attack1) {
						Units [u].Moving = true;
						Units [u].Attacking = false;
						Units [u].EnemyDistance = 99999f;
						Units [u].Trans.Loop = true;
						Units [u].Enemy = Temp;
						if (Units [u].Trans.PlayOnce) {
							Units [u].Trans.PlayOnce = false;
							Units [u].Trans.Reset = true;
						}
					}

				}


				// Distance is measured from a point offset a quarter cell in +x and +z from the
				// cell Position, at the unit's own height.
				Vector3 cellpos = new Vector3 (UnitGrid.TheGrid [Units [u].Trans.GridPoint].Position.x, Units [u].Trans.Position.y, UnitGrid.TheGrid [Units [u].Trans.GridPoint].Position.y);
				cellpos.x += UnitGrid.us * 0.25f;
				cellpos.z += UnitGrid.us * 0.25f;
				Units [u].DistanceFromGrid = Vector3.Distance (Units [u].Trans.Position, cellpos);
				Units [u].newgrid = true;
			}
		}







		MoveThreadFinished3 = true;
		yield return new WaitForSeconds(0);
	}
	public float fuck;
	void GetMoveDirection(int unit)
	{
		if (unit < Units.Count) {

			//get the weighting of this character (how aggressive and large it is)
			if (Units [unit].InputMove) {
				// Player-driven units weigh double, and their first waypoint is replaced by
				// InputDirection. Other units refresh both CWeight and CWidth from the company,
				// while player-driven units keep their last CWidth.
				Units [unit].Trans.CWeight = Units [unit].MyMaster.CharacterWeight * 2f;
				if (Units [unit].WayPoints.Count == 0) {
					Units [unit].WayPoints.Add (Units [unit].InputDirection);
				} else {
					Units [unit].WayPoints [0] = Units [unit].InputDirection;
				}
			} else {
				Units [unit].Trans.CWeight = Units [unit].MyMaster.CharacterWeight;
				Units [unit].Trans.CWidth = Units [unit].MyMaster.CharacterWidth;
			}

			//as long as there is a way point and an enemy
			if (Units [unit].WayPoints.Count > 0 && unit < Units.Count && Units [unit].HP > 0 && unit < Units.Count) {
				if (Units [unit].WayPoints.Count > 0) {

					//The raw movement direction for this unit, is the location of the first waypoint
					Vector3 final = Units [unit].WayPoints [0];

					//if the unit is following a player command and doesn't have a direct goal to move to, then the unit should center when moving
					if (Units [unit].GoalLocation != zero && !Units [unit].GotoLocation) {
						// While it is not heading to its goal, a unit drops its base direction
						// whenever the enemy is more than 8 plus its attack range away, so only
						// avoidance moves it.
						if (Units [unit].EnemyDistance > 8f + Units[unit].MyMaster.UnitAttackRange) {
							final = zero;
						}
					} 

					//if we have a target, the closer we get to the target the more directly to it we want to head, and the less like we are to fell around when we get up close
					if (Units [unit].Enemy != null) {
						// tmpdr points from the enemy to this unit, so a negative dot means a
						// moving enemy is heading away, which shrinks attackdiss from 4 to 0.7.
						// With attack range 2, the halving below starts at distance 8, or at 1.4
						// for a retreating enemy.
						if (Units [unit].EnemyDistance <= Units [unit].MyMaster.UnitMoveSpeed * 1.8f || Units[unit].EnemyDistance <= Units[unit].MyMaster.UnitAttackRange) {
							float attackdiss = 4f;
							if (Units [unit].Enemy.CurrentSpeed > 0.25f) {
								Vector3 tmpdr = (Units [unit].Trans.Position - Units [unit].Enemy.Trans.Position).normalized;

								float dott = Vector3.Dot (tmpdr, Units [unit].Enemy.MoveDirection);
								if (dott < 0) {
									attackdiss = 0.7f;
								}

							}
							if (Units [unit].EnemyDistance <= Units [unit].MyMaster.UnitAttackRange * attackdiss && Units [unit].MyMaster.RamSpeedMin >= 1) {
									final *= 0.5f;
							}
						}
					}

					//if the group is surrounded and this isnt an input move, then we will just hold the unit still
					if (Units [unit].SurroundFactor > 5 && !Units [unit].InputMove) {
						// Example: SurroundFactor 10 scales an AI unit's direction by 0.5. A
						// player-driven unit with a factor above 4 keeps 60%.
						final *= (5f / (Units [unit].SurroundFactor));
					}
					if (Units [unit].SurroundFactor > 4 && Units[unit].InputMove) {
						final *= 0.6f;
					}


					Vector3 TargetDr2 = final;



					//and also there is a ranging check where if a unit is within a distance, and if it's not a larger weighted unit, it gets shoved
					Vector3 avoiddir = new Vector3 (0, 0, 0);
					Vector3 avoiddir2 = new Vector3 (0, 0, 0);

					List<CharacterRenderer.CharacterTransform> tempatrans = UnitGrid.TheGrid [Units [unit].Trans.GridPoint].AllUnits;
					int countt = tempatrans.Count;

					Vector3 cross = Vector3.Cross (Units [unit].MoveDirection, Vector3.up);

					Vector3 tmpdr1 = new Vector3 (0, 0, 0);
					Vector3 tmppos = new Vector3 (0, 0, 0);
					Units [unit].CollisionPoint = zero;
					for (int h = 0; h < countt; h++) {
						if (h < tempatrans.Count - 1 && tempatrans [h] != Units [unit].Trans && tempatrans [h].Sold != Units[unit].Enemy) {

							tmppos = tempatrans [h].Position;
							tmppos.y = Units [unit].Trans.Position.y;

							// disper is planar distance divided by the other unit's spread in
							// cells (at least 1). With one-unit cells, a unit 0.5 away with spread
							// 2 gives 0.25, so only units closer than their spread push.
							float weper = Mathf.Max (1, tempatrans [h].Sold.MyMaster.GridSpaces);
							float thr = UnitGrid.us * weper;

							float disper = Vector2.Distance (new Vector2 (Units [unit].Trans.Position.x, Units [unit].Trans.Position.z), new Vector2 (tmppos.x, tmppos.z)) / thr;

							// A friendly, player-driven unit that is moving becomes the
							// CollisionPoint at any distance, so ApplyMove pushes away from it.
							if (tempatrans [h].Sold.InputMove && tempatrans [h].Sold.Team == Units [unit].Team && tempatrans [h].Sold.InputDirection != zero) {
								Units [unit].CollisionPoint = tmppos;
							}

							if (disper < 1) {
									float widper = (Units [unit].MyMaster.CharacterWidth + tempatrans [h].CWidth);
									// Push strength is the combined width scaled by (other weight
									// / own weight)^4, capped at 1. A weight-5 unit against a
									// weight-10 one pushes with 1/16 of the width; an equal or
									// heavier one pushes with all of it.
									widper *= Mathf.Min(1,Mathf.Pow(tempatrans[h].CWeight / Units[unit].Trans.CWeight, 4));

									//if the weighting of the other unit is larger then it will move more than us
									//the bigger the width, the more you want this to occur
									tmpdr1 = UnityEngine.Vector3.Normalize(Units[unit].Trans.Position - tmppos);

									avoiddir += ((1f - disper) * tmpdr1) * widper;
							}
						}
					}

					bool collisionbool = false;

					//find all walls
					UnitGrid.GridPoint tempgrid = UnitGrid.TheGrid [Units [unit].Trans.GridPoint];



					// When the unit's own cell lists no obstacles, the cell one step along
					// MoveDirection is checked instead, and collisionbool lowers that wall's push
					// from 4 to 1.
					if (tempgrid.NearObstacles.Count <= 0) {

						Vector3 tempptnext = new Vector3 (tempgrid.Position.x, 0, tempgrid.Position.y);
						tempptnext += Units [unit].MoveDirection * UnitGrid.us;
						tempgrid = UnitGrid.TheGrid [UnitGrid.GetGridPosition (tempptnext)];
						collisionbool = true;

					}

					if (tempgrid.NearObstacles.Count > 0) {

						countt = tempgrid.NearObstacles.Count;
						float minpoint = 999;

						bool opex = false;

						for(int h = 0; h < countt; h++)
						{
							UnitGrid.GridPoint closestpoint = UnitGrid.TheGrid[tempgrid.NearObstacles [h]];

							bool doit = true;

							// For companies that ignore cliffs, and for player-driven units, only
							// obstacle cells higher than the unit push. Otherwise higher cells
							// push, and so do drops at least 1.1 cells below, which also set opex;
							// smaller drops do not push. With one-unit cells and the unit at
							// height 5, an obstacle at 3.5 pushes, one at 4.5 does not, and one at
							// 6 does.
							if (!Units [unit].MyMaster.AvoidCliffs || Units[unit].InputMove) {
								if(closestpoint.GroundHeight > Units[unit].GroundHeight){

									} else {
										doit = false;
									}
							} else {
								float walldif = (closestpoint.GroundHeight + UnitGrid.us * 1.1f) - Units[unit].GroundHeight;

								if (walldif <= 0) {
									opex = true;
								} else {
									doit = false;
								}
								if(closestpoint.GroundHeight > Units[unit].GroundHeight)
								{
									doit = true;
								}
							}

							if (doit) {

								tmppos = new Vector3 (closestpoint.Position.x, 0, closestpoint.Position.y);
								tmppos.y = Units [unit].Trans.Position.y;

								// Walls act within 4 cells, each adding a fixed thrust away from
								// the wall cell whatever its distance inside that radius.
								float disper = Vector2.Distance (new Vector2 (Units [unit].Trans.Position.x, Units [unit].Trans.Position.z), new Vector2 (tmppos.x, tmppos.z)) / (UnitGrid.us * 4);


								if (disper < 1) {
									tmpdr1 = UnityEngine.Vector3.Normalize (Units [unit].Trans.Position - tmppos);

									// CollisionPoint follows the nearest pushing wall only until a
									// drop has been seen; opex stays set for the rest of the scan.
									if (disper < minpoint && !opex) {
										Units [unit].CollisionPoint = tmppos;
										minpoint = disper;
									}


									float thrust = 4;

									if (collisionbool) {
										thrust = 1;
									}

									avoiddir2 += tmpdr1 * (thrust);
								}
							}
						}
					}


					// turnenable 0 zeroes the smoothed direction. This always happens for led
					// units while the player holds ground. It also happens for leaderless units in
					// a HoldPosition company, unless the unit is player-driven, heading to a goal,
					// or being attacked in melee by its own enemy.
					float turnenable = 1;

					bool holding = false;

					if (Units [unit].Leader != null && PlayerControl.HoldGround)
					{
						holding = true;
					}

					bool maxedout = false;
					if (Units [unit].MyMaster.HoldPosition && Units[unit].Leader == null)
					{
						if (Units [unit].Enemy != null) {
							if (Units [unit].Enemy.Enemy == Units [unit] && Units [unit].Enemy.Attacking && !Units [unit].Enemy.MyMaster.Ranged) {
								
							} else {
								maxedout = true;
							}
						} else {
							maxedout = true;
						}

					}

					if ((maxedout && !Units [unit].InputMove && !Units [unit].GotoLocation) || holding) {
						turnenable = 0; 
					}



					// Unit pushes are divided by the wall push magnitude plus 0.2, so they fade
					// near walls. With no wall they are multiplied by 5; with a wall push of 4
					// they are scaled by about 0.24.
					Units [unit].AvoidDirection = avoiddir / (avoiddir2.magnitude + 0.2f) + avoiddir2;


					// dt is the sign of the avoidance against cross, a horizontal perpendicular to
					// MoveDirection; small dots scale up, so 0.0005 gives 0.5. AI units then steer
					// 70% sideways toward the avoiding side and 30% along the raw avoidance,
					// sliding around blockers. Player-driven units take the raw sum instead.
					float dt = Mathf.Max (-1, Mathf.Min (1, Vector3.Dot (cross, Units [unit].AvoidDirection) * 999f));

					if (!Units [unit].InputMove) {
						cross *= (dt);
					} 

					if (!Units [unit].InputMove) {
						TargetDr2 = (cross * 0.7f) + (Units [unit].AvoidDirection * 0.3f);
					} else {
						TargetDr2 = avoiddir + avoiddir2;
					}



					Units [unit].AvoidDirection = TargetDr2;

					//we add the avoid direction onto the direct direction
					final += Units [unit].AvoidDirection;

					//make sure you cant go too fast
					final.x = Mathf.Min (1f, Mathf.Max (-1f, final.x));
					// x and z are clamped to [-1, 1] separately, while y is left unclamped.
					final.z = Mathf.Min (1f, Mathf.Max (-1f, final.z));

					Units [unit].AvoidDirection = final;

					float acceler = Units[unit].MyMaster.MaxAcceleration;

					if(Units[unit].InputMove)
					{
						acceler = Units [unit].MyMaster.MaxAcceleration * 2f;
					}

					// Crowded units slow to 70% only after AvoidDirection is stored, so the stored
					// value keeps full strength.
					if (Units [unit].SurroundFactor > 4) {
						final *= 0.7f;
					}





					// Each pass moves Threadtime × acceleration of the way toward final, capped at
					// 1 by Lerp. A 0.05 s interval with acceleration 4 covers 20%.
					Vector3 ldr = Vector3.Lerp (Units [unit].LastDr, final, Threadtime * acceler);
					ldr *= turnenable;
					Units [unit].LastDr = ldr;


					float cmag = ldr.magnitude;

					// cmag is scaled by FramesHeld × 10, so FramesHeld 0 stops the unit and skips
					// the rotation update. A magnitude of 0.3 with FramesHeld 1 gives 3.
					cmag *= Units [unit].FramesHeld * 10f;

					//if there is enough direction to move, we set the direction to what it should be.
					if(cmag > 0.01f)
					{
						Units [unit].MoveDirection = ldr * Units [unit].MyMaster.UnitMoveSpeed;
					} 
					else 
					{
						//else we freeze our position.
						Units [unit].MoveDirection = new Vector3 (0, 0, 0);
					}


					ldr.y = 0;


					//if the character is not attacking and is actually walking we will direct them to face where they are going
					//if the doesn't need to properly turn like fourlegs, it will take the last direction vector and just rotate towards it so they look smooth


					if (!Units [unit].Attacking && cmag > 0.1f)
					{
						if (Units [unit].MyMaster.FourLegs) {

							//if the dog is grounded, we want to account for the ground height as well since it doesnt need a smooth move it can handle the more exact position
							//this fixes the dumb slide between heights that units have. For the dog, the move needs to be exact because it will slide down the slopes too dramatically
							//if it follows the more gradual build of the horse
							if (Units [unit].Trans.Grounded) {
								// The point one step ahead is lifted to its cell's ground plus
								// boost, so the rotation direction includes the slope.
								ldr = Units [unit].Trans.Position + ldr;
								int tempgp = UnitGrid.GetGridPosition (ldr);

								ldr.y = UnitGrid.TheGrid [tempgp].GroundHeight + UnitGrid.TheGrid [tempgp].GroundBoost;
								Units [unit].RotationDirection = ldr - Units [unit].Trans.Position;
							}

						} else {
							Units [unit].RotationDirection = ldr;


						}
					}

				}
			}
		}
	}



	public int lastunit;
	float timesince;

	/// <summary>
	/// A star specifically, since this uses a pretty old method for path finding, since there usually is a large obstacle maze that dijkstra gets confused by.
	/// This aStar method works pretty well for a custom implemented solution, especially since dijkstra now takes into account area counts.
	/// </summary>
	public void PathFind(int unit)
	{
		// A search runs only when NeedPath is set, the unit has an enemy or an active goal, and it
		// has a recorded clear cell. NeedPath is cleared before searching, so a failed search is
		// not retried until CheckGridPoint sets it again on a cell change.
		bool attacking = false;
		bool ingoal = false;
		if (Units [unit].GoalLocation != zero && Units [unit].GotoLocation) {
			ingoal = true;
		}
		if (Units [unit].Enemy != null || ingoal) {
			attacking = true;
		}
		if (Units [unit].NeedPath && attacking && Units[unit].LastClear != 0) {
			HighestSingleSearch = 0;


			Units [unit].NeedPath = false;
			pc++;
			PathesSearched++;
			bool foundpath = false;

			float dst = 0;
			bool dopath = false;





			AStarCounter = 0;
			Vector2 upos = new Vector2 (Units [unit].Trans.Position.x, Units [unit].Trans.Position.z);
			int lc = 0;
			// The search grows from the target side, starting at the goal's cell or the enemy's
			// last clear cell, toward the unit's own LastClear.
			if (Units [unit].GotoLocation && Units [unit].GoalLocation != zero) {
				lc = UnitGrid.GetGridPosition (Units [unit].GoalLocation);
			} else {
				lc = Units [unit].Enemy.LastClear;
			}

			// Each search stamps visited cells with a new SCounter value 0.01 above the previous
			// one, so no grid-wide reset is needed between searches.
			SCounter += 0.01f;

			// Searches only when the target cell lies more than 100 indices from both ends of
			// TheGrid; otherwise Path is left unchanged.
			if (lc > 100 && lc < UnitGrid.TheGrid.Length - 100) {
				// The target's 8 neighbours seed the frontier with TDist 1 and a very large pdst,
				// so their first expansions always pass the distance test.
				for (int y = 0; y < 8; y++) {
					UnitGrid.TheGrid [UnitGrid.TheGrid [lc].Connections [y]].TDist = 1;

					AStarNext [AStarCounter] = UnitGrid.TheGrid [lc].Connections [y];
					AStarCounter++;
					UnitGrid.TheGrid [UnitGrid.TheGrid [lc].Connections [y]].SearchCounter = SCounter;

					UnitGrid.TheGrid [UnitGrid.TheGrid [lc].Connections [y]].pdst = 99999;
				}
				// Up to MaxPathRange rounds. Each round expands every frontier cell's connections
				// that are unstamped and not Occupied, and expansion stops once the unit's cell is
				// reached.
				for (int i = 0; i < MaxPathRange; i++) {
					int cm = AStarCounter;
					if (!foundpath) {
						System.Array.Copy (AStarNext, AStar, AStarCounter);
						AStarCounter = 0;

						for (int y = 0; y < cm; y++) {
							if (!foundpath) {
								for (int h = 0; h < 8; h++) {
									if (AStar [y] > 0) {
										if (UnitGrid.TheGrid [UnitGrid.TheGrid [AStar [y]].Connections [h]].SearchCounter != SCounter && !UnitGrid.TheGrid [UnitGrid.TheGrid [AStar [y]].Connections [h]].Occupied) {
											dst = (Mathf.Abs (UnitGrid.TheGrid [UnitGrid.TheGrid [AStar [y]].Connections [h]].Position.y - upos.y) + Mathf.Abs (UnitGrid.TheGrid [UnitGrid.TheGrid [AStar [y]].Connections [h]].Position.x - upos.x));




											dopath = false;

											// A neighbour is taken only if its Manhattan distance
											// to the unit is at least 0.98 cell below its parent's
											// pdst, unless the parent is near an obstacle. With
											// one-unit cells and a parent at 10, a neighbour at 9
											// passes (9 < 9.02) but one at 10 does not.
											if (dst < UnitGrid.TheGrid [AStar [y]].pdst - UnitGrid.us * 0.98f) {
												dopath = true;
											} else if (UnitGrid.TheGrid [AStar [y]].ObNear) {
												dopath = true;
											}

											if (dopath) {

												// Cost grows by 1 per step, plus the neighbour's
												// unit count when the parent holds 4 or more units,
												// so crowded areas look longer when backtracking.
												int anc = 1;
												int ancp = 0;
												if (UnitGrid.TheGrid [AStar [y]].AllUnits.Count >= 4) {
													ancp = UnitGrid.TheGrid [UnitGrid.TheGrid [AStar [y]].Connections [h]].AllUnits.Count;
												}

												UnitGrid.TheGrid [UnitGrid.TheGrid [AStar [y]].Connections [h]].TDist = UnitGrid.TheGrid [AStar [y]].TDist + anc + ancp;

												if (UnitGrid.TheGrid [AStar [y]].Connections [h] == Units [unit].LastClear) {
													foundpath = true;
												}

												UnitGrid.TheGrid [UnitGrid.TheGrid [AStar [y]].Connections [h]].pdst = dst;

												AStarNext [AStarCounter] = UnitGrid.TheGrid [AStar [y]].Connections [h];
												AStarCounter++;

												UnitGrid.TheGrid [UnitGrid.TheGrid [AStar [y]].Connections [h]].SearchCounter = SCounter;
												NodesSearched++;
											}
										}
									}
								}
							}
						}
					}
				}





				// Backtracks from the unit's LastClear, each step moving to the stamped neighbour
				// with the lowest TDist. It stops at the target cell, at a dead end, or after
				// MaxPathDraw steps.
				if (foundpath) {
					int dcount = 0;
					Units [unit].Path.Clear ();
					Units [unit].Path.Add (Units [unit].LastClear);
					Units [unit].TargetVisible = false;
					for (int i = 0; i < MaxPathRange; i++) {
						if (dcount <= MaxPathDraw) {
							if (Units [unit].Path.Count > 0) {
								int min = 99999;
								int curpoi = Units [unit].Path [Units [unit].Path.Count - 1];
								int nextpoi = -1;
								if (curpoi != lc && curpoi > 0) {
									for (int y = 0; y < 8; y++) {
										if (UnitGrid.TheGrid [UnitGrid.TheGrid [curpoi].Connections [y]].SearchCounter == SCounter && UnitGrid.TheGrid [UnitGrid.TheGrid [curpoi].Connections [y]].TDist < min) {
											min = UnitGrid.TheGrid [UnitGrid.TheGrid [curpoi].Connections [y]].TDist;
											nextpoi = UnitGrid.TheGrid [curpoi].Connections [y];
										}
									}
									if (nextpoi != -1) {
										Units [unit].Path.Add (nextpoi);
										dcount++;
										// After each step, the second-to-last cell is removed
										// unless it is near an obstacle. The path therefore keeps
										// its start, the cells beside obstacles and the newest
										// cell: A, B, C with B in open ground becomes A, C.
										if (Units [unit].Path.Count >= 3 && dcount < MaxPathDraw && !UnitGrid.TheGrid [Units [unit].Path [Units [unit].Path.Count - 2]].ObNear) {
											Units [unit].Path.RemoveAt (Units [unit].Path.Count - 2);
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}

	public int PathesSearched;
	public int PathesSearchedPass;
	public int NodesSearched;
	public int AverageNodesSearched;
	int totalnodes;
	int ncounter;
	public int HighestSingleSearch;


	/// <summary>
	/// Gets the height of the ground euler style. Basically checks all neighbors and takes their average by how close they are
	/// </summary>
	float GetGroundHeight(Vector3 RayPos, int GridPoint, int unit)
	{
		float groundheight = UnitGrid.TheGrid[GridPoint].GroundHeight;

		if (GridPoint != 0)
		{
			// Each neighbour pulls boost and height toward its own values with weight 1 - min(1,
			// distance / cell size). A neighbour 0.25 cells away weighs 0.75; one a cell or more
			// away weighs 0. The lerps chain, so later neighbours weigh more.
			Units[unit].BodyBoost = UnitGrid.TheGrid [GridPoint].GroundBoost;
			for (int y = 0; y < 8; y++)
			{
				float dsti = Vector3.Distance (Units[unit].Trans.Position, new Vector3(UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[y]].Position.x, Units[unit].Trans.Position.y, UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[y]].Position.y)) / UnitGrid.us;
				dsti = Mathf.Min (1, dsti);
				dsti = 1 - dsti;
				Units [unit].BodyBoost = Mathf.Lerp (Units [unit].BodyBoost, UnitGrid.TheGrid [UnitGrid.TheGrid [GridPoint].Connections [y]].GroundBoost, dsti);
				// Neighbours more than 2 above or below this cell are left out of the height
				// blend, so cliff edges do not drag the unit.
				if (Mathf.Abs(UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[y]].GroundHeight - groundheight) < 2f)
				{
					
						groundheight = Mathf.Lerp(groundheight, UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[y]].GroundHeight, dsti);
					
				}
			}

			// Cell 0 skips this block and returns its raw height, leaving BodyBoost and GroundNorm
			// unchanged.
			groundheight += Units [unit].BodyBoost;
			Units [unit].Trans.GroundNorm = UnitGrid.TheGrid [GridPoint].GroundNorm;
		}
		return groundheight;
	}

	/// <summary>
	/// checks if the player is in a new grid space. if they are, it will do a bunch of things like set the new grid space and remove them from the old one
	/// </summary>
	void CheckGridPoint(int unit)
	{
		int gpoi = Units[unit].ThreadedGrid;
		gpoi = UnitGrid.GetGridPosition (Units [unit].Trans.Position);

		if (Units[unit].Trans.GridPoint != gpoi)
		{
			// A step into a cell more than 2 above the current one is refused: the unit snaps back
			// to its current cell's centre at ground plus boost and keeps that cell. Units marked
			// DeathOnLand, or still on cell 0, are exempt.
			if (UnitGrid.TheGrid [gpoi].GroundHeight > UnitGrid.TheGrid [Units [unit].Trans.GridPoint].GroundHeight + 2 && Units[unit].Trans.GridPoint != 0 && !Units[unit].Trans.DeathOnLand) {
				
				Units [unit].Trans.Position = new Vector3(UnitGrid.TheGrid [Units [unit].Trans.GridPoint].Position.x, UnitGrid.TheGrid [Units [unit].Trans.GridPoint].GroundHeight + UnitGrid.TheGrid [Units [unit].Trans.GridPoint].GroundBoost, UnitGrid.TheGrid [Units [unit].Trans.GridPoint].Position.y);

			} else {
				
				if (Units [unit].Trans.GridPoint != 0) {
					// Re-registers with the company's GridSpaces spread, unlike MoveThread, which
					// doubles it for player-driven units.
					UnoccupyPosition (Units [unit].Trans.GridPoint, Units [unit].Trans, Units [unit].MyMaster.GridSpaces);
				}
				OccupyPosition (gpoi, Units [unit].Trans, Units [unit].MyMaster.GridSpaces, Units [unit].MyMaster.ShowGSpace);

				if (!UnitGrid.TheGrid [gpoi].Occupied) {
					//If the unit is crowded, it wont record the free space. For check if the unit needs a new path
					Units [unit].LastClear = gpoi;
				}

				Units [unit].Trans.LastGridPoint = Units [unit].Trans.GridPoint;
				Units [unit].Trans.GridPoint = gpoi;

				// A cell change requests a new search unless the unit is surrounded in open
				// ground.
				if (!Units [unit].Surrounded || UnitGrid.TheGrid [gpoi].ObNear) {
					Units [unit].NeedPath = true;
				}

				Units [unit].ProcessCounter = 0;
				if (Units [unit].WayPoints.Count > 0 && Vector3.Distance (Units [unit].Trans.Position, Units [unit].WayPoints [0]) > 8 && Units [unit].WayPoints.Count <= 0) {
					GetUnitRankPos (unit);
				}
			}
		}
	}

	/// <summary>
	/// Gets the rank position for the unit. The rank position is the position in the formation, which will be decided by its class and attributes. Some units closer to the front, others in the back
	/// </summary>
	void GetUnitRankPos(int unit)
	{
		if(Units[unit].WayPoints.Count <= 0)
		{
			// A stored RankPos is reused; a zero one is recomputed with the same slot formula as
			// MoreTasks2.
			Vector3 Targ = Units [unit].RankPos;

			if (Units [unit].RankPos == zero) {
				Targ = Units [unit].MyMaster.RankPosition [Units [unit].RankFront];

				Targ -= Units [unit].MyMaster.SquadRight * Units [unit].FrontRowDistance.x;
				Targ += Units [unit].MyMaster.SquadForward * Units [unit].FrontRowDistance.y;
				Targ.y = Units [unit].Trans.Position.y;
				Vector2 cposalt = UnitGrid.TheGrid [UnitGrid.GetGridPosition (Targ)].Position;

				Targ.x = cposalt.x;
				Targ.z = cposalt.y;

			} 


			// The unit gets a direction toward its slot only when farther than one cell from it.
			if(Units[unit].RankDst > UnitGrid.us)
			{
				Vector3 TargDr = UnityEngine.Vector3.Normalize(Targ - Units[unit].Trans.Position);
				GetTargetPos (unit, TargDr);
			}
		} 

	}

	/// <summary>
	/// individual unit pathfinding, since paths are now dynamically set by the AI move threads.
	/// get the target pos from the AIs
	/// </summary>
	void GetTargetPos(int unit, Vector3 TargDr)
	{
		// WayPoints[0] holds a direction, not a position, and GetMoveDirection uses it as the base
		// heading.
		if (Units [unit].WayPoints.Count <= 0) {


			Units [unit].WayPoints.Add (TargDr);
		} else {
			Units [unit].WayPoints [0] = TargDr;
		}
	}

	/// <summary>
	/// occupying a path, an old function that basically reserved squares in the PF
	/// </summary>
	public List<UnitGrid.GridPoint> gp;
	/// <summary>
	/// Adds Trans to every cell within GridSpread rings of GridSpot. DoneSpread marks cells already
	/// collected in this call and is cleared again at the end. gp is shared, so this and
	/// UnoccupyPosition are synchronized: calls from different jobs take turns.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void OccupyPosition(int GridSpot, CharacterRenderer.CharacterTransform Trans, int GridSpread, bool DebugSpace)
	{
		// Round 0 holds only GridSpot. Each later round adds the not-yet-marked connections of the
		// cells added in the round before, so GridSpread 0 registers the unit in its own cell
		// alone.
		gp.Clear ();


		gp.Add (UnitGrid.TheGrid [GridSpot]);
		UnitGrid.GridPoint gplast;
		int countlast = 0;
		for (int i = 0; i < GridSpread; i++) {
			int countfinal = gp.Count;
			for (int gpnow = countlast; gpnow < countfinal; gpnow++) {
				gplast = gp [gpnow];
				for (int h = 0; h < 8; h++) {

					if (!UnitGrid.TheGrid [gplast.Connections[h]].DoneSpread) {
						gp.Add (UnitGrid.TheGrid [gplast.Connections [h]]);
						UnitGrid.TheGrid [gplast.Connections [h]].DoneSpread = true;
					}
				}
			}
			countlast = countfinal;
		}

		// Every collected cell receives the unit and loses its DoneSpread mark, leaving the grid
		// ready for the next call.
		for (int i = 0; i < gp.Count; i++) {
			gp [i].AllUnits.Add (Trans);
			gp [i].DoneSpread = false;
		}
	}

	/// <summary>
	/// the counterpart to occupypath, used when the troops need to stop occupying a grid square. So containers and more importantly morts
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void UnoccupyPosition(int GridSpot, CharacterRenderer.CharacterTransform Trans, int GridSpread)
	{
		// Cells are collected the same way as in OccupyPosition, so the same spot and spread reach
		// the same cells.
		gp.Clear ();


		gp.Add (UnitGrid.TheGrid [GridSpot]);
		UnitGrid.GridPoint gplast;
		int countlast = 0;
		for (int i = 0; i < GridSpread; i++) {
			int countfinal = gp.Count;
			for (int gpnow = countlast; gpnow < countfinal; gpnow++) {
				gplast = gp [gpnow];
				for (int h = 0; h < 8; h++) {

					if (!UnitGrid.TheGrid [gplast.Connections[h]].DoneSpread) {
						gp.Add (UnitGrid.TheGrid [gplast.Connections [h]]);
						UnitGrid.TheGrid [gplast.Connections [h]].DoneSpread = true;
					}
				}
			}
			countlast = countfinal;
		}

		for (int i = 0; i < gp.Count; i++) {
			// List Remove drops only the first matching entry per visit.
			gp [i].AllUnits.Remove (Trans);
			gp [i].DoneSpread = false;
		}

	}

	/// <summary>
	/// applies the acquisitioned movement per unit. Since the optimizations, it's pretty long. It checks their current movement directive (calculated in onupdate) and adjusts it for the current grid height
	/// </summary>
	void ApplyMove(int unit)
	{
		//if the unit is an input unit, we override the move values and set the scene's move value to the unit's move value
		//to prevent the background operations from affecting the move
		if (Units [unit].InputMove) {
			// Cleared each pass and set again below only when the unit moves.
			PlayerControl.PlayerMove = zero;
		}
		if (CompanyAI.BattleOver && !Units[unit].InputMove) {

			Units [unit].MoveDirection = zero;
			Units [unit].LastDr = zero;
		}


		// Speed fraction: MoveMagnitude 1.5 with UnitMoveSpeed 3 gives 0.5.
		Units [unit].spd = Units [unit].MoveMagnitude / Units [unit].MyMaster.UnitMoveSpeed;


		// When jobs run slow (framemlt below 1), the cell one step ahead is checked. With 4 or
		// fewer units there, dmlt is pulled toward 1 by 1 - count/12: framemlt 0.5 with 3 units
		// gives Lerp(0.5, 1, 0.75) = 0.875.
		float dmlt = framemlt;
		if (dmlt < 1) {

			Vector3 po = new Vector3 (UnitGrid.TheGrid [Units [unit].Trans.GridPoint].Position.x, UnitGrid.TheGrid [Units [unit].Trans.GridPoint].GroundHeight, UnitGrid.TheGrid [Units [unit].Trans.GridPoint].Position.y);

			po += Units [unit].MoveDirection.normalized * UnitGrid.us;

			int newpt = UnitGrid.GetGridPosition (po);
			if (UnitGrid.TheGrid [newpt].AllUnits.Count <= 4) {
				ClearPaths++;
				float clradd = 1 - UnitGrid.TheGrid[newpt].AllUnits.Count/12f;

				dmlt = Mathf.Lerp(dmlt, 1, clradd);
			}
		}
		// Example: spd 0.5, ProximitySpeed 2 and dmlt 1 give movenerf min(1, 1) = 1 and spdtot
		// 0.5. Slow units are slowed twice, since spd enters both factors.
		Units [unit].movenerf = Mathf.Min (1f, Units [unit].spd * (Units [unit].MyMaster.ProximitySpeed * (dmlt)));

		Units [unit].spdtot = Units [unit].spd * Units[unit].movenerf;


		if (Units [unit].HP > 0 && !Units [unit].MyMaster.DisableMove && Units[unit].Moving) 
		{
			Units [unit].Trans.PlayOnce = false;
			Vector3 pushnorm = zero;

			// A push applies when a CollisionPoint is set and the unit is within 1 of its ground
			// and not falling to its death. The point is brought to the unit's height. Within two
			// cells of it, the unit is pushed away by max(MoveMagnitude, 0.5) × 1.1 × delttime.
			if (Units [unit].CollisionPoint != pushnorm && Units[unit].Trans.Position.y - 1 < Units[unit].GroundHeight && !Units[unit].Trans.DeathOnLand) {
				Vector3 tempcp = Units [unit].CollisionPoint;
				tempcp.y = Units [unit].Trans.Position.y;

				Units [unit].CollisionPoint = tempcp;

				float disper = Vector3.Distance (Units [unit].CollisionPoint, Units [unit].Trans.Position) - UnitGrid.us;


				if (disper <= 1) {

					disper = Mathf.Max (0, disper);

					Vector3 tmpdr1 = UnityEngine.Vector3.Normalize (Units [unit].CollisionPoint - Units [unit].Trans.Position);
					pushnorm = -(tmpdr1 * (Mathf.Max (Units [unit].MoveMagnitude, 0.5f) * 1.1f * delttime));

				}
			}

			Vector3 normzMove = Units [unit].MoveDirection;
			float mangez = Units [unit].MoveMagnitude;
			float spdy = Units [unit].spd;

			Units [unit].Attacking = false;
			Units [unit].Trans.PlayOnce = false;
			Units [unit].MyMaster.UnitsRunning++;
			float umove = Units [unit].movenerf;
			float uspeed = Units [unit].spdtot;

			Units [unit].ProcessCounter = 0;

			//set the unit's rotation to the last calculated rotation if it is not attacking
			if (Units [unit].RotationDirection != zero) {
				Units [unit].NextRotation = Quaternion.LookRotation (Units [unit].RotationDirection);
			} 


			if (Units [unit].RotationDirection != zero) {
				float cmlt = Units [unit].MyMaster.DistanceTurningFrames;
				cmlt = 1f;


				if (!Units [unit].Attacking) {
					// Attacking was cleared above, so this turn runs whenever a rotation is set.
					// The factor includes min(1, (spd + 0.1) × 1.5), which is 0.9 at half speed.
					Units [unit].Trans.Rotation = Quaternion.Lerp (Units [unit].Trans.Rotation, Units [unit].NextRotation, Units [unit].MyMaster.MaxTurn * cmlt * umove * Units [unit].MyMaster.limitmove * Mathf.Min (1, (spdy + 0.1f) * 1.5f));
				}
			}



			//once we have calculated move direction and rotation direction, 
			if (uspeed > 0.64f) {
				//in the case we have enough move speed, we decide to do a run animation to speed up and play a sprint animation
				Units [unit].Trans.Speed = Units [unit].MyMaster.RunAnimationSpeed * uspeed * frametime;


				// Speed fractions from 0.55 to 0.64 inclusive, and exactly 0.2, fall in no band,
				// so the animation and its speed stay as they were.
				if (!Units [unit].Trans.CrossFading) {
					Units [unit].Trans.Animation = Units [unit].MyMaster.RunAnimId;
				}

			} else {
				//if we are slow we play a walk, which is slower and less extreme
				if (uspeed > 0.2f && uspeed < 0.55f) {
					Units [unit].Trans.Speed = Units [unit].MyMaster.WalkAnimationSpeed * uspeed * 1.5f * frametime;
					if (!Units [unit].Trans.CrossFading) {
						Units [unit].Trans.Animation = Units [unit].MyMaster.WalkAnimId;
					}

				}

				//and if we stop compltely, we should play an idle
				if (uspeed < 0.2f) {
					if (!Units [unit].Trans.CrossFading) {
						Units [unit].Trans.Animation = Units [unit].MyMaster.IdleAnimId;
						Units [unit].Trans.Speed = Units [unit].MyMaster.IdleAnimationSpeed;
					}
				}
			}


			// Units move only above 20% speed. AI units change position directly, while a
			// player-driven unit's step goes to PlayerControl.PlayerMove. CurrentSpeed, which
			// ramming in MoreTasks2 reads, is updated only here.
			if (spdy > 0.2f) {
				if (!Units [unit].InputMove) {

						Units [unit].Trans.Position += normzMove * delttime * umove + pushnorm;
				} else {
					PlayerControl.PlayerMove = normzMove * umove + pushnorm;
				}

				Units [unit].CurrentSpeed = uspeed;

				Units [unit].DistanceTravel += mangez * delttime * umove;
			} 
			// Ground height is resampled after enough travel: every 0.17 units when GroundNorm.y
			// is 1, and on every pass when it is 0.83 or below.
			if(Units[unit].DistanceTravel >= UnitGrid.TheGrid[Units[unit].Trans.GridPoint].GroundNorm.y - 0.83f)
			{
				Units[unit].GroundHeight = GetGroundHeight(zero, Units[unit].Trans.GridPoint, unit);
				Units [unit].DistanceTravel = 0;
			}

			Units [unit].Trans.Position.y = Mathf.Max (Units [unit].GroundHeight, Units [unit].Trans.Position.y);

			// The position was lifted to at least the ground, saved here, then snapped to the
			// ground. fgg is therefore zero or negative: minus the unit's height above ground.
			normzMove = Units [unit].Trans.Position;
			{
				Units [unit].Trans.Position.y = Units [unit].GroundHeight;
			}

			float fgg = Units [unit].GroundHeight - normzMove.y;

			// A unit marked DeathOnLand dies once within 0.5 of the ground.
			if (Mathf.Abs (fgg) < 0.5f && Units [unit].Trans.DeathOnLand) {
				
				Units [unit].HP = 0;
			}
			if (Mathf.Abs (fgg) > 0.1f) {
				if (fgg > 0.1f) {
					if (Units [unit].Trans.DeathOnLand) {
						Units [unit].HP = 0;
						if (Units [unit].HP > 0) {
							Units [unit].Trans.DeathOnLand = false;
						}
					}
				} else {
					// More than 0.1 above ground the unit is airborne. Gravity grows 9 per second
					// of delttime, and past 12 (about 1.33 s of falling) the unit is marked to die
					// on landing unless its company IsChuck.
					Units [unit].Trans.Grounded = false;
					if (fgg < -0.1f) {
	
						fgg = -1;
						Units [unit].Trans.CurrentGrav += 9f * delttime;
						if (Units [unit].Trans.CurrentGrav > 12 && !Units[unit].MyMaster.IsChuck) {
							Units [unit].Trans.DeathOnLand = true;
						}
					} else {
						if (Units [unit].Trans.DeathOnLand) {
							Units [unit].HP = 0;
						}


						Units [unit].Trans.Position.y = Units [unit].GroundHeight;
						Units [unit].Trans.CurrentGrav = 0;
					}
				}


				// fgg is -1 here, so AI units' saved height drops by CurrentGrav × delttime: 0.12
				// at gravity 6 and delttime 0.02. Player-driven units instead get the fall added
				// to PlayerMove.y without delttime. Both then take the saved position, undoing the
				// snap to ground.
				if (!Units [unit].InputMove) {
					normzMove.y += fgg * Units [unit].Trans.CurrentGrav * delttime;
				}
				if (Units [unit].InputMove) {
					PlayerControl.PlayerMove.y += fgg * Units [unit].Trans.CurrentGrav;
				}
				Units [unit].Trans.Position = normzMove;
			} else {
				// Within 0.1 of the ground the unit counts as grounded, stays snapped to
				// GroundHeight and loses its accumulated gravity.
				Units [unit].Trans.CurrentGrav = 0;
				Units [unit].Trans.Grounded = true;
			}
		}

	}
}
