/*
 * Checks the close-combat fighters and the VR controls one behaviour at a time, each in a scene
 * built inside Host.Build. TeamHealth keeps per-team member and enemy lists; Bot sees, charges,
 * attacks, hunts and dies; BowDraw draws and releases; FPSInputController walks; PauseScript
 * toggles on Escape. Unit and Fighter assemble a fighter from the components its prefab holds, and
 * every test calls Fresh() first. Controller input is set through SteamVR_Controller.Input by
 * device index, keys through Host.Press.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FightersAndVrTests
{
	// A new engine; the team table is static in the game, so it starts over as in a new run.
	static void Fresh() { TestWorld.Fresh(); TeamHealth.initalized = false; }

	static AnimationClip Clip(Animation anim, string name)
	{
		AnimationClip c = Scenes.Clip(name, 1);
		// The clip is registered on the Animation under its own name, so tests read its state as
		// anim[name].
		anim.AddClip(c, name);
		return c;
	}

	/// <summary>
	/// One second of mono audio at 44100 Hz, named so a test can tell from source.clip.name which
	/// sound a Bot played.
	/// </summary>
	static AudioClip[] Sound(string name) { return new[] { AudioClip.Create(name, 44100, 1, 44100, false) }; }

	static TeamHealth Unit(string name, int team, Vector3 pos, int health = 100)
	{
		GameObject g = new GameObject(name);
		g.transform.position = pos;
		TeamHealth hp = g.AddComponent<TeamHealth>();
		hp.MyTeam = team;
		hp.MaxHealth = health;
		return hp;
	}

	// The ground the fighters stand on, its top at their feet.
	static void Ground() => TestWorld.Box("ground", 0, new Vector3(0, -1, 0), new Vector3(100, 1, 100));

	// A fighter as its prefab holds it: collider, rigidbody, health, animation with its clips, voice; sight blocked by layer 8.
	static Bot Fighter(string name, int team, Vector3 pos, float yaw, int health = 100)
	{
		GameObject g = Unit(name, team, pos, health).gameObject;
		g.transform.eulerAngles = new Vector3(0, yaw, 0);
		g.AddComponent<BoxCollider>();
		g.AddComponent<Rigidbody>();
		Bot bot = g.AddComponent<Bot>();
		Animation anim = g.AddComponent<Animation>();
		bot.CharacterToAnimate = anim;
		bot.Idle = Clip(anim, "idle"); bot.IdleAlert = Clip(anim, "alert"); bot.Run = Clip(anim, "run");
		bot.Walk = Clip(anim, "walk"); bot.Hit = Clip(anim, "hit"); bot.Death = Clip(anim, "death");
		bot.Attacks = new[] { Clip(anim, "swing") };
		bot.source = g.AddComponent<AudioSource>();
		bot.SawSomething = Sound("saw"); bot.ChargeEnemy = Sound("charge"); bot.HuntEnemy = Sound("hunt");
		// Only layer 8 blocks sight; the ground, built on layer 0, is outside that mask.
		bot.VisionLayers = 1 << 8;
		return bot;
	}

	[Fact]
	public void TeamHealth_RegistersAsMemberAndEnemyAndMovesWithItsTeam()
	{
		Fresh();
		TeamHealth a = null, b = null;
		// a has 50 health on team 1 and b the default 100 on team 2, so each lands in its own
		// team's Units and the other team's EnemyUnits.
		Host.Build(() => { a = Unit("a", 1, Vector3.zero, 50); b = Unit("b", 2, Vector3.up); });
		Assert.Equal(50, a.CurrentHealth);
		Assert.Contains(a.myunit, TeamHealth.Teams[1].Units);
		Assert.Contains(a.myunit, TeamHealth.Teams[2].EnemyUnits);
		Assert.Contains(b.myunit, TeamHealth.Teams[1].EnemyUnits);

		// The team change takes effect by the next frame: a joins team 2's members, leaves team
		// 1's, and becomes an enemy of team 1 instead of team 2.
		a.MyTeam = 2;
		Host.Frame();
		Assert.Contains(a.myunit, TeamHealth.Teams[2].Units);
		Assert.DoesNotContain(a.myunit, TeamHealth.Teams[2].EnemyUnits);
		Assert.DoesNotContain(a.myunit, TeamHealth.Teams[1].Units);
		Assert.Contains(a.myunit, TeamHealth.Teams[1].EnemyUnits);
	}

	[Fact]
	public void Bot_ChargesAttacksAndKillsItsTarget_VictimChargesBackAndDiesOnce()
	{
		Fresh();
		Bot a = null, b = null;
		// b stands 10 ahead of a, looking away from it.
		Host.Build(() => { Ground(); a = Fighter("a", 1, Vector3.zero, 0); b = Fighter("b", 2, new Vector3(0, 0, 10), 0, 20); });
		Animation anim = a.CharacterToAnimate;

		// Five frames in a is idle; within 30 it picks b but has not yet charged, and b, facing
		// away, has no target.
		Host.Frames(5);
		Assert.True(anim["idle"].enabled);
		Assert.True(Host.RunUntil(() => a.Target != null, 30));
		Assert.Equal(b.transform, a.Target);
		Assert.False(a.Charge);
		Assert.Null(b.Target);

		// The charge brings the charge sound and the run clip.
		Assert.True(Host.RunUntil(() => a.Charge, 30));
		Assert.Equal("charge", a.source.clip.name);
		Assert.True(a.source.isPlaying);
		Assert.True(anim["run"].enabled);

		// b has 20 health; a's first hit lands within 150 frames, with a stopped between 6 and 7
		// along z, 3 to 4 short of b, and still at y 0.
		Assert.True(Host.RunUntil(() => b.HP.CurrentHealth < 20, 150));
		Assert.True(a.Attack);
		Assert.InRange(a.transform.position.z, 6, 7);
		Assert.Equal(0f, a.transform.position.y, 3);
		// Being hit makes b target a in return.
		Assert.Equal(a.transform, b.Target);

		// Once b's health is gone, a drops it by the next frame, and b turns kinematic, loses its
		// collider and plays death, which has stopped 45 frames later.
		Assert.True(Host.RunUntil(() => b.HP.CurrentHealth <= 0, 90));
		Host.Frame();
		Assert.Null(a.Target);
		Assert.True(b.GetComponent<Rigidbody>().isKinematic);
		Assert.False(b.GetComponent<BoxCollider>().enabled);
		Assert.True(b.CharacterToAnimate["death"].enabled);
		Host.Frames(45);
		Assert.False(b.CharacterToAnimate["death"].enabled);
	}

	[Fact]
	public void Bot_SeesOnlyLiveEnemiesInFrontInClearSightAndInLitRange()
	{
		Fresh();
		Bot a = null;
		TeamHealth dead = null, open = null;
		Host.Build(() =>
		{
			Ground();
			a = Fighter("a", 1, Vector3.zero, 0);
			GameObject wall = new GameObject("wall") { layer = 8 };
			wall.transform.position = new Vector3(0, 0, 5);
			// The wall on layer 8, 4 wide at z 5, stands between a and the walled unit at z 10.
			wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 1);
			Unit("walled", 2, new Vector3(0, 0, 10));
			Unit("behind", 2, new Vector3(0, 0, -10));
			Unit("dark", 2, new Vector3(10, 0, 10)).gameObject.AddComponent<ObjectVisibility>();
			dead = Unit("dead", 2, new Vector3(-5, 0, 5));
			open = Unit("open", 2, new Vector3(-10, 0, 10));
		});
		// dead's health is zeroed only after the scene is built.
		dead.CurrentHealth = 0;
		Host.Frames(20);
		// open and dark are both about 14.1 away and in front; only dark carries ObjectVisibility,
		// and it is passed over.
		Assert.Equal(open.transform, a.Target);
	}

	[Fact]
	public void Bot_ScansOnWhenAnEnemyItWasCheckingChangesSides()
	{
		Fresh();
		Bot a = null;
		TeamHealth near = null, far = null;
		// Both enemies stand behind a, unseen, so its scan walks to the last of them.
		Host.Build(() => { Ground(); near = Unit("near", 2, new Vector3(0, 0, -10)); far = Unit("far", 2, new Vector3(0, 0, -20)); a = Fighter("a", 1, Vector3.zero, 0); });
		// Index 1 is far, the second enemy to register.
		Assert.True(Host.RunUntil(() => a.CurrentCheck == 1, 30));
		// far switches to a's team while a is checking it, so the enemy list shrinks under the
		// scan.
		far.MyTeam = 1;
		Host.Frame();
		// With near moved in front of a, the scan must carry on past the removed index and reach
		// it within 10 frames.
		near.transform.position = new Vector3(0, 0, 10);
		Assert.True(Host.RunUntil(() => a.Target == near.transform, 10));
	}

	[Fact]
	public void Bot_HuntsItsTargetForHuntTimeThenForgetsIt()
	{
		Fresh();
		Bot a = null;
		Transform mark = null;
		Host.Build(() => { Ground(); a = Fighter("a", 1, Vector3.zero, 0); mark = new GameObject("mark").transform; });
		// The target is a bare transform with no health.
		a.Hunt = true; a.Target = mark; a.HuntTime = 1;

		Host.Frames(20);
		Assert.True(a.Hunt);
		Assert.Equal(mark, a.Target);
		// While hunting a plays the hunt sound and has left the idle clip.
		Assert.Equal("hunt", a.source.clip.name);
		Assert.False(a.CharacterToAnimate["idle"].enabled);
		// HuntTime 1 runs out between frame 20 and frame 32 at the harness's default step.
		Host.Frames(12);
		Assert.False(a.Hunt);
		Assert.Null(a.Target);
	}

	[Fact]
	public void BowDraw_DrawFollowsTheHandAndReleaseFiresOneArrow()
	{
		Fresh();
		BowDraw bow = null;
		Transform hand = null;
		Host.Build(() =>
		{
			GameObject prefabs = new GameObject("prefabs");
			prefabs.SetActive(false);
			GameObject arrow = new GameObject("arrow") { tag = "arrow" };
			arrow.transform.parent = prefabs.transform;
			arrow.AddComponent<Rigidbody>().useGravity = false;
			// The bow looks along +x; the string rests 0.3 ahead of the grip, fully drawn 0.4 behind it.
			GameObject g = new GameObject("bow");
			g.transform.position = new Vector3(1, 1, 1);
			g.transform.eulerAngles = new Vector3(0, 90, 0);
			bow = g.AddComponent<BowDraw>();
			Transform Child(string name, float z) { Transform t = new GameObject(name).transform; t.parent = g.transform; t.localPosition = new Vector3(0, 0, z); t.localRotation = Quaternion.identity; return t; }
			bow.StartDraw = Child("start", 0.3f); bow.EndDraw = Child("end", -0.4f); bow.HandLoc = Child("handloc", 0);
			bow.ArrowShow = Child("arrowshow", 0.2f).gameObject;
			bow.ArrowShow.SetActive(false);
			bow.ArrowFly = arrow;
			bow.BowAnim = g.AddComponent<Animation>();
			bow.Draw = Clip(bow.BowAnim, "draw"); bow.Shoot = Clip(bow.BowAnim, "shoot");
			SteamVR_TrackedObject other = new GameObject("hand").AddComponent<SteamVR_TrackedObject>();
			other.index = SteamVR_TrackedObject.EIndex.Device2;
			bow.OtherHand = other;
			hand = other.transform;
		});
		// Device 2's hair trigger is held through the draw; letting it go is what fires.
		SteamVR_Controller.Input(2).hairTrigger = true;

		// The hand at x 3 is 1.7 past the string's rest point at x 1.3, and no draw starts.
		hand.position = new Vector3(3, 1, 1);
		Host.Frame();
		Assert.False(bow.Drawing);
		hand.position = new Vector3(1.45f, 1, 1);
		Host.Frame();
		// At x 0.95 the hand has pulled 0.35 of the 0.7 between rest (1.3) and full draw (0.6), so
		// DrawAmount is 0.5.
		hand.position = new Vector3(0.95f, 1, 1);
		Host.Frame();
		Assert.True(bow.Drawing);
		Assert.True(bow.ArrowShow.activeSelf);
		Assert.Equal(0.5f, bow.DrawAmount, 3);
		// The draw clip is scrubbed to DrawAmount × 0.41 rather than played freely.
		Assert.Equal(0.5f * 0.41f, bow.BowAnim["draw"].time, 3);
		Assert.True(bow.BowAnim["draw"].enabled);

		SteamVR_Controller.Input(2).hairTrigger = false;
		Host.Frames(2);
		GameObject[] arrows = GameObject.FindGameObjectsWithTag("arrow");
		// The tagged prefab sits under an inactive parent, and FindGameObjectsWithTag finds only
		// active objects, so the single hit is the fired copy.
		Assert.Single(arrows);
		Vector3 v = arrows[0].GetComponent<Rigidbody>().velocity;
		// The arrow leaves along the bow's +x at speed 100, with gravity off so nothing bends it
		// in two frames.
		Assert.Equal(100f, v.x, 2);
		Assert.Equal(0f, v.z, 2);
		Assert.False(bow.ArrowShow.activeSelf);
		Assert.True(bow.BowAnim["shoot"].enabled);
		// The shoot clip plays at 1 / 0.14, about 7.14 times normal speed.
		Assert.Equal(1 / 0.14f, bow.BowAnim["shoot"].speed, 3);
	}

	[Fact]
	public void FPSInputController_FacesHandYawAndWalksWhileTouchpadHeld()
	{
		Fresh();
		FPSInputController walker = null;
		Host.Build(() =>
		{
			SteamVR_TrackedObject hand = new GameObject("hand").AddComponent<SteamVR_TrackedObject>();
			hand.index = SteamVR_TrackedObject.EIndex.Device1;
			// The hand is pitched 30 and rolled 15 as well as turned 90; the walker takes only the
			// yaw.
			hand.transform.rotation = Quaternion.Euler(30, 90, 15);
			walker = new GameObject("player").AddComponent<FPSInputController>();
			walker.Ob = hand;
			walker.Hand = hand.transform;
		});
		Host.Frame();
		// With the touchpad not pressed the walker stays put.
		Assert.Equal(Vector3.zero, walker.transform.position);
		Assert.Equal(90f, walker.transform.eulerAngles.y, 2);
		Assert.Equal(0f, walker.transform.eulerAngles.x, 2);

		SteamVR_Controller.Input(1).pressed = SteamVR_Controller.ButtonMask.Touchpad;
		Host.Frames(10, 0.1f);
		// Ten frames of 0.1 seconds are one second of walking along +x, the hand's facing, so the
		// walker covers between 5 and 6.01.
		Assert.InRange(walker.transform.position.x, 5f, 6.01f);
		Assert.Equal(0f, walker.transform.position.z, 3);
		Assert.Equal(0f, walker.transform.position.y, 3);

		Host.Button("Jump", true);
		Host.Frame();
		// The Jump button passes into the CharacterMotor's inputJump.
		Assert.True(walker.GetComponent<CharacterMotor>().inputJump);
	}

	[Fact]
	public void PauseScript_EscPausesAndEscAgainResumes()
	{
		Fresh();
		PauseScript pause = null;
		Host.Build(() =>
		{
			pause = new GameObject("pause").AddComponent<PauseScript>();
			pause.longbowScript = new GameObject("player").AddComponent<LongbowShoot>();
			pause.panel = new GameObject("panel").transform;
			// The panel starts fully transparent.
			pause.panel.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
		});
		Cursor.visible = false;
		Image panel = pause.panel.GetComponent<Image>();

		// Esc disables the longbow script, shows the cursor and darkens the panel to alpha 0.75; a
		// second Esc undoes all three.
		Host.Press(KeyCode.Escape);
		Assert.False(pause.longbowScript.enabled);
		Assert.True(Cursor.visible);
		Assert.Equal(0.75f, panel.color.a, 3);

		Host.Press(KeyCode.Escape);
		Assert.True(pause.longbowScript.enabled);
		Assert.False(Cursor.visible);
		Assert.Equal(0f, panel.color.a, 3);
	}
}
