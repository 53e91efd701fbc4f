/*
 * Runs battle-wide time control and the victory check. The P key or the UI toggle switches slow
 * motion on and off. Each frame Update eases Time.timeScale by real elapsed time toward the slider
 * value, or back toward 1, and saves the slider under "tmscl" when slow motion is switched. OnGUI
 * recomputes each team's UnitsLeft by summing its CompanyAI entries. Update reads those totals to
 * declare a winner when exactly one team still has units, and sets the static
 * CompanyAI.BattleOver, which OnDestroy clears again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SlowTime : MonoBehaviour 
{
	private bool halftime;

	public float TimeScale = 1f;
	public float SlowMotion = .5f;
	private float goalscale = 1f;
	public CrowdSounds CrowdS;
	public Text Victorious;

	public Toggle Active;
	private bool last = false;

	public Slider TimeScaler;
	public Text TimeValue;

	public List<TeamCounter> Teams;
	private bool gamestarted = false;

	/// <summary>
	/// Groups the CompanyAI instances of one team id, filled by TheBattleMaker. UnitsLeft is a
	/// total that OnGUI overwrites.
	/// </summary>
	[System.Serializable]
	public class TeamCounter
	{
		public string TeamName;
		public List<CompanyAI> AI;
		public int TeamId;
		public int UnitsLeft = 0;
	}

	void Start()
	{
		gamestarted = false;
		CompanyAI.BattleOver = false;
		TimeScaler.value = PlayerPrefs.GetFloat("tmscl", SlowMotion);
		Time.timeScale = TimeScale;
	}

	void Update()
	{
		// last holds the toggle state seen at the end of the previous frame, so a click on the
		// toggle is detected as a change. Both inputs flip halftime, and the toggle is then forced
		// to match it.
		if (Input.GetKeyUp(KeyCode.P) || last != Active.isOn)
		{
			PlayerPrefs.SetFloat("tmscl", TimeScaler.value);
			halftime = !halftime;
			Active.isOn = halftime;
			last = Active.isOn;
		}
		// While possessing a unit, slow motion and its toggle are forced off every frame.
		if (PlayerControl.Posses == true)
		{
			halftime = false;
			Active.isOn = last = false;
		}

		// Rounds the display to two decimals: a slider value of 0.456 becomes 46, shown as
		// "0.46X".
		float r = Mathf.Round(TimeScaler.value * 100);

		TimeValue.text = string.Empty + r/100 + "X";
		SlowMotion = TimeScaler.value;

		if (CompanyAI.ChuckError == false)
		{
			if (halftime == true)
			{
				if (Time.timeScale > SlowMotion)
				{
					// Steps by unscaledDeltaTime so that the transition speed does not depend on
					// the current scale. Going from 1 to 0.5 takes about half a second of real
					// time.
					Time.timeScale -= Time.unscaledDeltaTime;
					Time.timeScale = Mathf.Max(Time.timeScale, SlowMotion);
				} else if (Time.timeScale < SlowMotion)
				{
					Time.timeScale += Time.unscaledDeltaTime;
					Time.timeScale = Mathf.Min(Time.timeScale, SlowMotion);
				}
			}
			else
			{
				if (Time.timeScale < 1f)
				{
					Time.timeScale += Time.unscaledDeltaTime;
					if (Time.timeScale >= 1f)
					{
						// When the scale crosses 1 it snaps to goalscale, which starts at 1.
						Time.timeScale = goalscale;
					}
				} else if (Time.timeScale > 1f)
				{
					Time.timeScale -= Time.unscaledDeltaTime;
					if (Time.timeScale < 1f)
					{
						Time.timeScale = goalscale;
					}
				}
			}
			int t = -1;
			int counter = 0;
			// Needs at least one AI in the first team. The battle counts as started once that
			// company's AttackNow is set.
			if (Teams.Count > 0 && Teams[0].AI[0].AttackNow)
			{
				gamestarted = true;
			}
			// Delays the win check until more than 10 Update frames have passed.
			vtimer++;
			if (vtimer > 10)
			{
				if (gamestarted == true)
				{
					for (int i = 0; i < Teams.Count; i++)
					{
						if (Teams[i].UnitsLeft > 0)
						{
							counter++;
							t = i;
						}
					}
				}
				// Exactly one team with units left wins, and t holds its index. Before the battle
				// starts counter stays 0, so the banner is hidden.
				if (counter == 1)
				{
					if (Victorious.gameObject.activeInHierarchy == false)
					{
						Victorious.gameObject.SetActive(true);

						Victorious.text = Teams[t].TeamName + " Is Victorious!";
						CompanyAI.BattleOver = true;
					}
				} else if (Victorious.gameObject.activeInHierarchy == true)
				{
					Victorious.gameObject.SetActive(false);
				}
			}
		}
	}
	private int vtimer;

	void OnGUI()
	{
		GUI.skin.label.fontSize = 20;
		if (InGameMenu.Cinimatic == false)
		{
			// Uses unscaledDeltaTime so the FPS figure ignores slow motion.
			GUI.Label(new Rect(0, 0, 350, 40), "FPS: " + (int)(1f / Time.unscaledDeltaTime));
		}
		int s = 100;
		for (int i = 0; i < Teams.Count; i++)
		{
			int Y = s + (i * 30);
			int ak = 0;

			// These totals are rebuilt even while labels are hidden in cinematic mode, because
			// Update's victory check depends on them.
			Teams[i].UnitsLeft = 0;
			for (int j = 0; j < Teams[i].AI.Count; j++)
			{
				Teams[i].UnitsLeft += Teams[i].AI[j].UnitsLeft;
				ak += Teams[i].AI[j].EnemiesKilled;
			}
			if (InGameMenu.Cinimatic == false)
			{
				GUI.Label(new Rect(0, Y, 600, 40), Teams[i].TeamName + ": Remaining: " + Teams[i].UnitsLeft +".  Enemies Killed: " + ak) ;
			}
		}
	}

	void OnDestroy()
	{
		CompanyAI.BattleOver = false;
	}
}
