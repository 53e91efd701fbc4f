/*
 * Builds a battle at startup. It places the camera above the first army and spawns one army prefab
 * per Armies entry. Each army's CompanyAI is configured from that entry, the UnitLibrary unit it
 * indexes, and an optional custom unit. Each AI is then registered under its team id in the
 * SlowTime component found on the object tagged "battle". Armies must not be empty, and that
 * tagged object must exist.
 */
using UnityEngine;
using System.Collections.Generic;

public class TheBattleMaker : MonoBehaviour 
{
	public List<Army> Armies;
	public List<BattleUnit> UnitLibrary;
	public List<UnitCategory> CategoryLibrary;
	public Transform Cam;
	public bool GenerateArmyPositions = true;
	public float StartDistance = 20f;
	public List<GameObject> PrefabsUsed;

	[System.Serializable]
	public class Army
	{
		public string ArmyName;
		public int Unit;
		public int Amount;
		public float FrontRat;
		public int Team;
		public bool HoldPosition;
		public Vector3 Position;
		public Vector3 Rotation;
		public Transform at;
		public int TeamColor;
		public bool Custom;
		public UnitCustomize.CustomUnit CustomUnit;
	}

	[System.Serializable]
	public class BattleUnit
	{
		public bool CustomSettings = false;
		public string UnitName;
		public GameObject CharacterPrefab;
		public GameObject ArmyPrefab;
		public int HP;
		public int Unitdamage;
		public float AttackSpeed;
		public float RunSpeed;
		public float Acceleration;
	}

	[System.Serializable]
	public class UnitCategory
	{
		public string CategoryName;
		public List<int> Units;
		public int StartingAmount;
	}

	void Start () 
{
		Time.timeScale = 1;	
		// Unity's implicit bool on Object treats a missing or destroyed camera transform as false.
		if (Cam == false)
		{
			Cam = Camera.main.transform;
		}
		Vector3 startpos = Armies [0].Position;
		int grid = UnitGrid.GetGridPosition (startpos);
		// Lifts the camera 6 units above the ground height of the grid cell at the first army's
		// position.
		startpos.y += UnitGrid.TheGrid [grid].GroundHeight + 6f;
		Cam.position = startpos;


		GameObject battlelog = GameObject.FindGameObjectWithTag ("battle");
		SlowTime st = battlelog.GetComponent<SlowTime> ();

		st.Teams = new List<SlowTime.TeamCounter> ();
		for (int i = 0; i < Armies.Count; i++)
		{
			Vector3 armypos = Armies [i].Position;

			GameObject newarmy = Instantiate (UnitLibrary [Armies [i].Unit].ArmyPrefab, armypos, transform.rotation) as GameObject;
			newarmy.transform.eulerAngles = -Armies [i].Rotation;
			CompanyAI ai = newarmy.GetComponent<CompanyAI> ();
			ai.Amount = Armies [i].Amount;
			newarmy.transform.position = Armies [i].Position - (newarmy.transform.right * ((Mathf.Sqrt (Armies [i].Amount) * ai.Spacing) /4));

			newarmy.transform.position = Armies [i].Position;

			// Takes the square root of the army size, scales it by FrontRat and truncates: 100
			// units with FrontRat 1.5 give 15.
			ai.FrontRow = (int)(Mathf.Sqrt (Armies [i].Amount)* Armies[i].FrontRat);
			Debug.Log ("Map Front Row is " + ai.FrontRow);

			// This ratio is taken before the custom multipliers change UnitMoveSpeed. For example,
			// a RunSpeed of 6 against a UnitMoveSpeed of 4 gives 1.5.
			float animmult = UnitLibrary [Armies [i].Unit].RunSpeed / ai.UnitMoveSpeed;
			if (Armies [i].Custom == true)
			{
				ai.UnitHealth = Armies [i].CustomUnit.Hp;
				ai.UnitDamage = Armies [i].CustomUnit.Damage;
				ai.AttackAnimationSpeed *= Armies [i].CustomUnit.AttackMult;
				ai.UnitMoveSpeed *= Armies [i].CustomUnit.MoveMult;
				ai.SquadWalkSpeed *= Armies [i].CustomUnit.MoveMult;
				ai.RunAnimationSpeed *= Armies [i].CustomUnit.MoveMult;
				// SlowestAttackAnim is raised to the new attack speed when that speed exceeds it;
				// otherwise it is scaled by the same multiplier.
				if (ai.AttackAnimationSpeed > ai.SlowestAttackAnim)
				{
					ai.SlowestAttackAnim = ai.AttackAnimationSpeed;
				} else {
					ai.SlowestAttackAnim *= Armies [i].CustomUnit.AttackMult;
				}
			}
			ai.HoldPosition = Armies [i].HoldPosition;
			ai.SetRandom = Armies [i].TeamColor;

			if (UnitLibrary [Armies [i].Unit].CustomSettings == true)
			{
				ai.RunAnimationSpeed *= animmult;
				ai.WalkAnimationSpeed *= animmult;
			}
			ai.Team = Armies [i].Team;
			// Runs after the custom-unit block, so library HP replaces a custom Hp when
			// CustomSettings is set.
			if (UnitLibrary [Armies [i].Unit].CustomSettings == true)
			{
				ai.UnitHealth = UnitLibrary [Armies [i].Unit].HP;
			}
			// The AI is enabled only after all its settings are assigned.
			ai.enabled = true;

			int teamfound = -1;

			// If several entries share the team id, the last one found is used.
			for (int j = 0; j < st.Teams.Count; j++)
			{
				if (st.Teams [j].TeamId == ai.Team)
				{
					teamfound = j;
				}
			}
			if (teamfound != -1)
			{
				st.Teams [teamfound].AI.Add (ai);
			} else {
				SlowTime.TeamCounter thenewteam = new SlowTime.TeamCounter ();
				thenewteam.TeamId = ai.Team;
				// Team ids are shown 1-based: team 0 with ArmyName "Knight" is named "Team: 1
				// (Knights)".
				thenewteam.TeamName = "Team: " + (ai.Team + 1) + " (" + Armies [i].ArmyName + "s)";
				thenewteam.AI = new List<CompanyAI> ();
				thenewteam.AI.Add (ai);
				st.Teams.Add (thenewteam);
			}
		}
	}

	void Update () 
	{
	}

}
