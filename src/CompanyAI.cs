/*
 * Spawns and drives one company of sprite-rendered soldiers that fight other companies on a shared
 * UnitGrid. Start gathers every object tagged "company" into enemy and ally lists, builds rank
 * marker transforms with AddRank, then spawns soldiers onto them with AddAll and adds them to
 * ThreadedMovement.Units. Each Update picks the nearest enemy company that still has units and
 * moves the company transform toward it or away from it. It then runs every soldier through death,
 * blood, sound, targeting, attack timing and animation. State is shared through static lists and
 * flags in CharacterRenderer, UnitGrid, CrowdSounds, PlayerControl and ThreadedMovement, so all
 * companies in the scene act on the same grid and renderer data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CompanyAI : MonoBehaviour {
	public bool Render = true;
	public bool ScatterAtStart;
	 /// <summary>
	 /// Frame counter for ScatterAtStart: once it passes 10, Scatter is switched on and the counter
	 /// is cleared.
	 /// </summary>
	 int scatterstart;
	public bool DisableAI=false;
	public bool AvoidCliffs=true;
	public bool LimitAIByDistance=false;
	public bool TestPath=false;
	public float Accuracy=0.1f;
	public bool Ranged=false;
	public bool FourLegs=false;
	public string ProjectileTag="Arrows";
	public float ProjectileStartHeight=0.3f;
	/// <summary>
	/// Looked up in Awake by ProjectileTag; every ranged shot, with or without muzzle flashes, is
	/// spawned through it.
	/// </summary>
	MassProjectile Proj;
	public string DisplayedName="Soldier";
	public string CharacterName;
	public GameObject CharacterPrefab;
	
	
	bool SearchAgain;
	public int UnitHealth=100;
	public int UnitDamage=10;
	public bool RaiseDead=false;
	public float SplashRange=0;
	public int SplashDamage=20;
	public float BlockChance=0;
	public float CounterAttackChance=0f;
	public float ReactionTime=0.5f;
	public int Team=0;
	/// <summary>
	/// Number of spawn attempts in AddAll; attempts that fail CheckWalkable add no soldier, so
	/// Units.Count can end up lower.
	/// </summary>
	public int Amount = 100;
	public float Spacing = 3;
	public float SpacingRanks = 2;
	/// <summary>
	/// Soldiers per row and number of rank markers; changing it at runtime makes Update rebuild the
	/// ranks through ReArrange.
	/// </summary>
	public int FrontRow = 20;
	public float CharacterWidth=0.4f;
	public float TrueWidth=0.6f;
	public float CharacterHeight=1;
	public int GridSpaces=1;
	public float CharacterWeight=150;
	/// <summary>
	/// Amount a death adds to its grid cell's GroundBoost, so bodies pile up; also the threshold
	/// above which a new body slides to a lower neighbouring cell.
	/// </summary>
	public float DeadBodyBoost=0.2f;
	public float RamSpeedMin=2;
    public float RamWidth = 1;
    public float UnitHeight = 1;

	public int MaxRays = 20;
    public float SmoothTurnDist = 20;
    public int DistanceTurningFrames = 4;
	public float RayInc = 0.5f;
	/// <summary>
	/// Length of the acount cycle; units waiting to move only start on the frame whose acount
	/// equals their CheckAvoid, which spreads the starts over this many frames.
	/// </summary>
	public int MaxAvoids = 6;
    public int MaxReArrange = 20;
	public float SquadWalkSpeed = 1;
	public float UnitMoveSpeed = 1;
	public float MinAcceleration = 1.5f;
	public float MaxAcceleration = 6;
	public float MaxTurn = 5;
	public float ProximitySpeed = 2;
	public int MaxUnitWayPoint = 6;
	public float CompanyAttackRange = 20;
	public float UnitAttackRange = 2;
	public float VisibilityGridRange = 1;
	public int LocalSearchSpeed = 2;
	public bool ShowGSpace=false;
	/// <summary>
	/// FrontRow value at the last rearrangement, compared each frame to detect a change.
	/// </summary>
	int lastfront;
	public int raycounter=0;
	int looptracker=0;
	int arrangecounter=0;
	public LayerMask GroundCollision;
	public bool MoveForward = false;
	public bool RunForward=false;
	bool lastmove;
	public bool Scatter = false;
	public bool ScatterMap=false;
	public bool StayInFormation=false;
	public bool AttackCompany=false;
	public bool Defend=false;
	public bool DefenseHotKey=true;
	public bool HoldPosition = false;
	public bool Cheer=false;
	bool lastcheer;
	public bool AttackNow = false;
	public CompanyAI EnemyCompany;
	/// <summary>
	/// Enemy company whose CurrentEnemies list currently holds this company; it is swapped when
	/// EnemyCompany changes.
	/// </summary>
	CompanyAI LastEnemy;
	Vector3 EnemyCompanyPosition;
	Vector3 EnemyCompanyDirection;
	GameObject[] All;
	/// <summary>
	/// Transforms of companies on other teams, re-sorted nearest-first every frame so index 0 is
	/// the closest.
	/// </summary>
	public List<Transform> Enemys;
	public List<CompanyAI> EnemysAI;
	public List<CompanyAI> Allies; 
	/// <summary>
	/// Filled by other companies that have this one as EnemyCompany and are within their
	/// CompanyAttackRange.
	/// </summary>
	public List<CompanyAI> CurrentEnemies; 
	public Transform MyAllie;
	bool lastscatt;
	/// <summary>
	/// Rank markers created by AddRank, one per front-row slot; RankPosition mirrors their
	/// positions and is refreshed from them every frame.
	/// </summary>
	public List<Transform> Ranks;
	public List<Vector3> RankPosition;
	public List<SpriteManager.Soldier> Units;
	public int IdleAnimId = 0;
	public int WalkAnimId = 1;
	public int RunAnimId = 2;
	public int[] AttackAnimsId;
	public int DeathAnimId;
	public int CheerAnim;
	public int BlockAnimId;
	public float IdleAnimationSpeed=0.3f;
	public float CheerAnimationSpeed=0.5f;
	public float WalkAnimationSpeed = 1;
	public float RunAnimationSpeed = 1;
	public float AttackAnimationSpeed = 1;
	public float SlowestAttackAnim = 1;
	public float AttackTimeDamage=0.6f;
	public float AttackRandomRange=0.1f;
	public float DeathAnimationSpeed=1;
	public float BlockAnimationSpeed=2;
	/// <summary>
	/// Base pause after each attack. Start sets it from the animation speeds, and each attack draws
	/// a unit's own pause between half and all of it.
	/// </summary>
	float IdleTime = 0;
	/// <summary>
	/// Ramps from 0 to 1 at a tenth per scaled second while the company moves; it is zeroed when
	/// movement starts again.
	/// </summary>
	float timesincestart;
	/// <summary>
	/// Frame time scaled by TimeMult; the per-unit timers, body slides and MuzzleTimer advance by
	/// it.
	/// </summary>
	float delttime;
	/// <summary>
	/// Retreat threshold: in attack range the company fights while OutNumer is below it and runs
	/// when OutNumer reaches it.
	/// </summary>
	public float Cowardice=3;
	bool Resettime;
	bool NoEnemy;
	/// <summary>
	/// Round-robin counters that give each new soldier its CheckGround and CheckAvoid slot so
	/// per-unit work is staggered across frames.
	/// </summary>
	int rcount;
	public int acount = 0;
	/// <summary>
	/// Index into the sorted Enemys list of the enemy candidate checked this frame.
	/// </summary>
	int ccount;
	/// <summary>
	/// When true, every living unit gets ApplyOffset on this frame's pass; it is set in Start and
	/// when switching between walking and running, and cleared after the unit loop.
	/// </summary>
	bool offset = false;
	public Vector3 SquadForward;
	public Vector3 SquadRight;
	float frameadd;
	Quaternion SquadRot;
	private bool startchr;
	List<SpriteManager.Soldier> DeadMove;
	Vector3 middle;
	Vector3 lastpos;
	int pcounter = 0;
	bool Move;
	bool arrange;
	Vector3 complastpos;
	Quaternion complastrot;
	bool watfrt;
	/// <summary>
	/// Recounted from living units each frame; other companies read it to tell whether this company
	/// is wiped out.
	/// </summary>
	public int UnitsLeft=0;
	public int EnemiesKilled=0;
	public int UnitsFighting=0;
	public int UnitsRunning=0;
	/// <summary>
	/// True from Start until Update has added every unit's transform to the renderer's
	/// CharacterRenders list.
	/// </summary>
	bool AddCharacter;
	int characterslot;
	/// <summary>
	/// Frame time capped at 0.034 s; unit turning uses it so a long frame cannot over-rotate.
	/// </summary>
	public float limitmove;
	float movelimited;

	bool PathFind;
	int PathId;
	public bool Retreat;
	int AllieUnitsArea;
	public float OutNumer=0;
	/// <summary>
	/// Multiplies Time.deltaTime in delttime and in company movement, so it scales how fast this
	/// company acts.
	/// </summary>
	public float TimeMult;
	public PartielRender BloodParticle;
	public string BloodTag="blood";
	public bool NoBlood;
	public PartielRender BloodExplodeParticle;
	public string BloodExplodeTag="bloodsplat";
	public AudioClip SplatSound;
	public bool DisableRendererOnDeath;
	public CharacterRenderer.RendererDisable[] MuzzleFlash;
	public bool UseMuzzle=false;
	public float FlashTime=0.05f;
	public float FireRate=0.2f;
	public int FlashesPerShot=3;
	public AudioClip[] SwordHits;
	public AudioClip[] SwordBlocks;
	public float LocalSoundRange=50;
	/// <summary>
	/// Negative picks a material from the first RandomMaterialAmount; otherwise a block of
	/// ColorsPerTeam materials starting at SetRandom*ColorsPerTeam is used, e.g. SetRandom 2 with
	/// ColorsPerTeam 3 picks from 6, 7 or 8.
	/// </summary>
	public int SetRandom=-1;
	public int ColorsPerTeam=1;
	public float SwordPitchVar=0.5f;
	UnitSoundManage LocalSounds;
	public AudioClip[] InBattle;
	public AudioClip[] ChargingSounds;
	public AudioClip[] DeathSounds;
	public AudioClip[] Rally;
	public AudioClip[] FireSound;
	public float HitVolume=0.7f;
	public float BlockVolume=1;
	public float BattlePitchVar=0.2f;
	public float FirePitchVar=0.1f;
	public float CheerTime=4;
	public float DialogTime=15;
	public float VoicePitchStart=1;
	public bool DisableMove = false;
	public float BattleVolume=0.7f;
	public float framemlt;
	public int RandomMaterialAmount;
	private bool MoveThreadDone;
	RaycastHit hit;
	Vector3 zero;
	/// <summary>
	/// Selects whether rank targets are read straight from the marker transforms or from the cached
	/// RankPosition list.
	/// </summary>
	bool UseTransforms;
	public int MultipleEnemies;
	bool notfound;
	/// <summary>
	/// Units of a company with this set are restored to UnitHealth whenever their HP drops to zero,
	/// and their deaths are never counted in EnemiesKilled.
	/// </summary>
	public bool IsChuck;
	public static bool BattleOver=false;
	/// <summary>
	/// Character names whose prefab has already been instantiated, shared by all companies so each
	/// name's prefab is created once.
	/// </summary>
	public static  List<string> Instantiated;
	public static bool ChuckError=false;

	/// <summary>
	/// Resets the shared error flag and name list and finds the projectile manager. An object
	/// tagged ProjectileTag with a MassProjectile component must exist, because
	/// FindGameObjectWithTag returns null when nothing matches and GetComponent on null throws.
	/// </summary>
	void Awake()
	{
		ChuckError=false;
		Proj = (MassProjectile)GameObject.FindGameObjectWithTag(ProjectileTag).GetComponent("MassProjectile");
		Instantiated=new List<string>();
	}
    void Start()
    {
		// Objects tagged BloodTag, BloodExplodeTag and "unitsounds" must exist for the same
		// reason; NoBlood removes only the regular blood effect, while the explode effect is kept.
		GameObject blood = GameObject.FindGameObjectWithTag(BloodTag);
		 BloodParticle=(PartielRender)blood.GetComponent("PartielRender");
		if(NoBlood){
			BloodParticle=null;
		}
		 blood = GameObject.FindGameObjectWithTag(BloodExplodeTag);
		 BloodExplodeParticle=(PartielRender)blood.GetComponent("PartielRender");

		IdleTime = 0;
		// With SlowestAttackAnim 1 and AttackAnimationSpeed 0.5, IdleTime becomes 2, so a unit
		// waits between 1 and 2 seconds after each hit; at faster speeds it stays 0.
		if(AttackAnimationSpeed<SlowestAttackAnim){
		IdleTime=SlowestAttackAnim/AttackAnimationSpeed;
		}
		startchr=true;
		
		hit=new RaycastHit();
		MoveThreadDone=true;
		DeadMove=new List<SpriteManager.Soldier>();

		GameObject unitsounds=GameObject.FindGameObjectWithTag("unitsounds");
			LocalSounds=(UnitSoundManage)unitsounds.GetComponent("UnitSoundManage");


			notfound=true;
		// Finds this company's CharacterName in the renderer's character list; if several match,
		// the last index wins.
		if(CharacterRenderer.AllCharacters!=null){
		for(int j=0;j<CharacterRenderer.AllCharacters.Count;j++){
			if(CharacterName==CharacterRenderer.AllCharacters[j].CharacterName){
				
				characterslot=j;
				notfound=false;
			}
		}
		}
			// With no match yet, the CharacterPrefab is instantiated at the world origin unless
			// another company already did so for this name; Update keeps searching each frame
			// while notfound is true.
			if(notfound){
			if(CharacterPrefab){
				bool found=false;
				for(int i=0;i<Instantiated.Count;i++){
					if(CharacterName==Instantiated[i]){
						found=true;
					}
				}
			if(!found){
			Instantiate(CharacterPrefab,zero,CharacterPrefab.transform.rotation);
				
			Instantiated.Add(CharacterName);
			}
				
			}
			}
		


		frameadd=1f/MaxAvoids;
		CrowdSounds.CheeringMedium=false;
		CrowdSounds.CheeringLoud=false;
		offset = true;
		// The lookup includes this company itself, which therefore lands in Allies because its
		// Team matches.
		All = GameObject.FindGameObjectsWithTag("company");
		
		
		for(int i=0;i<All.Length;i++)
		{
			CompanyAI AI=(CompanyAI)All[i].GetComponent("CompanyAI");
			if(AI.Team!=Team)
			{
				Enemys.Add(All[i].transform);
				EnemysAI.Add(AI);
			}
			else
			{
				Allies.Add(AI);
			}
		}
		// Orders enemies nearest-first by distance to this company; Update repeats the sort every
		// frame as companies move.
		Enemys.Sort(delegate(Transform p1, Transform p2)
		{
			return Vector3.Distance(p1.transform.position, this.transform.position).CompareTo(Vector3.Distance(p2.transform.position, this.transform.position));
		});
		timesincestart=1;
		lastpos = this.transform.position;
		middle = this.transform.position;
		Units=new List<SpriteManager.Soldier>();
		
		// AddRank must run before AddAll, because AddAll places each soldier from Ranks[column].
		AddRank();
		
			AddAll();
		
		AddCharacter=true;
		
		lastfront=FrontRow;
	}
	
	// Update is called once per frame
	void Update () {
		// Until a matching character entry appears, characterslot stays 0, and the IsComplete
		// checks below read that entry instead.
		if(notfound){
				for(int j=0;j<CharacterRenderer.AllCharacters.Count;j++){
					if(CharacterName==CharacterRenderer.AllCharacters[j].CharacterName){
						characterslot=j;
						notfound=false;
					}
				}
			}
		MultipleEnemies=0;
		// After more than 10 frames, the company switches to scattered formation once.
		if(ScatterAtStart)
		{
			scatterstart++;
			if(scatterstart>10)
			{
				Scatter=true;
				ScatterAtStart=false;
				scatterstart=0;
			}
		}
		
		// Caches marker positions each frame so WaitForFront can read them when UseTransforms is
		// off.
		if(!UseTransforms){
		for(int i=0;i<Ranks.Count;i++)
		{
			RankPosition[i]=Ranks[i].position;
		}
		}


		// One-shot request: asks UnitGrid for a path from this transform and clears the flag.
		if(TestPath)
		{
			
			PathFind=true;
			TestPath=false;
			
			PathId=UnitGrid.ComputePathToTarget(transform);
		}
		
		
		SquadForward = transform.forward;
		SquadRight = transform.right;
		
	
		
		// At 60 fps with TimeMult 1, delttime is about 0.0167, so limitmove is the same and
		// movelimited is 1; at 20 fps delttime is 0.05, limitmove is capped to 0.034 and
		// movelimited becomes 0.68.
		delttime = Time.deltaTime*TimeMult;
		limitmove=Mathf.Min(0.034f, delttime);
		movelimited=limitmove/delttime;
		
		// Smoothing factor clamped to 0.1..1; with UnitMoveSpeed 1, ProximitySpeed 2 and delttime
		// 0.0167 it is 1 - 0.0167*4 ≈ 0.93.
		framemlt=Mathf.Max(0.1f,Mathf.Min(1,1f-(delttime*(UnitMoveSpeed+1+ProximitySpeed))));
		
		// UnitsFighting and UnitsLeft are counted later in this Update, so the totals sent to
		// CrowdSounds here are the previous frame's; ranged companies are left out of the fighting
		// total.
		if(!Ranged){
		CrowdSounds.UnitsFighting+=UnitsFighting;
		}
		CrowdSounds.UnitsRunning+=UnitsRunning;
		CrowdSounds.UnitsTotal+=UnitsLeft;
		UnitsFighting=0;
		UnitsRunning=0;
		// Each company reads the key itself, so one press toggles Cheer in every company at once.
		if(Input.GetKeyUp(KeyCode.C))
		{
			Cheer=!Cheer;
		}
		// The first K press in a company also switches the crowd to loud fight cheering, once per
		// company.
		if((InGameMenu.Ready)&&((DefenseHotKey)&&(Input.GetKeyUp(KeyCode.K))))
		{
			Defend=!Defend;
			if(startchr)
			{
				
				startchr=false;
				CrowdSounds.CheeringLoud=true;
				CrowdSounds.CheeringMedium=false;
				CrowdSounds.CheeringFight=true;
			}
		}
		
		// Rebuilds the formation when the row width or scatter mode changed. While marching, a
		// wider row queues a walk to the old rank positions before rearranging, and a narrower row
		// queues it to the new ones after.
		if((lastfront!=FrontRow)||(lastscatt!=Scatter))
		{
			
			arrange=true;
			lastscatt=Scatter;
			if((MoveForward!=false)&&(lastfront<FrontRow)){
				watfrt=false;
				WaitForFront();}
			ReArrange();
			
			if((MoveForward!=false)&&(lastfront>FrontRow)){
				watfrt=true;
				WaitForFront();}
			lastfront=FrontRow;
		}
		
		
		// Everything from here to the company movement runs only after this company's character
		// set reports IsComplete.
		if(CharacterRenderer.AllCharacters[characterslot].IsComplete){
		if(lastcheer!=Cheer)
		{
			if(Cheer)
			{
				CrowdSounds.CheeringMedium=true;
				
			}
			else
			{
				CrowdSounds.CheeringMedium=false;
			}
			lastcheer=Cheer;
		}
		
		
		
		
		// Checks one candidate per frame. If the candidate at ccount has units left it becomes the
		// target and ccount returns to 0; otherwise ccount advances and wraps. With the two
		// nearest companies wiped out, a living third one is picked on the third frame.
		if(Enemys.Count>0&&CharacterRenderer.AllCharacters[characterslot].IsComplete)
		{
			Enemys.Sort(delegate(Transform p1, Transform p2)
			{
				return Vector3.Distance(p1.transform.position, this.transform.position).CompareTo(Vector3.Distance(p2.transform.position, this.transform.position));
			});
			CompanyAI AI=(CompanyAI)Enemys[ccount].GetComponent("CompanyAI");
			if(AI)
			{
				if(AI.UnitsLeft>0)
				{
					
					EnemyCompany=AI;
					ccount=0;
					if(!Defend)
					{
						AttackCompany=true;
					}
				}
				else
				{
					if(ccount<Enemys.Count-1)
					{
						ccount++;
					}
					else
					{
						ccount=0;
					}
				}
			}
		}
		
		// Outside CompanyAttackRange, a company not defending charges and breaks formation unless
		// StayInFormation is set; coming within range always cancels Defend.
		if((AttackCompany)&&(EnemyCompany))
		{
			EnemyCompanyPosition=EnemyCompany.transform.position;
			EnemyCompanyDirection=(EnemyCompany.transform.position-transform.position).normalized;
			float Distance=Vector3.Distance(transform.position,EnemyCompany.transform.position);
			if((Distance<CompanyAttackRange)&&(Defend))
			{
				Defend=false;
			}
			if(Distance>CompanyAttackRange)
			{
				if(!Defend)
				{
				Cheer=false;
				
				RunForward=true;
				
				if(!StayInFormation)
				{
				Scatter=true;
				}
				
				}
			}
			else
			{
				// Moves this company from the old enemy's CurrentEnemies list to the new one's,
				// once per target change.
				if(EnemyCompany!=LastEnemy)
				{
					CompanyAI AI=(CompanyAI)GetComponent("CompanyAI");
					if(LastEnemy!=null)
					{
					LastEnemy.CurrentEnemies.Remove(AI);
					}
					LastEnemy=EnemyCompany;
			
					EnemyCompany.CurrentEnemies.Add(AI);
				}
				
				// OutNumer below Cowardice means stand and fight; otherwise the company turns and
				// runs.
				if(OutNumer<Cowardice)
				{
					Retreat=false;
					

					AttackNow=true;
				
					RunForward=false;
					MoveForward=false;
					Defend=false;
				}
				else
				{
					Retreat=true;

					RunForward=true;
					MoveForward=true;
				}
				// When the target is wiped out, both companies stop attacking each other, and this
				// company picks a new target on a later frame.
				if(EnemyCompany.UnitsLeft<=0)
				{
					Scatter=false;
					AttackNow=false;
					AttackCompany=false;
					EnemyCompany.EnemyCompany=null;
					
					EnemyCompany.AttackNow=false;
					
					EnemyCompany=null;
				}
			}
		}
		
		// The default destination is a point 10 units to the company's right; an attack aims at
		// the enemy company.
		if((MoveForward!=false)||(RunForward!=false))
		{
			if(lastmove != RunForward)
			{
				offset = true;
				lastmove=RunForward;
			}
			if(Resettime)
			{
				timesincestart = 0;
				Resettime = false;
			}
			
			
			timesincestart+=delttime*0.1f;
			
			timesincestart = Mathf.Min(1, timesincestart);
			
			float WalkSpeed=SquadWalkSpeed;
			if(RunForward){WalkSpeed=UnitMoveSpeed;}
			Vector3 pos=transform.position+transform.right*10;
			
			if((AttackCompany)&&(EnemyCompany))
			{
				pos=EnemyCompany.transform.position;
			}
			// A retreat heads for MyAllie when set, otherwise directly away from the enemy: with
			// the enemy 10 units east, the target is 1000 units west.
			if(Retreat)
			{
				if(MyAllie!=null)
				{
					pos=MyAllie.position;
				}
				else if((AttackCompany)&&(EnemyCompany))
				{
					Vector3 did=EnemyCompany.transform.position-transform.position;
					pos=transform.position-did*100;
				}
			}
			// Uses unclamped Time.deltaTime times TimeMult, not the capped limitmove.
			transform.position = Vector3.MoveTowards(transform.position, pos, WalkSpeed*Time.deltaTime*TimeMult);
		}
		
		if((MoveForward==false)&&(RunForward==false))
		{
			Resettime = true;
		}
		}
		
		// Any move or turn of the company transform clears every unit's GoalReached through
		// DrawPaths, so units go back to following the formation.
		middle = transform.position;
		if(complastpos!=transform.position||complastrot!=transform.rotation)
		{
			Move=true;
			lastpos=middle;
			complastpos=transform.position;
			complastrot=transform.rotation;
		}
		
		if(Move)
		{
			
			DrawPaths();
		}
		
		
		if(AddCharacter)
		{
			for(int a=0;a<CharacterRenderer.AllCharacters.Count;a++)
			{
				if(CharacterName==CharacterRenderer.AllCharacters[a].CharacterName)
				{
					characterslot=a;
				}
			}
		}
		// Forces the enemy company to attack back whenever this company is attacking it and not
		// defending.
		if((AttackCompany)&&(EnemyCompany)&&(!Defend)){
		EnemyCompany.AttackCompany=true;
		}
		
		// Done once after Start: each soldier's transform is added to the renderer list for this
		// character slot and set to idle.
		if(AddCharacter)
		{
			for(int i=0;i<Units.Count;i++)
			{
				CharacterRenderer.AllCharacters[characterslot].CharacterRenders.Add(Units[i].Trans);
					
				Units[i].Trans.Animation=IdleAnimId;
				Units[i].Trans.Speed=IdleAnimationSpeed;
				Units[i].PlayDeath=true;
			}
			AddCharacter=false;
		
		}
		
		
		if((!DisableAI)&&(CharacterRenderer.AllCharacters[characterslot].IsComplete))
		{
			int animid=IdleAnimId;
			// Bodies queued by the death handling slide toward their resting point at
			// UnitMoveSpeed; once within 0.001 they release their grid cell and leave the queue.
			for(int i=0;i<DeadMove.Count;i++)
			{
				float Dist=Vector3.Distance(DeadMove[i].Trans.Position,DeadMove[i].DeadPosition);
				if(Dist>0.001)
				{
					if(DeadMove[i].Trans.Animation!=DeathAnimId)
					{
						DeadMove[i].Trans.Animation=DeathAnimId;
						DeadMove[i].Trans.Loop=false;
						DeadMove[i].Trans.Reset=true;
						DeadMove[i].Trans.PlayOnce=true;
						DeadMove[i].Trans.Speed=DeathAnimationSpeed;
						DeadMove[i].PlayDeath=false;
					}
					DeadMove[i].Trans.Position=Vector3.MoveTowards(DeadMove[i].Trans.Position,DeadMove[i].DeadPosition,UnitMoveSpeed*delttime);
				}
				else
				{
					UnitGrid.UnoccupyPosition(DeadMove[i].Trans.GridPoint,DeadMove[i].Trans,GridSpaces);
					DeadMove.RemoveAt(i);
				}
			}


			for(int i=0;i<Units.Count;i++)
			{
				// Units of a company with IsChuck can never stay dead.
				if(IsChuck&&Units[i].HP<=0){
					Units[i].HP=UnitHealth;
				}
				if(Units[i].HP<=0)
				{
					Units[i].Trans.AttackingPlayer=false;
					// PlayDeath makes the death handling run once per unit; the unit is then
					// removed from Units.
					if(Units[i].PlayDeath)
					{
						if(DisableRendererOnDeath){Units[i].Trans.RenderCharacter=false;}
						PlayerControl.AiToCommand.Remove(Units[i].Trans);
						Vector3 oldpos=Units[i].Trans.Position;
						Units[i].DeadPosition=Units[i].Trans.Position;
					    UnitGrid.UnoccupyPosition(Units[i].Trans.GridPoint,Units[i].Trans,GridSpaces);
						
						
						
						
						
						// Chooses the exploding gore effect when the unit died on landing, its
						// last hit was more than half its health (e.g. 60 damage against 100
						// health), or its renderer is hidden on death; otherwise the regular blood
						// effect is used.
						if(Units[i].Trans.DeathOnLand||Units[i].LastDamage>UnitHealth/2f||DisableRendererOnDeath){
							if(BloodExplodeParticle){
								if(SplatSound){
								LocalSounds.RequestLocalSound(Units[i],SplatSound,SwordPitchVar,1,true,VoicePitchStart);
								}
								BloodExplodeParticle.SpawnParticle(new Vector3(Units[i].Trans.Position.x+(-0.1f+(UnityEngine.Random.value)*0.2f),Units[i].GroundHeight,Units[i].Trans.Position.z+(-0.1f+(UnityEngine.Random.value)*0.2f)),true,Units[i].Trans.PlayerDistance,Units[i].Trans.GroundNorm,Units[i].Trans.Rotation);
							}else if(BloodParticle){
								BloodParticle.SpawnParticle(new Vector3(Units[i].Trans.Position.x+(-0.1f+(UnityEngine.Random.value)*0.2f),Units[i].GroundHeight,Units[i].Trans.Position.z+(-0.1f+(UnityEngine.Random.value)*0.2f)),true,Units[i].Trans.PlayerDistance,Units[i].Trans.GroundNorm,Units[i].Trans.Rotation);
							}
						}else if(BloodParticle){
						BloodParticle.SpawnParticle(new Vector3(Units[i].Trans.Position.x+(-0.1f+(UnityEngine.Random.value)*0.2f),Units[i].GroundHeight,Units[i].Trans.Position.z+(-0.1f+(UnityEngine.Random.value)*0.2f)),true,Units[i].Trans.PlayerDistance,Units[i].Trans.GroundNorm,Units[i].Trans.Rotation);
						}
						// When bodies already pile above DeadBodyBoost, the body moves to the free
						// neighbouring cell with the lowest ground-plus-pile height, but only to a
						// cell whose pile is under the current pile divided by 1.3. The grid
						// point's Position.y is used as world z, with up to one unit of random
						// offset.
						if(UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundBoost>DeadBodyBoost){
							int gridpoint=-1;
							float smale=UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundBoost +UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundHeight;
							for(int j=0;j<UnitGrid.TheGrid[Units[i].Trans.GridPoint].Connections.Length;j++)
							{
								UnitGrid.GridPoint Check=UnitGrid.TheGrid[UnitGrid.TheGrid[Units[i].Trans.GridPoint].Connections[j]];
								if(Check.Occupied==false){
									float tmpsm=Check.GroundBoost +Check.GroundHeight;
									if((tmpsm<smale)&&(Check.GroundBoost<UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundBoost/1.3f)){
										smale=tmpsm;
										gridpoint=UnitGrid.TheGrid[Units[i].Trans.GridPoint].Connections[j];
										
									}
								}

							}
							if(gridpoint!=-1){
								
								UnitGrid.GridPoint newgr=UnitGrid.TheGrid[gridpoint];
								Units[i].Trans.Position=new Vector3(newgr.Position.x+UnityEngine.Random.value,newgr.GroundHeight+newgr.GroundBoost,newgr.Position.y+UnityEngine.Random.value);
								Units[i].Trans.GridPoint=gridpoint;
							}
						}
						
						
						
						// A second, stricter pass for tall piles (over twice DeadBodyBoost) only
						// accepts neighbours whose pile is under a quarter of the current one.
						if(UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundBoost>DeadBodyBoost*2){
							int gridpoint=-1;
							float smale=UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundBoost +UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundHeight;
							for(int j=0;j<UnitGrid.TheGrid[Units[i].Trans.GridPoint].Connections.Length;j++)
							{
								UnitGrid.GridPoint Check=UnitGrid.TheGrid[UnitGrid.TheGrid[Units[i].Trans.GridPoint].Connections[j]];
								if(Check.Occupied==false){
									float tmpsm=Check.GroundBoost +Check.GroundHeight;
									if((tmpsm<smale)&&(Check.GroundBoost<UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundBoost/4)){
										smale=tmpsm;
										gridpoint=UnitGrid.TheGrid[Units[i].Trans.GridPoint].Connections[j];
										
									}
								}

								}
							if(gridpoint!=-1){
								
								UnitGrid.GridPoint newgr=UnitGrid.TheGrid[gridpoint];
								Units[i].Trans.Position=new Vector3(newgr.Position.x+UnityEngine.Random.value,newgr.GroundHeight+newgr.GroundBoost,newgr.Position.y+UnityEngine.Random.value);
								Units[i].Trans.GridPoint=gridpoint;
								
							}
						}
						
						// The pile increment shrinks once the pile passes MaxBody: with
						// DeadBodyBoost 0.2, MaxBody 1 and a pile of 2, it adds 0.1. At RoofBody
						// the pile stops growing and the unit is flagged Groundmaxed.
						float boost=DeadBodyBoost;
						
						if(UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundBoost>UnitGrid.MaxBody){
							
							boost*=(UnitGrid.MaxBody/UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundBoost);
						}
						
						if(UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundBoost<UnitGrid.RoofBody){
							UnitGrid.TheGrid[Units[i].Trans.GridPoint].GroundBoost+=boost;
						}else{
							Units[i].Trans.Groundmaxed=true;
						}
						// The clip index is (Length-1)*Random.value truncated; with three clips
						// and a value of 0.7 it gives 1.
						if((DeathSounds.Length>0)&&(Units[i].Trans.PlayerDistance<LocalSoundRange)){
							if((Units[i].Trans.DeathOnLand)&&(SplatSound)){
							LocalSounds.RequestLocalSound(Units[i],SplatSound,BattlePitchVar,BattleVolume,false,VoicePitchStart);
							}
							LocalSounds.RequestLocalSound(Units[i],DeathSounds[(int)((DeathSounds.Length-1)*UnityEngine.Random.value)],BattlePitchVar,BattleVolume,false,VoicePitchStart);
						}
						
						Units[i].Trans.Animation=DeathAnimId;
						Units[i].Trans.Loop=false;
						Units[i].Trans.Reset=true;
						Units[i].Trans.PlayOnce=true;
						Units[i].Trans.Speed=DeathAnimationSpeed;
						Units[i].PlayDeath=false;
						if(Units[i].Enemy!=null)
						{
							Units[i].Enemy.Enemies.Remove(Units[i].Trans);
						}
						UnitGrid.UnoccupyPosition(Units[i].Trans.GridPoint,Units[i].Trans,GridSpaces);
						
						// Ground height at the final cell is worked out from a starting height of
						// 999. If it differs from where the unit was before, the body is put back
						// at its old spot and queued in DeadMove to slide to the new one.
						Vector3 OldPos=Units[i].Trans.Position;
						OldPos.y=999;
						Units[i].Trans.Position=new Vector3(Units[i].Trans.Position.x,GetGroundHeight2(OldPos,Units[i].Trans.GridPoint,i),Units[i].Trans.Position.z);
						if(oldpos!=Units[i].Trans.Position)
						{
							Units[i].DeadPosition=Units[i].Trans.Position;
							DeadMove.Add(Units[i]);
							Units[i].Trans.Position=oldpos;
						}
						Units.RemoveAt(i);
					}
					
				}
			}
					
		UnitsLeft=0;
			for(int i=0;i<Units.Count;i++)
			{
				if(Units[i].HP>0)
				{
				UnitsLeft++;
					// BleedNow is set by hits; it spawns one blood particle and is then cleared.
					if(Units[i].BleedNow)
				{
					Units[i].BleedNow=false;
					
					if(BloodParticle){
					BloodParticle.SpawnParticle(new Vector3(Units[i].Trans.Position.x+(-0.1f+(UnityEngine.Random.value)*0.2f),Units[i].GroundHeight,Units[i].Trans.Position.z+(-0.1f+(UnityEngine.Random.value)*0.2f)),true,Units[i].Trans.PlayerDistance,Units[i].Trans.GroundNorm,Units[i].Trans.Rotation);
					}
				}
				if(offset)
				{
					Units[i].Trans.ApplyOffset=true;
					if(Cheer)
					{
						Units[i].Trans.Animation=animid;
					}
				}
				// After an attack the unit waits its IdleTime before it may attack again;
				// player-controlled units skip the wait but only leave the pause while
				// PlayerControl.PlayerAttack is true.
				if(Units[i].AttackIdle)
				{
					Units[i].ATTimer+=delttime;
					bool playern=true;
					if(Units[i].InputMove)
					{
						Units[i].ATTimer=Units[i].IdleTime;
						if(Units[i].ATTimer>=Units[i].IdleTime)
						{playern=PlayerControl.PlayerAttack;}
					}
					if((Units[i].ATTimer>=Units[i].IdleTime)&&(playern))
					{
					Units[i].ATTimer=0f;
					Units[i].AttackIdle=false;
					Units[i].Block=false;
					}
				}
				
				// While attacking, MuzzleTimer cycles up to FireRate, and one projectile is
				// spawned at the start of each cycle while the flash renderers are shown for
				// FlashTime. With FireRate 0.2 and FlashesPerShot 3, shots leave at about 0, 0.2
				// and 0.4 s after the attack starts.
				if(UseMuzzle)
				{
					if((Units[i].Attacking)&&(Units[i].Enemy!=null))
					{
						if(Units[i].FlashCounter<FlashesPerShot)
						{
							if(Units[i].FlashCounter==0)
							{
								if((Units[i].FireSound)){
								Units[i].FireSound=false;
								if(FireSound.Length>0){
								LocalSounds.RequestLocalSound(Units[i],FireSound[(int)(UnityEngine.Random.value*(FireSound.Length-1))],FirePitchVar,1,false,1f);
								}
								}
							}
							if(Units[i].MuzzleTimer<FlashTime)
							{
								if(!Units[i].Trans.EnableDisabled)
								{
								Vector3 tmp=Units[i].Trans.Position;
								tmp.y+=ProjectileStartHeight;
								

								Vector3 TmpEnemPos=Units[i].Enemy.Trans.Position;
						
							
								TmpEnemPos.y+=Units[i].Enemy.MyMaster.CharacterHeight;
								// Player-controlled units aim at PlayerControl.PlayerLook and pass
								// half the Accuracy value.
								if(Units[i].InputMove){TmpEnemPos=PlayerControl.PlayerLook;}
								
								if(Units[i].InputMove){
								Proj.SpawnProjectile(tmp,TmpEnemPos,Units[i].Enemy.Trans,UnitDamage,Units[i].MyMaster,Units[i].Trans,Accuracy*0.5f,Units[i].Enemy.MoveDirection);
								}else{
								Proj.SpawnProjectile(tmp,TmpEnemPos,Units[i].Enemy.Trans,UnitDamage,Units[i].MyMaster,Units[i].Trans,Accuracy,Units[i].Enemy.MoveDirection);
								}
								Units[i].FlashCounter++;
								}
								Units[i].Trans.EnableDisabled=true;
							}
							
							if(Units[i].MuzzleTimer>=FlashTime)
							{
								Units[i].Trans.EnableDisabled=false;
							}
							
							if(Units[i].MuzzleTimer>=FireRate){
								Units[i].MuzzleTimer=0;
							}
						}
						else
						{
						Units[i].Trans.EnableDisabled=false;
						}
						
						Units[i].MuzzleTimer+=delttime;
					}
					else
					{
						Units[i].MuzzleTimer=0;
						Units[i].Trans.EnableDisabled=false;
					}
				}
				
				
				// A unit is engaged when its company is attacking with a target, or when the unit
				// has its own enemy; retreating or having no enemy company disengages it.
				bool checkcount=false;
				
				
				if(Retreat)
				{
					Units[i].Enemy=null;
				}
				if(!Retreat)
				{
					if(((AttackNow)&&(EnemyCompany))||(Units[i].Enemy!=null))
					{
						checkcount=true;
					}
				}
				if(!EnemyCompany)
				{
					checkcount=false;
				}
				
				// Units of an advancing company that are not yet engaged shout charge lines every
				// CheerTime seconds; the timers start at random values so they do not all speak
				// together.
				if((!checkcount)&&(!Defend)&&(AttackCompany))
				{
					Units[i].CheerTimer+=delttime;
					if(Units[i].CheerTimer>=CheerTime)
					{
					Units[i].CheerTimer=0;
					if((ChargingSounds.Length>0)&&(Units[i].Trans.PlayerDistance<LocalSoundRange)){
							LocalSounds.RequestLocalSound(Units[i],ChargingSounds[(int)((ChargingSounds.Length-1)*UnityEngine.Random.value)],BattlePitchVar,BattleVolume,true,VoicePitchStart);
						}
					}
				}
				
				if((checkcount)||(Cheer))
				{
					Units[i].DialogTimer+=delttime;
					// A player order plays one rally line from the player's unit and consumes the
					// PlayerOrdered flag.
					if((Units[i].InputMove)&&(PlayerControl.PlayerOrdered)&&(Rally.Length>0)){
							PlayerControl.PlayerOrdered=false;
							LocalSounds.RequestLocalSound(Units[i],Rally[(int)((Rally.Length-1)*UnityEngine.Random.value)],BattlePitchVar,BattleVolume,true,VoicePitchStart);
							
						}
					if(Units[i].DialogTimer>=DialogTime)
					{
					Units[i].DialogTimer=0;
					if((InBattle.Length>0)&&(Units[i].Trans.PlayerDistance<LocalSoundRange)){
							LocalSounds.RequestLocalSound(Units[i],InBattle[(int)((InBattle.Length-1)*UnityEngine.Random.value)],BattlePitchVar,BattleVolume,true,VoicePitchStart);
						}
					}
				}
				// Engaged or player-controlled units either close the distance or fight.
				if((checkcount)||(Units[i].InputMove))
				{
					if(Units[i].Enemy!=null)
					{
						// A dead target, or one that died on landing, is dropped before any move
						// or attack is decided.
						if((Units[i].Enemy.HP<=0)||(Units[i].Enemy.Trans.DeathOnLand))
						{
							Units[i].Enemy=null;
							Units[i].Attacking=false;
							Units[i].AttackIdle=false;
						}
						
					}
					
					if((Units[i].Enemy!=null)||(Units[i].InputMove))
					{
						
						// With CharacterWeight 150, a unit charging faster than RamSpeedMin rams
						// an enemy whose company weight is 90, since 90*1.5 = 135 is below 150.
						bool RamCheck=false;
						// Units[i].Enemy can be null here when only InputMove let the unit into
						// this block; such a unit has nothing to ram.
						if((Units[i].CurrentSpeed>RamSpeedMin)&&(Units[i].Enemy!=null)&&((CharacterWeight>(Units[i].Enemy.MyMaster.CharacterWeight*1.5f))))
						{
							RamCheck=true;
						}
						
						bool PlayerSend=false;
						if((Units[i].GotoLocation)&&(!Units[i].ForceAttack))
						{
							PlayerSend=true;
						}
						// Out of reach, ramming, or sent by the player, the unit keeps walking:
						// its first waypoint is set from enemydr unless a play-once animation is
						// running.
						if((Units[i].EnemyDistance>UnitAttackRange)||(RamCheck)||(PlayerSend))
						{
							if(!Units[i].Trans.PlayOnce)
							{
								Units[i].Trans.Loop=true;
								
								GetTargetPos(i,Units[i].enemydr);
								Units[i].Moving=true;
							
							
							}
						}
						else
						{
							
							if(Units[i].InputDirection==zero)
							{
							Units[i].Moving=false;
							}
							UnitsFighting++;
							if(Units[i].Trans.DeathOnLand)
							{
								Units[i].HP=0;
							}
							
							// Damage lands once the attack animation has played AttackTimeDamage
							// of its length (e.g. 0.6 of MaxPlay), or at once if no play-once
							// animation is running. The unit then enters the pause and draws an
							// IdleTime between half and all of the company value.
							if((Units[i].DoDamage)&&(!Units[i].Trans.DeathOnLand)&&(!Units[i].AttackIdle)&&(Units[i].Enemy!=null))
							{
								float tmppc=(Units[i].Trans.PlayTime/Units[i].Trans.MaxPlay);
								if(tmppc>=AttackTimeDamage||!Units[i].Trans.PlayOnce)
								{
								Units[i].DoDamage=false;
								Units[i].MuzzleTimer=0;
								Units[i].Trans.EnableDisabled=false;
								Units[i].AttackIdle=true;
								Units[i].IdleTime=IdleTime*0.5f*UnityEngine.Random.value+IdleTime*0.5f;
								// Removing and then re-adding moves the attacker to the end of the
								// target's Enemies list without making a duplicate.
								Units[i].Enemy.Enemies.Remove(Units[i].Trans);
								Units[i].Enemy.Enemies.Add(Units[i].Trans);
								Units[i].GroundHeight=GetGroundHeight2(Vector3.zero,Units[i].Trans.GridPoint,i);
								Units[i].Trans.Position.y=Units[i].GroundHeight;
								
								// Ranged units without muzzle flashes fire one projectile per
								// attack here; with muzzle flashes, the flash loop above fires
								// instead.
								if(Ranged){
									if(!UseMuzzle)
									{
									Vector3 pos9=Units[i].Trans.Position;
									pos9.y+=ProjectileStartHeight;
									
									Vector3 EPos=Units[i].Enemy.Trans.Position;
									EPos.y+=Units[i].Enemy.MyMaster.CharacterHeight;

									if(Units[i].InputMove){EPos=PlayerControl.PlayerLook;}
									Proj.SpawnProjectile(pos9,EPos,Units[i].Enemy.Trans,UnitDamage,Units[i].MyMaster,Units[i].Trans,Accuracy,Units[i].Enemy.MoveDirection);
									if((!UseMuzzle)&&(FireSound.Length>0)){
									LocalSounds.RequestLocalSound(Units[i],FireSound[(int)(UnityEngine.Random.value*(FireSound.Length-1))],FirePitchVar,1,false,1f);
									}
									}
								}else{
									// A block needs the target to be in its post-attack pause and
									// either a roll above 1-BlockChance (above 0.7 for 0.3) or a
									// player block. A successful roll cancels the damage whichever
									// way the target faces; only a target facing the attacker
									// plays the block animation.
									int oldhp=Units[i].Enemy.HP;
									bool blockcheck=false;
									if((Units[i].Enemy.MyMaster.BlockChance>0)&&(Units[i].Enemy.AttackIdle))
									{
									float r=UnityEngine.Random.value;
									if((r>(1-Units[i].Enemy.MyMaster.BlockChance)||(Units[i].Enemy.PlayerBlock)))
									{
										Vector3 tmp=(Units[i].Trans.Position-Units[i].Enemy.Trans.Position).normalized;
										float dotp=Vector3.Dot(tmp,Units[i].Enemy.Trans.Rotation*Vector3.forward);
										blockcheck=true;
										if(dotp>0)
										{
											if((Units[i].Enemy.PlayerBlock)){Debug.Log("player blocked");}
											if((!Units[i].Enemy.Trans.PlayOnce)&&(Units[i].Enemy.AttackIdle))
											{
											Units[i].Enemy.Block=true;
											}
										}
									}
									}
									if(!blockcheck)
									{
									
										Units[i].Enemy.HP-=UnitDamage;
										if((IsChuck)&&Units[i].Enemy.MyMaster.IsChuck){
										ChuckError=true;
										}
									}
									// Splash hits every living unit of another team in the
									// target's grid cell within SplashRange, including the main
									// target. Each one blocks only when facing the attacker and
									// winning its own block roll.
									if(SplashRange>0)
									{
										for(int c=0;c<UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits.Count;c++)
										{
											if((UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold.Team!=Team)&&(UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold.HP>0))
											{
												float dist=Vector3.Distance(UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Position,Units[i].Trans.Position);
												if(dist<SplashRange)
												{
													float r=UnityEngine.Random.value;
											
													Vector3 tmp=(Units[i].Trans.Position-UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Position).normalized;
													float dotp=Vector3.Dot(tmp,UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold.RotationDirection);
													if((dotp>0)&&(r>(1-UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold.MyMaster.BlockChance)))
													{
														if((!UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].PlayOnce)&&(UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold.AttackIdle))
														{
														UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold.Block=true;
														}
													}
													else
													{
													UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold.HP-=SplashDamage;
													UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold.BleedNow=true;
													 if(SwordHits.Length>0){LocalSounds.RequestLocalSound(Units[i],SwordHits[(int)(UnityEngine.Random.value*(SwordHits.Length-1))],SwordPitchVar,HitVolume,false,1f);}
													if((UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold.HP<=0)&&(UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold!=Units[i].Enemy)&&(!UnitGrid.TheGrid[Units[i].Enemy.Trans.GridPoint].AllUnits[c].Sold.MyMaster.IsChuck)){
														EnemiesKilled++;
														}
													}
												}
											}
										}
									}
									
									// A kill is credited only when this hit took the target from
									// above zero to zero or below; RaiseDead then spawns a new
									// soldier for this company at the victim's spot.
									if((Units[i].Enemy.HP<=0)&&(oldhp>0)){
										if(!Units[i].Enemy.MyMaster.IsChuck){
										EnemiesKilled++;
										}
										if(RaiseDead)
										{
											SpawnIndividual(Units[i].Enemy.Trans.Position,Units[i].Enemy.Trans.Rotation,Vector3.zero);
										}
									}
								
								Units[i].Trans.Position.y=Units[i].GroundHeight;
								
								if(Units[i].Trans.PlayerDistance<LocalSoundRange){
								if((SwordHits.Length>0)&&(!blockcheck)){
								 LocalSounds.RequestLocalSound(Units[i],SwordHits[(int)(UnityEngine.Random.value*(SwordHits.Length-1))],SwordPitchVar,HitVolume,false,1f);
								}
								if((SwordBlocks.Length>0)&&(blockcheck)){
								LocalSounds.RequestLocalSound(Units[i],SwordBlocks[(int)(UnityEngine.Random.value*(SwordBlocks.Length-1))],SwordPitchVar,BlockVolume,false,1f);
								}
								}
									if(!blockcheck){
									Units[i].Enemy.BleedNow=true;
									}
									// LastDamage is stored even when the hit was blocked; the
									// death handling compares it with half of UnitHealth to choose
									// the gore effect.
									Units[i].Enemy.LastDamage=UnitDamage;
									// A melee hit pulls the victim's attention to the attacker
									// when the victim's current foe is not itself attacking.
									if(!Ranged){
									if(Units[i].Enemy.Enemy!=null){
										if((!Units[i].Enemy.Enemy.Attacking)||(!Units[i].Enemy.Enemy.Attacking)){
											Units[i].Enemy.Enemy=Units[i];
										}
									}
									}
									if(!AttackCompany)
									{
										Defend=false;
									}
									
								}
								
								
								}
							}
							// During the post-attack pause the unit plays one block animation per
							// Block flag, or else loops the idle animation.
							if(Units[i].AttackIdle)
							{
							if(Units[i].Block)
							{
							if(Units[i].Trans.Animation!=BlockAnimId)
							{
								Units[i].Block=false;
								Units[i].Trans.Loop=false;
								Units[i].Trans.PlayOnce=true;
								Units[i].Trans.Reset=true;
								Units[i].Trans.Animation=BlockAnimId;
								Units[i].Trans.Speed=BlockAnimationSpeed;
							}
							}
							else
							{
								if(!Units[i].Trans.PlayOnce)
								{
									Units[i].Trans.Loop=true;
									if(Units[i].Trans.Animation!=IdleAnimId)
									{
									Units[i].Trans.PlayTime=0f;
									}
									Units[i].Trans.Animation=IdleAnimId;	
								Units[i].Trans.Speed=IdleAnimationSpeed;	
								}
							}
							}
			
							bool playern=true;
							if(Units[i].InputMove)
							{
								playern=PlayerControl.PlayerAttack;
								if(((!Units[i].Trans.PlayOnce)&&(!Units[i].AttackIdle))&&(!playern))
								{
								Units[i].AttackIdle=true;
								}
							}
			
						// A new attack picks a random animation from AttackAnimsId and plays it at
						// no less than SlowestAttackAnim, scaled by a random factor: with speed 1
						// and AttackRandomRange 0.1 the result is 0.9 to 1.0.
						if(((!Units[i].Trans.PlayOnce)&&(!Units[i].AttackIdle))&&(playern))
						{
							
							Units[i].Trans.PlayOnce=true;
							Units[i].Trans.Loop=false;
							// AttackAnimsId must not be empty.
							int record=UnityEngine.Random.Range(0,AttackAnimsId.Length);
							Units[i].Trans.Animation=AttackAnimsId[record];
							float SlowCheck=AttackAnimationSpeed;
							if(AttackAnimationSpeed<SlowestAttackAnim)
							{
								SlowCheck=SlowestAttackAnim;
							}
							Units[i].Trans.Speed=SlowCheck*(UnityEngine.Random.value*AttackRandomRange+(1-AttackRandomRange));
							Units[i].Trans.Reset=true;
							// A missing or dead target ends the attack state; otherwise the unit
							// snaps to ground, drops its first waypoint and arms damage, fire
							// sound and flash count for this swing.
							if((Units[i].Enemy==null)||(Units[i].Enemy.HP<=0)||(Units[i].Enemy.Trans.DeathOnLand))
							{
							Units[i].Attacking=false;
							Units[i].Enemy=null;
							Units[i].AttackIdle=false;
							
							}
							else
							{
							Vector3 Pos=Units[i].Trans.Position;
							Pos.y=Units[i].GroundHeight;
							Units[i].Trans.Position=Pos;
							if(Units[i].WayPoints.Count>0)
							{
								Units[i].WayPoints.RemoveAt(0);
							}
							
							Units[i].Attacking=true;
							Units[i].DoDamage=true;
							
							
							Units[i].FireSound=true;
							Units[i].FlashCounter=0;
							}
						}
							// Turns toward enemydr by MaxTurn*limitmove per frame, about 0.083
							// with MaxTurn 5 at 60 fps; ranged player units face the flattened
							// PlayerLook point instead.
							if(Units[i].enemydr!=Vector3.zero)
							{
							
								Quaternion newqut=Quaternion.LookRotation(Units[i].enemydr);
								if((Units[i].InputMove)&&(Ranged))
								{
								Vector3 TmpEnemPos=PlayerControl.PlayerLook;
								TmpEnemPos.y=Units[i].Trans.Position.y;
								newqut=Quaternion.LookRotation((TmpEnemPos-Units[i].Trans.Position).normalized);
							
								}
							Units[i].Trans.Rotation = Quaternion.Lerp(Units[i].Trans.Rotation, newqut, MaxTurn*limitmove);
							}
						}
					}
				}
				else
				{
				
					// Idle units with waypoints start moving only on their staggered acount frame;
					// without waypoints they play cheer or idle once at half speed.
					if(!Units[i].GoalReached)
					{
						
						
					Units[i].Trans.Loop=true;
					if(Units[i].WayPoints.Count>0)
					{
						if(acount==Units[i].CheckAvoid)
						{
						Units[i].Moving=true;
						}
					}
					else
					{
						
						Units[i].Moving=false;
						
							if(Cheer)
							{
								if(!Units[i].Trans.PlayOnce)
								{
									Units[i].Trans.Animation=CheerAnim;
									Units[i].Trans.Speed=CheerAnimationSpeed/2;
									Units[i].Trans.PlayOnce=true;
								}
							}
							else
							{
								if(!Units[i].Trans.PlayOnce)
								{
									Units[i].Trans.Animation=IdleAnimId;
									Units[i].Trans.Speed=IdleAnimationSpeed/2;
									Units[i].Trans.PlayOnce=true;
								}
							}
						}
					}
				}
				}
			}
			
			
			// Advances the stagger counter that gates when waiting units start to move.
			acount++;
			if(acount>=MaxAvoids)
			{
				acount=0;
			}
			
			
			
			offset=false;
		}
	}
	
	

	
	/// <summary>
	/// Marks every unit as needing to move again and clears the company's move flag.
	/// </summary>
	void DrawPaths()
	{
		for(int i=0;i<Units.Count;i++)
		{
		Units[i].GoalReached=false;
		}
		Move=false;
	}

	/// <summary>
	/// Lays out Amount soldiers row by row: soldier i goes to column i mod FrontRow and row i /
	/// FrontRow, so 100 soldiers with FrontRow 20 make 5 rows. Each row steps back along the
	/// marker's right axis by SpacingRanks.
	/// </summary>
	void AddAll()
	{
		
		int FrontRowCount=0;
		int count2=0;
		for(int i=0;i<Amount;i++)
		{
			Vector3 spawnPos=Ranks[FrontRowCount].position;
			// ScatterMap places each soldier at a random spot across three quarters of the grid
			// instead of in ranks.
			if(ScatterMap)
			{
				spawnPos=UnitGrid.GridCenter;
				float gs=UnitGrid.gs*0.75f;
				spawnPos.x+=(UnitGrid.us*(gs*UnityEngine.Random.value))+(UnitGrid.us*20);
				spawnPos.z+=(UnitGrid.us*(gs*UnityEngine.Random.value))+(UnitGrid.us*20);
			}
			 
			
			Quaternion spawnRot=Ranks[FrontRowCount].rotation;
			spawnPos-=Ranks[FrontRowCount].right*SpacingRanks*count2;
			// Markers sit 500 units above the company, so a 2000-unit downward ray finds the
			// ground below; the spawn point is then raised by UnitHeight and jittered by up to
			// 0.4*Spacing.
			Physics.Raycast(spawnPos, Vector3.down, out hit, 2000,GroundCollision);
			spawnPos=hit.point;
			
			spawnPos.y+=UnitHeight;
			
			spawnPos.x+=UnityEngine.Random.value*(Spacing*0.4f);
			spawnPos.z+=UnityEngine.Random.value*(Spacing*0.4f);
			// A failed check skips the soldier, but the column and row counters still advance,
			// leaving a gap in the formation.
			if(CheckWalkable(spawnPos))
			{
			SpriteManager.Soldier tmpUnit=new SpriteManager.Soldier();
			
			
			tmpUnit.GoalReached=true;
			tmpUnit.Rank=count2;
			tmpUnit.FireSound=true;
			
			
			tmpUnit.RankFront=FrontRowCount;
			tmpUnit.MyMaster=(CompanyAI)transform.GetComponent("CompanyAI");
			tmpUnit.Trans=new CharacterRenderer.CharacterTransform();
			tmpUnit.Trans.Position=spawnPos;
			tmpUnit.Trans.Rotation=spawnRot;
			tmpUnit.Surrounded=true;
			tmpUnit.Trans.Speed=IdleAnimationSpeed;
			
			tmpUnit.Trans.OffSet=UnityEngine.Random.value*0.9f;
			tmpUnit.Trans.Loop=true;
			tmpUnit.Trans.StartOffset=true;
			tmpUnit.Trans.Animation=0;
			tmpUnit.HP=UnitHealth;
			tmpUnit.WayPoints=new List<Vector3>();
			tmpUnit.Trans.RenderCharacter=true;
			tmpUnit.CheckGround=rcount;
			tmpUnit.CheckAvoid=acount;
			tmpUnit.GroundHeight=spawnPos.y;
			tmpUnit.Enemies=new List<CharacterRenderer.CharacterTransform>();
			tmpUnit.Trans.OffSet=UnityEngine.Random.value;
			tmpUnit.Team=Team;
			tmpUnit.RotationDirection=SquadRight;
			tmpUnit.Trans.Sold=tmpUnit;
			tmpUnit.DistanceTravel=999;
			tmpUnit.Trans.LodTest=(int)(UnityEngine.Random.value*4);
			
			
			tmpUnit.FramesHeld=1;
			tmpUnit.Trans.CWidth=CharacterWidth;
			tmpUnit.Trans.CWeight=CharacterWeight;
			tmpUnit.Trans.RendererToDisable=MuzzleFlash;
			tmpUnit.DialogTimer=DialogTime*UnityEngine.Random.value;
			tmpUnit.CheerTimer=CheerTime*UnityEngine.Random.value;
			tmpUnit.Path=new List<int>();
			
			if(SetRandom<0){
			tmpUnit.Trans.SelectedMaterial=UnityEngine.Random.Range(0,RandomMaterialAmount);
			}else{
			int tmpmt = SetRandom*ColorsPerTeam;
			tmpUnit.Trans.SelectedMaterial=UnityEngine.Random.Range(tmpmt,tmpmt+ColorsPerTeam);
			}

			rcount++;
			
			
			acount++;
			if(rcount>=MaxRays)
			{
				rcount=0;
			}
			if(acount>=MaxAvoids)
			{
				acount=0;
			}
			// In scatter mode each row sits 1.25*Spacing further back plus random spread; in
			// formation row k sits exactly k*Spacing back.
			if(Scatter)
			{
			tmpUnit.FrontRowDistance.x=Spacing*((count2*1.25f))+UnityEngine.Random.value*Spacing;
			tmpUnit.FrontRowDistance.y=UnityEngine.Random.value*Spacing;
			}
			else
			{
			tmpUnit.FrontRowDistance.x=Spacing*(count2);
			tmpUnit.FrontRowDistance.y=0;
			}
			Units.Add(tmpUnit);
			// Each soldier is also added to the shared ThreadedMovement list.
			ThreadedMovement.Units.Add(tmpUnit);
			
			}
			if(FrontRowCount>=(FrontRow-1))
			{
				FrontRowCount=0;
				count2++;
			}
			else
			{
				FrontRowCount++;
			}
			
			
		}
		
		
	}

	/// <summary>
	/// Replaces the rank markers with FrontRow new child objects laid along the company's forward
	/// axis, 500 units up. With Spacing 3 and FrontRow 20 in formation, they run from 30 units
	/// behind the centre to 27 ahead in steps of 3; scatter starts 40 behind, with random extra
	/// gaps of up to one Spacing.
	/// </summary>
	void AddRank()
	{
		Vector3 fwd=transform.forward;
		Quaternion rot=transform.rotation;
		for(int i=0;i<Ranks.Count;i++)
		{
			// Destroy is deferred by Unity to the end of the frame, but the markers are removed
			// from the list at once, so only the new ones are used.
			Destroy(Ranks[i].gameObject);
		}
		Ranks.Clear();
		Vector3 spawnPos=middle;
		spawnPos.y+=500;
		
		float tempspace=(Spacing/2);
		if(Scatter)
		{
			tempspace=((Spacing+Spacing)/3);
		}
		
		spawnPos-=fwd*((FrontRow)*tempspace);
		float Offset=0;
		for(int i=0;i<FrontRow;i++)
		{
			if(Scatter)
			{
			Offset=(Spacing)*(UnityEngine.Random.value);
			}
			
			GameObject Rankt1 = new GameObject();
			Ranks.Add(Rankt1.transform);
			RankPosition.Add(Rankt1.transform.position);
				
			Rankt1.transform.position=spawnPos;
			Rankt1.transform.rotation=rot;
			Rankt1.transform.parent=transform;
			
			spawnPos+=fwd*(Spacing+Offset);
		}
		
		
	}
	

	/// <summary>
	/// Reassigns row and column to existing units by list index, using the same pattern as AddAll,
	/// with fresh markers, then sends every unit back into motion.
	/// </summary>
	void ReArrange()
	{
		AddRank();
		int FrontRowCount=0;
		int count2=0;
		for(int i=0;i<Units.Count;i++)
		{
			Units[i].Rank=count2;
			
			Units[i].RankFront=FrontRowCount;
			if(Scatter)
			{
			Units[i].FrontRowDistance.x=Spacing*((count2*1.25f))+UnityEngine.Random.value*Spacing;
			Units[i].FrontRowDistance.y=UnityEngine.Random.value*Spacing;
			}
			else
			{
			Units[i].FrontRowDistance.x=Spacing*(count2);
			Units[i].FrontRowDistance.y=0;
			}
			if(FrontRowCount>=(FrontRow-1))
			{
				FrontRowCount=0;
				count2++;
			}
			else
			{
				FrontRowCount++;
			}
			
			
		}
		DrawPaths();
	}

	/// <summary>
	/// Empties every unit's waypoint list.
	/// </summary>
	void ClearPaths()
	{
		
		for(int i=0;i<Units.Count;i++)
		{
			Units[i].WayPoints.Clear();
		}
	}

	/// <summary>
	/// Returns the cached height of the unit; the position and grid point arguments are not used.
	/// </summary>
	float GetGroundHeight(Vector3 RayPos, int GridPoint, int unit)
	{
		return Units[unit].GroundHeight;
	}

	/// <summary>
	/// Queues a waypoint at each unit's rank marker at the unit's current height, so units regroup
	/// before following the new layout.
	/// </summary>
	void WaitForFront()
	{
	
		for(int i=0;i<Units.Count;i++)
		{
			Vector3 RankPos=RankPosition[Units[i].RankFront];
			if(UseTransforms)
			{
			RankPos=Ranks[Units[i].RankFront].position;
			}
			
			RankPos.y=Units[i].Trans.Position.y;
			Units[i].WayPoints.Add(RankPos);
		
		}
	}

	/// <summary>
	/// Replaces only the first waypoint, or creates it on an empty list; any later waypoints stay.
	/// </summary>
	void GetTargetPos(int unit, Vector3 TargDr)
	{
		if(Units[unit].WayPoints.Count<=0)
		{
			Units[unit].WayPoints.Add(TargDr);
		}
		else
		{
			Units[unit].WayPoints[0]=TargDr;
		}
	}
	/// <summary>
	/// Blends height and body pile from the cell and its first eight connections, weighting each by
	/// 1 minus its horizontal distance in cell units (0.25 cells away gives 0.75). Neighbours 2 or
	/// more units higher or lower are left out of the height blend. Grid point 0 returns the raw
	/// cell height.
	/// </summary>
	float GetGroundHeight2(Vector3 RayPos, int GridPoint, int unit)
	{
		
			float Height=UnitGrid.TheGrid[GridPoint].GroundHeight;
			if(GridPoint!=0)
			{
			Units[unit].BodyBoost=UnitGrid.TheGrid[GridPoint].GroundBoost;
			for(int i=0;i<8;i++)
			{
			float distl=Vector3.Distance(Units[unit].Trans.Position,new Vector3(UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[i]].Position.x,Units[unit].Trans.Position.y,UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[i]].Position.y))/UnitGrid.us;
			distl=Mathf.Min(1,distl);
			distl=1-distl;
			Units[unit].BodyBoost=Mathf.Lerp(Units[unit].BodyBoost,UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[i]].GroundBoost,distl);
				if(Mathf.Abs(UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[i]].GroundHeight-Height)<2)
				{
				Height=Mathf.Lerp(Height,UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[i]].GroundHeight,distl);
				}
			
			}
			Height+=Units[unit].BodyBoost;
			Units[unit].Trans.GroundNorm=UnitGrid.TheGrid[GridPoint].GroundNorm;
			}
			return Height;
	
	}
	/// <summary>
	/// Creates one soldier at a given spot with Force as its initial movement. Unlike AddAll, it is
	/// added to the renderer list at once, since the one-time registration in Update has already
	/// run.
	/// </summary>
	public void SpawnIndividual(Vector3 Position, Quaternion Rotation, Vector3 Force)
	{
		Vector3 spawnPos=Position;
		
		Quaternion spawnRot=Rotation;
		SpriteManager.Soldier tmpUnit=new SpriteManager.Soldier();
			
			
			tmpUnit.GoalReached=true;
			
			tmpUnit.FireSound=true;
			
			
			
			tmpUnit.MyMaster=(CompanyAI)transform.GetComponent("CompanyAI");
			tmpUnit.Trans=new CharacterRenderer.CharacterTransform();
			tmpUnit.Trans.Position=spawnPos;
			
			tmpUnit.Trans.Rotation=spawnRot;
			tmpUnit.Surrounded=true;
			tmpUnit.Trans.Speed=IdleAnimationSpeed;
			
			tmpUnit.Trans.OffSet=UnityEngine.Random.value*0.9f;
			tmpUnit.Trans.Loop=true;
			tmpUnit.Trans.StartOffset=true;
			tmpUnit.Trans.Animation=0;
			tmpUnit.HP=UnitHealth;
			tmpUnit.WayPoints=new List<Vector3>();
			tmpUnit.Trans.RenderCharacter=true;
			tmpUnit.CheckGround=rcount;
			tmpUnit.CheckAvoid=acount;
			tmpUnit.GroundHeight=spawnPos.y;
			tmpUnit.Enemies=new List<CharacterRenderer.CharacterTransform>();
			tmpUnit.Trans.OffSet=UnityEngine.Random.value;
			tmpUnit.Team=Team;
			tmpUnit.RotationDirection=SquadRight;
			tmpUnit.Trans.Sold=tmpUnit;
			tmpUnit.DistanceTravel=999;
			tmpUnit.Trans.LodTest=(int)(UnityEngine.Random.value*4);
			tmpUnit.FramesHeld=1;
			tmpUnit.Trans.CWidth=CharacterWidth;
			tmpUnit.Trans.CWeight=CharacterWeight;
			tmpUnit.Trans.RendererToDisable=MuzzleFlash;
			tmpUnit.DialogTimer=DialogTime*UnityEngine.Random.value;
			tmpUnit.CheerTimer=CheerTime*UnityEngine.Random.value;
			tmpUnit.Path=new List<int>();
			tmpUnit.PlayDeath=true;
			tmpUnit.Trans.Grounded=true;
			tmpUnit.MoveDirection=Force;
			tmpUnit.LastDr=Force;
			
			if(SetRandom<0){
			tmpUnit.Trans.SelectedMaterial=UnityEngine.Random.Range(0,RandomMaterialAmount);
			}else{
			int tmpmt = SetRandom*ColorsPerTeam;
			tmpUnit.Trans.SelectedMaterial=UnityEngine.Random.Range(tmpmt,tmpmt+ColorsPerTeam);
			}
		
		// The grid cell is computed from the spawn position and also stored as the unit's last
		// clear cell.
		tmpUnit.Trans.GridPoint=UnitGrid.GetGridPosition(Position);
		tmpUnit.LastClear=tmpUnit.Trans.GridPoint;
		rcount++;
			
			
			acount++;
			if(rcount>=MaxRays)
			{
				rcount=0;
			}
			if(acount>=MaxAvoids)
			{
				acount=0;
			}
		
		CharacterRenderer.AllCharacters[characterslot].CharacterRenders.Add(tmpUnit.Trans);
		Units.Add(tmpUnit);
			ThreadedMovement.Units.Add(tmpUnit);
	}

	/// <summary>
	/// Rejects occupied cells and positions too far from the grid centre shifted by half of gs on x
	/// and z. With gs 200 and us 2, the limit is 200*2/2 - 80 = 120 units from a centre moved by
	/// 100.
	/// </summary>
	bool CheckWalkable(Vector3 pos)
	{
		
	int GridPoint=UnitGrid.GetGridPosition(pos);
		
		
		bool walkable=true;
		if(UnitGrid.TheGrid[GridPoint].Occupied)
		{
				walkable=false;
		}
		else
		{
            float halfgrid = UnitGrid.gs / 2f;
            Vector3 TrueGrid = UnitGrid.GridCenter;
            TrueGrid.x += halfgrid;
            TrueGrid.z += halfgrid;
			float maxbo=UnitGrid.gs*UnitGrid.us;
            maxbo = (maxbo / 2) - 80f;
			float derp=pos.x-(TrueGrid).x;
			
            if(derp>maxbo){
				walkable=false;
			}
			
			if(derp<-maxbo){
				walkable=false;
			}
			
			derp=pos.z-(TrueGrid).z;
			if(derp>maxbo){
				walkable=false;
			}
			
			if(derp<-maxbo){
				walkable=false;
			}
	
		}
		return walkable;
	}
}
