/*
 * Keeps a static registry of 10 teams, shared by every TeamHealth. Each instance wraps itself and
 * its transform in a Unit. It adds that Unit to its own team's Units list and to every other
 * team's EnemyUnits list. Update re-registers it whenever MyTeam changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamHealth : MonoBehaviour 
{
	private int lastteam;
	public int CurrentHealth;
	public int MaxHealth = 100;
	public int MyTeam = 1;
	public static bool initalized;
	public Unit myunit;
	public static List<Team> Teams;
	public List<Team> VisibleTeams;

	[System.Serializable]
	public class Team
	{
		public bool Initalized = false;
		public int counter = 0;
		public List<Unit> Units;
		public List<Unit> EnemyUnits;
	}

	[System.Serializable]
	public class Unit
	{
		public TeamHealth HP;
		public Transform UnitTransform;
	}

	void Awake ()
	{
		CurrentHealth = MaxHealth;
		lastteam = MyTeam;
		// The static flag makes the first instance to wake build the shared team list; later
		// instances reuse it.
		if (initalized == false)
		{
			Teams = new List<Team> ();
			initalized = true;
			for (int i = 0; i < 10; i++)
			{
				Team newteam = new Team ();
				Teams.Add (newteam);
				if (Teams.Count == 1)
				{
					Teams [0].Units = new List<Unit> ();
					Teams [0].EnemyUnits = new List<Unit> ();
				}
				Teams [Teams.Count - 1].Units = new List<Unit> ();
				Teams [Teams.Count - 1].EnemyUnits = new List<Unit> ();
			}

		}
		myunit = new Unit ();
		myunit.HP = this;
		myunit.UnitTransform = transform;
		AddUnitTeam ();
		VisibleTeams = new List<Team> ();
	}

	void Update()
	{
		// Points the Inspector-visible field at the shared static list.
		VisibleTeams = Teams;
		if (lastteam != MyTeam)
		{
			AddUnitTeam ();
		}
	}

	void AddUnitTeam()
	{
		lastteam = MyTeam;
		for (int i = 0; i < Teams.Count; i++)
		{
			// Only MyTeam values 0 to 9 match a team. Any other value leaves the unit only in
			// EnemyUnits lists.
			if (i == MyTeam)
			{
				Teams [i].Units.Add (myunit);
				Teams [i].EnemyUnits.Remove (myunit);
			} else {
				// The Contains check stops repeated registration from adding the same unit to an
				// enemy list twice.
				if (!Teams [i].EnemyUnits.Contains (myunit)) Teams [i].EnemyUnits.Add (myunit);
				Teams [i].Units.Remove (myunit);
			}
		}

	}
}
