/*
 * Declares Soldier, a plain per-unit data record kept in the static Sprites list, and
 * SpriteSingle, a component holding one Soldier. The manager's Awake and Update are empty, so in
 * the shown code it only carries settings and this shared list.
 */
using UnityEngine;
using UniExtensions.Async;
using System.Collections.Generic;
public class SpriteManager : MonoBehaviour {
	public bool MoveForward;
	public Transform Cam;
	public Transform army;

	/// <summary>
	/// Not a MonoBehaviour, so soldiers are ordinary objects created with new; Enemy and NextEnemy
	/// refer to other Soldier records.
	/// </summary>
	public class Soldier{
		public CharacterRenderer.CharacterTransform Trans;
		public int HP;
		public bool BleedNow;
		public int LastDamage;
		/// <summary>
		/// Team starts at 0 for every new soldier until set otherwise.
		/// </summary>
		public int Team=0;
		public Soldier Enemy;
		/// <summary>
		/// Reference fields such as WayPoints, Enemies and Path start null unless assigned when a
		/// soldier is created.
		/// </summary>
		public List<Vector3> WayPoints;
		public float GroundHeight;
		public Vector2 FrontRowDistance;
		public int RankFront;
		public bool GoalReached;
		public int VisionCheck;
		public int LastClear;
		public int Rank;
		public bool DoDamage;
		public bool FireSound;
		public bool AttackIdle;
		public float ATTimer=0.0f;
		public float IdleTime=0.0f;
		public bool Block;
		public bool PlayDeath;
		public int CheckGround;
		public int CheckAvoid;
		public bool Attacking;
		public Vector3 MoveDirection;
		public Vector3 RotationDirection;
		public Vector3 LastDr;
		public Vector3 LastRotationDirection;
		public float CurrentSpeed;
		public List<CharacterRenderer.CharacterTransform> Enemies;
		public Vector3 AvoidDirection;
		public float DistanceTravel;
		public int ProcessCounter;
		public float FramesHeld;
		public float MuzzleTimer;
		public int FlashCounter;
		public float DialogTimer;
		public float CheerTimer;
		
		//and the player stuff
		
		public Vector3 CollisionPoint;
		public float BodyBoost;
		public Vector3 DeadPosition;
		public bool InDeadPosition;
		public CompanyAI MyMaster;
		public int ThreadedGrid;
		public float EnemyDistance;
		public Vector3 enemydr;
		public Quaternion NextRotation;
		public float MoveMagnitude;
		public float spd;
		public float movenerf;
		public float spdtot;
		public bool Moving;
			public float DistanceFromGrid;
			public bool newgrid;
			public bool OccupyGrid;
			public bool GetRankPos;
			public Vector3 RankPos;
			public float RankDst;
			public Soldier NextEnemy;
			public List<int> Path;
			public bool NeedPath;
			public bool Surrounded;
			public int SurroundFactor;
			public bool InputMove;
			public Vector3 InputDirection;
			public bool PlayerBlock;

			public int WaypointSightStep;
			public int EnemySightStep;
			public bool TargetVisible;
			public CharacterRenderer.CharacterTransform Leader;
			public Vector3 GoalLocation;
			public bool Holdground;
			public bool FollowLeader;
			public float FollowDist;
			public bool GotoLocation;
			public bool GuardLocation;
			public bool ForceAttack;
			public bool PlayerSelected;

			public Vector3 MoveSave;
			public float FallDamageMeasure;
			public float damagetimer=0.0f;
		}
	public float RunSpeed=2.0f;
	public int SpritesPerFrame=100;
	/// <summary>
	/// Static, so one list is shared by every SpriteManager instance; it stays null until assigned.
	/// </summary>
	public static List<Soldier> Sprites;
	int diff;
	public int UnitCount;
	public float LOD1Range=10;
	public float LOD2Range=10;
	public float SpriteRange=20;
	int counter;
	int last;
	float delt;
	CombineInstance[] com;
	MeshFilter[] meshs;
	bool getmeshes;

	void Awake(){
		
	}

	
	// Update is called once per frame
	void Update () {

	}
	
}
/// <summary>
/// Ties a GameObject to one Soldier record through Sold, which starts null.
/// </summary>
public class SpriteSingle : MonoBehaviour{
	public SpriteManager.Soldier Sold;
	// Use this for initialization
	void Start () {
	
	}
}
