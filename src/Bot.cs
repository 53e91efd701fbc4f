/*
 * Runs one melee character as a per-frame state machine. Start and Update keep a copy of the
 * team's enemy list, sorted by distance, and test one enemy per frame with VisibilityCheck; a
 * visible enemy becomes Target. After a reaction delay Charge is set, and MoveToTarget with
 * MoveFor runs the bot at the target. Within range Attack takes over, and timed strikes subtract
 * Damage from the target's TeamHealth. A struck idle bot gets this one as its Target and starts
 * charging.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Bot : MonoBehaviour
{
	public Transform Eye;
	public TeamHealth HP;

	public Animation CharacterToAnimate;
	public AnimationClip Walk;
	public AnimationClip Run;
	public AnimationClip Idle;
	public AnimationClip IdleAlert;
	public AnimationClip Hit;
	public AnimationClip Death;
	public AnimationClip[] Attacks;

	public float VisionRange = 80;
	public float CalmVisionRange = 10;
	public float VisionReactionTime = 0.2f;
	public float ActionReactionTime = 0.4f;
	public float HuntTime = 15f;
	public float HuntSayTime = 6;

	public float RunSpeed = 6f;
	public float AttackRange = 4f;
	public int Damage = 10;

	public float AttackSpeedAnimation = 0.5f;
	public float AttackSpeedWait = 1;
	public float WalkAnimSpeed = 0.8f;
	public float IdleAnimSpeed = 3f;

	private float attackrandwait;

	private float attacktimer=0;
	private bool DealDamage=false;
	private float hsaytimer=0;
	private float vtimer=0;

	private float vtimer2=0;

	public LayerMask VisionLayers;
	public List<TeamHealth.Unit> Enemys;
	public AudioSource source;
	public AudioClip[] SawSomething;
	public AudioClip[] ChargeEnemy;
	public AudioClip[] HuntEnemy;

	private float htimer;
	private bool TargetVisible = false;

	public Transform Target;
	public bool Charge=false;
	public bool Hunt=false;
	public bool Attack=false;
	/// <summary>
	/// Start seeds this randomly below 40, so separate bots tend to re-sort Enemys on different
	/// frames.
	/// </summary>
	int sortcount=0;
	public int CurrentCheck;
	float TargetDst;
	bool PlayDeath;
	int enemycheck;
	Rigidbody rigid;
	Vector3 vel;


	void Start ()
	{
		rigid = GetComponent<Rigidbody> ();
		PlayDeath = true;
		sortcount = (int)(UnityEngine.Random.value * 40f);
		HP = gameObject.GetComponent<TeamHealth> ();
		Enemys = new List<TeamHealth.Unit> ();
		if (Enemys.Count != TeamHealth.Teams [HP.MyTeam].EnemyUnits.Count) {
			Enemys.Clear ();
			for (int i = 0; i < TeamHealth.Teams [HP.MyTeam].EnemyUnits.Count; i++) {
				Enemys.Add (TeamHealth.Teams [HP.MyTeam].EnemyUnits [i]);
			}
		}
		Enemys.Sort (delegate(TeamHealth.Unit p1, TeamHealth.Unit p2) {

			return Vector3.Distance (p1.UnitTransform.position, transform.position).CompareTo (Vector3.Distance (p2.UnitTransform.position, transform.position));

		});
	}


	void Update ()
	{
		// PlayDeath lets this run once: physics is frozen, the death clip played and the collider
		// disabled.
		if (HP.CurrentHealth <= 0 && PlayDeath) {
			rigid.isKinematic = true;
			rigid.useGravity = false;
			PlayDeath = false;
			CrossFadeAnimation (1, 0.1f, Death);
			GetComponent<Collider> ().enabled = false;
		}

		if (HP.CurrentHealth > 0) {
			// Rebuilt only when the count changes; CurrentCheck is reset since it could now point
			// past the end of the list.
			if (Enemys.Count != TeamHealth.Teams [HP.MyTeam].EnemyUnits.Count) {
				Enemys.Clear ();
				for (int i = 0; i < TeamHealth.Teams [HP.MyTeam].EnemyUnits.Count; i++) {
					Enemys.Add (TeamHealth.Teams [HP.MyTeam].EnemyUnits [i]);
				}
				CurrentCheck = 0;
			}
			sortcount++;
			if (sortcount >= 50 && Enemys.Count > 0) {
				sortcount = 0;
				Enemys.Sort (delegate(TeamHealth.Unit p1, TeamHealth.Unit p2) {
			
					return Vector3.Distance (p1.UnitTransform.position, transform.position).CompareTo (Vector3.Distance (p2.UnitTransform.position, transform.position));

				});
			}
			if (Target) {
				TargetDst = Vector3.Distance (transform.position, Target.position);
			}
			enemycheck++;
			// Round-robin scan: a visible enemy becomes Target and the scan restarts at the
			// nearest. Otherwise the index advances, wrapping to 0 after the last, and if the
			// enemy just missed is the current Target it is dropped.
			if (enemycheck > 10 && Enemys.Count > 0) {
				TargetVisible = VisibilityCheck (Enemys [CurrentCheck].UnitTransform);
				if (TargetVisible) {
					Target = Enemys [CurrentCheck].UnitTransform;
					CurrentCheck = 0;
				}
				if (Target && !TargetVisible && Enemys [CurrentCheck].UnitTransform == Target) {
					Target = null;
				}
				if (!TargetVisible) {
					if (CurrentCheck < Enemys.Count - 1) {
						CurrentCheck++;
					} else {
						CurrentCheck = 0;
					}
				}
			}
		
			if (TargetVisible && !Target) {
				vtimer2 = 0;
				vtimer += Time.deltaTime;
				if (vtimer >= VisionReactionTime) {
					vtimer = 0;
					if (source) {
						source.clip = SawSomething [UnityEngine.Random.Range (0, SawSomething.Length)];
						source.Play ();
					}
				}
			} else {
				vtimer = 0f;
			}
			if (!Target) {
				Charge = false;
				Attack = false;
			}
		
			// vtimer2 must reach ActionReactionTime while the target is visible before Charge is
			// set; if that time passes with the target hidden, the wait starts over.
			if (Target && !Charge && !Attack) {
				vtimer2 += Time.deltaTime;
				if (vtimer2 >= ActionReactionTime && TargetVisible) {
					Charge = true;
					if (source) {
						source.clip = ChargeEnemy [UnityEngine.Random.Range (0, ChargeEnemy.Length)];
						source.Play ();
					}
				}

				if (vtimer2 > ActionReactionTime && !TargetVisible) {
					vtimer2 = 0;
				}
			}
		
			if (!Target) {
				Charge = false;
				Attack = false;
			}
		
			if (!Hunt && !Charge && !Attack) {
				CrossFadeAnimation (IdleAnimSpeed, 0.2f, Idle);
			}
		
			if (Charge && Target) {
				MoveToTarget ();
				Hunt = false;
				if (TargetVisible) {
					// Attack starts below 90% of AttackRange but ends only beyond the full range,
					// so with AttackRange 4 the bot attacks inside 3.6 and resumes charging past
					// 4.
					if (TargetDst < AttackRange - AttackRange * 0.1f) {
						Charge = false;
						Attack = true;
						// Seeding the timer near the end of a cycle makes the first cycle end
						// shortly after the bot arrives.
						attacktimer = AttackSpeedAnimation + AttackSpeedWait * UnityEngine.Random.value * 0.5f;
					}
				}
			}
		
			if (Attack && Target) {
				Vector3 vel = rigid.velocity;
				vel.x = 0f;
				vel.z = 0f;
				rigid.velocity = vel;
				transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.LookRotation (Target.position - transform.position), 7 * Time.deltaTime);
				if (TargetDst > AttackRange) {
					Charge = true;
					Attack = false;
				}
				// attacktimer is exactly 0 only on the frame after a cycle ends: a random attack
				// clip starts, made to last AttackSpeedAnimation seconds, and the next pause is
				// drawn between half and all of AttackSpeedWait. After the clip plus 0.06 s, the
				// alert idle fills the pause.
				if (attacktimer == 0) {
					attackrandwait = AttackSpeedWait * (0.5f + (UnityEngine.Random.value * 0.5f));
					int index = UnityEngine.Random.Range (0, Attacks.Length);
					CrossFadeAnimation (AttackSpeedAnimation, 0.05f, Attacks [index]);
				} else if (attacktimer > AttackSpeedAnimation + 0.06f) {

					CrossFadeAnimation (IdleAnimSpeed, 0.3f, IdleAlert);
				}

				// One hit per cycle, halfway through the attack clip, armed by DealDamage when the
				// previous cycle ended.
				if (attacktimer > AttackSpeedAnimation * 0.5f && DealDamage) {
					TeamHealth HP = (TeamHealth)Target.GetComponent ("TeamHealth");
					DealDamage = false;
					if (HP) {
						HP.CurrentHealth -= Damage;

						Bot bot = (Bot)Target.GetComponent ("Bot");
						if (bot && !bot.Target && !bot.Charge && !bot.Attack && !bot.Hunt) {
							bot.Target = this.transform;
							bot.Charge = true;
						}
					}
					if (HP.CurrentHealth <= 0) {
						Attack = false;
						Charge = false;
						Target = null;
					}
				}
				attacktimer += Time.deltaTime;
				if (attacktimer > AttackSpeedAnimation + attackrandwait) {
					DealDamage = true;
					attacktimer = 0;
				}
			}
		
			// Hunt lasts HuntTime seconds and then clears the target; meanwhile a HuntEnemy clip
			// plays at once and then every HuntSayTime seconds.
			if (Hunt) {
				htimer += Time.deltaTime;
				if (hsaytimer <= 0) {
					if (source) {
						source.clip = HuntEnemy [UnityEngine.Random.Range (0, HuntEnemy.Length)];
						source.Play ();
					}
					hsaytimer = HuntSayTime;
				}
				if (htimer > HuntTime) {
					Hunt = false;

					Target = null;
					htimer = 0;
				}
				hsaytimer -= Time.deltaTime;
			}
		}
	}

	/// <summary>
	/// True only for a living target within range, in front of the bot or anywhere while charging,
	/// with nothing on VisionLayers between the two eyes; a target bot is sighted at its Eye when
	/// it has one.
	/// </summary>
	bool VisibilityCheck (Transform Targ)
	{
		bool canbeseen = false;
		Bot thebot = (Bot)Targ.GetComponent ("Bot");
		Vector3 TargetPos = Targ.position;
		if (thebot && thebot.Eye) {
			TargetPos = thebot.Eye.position;
		}

		TeamHealth HP = (TeamHealth)Targ.GetComponent ("TeamHealth");
		if (HP.CurrentHealth > 0) {


			Vector3 ePos = transform.position;
			if (Eye) {
				ePos = Eye.position;
			}

			float dist = Vector3.Distance (ePos, TargetPos);
			float visionrange = CalmVisionRange;
			visionrange = VisionRange;

			ObjectVisibility objvis = (ObjectVisibility)Targ.GetComponent ("ObjectVisibility");
			if (objvis) {
				// A Visibility of 0.5 with VisionRange 80 allows sight up to 40.
				visionrange *= objvis.Visibility;
			}
		
			RaycastHit hit = new RaycastHit ();
			Physics.Linecast (TargetPos, ePos, out hit, VisionLayers);

			Vector3 direction = (TargetPos - ePos).normalized;
			float 	dot = Vector3.Dot (direction, this.transform.forward);
			if (Charge) {
				dot = 1;
			}
			if (!hit.transform && dist < visionrange && dot > 0) {

				canbeseen = true;	


			}
		}
		return canbeseen;
	}

	void MoveToTarget ()
	{
		transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.LookRotation (Target.position - transform.position), 7 * Time.deltaTime);
		Vector3 rot = transform.eulerAngles;
		rot.x = 0;
		rot.z = 0;
		transform.eulerAngles = rot;
		MoveFor ();
		CrossFadeAnimation (WalkAnimSpeed, 0.2f, Run);
	}

	void CrossFadeAnimation (float speed, float crosstime, AnimationClip clip)
	{
		// The speed argument is the wanted duration in seconds: a 2 s clip asked for 0.5 plays at
		// speed 4.
		CharacterToAnimate.GetComponent<Animation> () [clip.name].speed = CharacterToAnimate.GetComponent<Animation> () [clip.name].length / speed;
		CharacterToAnimate.GetComponent<Animation> ().CrossFade (clip.name, crosstime);
	}

	void FixedUpdate ()
	{
		Vector3 rot = transform.eulerAngles;
		rot.x = 0;
		rot.z = 0;
		transform.eulerAngles = rot;
	}

	void MoveFor ()
	{
		float force = Vector3.Dot (rigid.velocity, transform.forward);

		// This equals RunSpeed minus the forward speed, so adding it sets forward speed to
		// RunSpeed: at 2 with RunSpeed 6 it adds 4.
		force = (1 - (force / RunSpeed)) * RunSpeed;

		rigid.velocity += transform.forward * force;
	}
}
