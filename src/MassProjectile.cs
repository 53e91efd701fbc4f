/*
 * Simulates many lightweight projectiles without GameObjects: each shot is a MyProjectile in
 * AllProjectiles, drawn every frame with Graphics.DrawMesh using one shared Mesh. SpawnProjectile
 * queues a shot aimed at a world point. The ProjectilePhysics pass, handed to MagicThread6.Start
 * from Update, turns that point into a ballistic direction, steps each shot, walks the unit grid
 * for hits, applies damage, and removes or grounds finished shots. Between passes, Update advances
 * each shot's drawn position by its MoveApply. Hit sounds are queued in HitSounds by the pass and
 * played on the next Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;
using UniExtensions.Async;




public class MassProjectile : MonoBehaviour
{

	public string ProjectileName;



	public bool StickIntoGround;
	public bool RandomSpin;


	public Mesh Mesh;
	public Material Mat;
	public Transform Cam;
	public Vector3 CamPos;

	public AnimationCurve YCurve;


	public bool SpriteX;
	public bool SpriteY;
	public bool SpriteZ;




	public List<MyProjectile> AllProjectiles;
	public bool TestSpawn;







	public AudioClip[] BulletHits;
	public AudioClip[] BulletWizz;
	private UnitSoundManage LocalSounds;




	public float FrameDistance;



	/// <summary>
	/// Holds the RayCast result for the shot being stepped; each call replaces it.
	/// </summary>
	private RayHit mhit;

	public Renderer[] GenerateMesh;




	private System.Random rnd;

	/// <summary>
	/// When GenerateMesh has entries, their meshes are merged into Mesh so that one DrawMesh call
	/// renders the whole assembly. Each part is briefly moved up to its grandparent so that
	/// localPosition and localRotation are read in that space. Its position is scaled by this
	/// object's lossyScale, and its own lossyScale becomes the matrix scale. The original parent is
	/// then restored.
	/// </summary>
	private void Awake()
	{
		HitSounds = new List<SpriteManager.Soldier>();
		if (GenerateMesh.Length > 0)
		{
			List<CombineInstance> lci = new List<CombineInstance>();
			for (int n = 0; n < GenerateMesh.Length; n++)
			{

				CombineInstance newci;
				newci = new CombineInstance();
				Mesh newm = new Mesh();
				newm = GenerateMesh[n].GetComponent<MeshFilter>().mesh;
				newci.mesh = newm;

				Transform pare = GenerateMesh[n].transform.parent;
				GenerateMesh[n].transform.parent = pare.parent;
				Vector3 tpos = GenerateMesh[n].transform.localPosition;
				Vector3 tscale = GenerateMesh[n].transform.lossyScale;
				Quaternion trotation = GenerateMesh[n].transform.localRotation;
				tpos.x *= transform.lossyScale.x;
				tpos.y *= transform.lossyScale.y;
				tpos.z *= transform.lossyScale.z;
				Matrix4x4 m = Matrix4x4.TRS(tpos, trotation, tscale);
				newci.transform = m;
				lci.Add(newci);
				GenerateMesh[n].transform.parent = pare;
			}
			CombineInstance[] combbit = lci.ToArray();
			Mesh = new Mesh();
			// Passing true merges everything into a single submesh, so Mat is the one material
			// drawn.
			Mesh.CombineMeshes(combbit, true);


		}
	}

	private void Start()
	{
		Rot = transform.rotation;
		rnd = new System.Random();

		ThreadFinished = true;
		mhit = new RayHit();

		AllProjectiles = new List<MyProjectile>();

		// Start needs an object tagged unitsounds that carries a UnitSoundManage; hit sounds are
		// requested through it.
		GameObject AllSounds = GameObject.FindGameObjectWithTag("unitsounds"); 
		LocalSounds = (UnitSoundManage)AllSounds.GetComponent("UnitSoundManage");
	}



	public float MoveSpeed = 10;
	public float Accuracy = 0.01f;
	public float Life = 5;
	/// <summary>
	/// Number of grid cells RayCast walks per physics step; it is recomputed every Update from
	/// FrameDistance.
	/// </summary>
	public int checkamount = 1;

	private float delttime;
	[HideInInspector]
	private bool ThreadFinished;
	/// <summary>
	/// Soldiers hit since the last Update; ProjectilePhysics fills it and Update empties it.
	/// </summary>
	public List<SpriteManager.Soldier> HitSounds;
	int ttest;
	private Vector3 tempm;
	/// <summary>
	/// Never assigned, so it stays Vector3.zero. A GoalPosition equal to it marks a shot that has
	/// stopped moving.
	/// </summary>
	private Vector3 zero;
	private void Update()
	{
		CamPos = Cam.position;
		// Every queued entry is removed, and each non-null one plays a random BulletHits clip. The
		// n-- keeps the index at 0 as the list shrinks.
		if (HitSounds.Count > 0)
		{
			for (int n = 0; n < HitSounds.Count; n++)
			{
				if (HitSounds[n] != null)
				{
					LocalSounds.RequestLocalSound(HitSounds[n], BulletHits[UnityEngine.Random.Range(0, BulletHits.Length)], 0.3f, 0.8f, false, 1f);
				}
				HitSounds.RemoveAt(n);
				n--;
			}
		}





		delttime = Time.deltaTime;



		FrameDistance = delttime * MoveSpeed;
		// The cast truncates, and Max guarantees the ray covers at least one cell. Example:
		// MoveSpeed 10 at deltaTime 0.05 gives FrameDistance 0.5; if UnitGrid.us were 0.25, the
		// ray would walk 2 cells.
		checkamount = (int)Mathf.Max(1, FrameDistance / UnitGrid.us);


		// ttest counts frames while a pass is outstanding. On the third frame without completion,
		// ThreadFinished is forced to true so that a stalled pass cannot block new ones.
		if (!ThreadFinished)
		{
			ttest++;
			if (ttest > 2)
			{
				ttest = 0;
				ThreadFinished = true;
			}
		}
		if (ThreadFinished || MagicThread6.RestartThread6)
		{
			ThreadFinished = false;
			MagicThread6.RestartThread6 = false;
			MagicThread6.Start(ProjectilePhysics(), true);
			ttest = 0;
		}

		// Between physics passes, the drawn position advances by the last step's MoveApply;
		// stopped shots with a zero GoalPosition stay put. Render is first set by a physics pass,
		// so a newly spawned shot is not drawn until one has run.
		for (int n = 0; n < AllProjectiles.Count; n++)
		{
			if (AllProjectiles[n] != null)
			{
				if (AllProjectiles[n].GoalPosition != zero)
				{
					AllProjectiles[n].MyPosition += AllProjectiles[n].MoveApply;
				}
				if (AllProjectiles[n].Render)
				{
					Graphics.DrawMesh(Mesh, AllProjectiles[n].MyPosition, AllProjectiles[n].myrot, Mat, 0);
				}
			}
			else
			{
				AllProjectiles.RemoveAt(n);
			}
		}



		if (TestSpawn)
		{
			tempm = transform.position;
			tempm += transform.forward * 100;
			TestSpawn = false;
		}
	}




	/// <summary>
	/// Goal is a world target point at this stage; CalculateDir makes the next physics pass replace
	/// it with a unit flight direction. TargMove is treated as the target's movement per second and
	/// is used to lead the shot.
	/// </summary>
	public void SpawnProjectile(Vector3 StartPos, Vector3 Goal, CharacterRenderer.CharacterTransform targ, int Damage, CompanyAI ai, CharacterRenderer.CharacterTransform me, float accuracy, Vector3 TargMove)
	{
		MyProjectile MyArrow = new MyProjectile();
		MyArrow.CalculateDir = true;
		MyArrow.myrot = Quaternion.LookRotation(Goal);
		MyArrow.MyPosition = StartPos;
		MyArrow.RealPosition = StartPos;
		MyArrow.StartPosition = StartPos;
		MyArrow.GoalPosition = Goal;
		MyArrow.Target = targ;
		MyArrow.LastPos = StartPos;
		MyArrow.Damage = Damage;
		MyArrow.ai = ai;
		MyArrow.Self = me;
		MyArrow.accuracy = accuracy;
		MyArrow.TargMove = TargMove;
		AllProjectiles.Add(MyArrow);
	}

	/// <summary>
	/// Marches from StartPosition along Direction in steps of one grid cell (UnitGrid.us) and
	/// returns the first unit struck; Hit false means nothing was struck. The first step tests the
	/// start cell. The ai unit, dead units, and any unit while the ray is at or below the cell's
	/// ground plus boost are never hit. When TeamHit is true, ai's teammates are skipped too.
	/// </summary>
	public static RayHit RayCast(Vector3 StartPosition, Vector3 Direction, int GridDistance, CharacterRenderer.CharacterTransform ai, bool TeamHit)
	{
		RayHit newh = new RayHit();
		float tdist;



		int gridpos = UnitGrid.GetGridPosition(StartPosition);
		bool teammate = false;

		Vector3 TruePosition = StartPosition;
		for (int c = 0; c < GridDistance; c++)
		{
			if (!newh.Hit)
			{
				if (c > 0)
				{
					TruePosition = StartPosition + (Direction * (UnitGrid.us * c));
					gridpos = UnitGrid.GetGridPosition(TruePosition);
				}
				// Index 0 and the last 100 indexes count as outside the grid and are not searched.
				if (gridpos > 0 && gridpos < (UnitGrid.TheGrid.Length - 100))
				{
					if (UnitGrid.TheGrid[gridpos].AllUnits.Count > 0)
					{
						for (int j = 0; j < UnitGrid.TheGrid[gridpos].AllUnits.Count; j++)
						{
							if (!newh.Hit)
							{

								teammate = false;
								if (TeamHit && UnitGrid.TheGrid[gridpos].AllUnits[j].Sold.Team == ai.Sold.Team && UnitGrid.TheGrid[gridpos].AllUnits[j] != ai)
								{
									teammate = true;
								}




								if (UnitGrid.TheGrid[gridpos].AllUnits[j] != ai && UnitGrid.TheGrid[gridpos].AllUnits[j].Sold.HP > 0 && !teammate && TruePosition.y > (UnitGrid.TheGrid[gridpos].GroundHeight + UnitGrid.TheGrid[gridpos].GroundBoost))
								{

									tdist = Vector2.Distance(new Vector2(TruePosition.x, TruePosition.z), new Vector2(UnitGrid.TheGrid[gridpos].AllUnits[j].Position.x, UnitGrid.TheGrid[gridpos].AllUnits[j].Position.z));
									// A coarse test (within the unit's width or 1.5 cells) selects
									// candidates. TruePosition is then slid along Direction by the
									// dot of Direction's horizontal part with the unit vector
									// toward the unit, and the exact width and height test
									// follows.
									if (tdist < UnitGrid.TheGrid[gridpos].AllUnits[j].Sold.MyMaster.TrueWidth || tdist < (UnitGrid.us * 1.5f))
									{
										Vector2 diri = (new Vector2(UnitGrid.TheGrid[gridpos].AllUnits[j].Position.x, UnitGrid.TheGrid[gridpos].AllUnits[j].Position.z) - new Vector2(TruePosition.x, TruePosition.z)).normalized;
										float dot = Vector2.Dot(diri, new Vector2(Direction.x, Direction.z));
										TruePosition += Direction * dot;


										tdist = Vector2.Distance(new Vector2(TruePosition.x, TruePosition.z), new Vector2(UnitGrid.TheGrid[gridpos].AllUnits[j].Position.x, UnitGrid.TheGrid[gridpos].AllUnits[j].Position.z));
										float unitTop = UnitGrid.TheGrid[gridpos].AllUnits[j].Sold.MyMaster.CharacterHeight + UnitGrid.TheGrid[gridpos].GroundHeight + UnitGrid.TheGrid[gridpos].GroundBoost;
										if (TruePosition.y < unitTop && tdist < UnitGrid.TheGrid[gridpos].AllUnits[j].Sold.MyMaster.TrueWidth)
										{
											newh.Hit = true;
											newh.HitDude = UnitGrid.TheGrid[gridpos].AllUnits[j];
											newh.HitPoint = TruePosition;
										}



									}

								}
							}
						}
					}
				}
				else
				{
					gridpos = 100;
				}
			}
		}

		return newh;
	}







	/// <summary>
	/// Performs one simulation step for every shot, run as a coroutine by MagicThread6.
	/// RealPosition is the simulated position; MyPosition is reset to it at the start of each step,
	/// discarding the per-frame advance made in Update. The pass sets ThreadFinished at its end so
	/// that Update can start the next one.
	/// </summary>
	IEnumerator ProjectilePhysics()
	{
		for (int n = 0; n < AllProjectiles.Count; n++)
		{
			if (AllProjectiles[n] == null)
			{
				AllProjectiles.RemoveAt(n);
			}
			if (AllProjectiles[n] != null)
			{


				AllProjectiles[n].Render = true;

				// On a shot's first pass, the target point becomes a direction. The x and z values
				// come from the lead-corrected point and give the horizontal heading once
				// normalized. The y value is then replaced by the launch slope, and ApplyAccuracy
				// jitters and re-normalizes the result.
				if (AllProjectiles[n].CalculateDir)
				{

					// NoTeam makes only the shot's first ray ignore the shooter's teammates; it is
					// cleared right after that ray.
					AllProjectiles[n].NoTeam = true;
					Vector3 newg = CalculateCompensation(AllProjectiles[n].RealPosition, AllProjectiles[n].GoalPosition, AllProjectiles[n].TargMove);
					AllProjectiles[n].GoalPosition.x = newg.x;
					AllProjectiles[n].GoalPosition.z = newg.z;
					AllProjectiles[n].GoalPosition = (AllProjectiles[n].GoalPosition - AllProjectiles[n].RealPosition).normalized;
					AllProjectiles[n].GoalPosition.y = newg.y;


					AllProjectiles[n].GoalPosition = ApplyAccuracy(AllProjectiles[n].RealPosition, AllProjectiles[n].GoalPosition, AllProjectiles[n].accuracy);

					AllProjectiles[n].CalculateDir = false;



					if (RandomSpin)
					{
						// Spin rates end up in the range -1 to 0.998: rnd.Next(0, 1000) yields 0
						// to 999, and dividing by 500 gives 0 to 1.998 before the -1 offset.
						AllProjectiles[n].RandDr.y = -1;
						AllProjectiles[n].RandDr.z = -1;
						AllProjectiles[n].RandDr.y += rnd.Next(0, 1000) / 500f;
						AllProjectiles[n].RandDr.z += rnd.Next(0, 1000) / 500f;
					}
				}

				AllProjectiles[n].timealive += delttime;
				AllProjectiles[n].MyPosition = AllProjectiles[n].RealPosition;
				bool remove = false;
				int gridpos = UnitGrid.GetGridPosition(AllProjectiles[n].MyPosition);

				if (AllProjectiles[n].GoalPosition != zero)
				{
					Vector3 lastpos = AllProjectiles[n].MyPosition;
					// The ray is cast from the position before this step, over checkamount cells;
					// only afterwards does the shot move by MoveApply.
					mhit = RayCast(lastpos, AllProjectiles[n].GoalPosition, checkamount, AllProjectiles[n].Self, AllProjectiles[n].NoTeam);
					AllProjectiles[n].NoTeam = false;
					AllProjectiles[n].MoveApply = AllProjectiles[n].GoalPosition * MoveSpeed * delttime;
					AllProjectiles[n].RealPosition = AllProjectiles[n].MyPosition + AllProjectiles[n].MoveApply;
					// Gravity bends the direction without re-normalizing it. This uses the same
					// constant 10 as CalculateCompensation, divided by MoveSpeed because the
					// direction is scaled by speed. Example: deltaTime 0.02 and MoveSpeed 10 lower
					// y by 0.02 per step.
					AllProjectiles[n].GoalPosition.y -= (delttime * 10) / MoveSpeed;

					Vector3 nextpos = AllProjectiles[n].RealPosition;


					if (RandomSpin)
					{
						// Spin is RandDr times 1000 degrees per second, and angles above 360 wrap
						// to 0.
						AllProjectiles[n].EurAngle.y += AllProjectiles[n].RandDr.y * delttime * 1000;
						AllProjectiles[n].EurAngle.z += AllProjectiles[n].RandDr.z * delttime * 1000;
						if (AllProjectiles[n].EurAngle.y > 360)
						{
							AllProjectiles[n].EurAngle.y = 0;
						}
						if (AllProjectiles[n].EurAngle.z > 360)
						{
							AllProjectiles[n].EurAngle.z = 0;
						}
						AllProjectiles[n].myrot = Quaternion.Euler(AllProjectiles[n].EurAngle);
					}
					else
					{
						AllProjectiles[n].myrot = Quaternion.LookRotation(AllProjectiles[n].GoalPosition);
					}







					gridpos = UnitGrid.GetGridPosition(AllProjectiles[n].RealPosition);






					if (mhit.Hit)
					{
						AllProjectiles[n].Target = mhit.HitDude;
					}
					bool fizzled = false;
					// A shot fizzles when its new position, in a valid cell, is below that cell's
					// ground height plus boost.
					if (gridpos > 0 && gridpos < (UnitGrid.TheGrid.Length - 100) && (UnitGrid.TheGrid[gridpos].GroundHeight + UnitGrid.TheGrid[gridpos].GroundBoost) > AllProjectiles[n].RealPosition.y)
					{
						fizzled = true;
					}

					if (mhit.Hit || fizzled)
					{
						if (mhit.Hit)
						{
							// Damage lands only on a living target whose team differs from the
							// shooter's CompanyAI team, yet hitting a teammate still ends the
							// shot. The kill counter rises when the hit leaves HP at or below 0.
							if (AllProjectiles[n].Target != null && AllProjectiles[n].Target.Sold.HP > 0)
							{
								if (AllProjectiles[n].Target.Sold.Team != AllProjectiles[n].ai.Team)
								{
									AllProjectiles[n].Target.Sold.HP -= AllProjectiles[n].Damage;
									AllProjectiles[n].Target.Sold.BleedNow = true;
									if (BulletHits.Length > 0)
									{
										HitSounds.Add(AllProjectiles[n].Target.Sold);
									}
								}


								if (AllProjectiles[n].Target.Sold.HP <= 0)
								{
									AllProjectiles[n].ai.EnemiesKilled++;
								}
							}
						}

						// A shot is exploded and removed when it does not stick, when more than
						// 2000 shots exist, or when it hit a unit. Otherwise a grounded shot stops
						// (GoalPosition set to zero) half a unit above the ground and stays as a
						// stuck shot.
						if (!StickIntoGround || AllProjectiles.Count > 2000 || mhit.HitDude != null)
						{
							remove = true;
							Explosion(AllProjectiles[n].RealPosition, AllProjectiles[n].Damage, AllProjectiles[n].ai.Team);
							AllProjectiles.RemoveAt(n);
						}
						else
						{
							AllProjectiles[n].GoalPosition = zero;
							AllProjectiles[n].RealPosition.y = UnitGrid.TheGrid[gridpos].GroundHeight + UnitGrid.TheGrid[gridpos].GroundBoost + 0.5f;
							AllProjectiles[n].MyPosition = AllProjectiles[n].RealPosition;
							Explosion(AllProjectiles[n].RealPosition, AllProjectiles[n].Damage, AllProjectiles[n].ai.Team);
						}
					}
					if (!remove)
					{
						AllProjectiles[n].LastPos = nextpos;
					}
				}

				// Shots that are not yet removed and whose cell index is outside the valid range
				// are exploded and removed.
				if (remove || gridpos > 0 && gridpos < (UnitGrid.TheGrid.Length - 100))
				{
				}
				else
				{
					remove = true;
					Explosion(AllProjectiles[n].RealPosition, AllProjectiles[n].Damage, AllProjectiles[n].ai.Team);
					AllProjectiles.RemoveAt(n);
				}

				// A stuck shot follows the smoothed height from GetGroundHeight, and it is dropped
				// once it is more than 40 units from the camera.
				if (!remove && StickIntoGround && AllProjectiles[n].GoalPosition == zero)
				{
					gridpos = UnitGrid.GetGridPosition(AllProjectiles[n].RealPosition);
					Vector3 fs = AllProjectiles[n].RealPosition - AllProjectiles[n].GoalPosition;
					AllProjectiles[n].RealPosition.y = GetGroundHeight(fs, gridpos);
					AllProjectiles[n].MyPosition = AllProjectiles[n].RealPosition;
					if (Vector3.Distance(CamPos, AllProjectiles[n].MyPosition) > 40)
					{
						AllProjectiles.RemoveAt(n);
						remove = true;
					}

				}
				// The remove flag keeps a removed shot's index (now the next shot) from being read again,
				// and steps the index back so that the next shot is not skipped in this pass.
				if (!remove && AllProjectiles[n].timealive > Life)
				{
					// Any remaining shot is removed once timealive, which is summed from frame
					// times, exceeds Life seconds.
					AllProjectiles.RemoveAt(n);
					remove = true;
				}
				if (remove)
				{
					n--;
				}
			}
		}
		ThreadFinished = true;
		yield return new WaitForSeconds(0);
	}





	/// <summary>
	/// Smooths ground height near cell edges by blending toward each of the 8 Connections
	/// neighbours. The weight fg is 1 minus the horizontal distance to the neighbour in cells,
	/// clamped to 0..1; the neighbour's Position.x and Position.y serve as the horizontal
	/// coordinates. Example: standing half a cell from a neighbour gives fg 0.5 and moves the value
	/// halfway to that neighbour's height. Boost is always blended, but height only when the
	/// neighbour is within 2 units. For GridPoint 0, the raw GroundHeight is returned without
	/// boost.
	/// </summary>
	private float GetGroundHeight(Vector3 Position, int GridPoint)
	{
		float nYpos = UnitGrid.TheGrid[GridPoint].GroundHeight;
		float fg;
		if (GridPoint != 0)
		{
			float totalboost = UnitGrid.TheGrid[GridPoint].GroundBoost;
			for (int q = 0; q < 8; q++)
			{
				fg = Vector3.Distance(Position, new Vector3(UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[q]].Position.x, Position.y, UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[q]].Position.y)) / UnitGrid.us;
				fg = Mathf.Min(1, fg);
				fg = 1 - fg;
				totalboost = Mathf.Lerp(totalboost, UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[q]].GroundBoost, fg);
				if (Mathf.Abs(UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[q]].GroundHeight - nYpos) < 2)
				{
					nYpos = Mathf.Lerp(nYpos, UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[q]].GroundHeight, fg);
				}
			}
			nYpos += totalboost;
		}
		return nYpos;
	}


	/// <summary>
	/// Returns a lead-corrected aim point in x and z and a launch slope in y. The goal is lowered
	/// by 0.3 and then shifted by TargMove times the straight-line flight time. The y value comes
	/// from the low-angle solution of the projectile range equation with gravity 10: atan((v² −
	/// √(v⁴ − g(gx² + 2hv²))) / (gx)). If the term under the root is not positive, the slope stays
	/// 0.65. Example: v 10, x 5 and h 0 give atan(13.4/50) ≈ 0.262, and 0.262 × 1.013 ≈ 0.265.
	/// </summary>
	private Vector3 CalculateCompensation(Vector3 StartPos, Vector3 Goal, Vector3 TargMove)
	{
		Goal.y -= 0.3f;
		float DistanceToTarg = Vector3.Distance(StartPos, Goal);
		Goal += TargMove * (DistanceToTarg / MoveSpeed);

		Vector2 startpost = new Vector2(StartPos.x, StartPos.z);
		Vector2 GoalT = new Vector2(Goal.x, Goal.z);
		float Velocity = MoveSpeed;
		float Distance = Vector2.Distance(startpost, GoalT);
		float Height = -(StartPos.y - Goal.y);
		float GravityConstant = Mathf.Abs(10);


		float DistanceSqrt = Distance * Distance;
		float VelocitySqrt = Velocity * Velocity;
		float VelocityQuad = Velocity * Velocity * Velocity * Velocity;
		float angle = 1;
		float underYThing = (VelocityQuad - GravityConstant * (GravityConstant * DistanceSqrt + 2 * Height * VelocitySqrt));
		float LookY = 0.65f;
		if (underYThing > 0)
		{
			angle = VelocitySqrt - Mathf.Sqrt(VelocityQuad - GravityConstant * (GravityConstant * DistanceSqrt + 2 * Height * VelocitySqrt));
			float divhings = GravityConstant * Distance;

			LookY = Mathf.Atan(angle / divhings);
		}
		Goal.y = LookY * (LookY * 0.05f + 1);
		return Goal;
	}




	/// <summary>
	/// Shifts each component by a uniform amount in [−accuracy/2, accuracy/2) and re-normalizes, so
	/// a larger accuracy value gives a wider spread. Example: accuracy 0.01 moves each component by
	/// at most 0.005.
	/// </summary>
	private Vector3 ApplyAccuracy(Vector3 StartPos, Vector3 Goal, float accuracy)
	{
		float acc2 = accuracy * 0.5f;

		Goal.x -= (acc2);
		Goal.y -= (acc2);
		Goal.z -= (acc2);

		Goal.x += accuracy * random();
		Goal.y += accuracy * random();
		Goal.z += accuracy * random();

		Goal = Goal.normalized;
		return Goal;
	}




	/// <summary>
	/// Returns a uniform value in [0, 1), in steps of 1e-9, drawn from the shared rnd.
	/// </summary>
	private float random()
	{
		float k = rnd.Next(0, 1000000000);
		k /= 1000000000f;

		return k;
	}







	public float DamageRadias;
	private Quaternion Rot;


	public PartielRender Impact;

	/// <summary>
	/// Does nothing unless Impact is set or DamageRadias is positive. The point is dropped to its
	/// cell's ground plus boost, and an impact particle is spawned there using the camera distance
	/// and the rotation captured in Start. Each unit of another team in that same cell within
	/// DamageRadias loses Dam HP; neighbouring cells are not checked.
	/// </summary>
	public void Explosion(Vector3 Position, int Dam, int Team)
	{
		if (Impact || DamageRadias > 0)
		{
			int cpos = UnitGrid.GetGridPosition(Position);

			Position.y = UnitGrid.TheGrid[cpos].GroundHeight + UnitGrid.TheGrid[cpos].GroundBoost;
			if (Impact)
			{
				Impact.SpawnParticle(Position, false, Vector3.Distance(CamPos, Position), zero, Rot);
			}
			if (DamageRadias > 0)
			{
				for (int ggg = 0; ggg < UnitGrid.TheGrid[cpos].AllUnits.Count; ggg++)
				{
					if (UnitGrid.TheGrid[cpos].AllUnits[ggg].Sold.Team != Team)
					{
						float dist = Vector3.Distance(UnitGrid.TheGrid[cpos].AllUnits[ggg].Position, Position);
						if (dist < DamageRadias)
						{
							UnitGrid.TheGrid[cpos].AllUnits[ggg].Sold.HP -= Dam;
						}
					}
				}
			}
		}
	}




	/// <summary>
	/// Holds the state of one shot. GoalPosition is a world target point until the first physics
	/// pass, then the flight direction lowered by gravity each step, and Vector3.zero once the shot
	/// is stuck. RealPosition is the simulated position and MyPosition the drawn one.
	/// </summary>
	public class MyProjectile
	{
		public Vector3 StartPosition;
		public Vector3 MyPosition;
		public Vector3 RealPosition;
		public Quaternion myrot;
		public Vector3 EurAngle;
		public Vector3 MyVelocity;


		public Vector3 GoalPosition;
		public Vector3 MoveApply;
		public Vector3 LastPos;
		public float Grav;

		public int Damage;
		public CharacterRenderer.CharacterTransform Target;
		public CharacterRenderer.CharacterTransform Self;

		public float timealive;
		public CompanyAI ai;
		public bool Render;
		public bool CalculateDir;
		public float accuracy;
		public Vector3 TargMove;
		public bool NoTeam;
		public Vector3 RandDr;
	}

	/// <summary>
	/// Result of RayCast; HitDude and HitPoint are set only when Hit is true.
	/// </summary>
	public class RayHit
	{
		public bool Hit;
		public CharacterRenderer.CharacterTransform HitDude;
		public Vector3 HitPoint;
	}

}
