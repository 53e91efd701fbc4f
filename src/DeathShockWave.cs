/*
 * Runs a timed blast effect and spreads expanding damage waves across the UnitGrid cells. Pressing
 * N starts a sequence in Update: it plays sounds, pauses dn while it flashes the sky through gi,
 * and after 0.4 s calls CreateDeathWave at the player's look point. Each Wave then grows ring by
 * ring as a breadth-first frontier of grid indices. As it grows it damages units, spawns dust and
 * stamps cells with nuketest, so a cell joins a frontier only once. Start must run first, because
 * it creates Bombs and rescales DustAmount.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeathShockWave : MonoBehaviour
{
	/// <summary>
	/// Ways holds the grid indices of the current ring and NextWays collects the next ring.
	/// DistanceTraveled counts the rings done so far, MaxDistance ends the wave, and travel carries
	/// fractional steps between frames.
	/// </summary>
	public class Wave
	{
		public List<int> Ways;
		public List<int> NextWays;
		public int DistanceTraveled;
		public int MaxDistance;
		public int Center;
		public Vector3 CenterVector;
		public float travel = 0;
	}
	public bool TestBomb;

	public PartielRender Dust;
    public int TestRange = 100;
	public RenderGIPlane gi;
	public DayNightCycle dn;
	public List<Wave> Bombs;
	public float Speed = 200;
	private float deltatime;
	public float DustAmount = 0.1f;
	private Quaternion rot;
	private Vector3 wpos;
	private Vector3 wpos2;
	public int WayCount;
	/// <summary>
	/// Generation stamp that CreateDeathWave increments. A cell whose nuketest equals it has
	/// already been taken.
	/// </summary>
	private int nuketest = 0;
	private float ddiff;
	public GameObject ExplosionPrefab;
	public GameObject ExplosionSound;
	private float flashdelay = 0;
	private bool spawnnuke = false;
	private Vector3 npos;
	public Color SkyFlash;
	private Color skyhlast;
	private Color skytlast;
	private bool SpawnEx = false;
	private float lastmlt;
	
    // Start is called before the first frame update
    void Start()
    {
		// Afterwards ddiff holds the inspector value d and DustAmount holds 1 − d. The Quality
		// threshold therefore rises from 1 − d at the center toward 1 at MaxDistance. With d = 0.1
		// a cell has a 10% dust chance at the center and 0.1% at the edge, since Quality is capped
		// at 0.999.
		ddiff = DustAmount;
		DustAmount = 1-DustAmount;
		Bombs = new List<Wave>();
		rot = transform.rotation;
    }

    // Update is called once per frame
    void Update()
    {
		if (Input.GetKeyUp(KeyCode.N) && !spawnnuke)
		{
			npos = PlayerControl.PlayerLook;
			spawnnuke = true;
			SpawnEx = true;
			Instantiate(ExplosionSound, npos, transform.rotation);
			Instantiate(ExplosionSound, npos, transform.rotation);
			Instantiate(ExplosionSound, npos, transform.rotation);
		}
		if (spawnnuke)
		{
			// The sky values are saved only while flashdelay is still 0, on the first frame of the
			// sequence, so the fade-back returns to the pre-flash sky.
			if (flashdelay == 0 && gi)
			{
				skyhlast = gi.SkycolorHor;
				skytlast = gi.Skycolor;
				lastmlt = gi.SkyIntensity;

			}
			flashdelay += Time.deltaTime;
			if (gi && dn)
			{
				dn.enabled = false;
				if (SpawnEx && flashdelay > 0.4f)
				{
					CreateDeathWave(npos, TestRange);
					SpawnEx = false;
				}
				// Timing: from 0 to 0.5 s the sky ramps toward SkyFlash with t = 2 × flashdelay,
				// from 0.5 to 1.5 s it holds, and from 1.5 to 2.5 s it fades back. After 2.5 s dn
				// resumes and N is accepted again.
				if (flashdelay < 0.5f)
				{
					gi.Skycolor = Color.Lerp(skytlast, SkyFlash*1.5f, flashdelay*2);
					gi.SkycolorHor = Color.Lerp(skyhlast, SkyFlash*3f, flashdelay*2);
					gi.SkyIntensity = Mathf.Lerp(lastmlt, 7, flashdelay*2);

				}
				else if (flashdelay > 1.5f)
				{
					gi.Skycolor = Color.Lerp(SkyFlash * 1.5f, skytlast, flashdelay - 1.5f);
					gi.SkycolorHor = Color.Lerp(SkyFlash * 3f, skyhlast, flashdelay - 1.5f);
					gi.SkyIntensity = Mathf.Lerp(7, lastmlt, flashdelay - 1.5f);
				}
			}
			if (flashdelay > 2.5f)
			{
				dn.enabled = true;
				flashdelay = 0;
				spawnnuke = false;
			}
		}
		deltatime = Time.deltaTime;
		for (int i = 0; i < Bombs.Count; i++)
		{
			if (Bombs[i].travel >= 1)
			{
				// Keeps only the fraction once last frame's steps are used. Example: Speed 200 and
				// a 0.016 s frame give travel 3.2, so three rings run and 0.2 carries over.
				Bombs[i].travel -= (int)Bombs[i].travel;
			}
			Bombs[i].travel += deltatime*Speed;
			int Steps = (int)Bombs[i].travel;
			float Quality = Mathf.Min(0.999f, (((float)Bombs[i].DistanceTraveled / (float)Bombs[i].MaxDistance) * ddiff) + DustAmount);
			for (int s = 0; s < Steps; s++)
			{
				Bombs[i].DistanceTraveled++;
				for (int j = 0; j < Bombs[i].Ways.Count; j++)
				{
					// Each unit in a frontier cell loses 1000 HP and is flagged to bleed on the
					// step that cell is in the frontier.
					if (UnitGrid.TheGrid[Bombs[i].Ways[j]].AllUnits.Count > 0)
					{
						for (int q = 0; q < UnitGrid.TheGrid[Bombs[i].Ways[j]].AllUnits.Count; q++)
						{
							UnitGrid.TheGrid[Bombs[i].Ways[j]].AllUnits[q].Sold.HP -= 1000;

							UnitGrid.TheGrid[Bombs[i].Ways[j]].AllUnits[q].Sold.BleedNow = true;
						}
					}

					if (UnityEngine.Random.value > Quality)
					{
						wpos.x = UnitGrid.TheGrid[Bombs[i].Ways[j]].Position.x + ((UnityEngine.Random.value * 4) - 2);

						wpos.z = UnitGrid.TheGrid[Bombs[i].Ways[j]].Position.y + ((UnityEngine.Random.value * 4) - 2);



						wpos.y = UnitGrid.TheGrid[Bombs[i].Ways[j]].GroundHeight + UnitGrid.TheGrid[Bombs[i].Ways[j]].GroundBoost - (UnityEngine.Random.value * 2);

						Dust.SpawnParticle(wpos, false, 0f, UnitGrid.TheGrid[Bombs[i].Ways[j]].GroundNorm, rot);

					}
					UnitGrid.TheGrid[Bombs[i].Ways[j]].nuketest = nuketest;
					for (int q = 0; q < UnitGrid.TheGrid[Bombs[i].Ways[j]].Connections.Length; q++)
					{


						if (UnitGrid.TheGrid[UnitGrid.TheGrid[Bombs[i].Ways[j]].Connections[q]].nuketest != nuketest)
						{
							wpos2.x = UnitGrid.TheGrid[UnitGrid.TheGrid[Bombs[i].Ways[j]].Connections[q]].Position.x;
							wpos2.z = UnitGrid.TheGrid[UnitGrid.TheGrid[Bombs[i].Ways[j]].Connections[q]].Position.y;
							// Using the center's height makes the distance horizontal. A neighbor
							// joins only within DistanceTraveled × UnitGrid.us of the center.
							// Rejected neighbors stay unstamped, so a later, wider ring can still
							// take them.
							wpos2.y = Bombs[i].CenterVector.y;
							if (Vector3.Distance(wpos2, Bombs[i].CenterVector) <= Bombs[i].DistanceTraveled * UnitGrid.us)
							{
								Bombs[i].NextWays.Add(UnitGrid.TheGrid[Bombs[i].Ways[j]].Connections[q]);
								UnitGrid.TheGrid[UnitGrid.TheGrid[Bombs[i].Ways[j]].Connections[q]].nuketest = nuketest;
							}

						}
					}
				}
				// The next ring becomes the current one, and WayCount exposes its size.
				WayCount = Bombs[i].NextWays.Count;
				Bombs[i].Ways.Clear();
				for (int j = 0; j < Bombs[i].NextWays.Count; j++)
				{
					Bombs[i].Ways.Add(Bombs[i].NextWays[j]);
				}
				Bombs[i].NextWays.Clear();
			}
			// The wave is dropped once it has grown past MaxDistance.
			if (Bombs[i].DistanceTraveled > Bombs[i].MaxDistance)
			{
				Bombs.RemoveAt(i);
			}

		}

    }
	/// <summary>
	/// Snaps the start point to its grid cell and places the center at ground height plus boost. It
	/// spawns the explosion prefab if one is set, then seeds the frontier with the center cell
	/// under a fresh stamp.
	/// </summary>
	public void CreateDeathWave(Vector3 StartPosition, int MaxDistance)
	{
		nuketest++;
		Wave LastWave = new Wave();
		LastWave.Center = UnitGrid.GetGridPosition(StartPosition);
		LastWave.CenterVector = new Vector3(UnitGrid.TheGrid[LastWave.Center].Position.x, UnitGrid.TheGrid[LastWave.Center].GroundHeight + UnitGrid.TheGrid[LastWave.Center].GroundBoost, UnitGrid.TheGrid[LastWave.Center].Position.y);
		if (ExplosionPrefab)
		{
			Instantiate(ExplosionPrefab, LastWave.CenterVector, transform.rotation);
		}

		LastWave.MaxDistance = MaxDistance;
		LastWave.Ways = new List<int>();
		LastWave.NextWays = new List<int>();
		LastWave.Ways.Add(LastWave.Center);
		Bombs.Add(LastWave);
	}
}
