using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Projectiles, blood and dust, unit and crowd sounds, and the GameObject-side unit helpers, in battles built by the start.
public class ProjectileAndSoundTests
{
	// The menu's first slot takes category 1 (Swordsman) or 2 (Archer); close moves the second slot's marker in to 15
	// from the first; amount is both slots' soldiers.
	static CompanyAI[] Battle(int category = 1, bool close = false, string amount = "16")
	{
		BattleMenu menu = TestWorld.Menu();
		menu.PlayerBattle[0].category.value = category;
		menu.PlayerBattle[0].amount.text = menu.PlayerBattle[1].amount.text = amount;
		if (close) menu.PlayerBattle[1].Army.rectTransform.localPosition = new Vector3(200, 200, 0);
		Host.Frame();
		Assert.True(Program.StartBattle(menu));
		return TestWorld.Companies();
	}
	static SpriteManager.Soldier Nearest(CompanyAI ai, Vector3 to)
	{
		return ai.Units.OrderBy(u => Vector3.Distance(u.Trans.Position, to)).First();
	}
	// 12.85 from p toward q, 0.3 above p.
	static Vector3 Off(Vector3 p, Vector3 q)
	{
		return p + new Vector3(q.x - p.x, 0, q.z - p.z).normalized * 12.85f + Vector3.up * 0.3f;
	}
	static T Add<T>(string name, Vector3 position) where T : Component
	{
		T c = null;
		Host.Build(() => { c = Scenes.Make(name).AddComponent<T>(); c.transform.position = position; });
		return c;
	}

	[Fact]
	public void MassProjectile_ArchersShootTheirEnemiesWhoBleedWithAHitSound()
	{
		CompanyAI[] ai = Battle(2, true);
		CompanyAI archers = ai[0], swords = ai[1];
		Assert.True(archers.Ranged);
		UnitSoundManage sounds = Host.Find<UnitSoundManage>();
		PartielRender blood = GameObject.FindGameObjectWithTag("blood").GetComponent<PartielRender>();
		Host.Press(KeyCode.K);
		bool hitSound = false;
		Assert.True(Host.RunUntil(() =>
		{
			hitSound |= sounds.Sources.Any(s => s.source.isPlaying && s.source.clip.name == "arrowhit");
			return hitSound && swords.Units.Any(u => u.HP < 100) && blood.TotalDecals > 0;
		}, 150));
		// A hit on the last shot of the list must not break the pass.
		Assert.DoesNotContain(Host.Log, l => l.Contains("MassProjectile"));
	}

	// Three shots for the second army, each from 12.85 off its target: the hit scan samples every 1 and meets it 0.85
	// short. At the nearest enemy t from s's side (damage 30); at t2, t's farthest comrade, from beyond him, where no one
	// stands (100); and at t from s's side leading him 4 sideways (no damage), to the side whose path is clearer. Before
	// them a shot at t from inside him (no damage) hits on the first pass; the shot after it must still take that pass.
	[Fact]
	public void MassProjectile_ShotsLeadArcHitCountTheKillBlastTheirCellAndStick()
	{
		CompanyAI[] ai = Battle();
		MassProjectile arrows = Host.Find<MassProjectile>();
		arrows.DamageRadias = 2;
		SpriteManager.Soldier s = Nearest(ai[1], ai[0].transform.position), t = Nearest(ai[0], s.Trans.Position);
		SpriteManager.Soldier t2 = ai[0].Units.OrderByDescending(u => Vector3.Distance(u.Trans.Position, t.Trans.Position)).First();
		Vector3 to = t.Trans.Position, from = Off(to, s.Trans.Position), side = Vector3.Cross(to - from, Vector3.up).normalized * 4;
		// How near the path from 'from' through p and on to its landing passes t's company.
		float Clear(Vector3 p) => ai[0].Units.Min(u =>
		{
			Vector2 fp = new Vector2(p.x - from.x, p.z - from.z) * 1.4f, fu = new Vector2(u.Trans.Position.x - from.x, u.Trans.Position.z - from.z);
			return Vector2.Distance(fu, fp * Mathf.Clamp01(Vector2.Dot(fu, fp) / fp.sqrMagnitude));
		});
		// The target's move times the flight time (distance / MoveSpeed) puts the aim 4 off t.
		Vector3 lead = (Clear(to + side) > Clear(to - side) ? side : -side) * arrows.MoveSpeed / Vector3.Distance(from, to);
		arrows.SpawnProjectile(to - Vector3.up * 0.5f, to, t.Trans, 0, ai[1], s.Trans, 0, Vector3.zero);
		arrows.SpawnProjectile(from, to, t.Trans, 30, ai[1], s.Trans, 0, Vector3.zero);
		arrows.SpawnProjectile(Off(t2.Trans.Position, 2 * t2.Trans.Position - to), t2.Trans.Position, t2.Trans, 100, ai[1], s.Trans, 0, Vector3.zero);
		arrows.SpawnProjectile(from, to, t.Trans, 0, ai[1], s.Trans, 0, lead);
		int draws = Host.DrawMeshCalls;
		Host.Frame();
		// The first pass took the shot from inside t out and stepped the three after it; the next frame draws them and its dust.
		Assert.All(arrows.AllProjectiles, p => Assert.False(p.CalculateDir));
		Host.Frame();
		Assert.Equal(draws + 4, Host.DrawMeshCalls);
		MassProjectile.MyProjectile straight = arrows.AllProjectiles[0], led = arrows.AllProjectiles[2];
		Assert.True(straight.RealPosition.y > from.y && straight.GoalPosition.y > 0);
		Assert.True(Vector3.Dot(led.GoalPosition - straight.GoalPosition, lead.normalized) > 0.2f);
		Assert.True(Host.RunUntil(() => led.GoalPosition == Vector3.zero, 40));
		// Hit and blast on t; the kill of t2 counted once; a dust burst for each of the four shots, the last as it sticks.
		Assert.Equal(40, t.HP);
		Assert.True(t2.HP <= 0);
		Assert.Equal(1, ai[1].EnemiesKilled);
		Assert.Equal(4, arrows.Impact.TotalDecals);
		Assert.Same(led, arrows.AllProjectiles.Single());
		Assert.Equal(0, led.RealPosition.y, 3);
	}

	[Fact]
	public void MassProjectile_RayCastPicksTheUnitThePlayerAimsAt()
	{
		CompanyAI[] ai = Battle();
		PlayerControl player = Host.Find<PlayerControl>();
		SpriteManager.Soldier w = ai[0].Units.Where(u => u.Trans.Position.x > 101).OrderBy(u => u.Trans.Position.z).First();
		Transform cam = Camera.main.transform;
		cam.position = new Vector3(w.Trans.Position.x + 0.1f, 2, w.Trans.Position.z - 4);
		cam.rotation = Quaternion.LookRotation(new Vector3(w.Trans.Position.x, 0.5f, w.Trans.Position.z) - cam.position);
		Host.Frame();
		Assert.Same(w.Trans, player.SelectedDude.HitDude);
		Assert.True(w.PlayerSelected);
	}

	// A projectile object (scale 2) whose model holds two one-triangle parts at z 1 and -1.
	[Fact]
	public void MassProjectile_AwakeMergesTheChildRenderersIntoOneMesh()
	{
		TestWorld.Fresh();
		MassProjectile bolts = null;
		Transform model = null;
		Host.Build(() =>
		{
			bolts = Scenes.Make("Bolts").AddComponent<MassProjectile>();
			bolts.transform.localScale = new Vector3(2, 2, 2);
			model = Scenes.Make("Model", bolts.transform).transform;
			bolts.GenerateMesh = new[] { 1, -1 }.Select(z =>
			{
				GameObject part = Scenes.Make("Part", model);
				part.transform.localPosition = new Vector3(0, 0, z);
				part.AddComponent<MeshFilter>().sharedMesh = Scenes.Triangle();
				return (Renderer)part.AddComponent<MeshRenderer>();
			}).ToArray();
		});
		Assert.Equal(6, bolts.Mesh.vertexCount);
		Assert.Equal(1, bolts.Mesh.subMeshCount);
		Assert.Contains(new Vector3(0, 2, 2), bolts.Mesh.vertices);
		Assert.Contains(new Vector3(1, 0, -2), bolts.Mesh.vertices);
		Assert.All(bolts.GenerateMesh, r => Assert.Same(model, r.transform.parent));
	}

	[Fact]
	public void PartielRender_BakesItsBurstThenPlaysItsDecalsNearTheCameraUpToMaxDecals()
	{
		Battle();
		// The start's bursts fly at random, some only down; this one, thrown gently upward, is in the air three frames at least.
		PartielRender blood = null;
		Host.Build(() => { blood = Scenes.Blood("Burst", null); blood.StartingForce = 1; blood.DirectionForce = Vector3.up; });
		Assert.True(Host.RunUntil(() => !blood.BakeParticles, 30));
		Assert.True(blood.AnimFrames > 2);
		Assert.Equal(blood.AnimFrames, blood.MeshAnimations.Count);
		Assert.Equal(blood.AnimFrames / 10f, blood.AnimTime, 4);
		Assert.NotEqual(blood.MeshAnimations[0].vertices, blood.MeshAnimations[blood.AnimFrames - 1].vertices);
		// Stay, gone when played, stay, too far: the first is trimmed by MaxDecals 2, the last never placed.
		blood.MaxDecals = 2;
		blood.SpawnParticle(new Vector3(110, 0.5f, 120), true, 5, Vector3.up, Quaternion.identity);
		blood.SpawnParticle(new Vector3(111, 0.5f, 120), false, 5, Vector3.up, Quaternion.identity);
		blood.SpawnParticle(new Vector3(112, 0.5f, 120), true, 5, Vector3.up, Quaternion.identity);
		blood.SpawnParticle(new Vector3(113, 0.5f, 120), true, 30, Vector3.up, Quaternion.identity);
		Assert.Equal(2, blood.TotalDecals);
		int draws = Host.DrawMeshCalls;
		Host.Frame();
		Assert.Equal(draws + 2, Host.DrawMeshCalls);
		Host.Frames((int)(blood.AnimTime * 30) + 1);
		Assert.Equal(draws + 1, Host.DrawMeshCalls);
	}

	[Fact]
	public void UnitSoundManage_PlaysAtTheUnitAndTakesAFreeOrTheFarthestSourceItMayCut()
	{
		CompanyAI[] ai = Battle();
		UnitSoundManage sounds = Host.Find<UnitSoundManage>();
		AudioClip voice = AudioClip.Create("voice", 44100, 1, 44100, false);
		var units = ai.SelectMany(a => a.Units).OrderByDescending(u => u.Trans.PlayerDistance).ToList();
		bool Has(SpriteManager.Soldier u) => sounds.Sources.Any(x => x.unit == u);
		// The five farthest speak dialog, the next five plain sounds: every source is taken.
		for (int i = 0; i < 10; i++) sounds.RequestLocalSound(units[i], voice, 0, 1, i < 5, 1);
		Assert.All(sounds.Sources, x => Assert.True(x.source.isPlaying && x.source.clip == voice && x.source.transform.position == x.unit.Trans.Position));
		units[6].Trans.Position += new Vector3(0, 0, 1);
		Host.Frame();
		Assert.Equal(units[6].Trans.Position, sounds.Sources.Single(x => x.unit == units[6]).source.transform.position);
		// A nearer dialog takes the farthest plain source; a plain sound takes the farthest dialog.
		sounds.RequestLocalSound(units[15], voice, 0, 1, true, 1);
		Assert.True(Has(units[15]) && !Has(units[5]));
		sounds.RequestLocalSound(units[16], voice, 0, 1, false, 1);
		Assert.True(Has(units[16]) && !Has(units[0]));
		// Past their half the dialogs may be cut by a dialog too.
		Host.Frames(15);
		sounds.RequestLocalSound(units[17], voice, 0, 1, true, 1);
		Assert.True(Has(units[17]) && !Has(units[1]));
		// The farthest unit of all finds no source it may take: the request is dropped.
		var before = sounds.Sources.Select(x => x.unit).ToList();
		sounds.RequestLocalSound(units[0], voice, 0, 1, false, 1);
		Assert.Equal(before, sounds.Sources.Select(x => x.unit));
	}

	[Fact]
	public void CrowdSounds_FollowsTheCheersTheRunningAndTheFightingAndTheTimeScale()
	{
		CompanyAI[] ai = Battle(1, true, "36");
		CrowdSounds crowd = Host.Find<CrowdSounds>();
		Host.Press(KeyCode.C);
		Host.Frames(3);
		Assert.True(crowd.CheerMed.volume > 0);
		Assert.Equal(0, crowd.CheerLoud.volume);
		float med = crowd.CheerMed.volume;
		Host.Press(KeyCode.K);
		Host.Frame();
		Assert.True(crowd.CheerLoud.volume > 0 && crowd.CheerMed.volume < med);
		Assert.True(Host.RunUntil(() => crowd.Running.volume > 0 && crowd.Swords.volume > 0, 150));
		// The emitter, which starts at the map's corner, sits where the units are.
		Vector3 mean = ai.SelectMany(a => a.Units).Aggregate(Vector3.zero, (m, u) => m + u.Trans.Position) / ai.Sum(a => a.Units.Count);
		// (The movement jobs draw their own unseeded randomness, so the crowd is never quite the same twice.)
		Assert.True(Vector3.Distance(mean, crowd.transform.position) < 10);
		Host.Press(KeyCode.P);
		Assert.True(Host.RunUntil(() => Time.timeScale == 0.5f, 40));
		Host.Frame();
		Assert.Equal(0.5f, crowd.CheerMed.pitch);
		Assert.Equal(0.5f, crowd.Swords.pitch);
	}

	[Fact]
	public void AudioLimit_PullsTheListenerDownWhileLoudAndBackToGoalWhenQuiet()
	{
		Battle();
		AudioSource horn = null;
		Host.Build(() =>
		{
			GameObject g = Scenes.Make("Limiter");
			g.AddComponent<AudioLimit>();
			horn = g.AddComponent<AudioSource>();
			horn.clip = AudioClip.Create("horn", 44100, 1, 44100, false);
			horn.clip.SetData(Enumerable.Repeat(1f, 44100).ToArray(), 0);
			horn.loop = true;
		});
		horn.Play();
		Host.Frame();
		// Every sample is loud: urgency caps the factor at 4, so one frame takes 2 * 4 / 30 of the volume.
		Assert.Equal(1 - 8f / 30, AudioListener.volume, 4);
		Assert.True(Host.RunUntil(() => AudioListener.volume < 0.1f, 20));
		horn.Stop();
		Host.Frame();
		Assert.Equal(0.1f, AudioListener.volume);
	}

	[Fact]
	public void EnableKey_KAndCReleasedToggleItsTwoSources()
	{
		Battle();
		EnableKey keys = Add<EnableKey>("Music", Vector3.zero);
		keys.Ob = keys.gameObject.AddComponent<AudioSource>();
		keys.Ob2 = Scenes.Make("Cheer").AddComponent<AudioSource>();
		Host.Key(KeyCode.K, true);
		Host.Frames(3);
		Assert.True(keys.Ob.enabled);
		Host.Key(KeyCode.K, false);
		Host.Frame();
		Assert.False(keys.Ob.enabled);
		Assert.True(keys.Ob2.enabled);
		Host.Press(KeyCode.C);
		Assert.False(keys.Ob2.enabled);
		Host.Press(KeyCode.K);
		Assert.True(keys.Ob.enabled);
	}

	// The pooled collider: a box the size of a soldier with UnitIndividual, kept as a prefab under the assets.
	static GameObject UnitCollider()
	{
		GameObject prefab = Scenes.Make("UnitCollider", Scenes.Assets.transform);
		prefab.AddComponent<BoxCollider>().size = new Vector3(0.6f, 2, 0.6f);
		prefab.AddComponent<UnitIndividual>();
		return prefab;
	}

	[Fact]
	public void ColliderSpawn_KeepsAPooledColliderOnEachUnitOfItsCellAndParksTheSpare()
	{
		CompanyAI[] ai = Battle();
		// A unit's cell may hold a neighbour too (each unit takes the cells around its own): take units alone in theirs.
		SpriteManager.Soldier Alone(CompanyAI a) => a.Units.First(x => UnitGrid.TheGrid[UnitGrid.GetGridPosition(x.Trans.Position)].AllUnits.Count == 1);
		SpriteManager.Soldier u = Alone(ai[0]), v = Alone(ai[1]);
		ColliderSpawn spawn = Add<ColliderSpawn>("ColliderSpawn", u.Trans.Position);
		spawn.ColSpawn = UnitCollider();
		Host.Frame();
		UnitIndividual c = spawn.Colliders.Single();
		Assert.Same(u.Trans, c.Trans);
		Assert.Equal(u.Trans.Position, c.transform.position);
		spawn.transform.position = v.Trans.Position;
		Host.Frame();
		Assert.Same(c, spawn.Colliders.Single());
		Assert.Same(v.Trans, c.Trans);
		spawn.transform.position = new Vector3(60, 0, 60);
		Host.Frame();
		Assert.Null(c.Trans);
		Assert.Equal(-99999, c.transform.position.y);
	}

	// ColliderSpawn puts a UnitIndividual on u; an arrow flies into it, then a rock held above it is dropped with I.
	[Fact]
	public void UnitIndividual_TheArrowAndTheDroppedRockItEntersDamageItsUnit()
	{
		CompanyAI[] ai = Battle();
		SpriteManager.Soldier u = ai[0].Units[0];
		Vector3 at = u.Trans.Position;
		ColliderSpawn spawn = Add<ColliderSpawn>("ColliderSpawn", at);
		spawn.ColSpawn = UnitCollider();
		Host.Frame();
		ArrowTurn arrow = Add<ArrowTurn>("Arrow", at - new Vector3(3, 0, 0));
		arrow.Damage = 30;
		arrow.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		Rigidbody body = arrow.gameObject.AddComponent<Rigidbody>();
		body.useGravity = false;
		body.velocity = new Vector3(30, 3, 0);
		Host.Frame();
		Assert.True(arrow.transform.forward.x > 0.01f);
		Assert.True(Host.RunUntil(() => !arrow, 10));
		Assert.Equal(70, u.HP);
		ArrowTurn stray = Add<ArrowTurn>("Stray", new Vector3(60, 5, 60));
		stray.gameObject.AddComponent<Rigidbody>().velocity = Vector3.forward;
		stray.Life = 0.2f;
		Host.Frames(7);
		Assert.False(stray);
		KillUnitCollision rock = Add<KillUnitCollision>("Rock", at + new Vector3(0, 3, 0));
		rock.Damage = 50;
		rock.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		rock.bod = rock.gameObject.AddComponent<Rigidbody>();
		rock.bod.useGravity = false;
		Host.Frames(5);
		Assert.Equal(70, u.HP);
		Host.Press(KeyCode.I);
		Assert.True(Host.RunUntil(() => u.HP == 20, 30));
	}

	[Fact]
	public void BoxObstacle_FillMarksTheCellsAroundItAndFreesItsOldMarks()
	{
		Battle();
		BoxObstacle box = Add<BoxObstacle>("Rock", new Vector3(60.5f, 0, 60.5f));
		box.GridRange = 2;
		bool Occupied(float x, float z) => UnitGrid.TheGrid[UnitGrid.GetGridPosition(new Vector3(x, 0, z))].Occupied;
		Host.Frame();
		Assert.False(Occupied(60.5f, 60.5f));
		box.Fill = true;
		Host.Frame();
		Assert.False(box.Fill);
		for (int x = -2; x <= 2; x++)
			for (int z = -2; z <= 2; z++) Assert.True(Occupied(60.5f + x, 60.5f + z));
		Assert.False(Occupied(63.5f, 60.5f));
		box.transform.position = new Vector3(70.5f, 0, 60.5f);
		box.Fill = true;
		Host.Frame();
		Assert.False(Occupied(60.5f, 60.5f));
		Assert.True(Occupied(70.5f, 60.5f) && Occupied(72.5f, 62.5f));
	}

	[Fact]
	public void TestAISpawn_SpaceOrSpawnNowAddsSoldiersFlungForward()
	{
		CompanyAI[] ai = Battle();
		TestAISpawn spawner = Add<TestAISpawn>("Spawner", new Vector3(110, 1, 110));
		spawner.ai = ai[0];
		spawner.SpawnNow = true;
		Host.Frame();
		Assert.False(spawner.SpawnNow);
		SpriteManager.Soldier s = ai[0].Units.Last();
		Assert.Equal(17, ai[0].Units.Count);
		Assert.Equal(new Vector3(110, 1, 110), s.Trans.Position);
		Assert.Equal(new Vector3(0, 0, 25), s.MoveDirection);
		Assert.Contains(s, ThreadedMovement.Units);
		Host.Key(KeyCode.Space, true);
		Host.Frames(2);
		Host.Key(KeyCode.Space, false);
		Host.Frames(2);
		Assert.Equal(19, ai[0].Units.Count);
	}

	[Fact]
	public void TestGridPos_FindsItsCellEachFrameAndTestThreading_RunsItsWorkloadEitherWay()
	{
		Battle();
		TestGridPos pos = Add<TestGridPos>("GridPos", new Vector3(50.4f, 0, 70.6f));
		TestThreading main = Add<TestThreading>("Main", Vector3.zero), threaded = Add<TestThreading>("Threaded", Vector3.zero);
		main.ProcessMain = true;
		main.StressAmount = threaded.StressAmount = 50;
		Host.Frame();
		Vector2 cell = UnitGrid.TheGrid[pos.mygridpoint].Position;
		Assert.True(Vector2.Distance(new Vector2(50.4f, 70.6f), cell) < 1);
		pos.transform.position = new Vector3(80.4f, 0, 70.6f);
		Host.Frame();
		Assert.Equal(30, UnitGrid.TheGrid[pos.mygridpoint].Position.x - cell.x, 3);
		// Both ways leave StressAmount roots of 0, 10 ... 990, times 100.
		FieldInfo results = typeof(TestThreading).GetField("randomfloats", BindingFlags.NonPublic | BindingFlags.Instance);
		foreach (TestThreading t in new[] { main, threaded })
		{
			float[] r = (float[])results.GetValue(t);
			Assert.Equal(50, r.Length);
			Assert.Contains(r, f => f > 0);
			Assert.All(r, f => Assert.Equal(Mathf.Round(f * f / 1e5f), f * f / 1e5f, 2));
		}
	}
}
