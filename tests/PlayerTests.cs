using System.Linq;
using UnityEngine;
using Xunit;

// Issue 4: the player's camera, possession and orders, slow motion, the in-battle menu and the shock wave, each
// in the start's battle (two companies of 16 "Swordsman", at x 105 and 135), driven by the host's keys and axes.
public class PlayerTests
{
	static CompanyAI[] Battle()
	{
		Assert.True(Program.StartBattle(TestWorld.Menu()));
		return Companies();
	}
	static CompanyAI[] Companies() => TestWorld.Companies();
	static Transform Cam => Camera.main.transform;

	// The player aims: the camera 4 behind and 2 above a soldier of the company (inside the flycam's square), at it.
	static SpriteManager.Soldier Aim(CompanyAI company, int skip = 0)
	{
		SpriteManager.Soldier s = company.Units.Where(u => u.Trans.Position.x > 102 && u.Trans.Position.x < 138 && u.Trans.Position.z > 106).Skip(skip).First();
		Cam.position = s.Trans.Position + new Vector3(0, 2, -4);
		Cam.LookAt(s.Trans.Position);
		Host.Frame();
		return s;
	}
	// K starts the battle, then the right button takes over the soldier under the crosshair.
	static SpriteManager.Soldier Possess(CompanyAI company)
	{
		Host.Press(KeyCode.K);
		SpriteManager.Soldier s = Aim(company);
		Host.Press(KeyCode.Mouse1);
		Assert.True(PlayerControl.Posses);
		return s;
	}
	static float Step(KeyCode key)
	{
		Vector3 before = Cam.position;
		Host.Key(key, true);
		Host.Frame();
		return Vector3.Distance(before, Cam.position);
	}

	[Fact]
	public void ExtendedFlycam_KeysMoveTheCameraWithEasedSpeedAndShiftMakesItFast()
	{
		Battle();
		Vector3 start = Cam.position;
		// W eases forward speed from 0 toward 1: a third of the way in the first frame at 30 fps.
		Assert.Equal(10 * (1 / 3f) / 30, Step(KeyCode.W), 4);
		float second = Step(KeyCode.W);
		Assert.True(second > 10 * (1 / 3f) / 30 && second < 10f / 30);
		Host.Key(KeyCode.LeftShift, true);
		Host.Frames(20);
		Assert.True(Step(KeyCode.W) > 2 * 10f / 30);
		Host.Key(KeyCode.W, false); Host.Key(KeyCode.LeftShift, false);
		Assert.True(Cam.position.z > start.z + 5);
		Assert.Equal(start.x, Cam.position.x, 3);
		Vector3 mid = Cam.position;
		Host.Key(KeyCode.D, true); Host.Key(KeyCode.Q, true);
		Host.Frames(10);
		Assert.True(Cam.position.x > mid.x + 1 && Cam.position.y > mid.y + 1);
	}

	[Fact]
	public void ExtendedFlycam_HoldsTheCameraAboveTheGroundAndInsideTheGrid()
	{
		Battle();
		// Grid 240 cells of 1 around (120, 120), less CamRestrict 100: x and z stay within 100..140.
		Cam.position = new Vector3(200, 500, 0);
		Host.Frame();
		Assert.True(Cam.position == new Vector3(140, 150, 100));
		// E lowers it; under ground+1 the next frame's motion is slowed, and the height is held at 1.
		Cam.position = new Vector3(120, 3, 120);
		Host.Key(KeyCode.E, true);
		Assert.True(Host.RunUntil(() => Host.Find<ExtendedFlycam>().slow < 1, 30));
		Assert.Equal(1, Cam.position.y, 4);
		Host.Frame();
		Assert.Equal(1, Cam.position.y, 4);
		// Shift+E at 10 fps drops 3 a frame, below ground+1 by more than 1: the camera never rises while E is held.
		Cam.position = new Vector3(120, 10, 120);
		Host.Key(KeyCode.LeftShift, true);
		for (int i = 0; i < 8; i++)
		{
			float y = Cam.position.y;
			Host.Frame(0.1f);
			Assert.True(Cam.position.y <= y);
		}
	}

	[Fact]
	public void ExtendedFlycam_HomeTogglesTheCursorLockAndLoadMenuLoadsTheMenu()
	{
		Battle();
		ExtendedFlycam fly = Host.Find<ExtendedFlycam>();
		Assert.True(Screen.lockCursor);
		Host.Press(KeyCode.Home);
		Assert.False(Screen.lockCursor);
		Host.Press(KeyCode.Home);
		Assert.True(Screen.lockCursor);
		fly.LoadMenu();
		Host.Frame();
		Assert.False(fly);
		Assert.NotNull(Host.Find<BattleMenu>());
		Assert.Null(GameObject.FindGameObjectWithTag("battle"));
	}

	[Fact]
	public void MousetimeC_MouseXYawsAndMouseYPitchesTheCamera()
	{
		Battle();
		Host.Axis("Mouse X", 10);
		Host.Frame();
		Assert.Equal(30, Cam.eulerAngles.y, 3);
		Host.Axis("Mouse X", 0);
		Host.Axis("Mouse Y", 5);
		Host.Frame();
		Assert.Equal(345, Cam.eulerAngles.x, 3);
		Assert.Equal(30, Cam.eulerAngles.y, 3);
	}

	[Fact]
	public void PlayerControl_TheAimMarksTheSoldierUnderTheCrosshairAndThePromptShowsOnceTheBattleRuns()
	{
		CompanyAI[] ai = Battle();
		PlayerControl pc = Host.Find<PlayerControl>();
		SpriteManager.Soldier first = Aim(ai[1]);
		Assert.True(first.PlayerSelected);
		Assert.Same(first.Trans, pc.SelectedDude.HitDude);
		Assert.Equal(pc.SelectedDude.HitPoint, PlayerControl.PlayerLook);
		Assert.False(pc.PossessMessage.activeSelf);
		Host.Press(KeyCode.K);
		SpriteManager.Soldier second = Aim(ai[1], 1);
		Assert.True(pc.PossessMessage.activeSelf);
		Assert.True(second.PlayerSelected);
		Assert.False(first.PlayerSelected);
		// Off the soldiers the aim falls on the ground, and the target is dropped after a quarter second.
		Cam.position = new Vector3(120, 10, 100);
		Cam.LookAt(new Vector3(120, 0, 110));
		Host.Frames(9);
		Assert.Equal(new Vector3(120, 0, 110), PlayerControl.PlayerLook);
		Assert.False(second.PlayerSelected);
		Assert.False(pc.PossessMessage.activeSelf);
	}

	[Fact]
	public void PlayerControl_TheRightButtonTakesOverASoldierAndGivesItBack()
	{
		CompanyAI[] ai = Battle();
		PlayerControl pc = Host.Find<PlayerControl>();
		SpriteManager.Soldier s = Possess(ai[1]);
		Assert.Same(s.Trans, PlayerControl.Dude);
		Assert.False(pc.mousecam.enabled);
		Assert.False(pc.fly.enabled);
		Assert.Same(pc.UnitCam, Cam.parent);
		Assert.True(pc.HPUI.gameObject.activeSelf);
		Assert.Equal(1, pc.bar.fillAmount);
		Assert.Equal("Soldier:  100 / 100", pc.Txt.text);
		Assert.True(s.InputMove && s.Trans.IsPlayer);
		Vector3 at = s.Trans.Position;
		Host.Key(KeyCode.W, true);
		Host.Frames(30);
		Assert.Equal(0.54f, PlayerControl.PlayerInput.magnitude, 3);
		float walked = Vector3.Distance(at, s.Trans.Position);
		Assert.True(walked > 0.2f);
		Assert.True(Vector3.Distance(Cam.position, s.Trans.Position) < 2);
		Host.Key(KeyCode.LeftShift, true);
		Host.Frame();
		Assert.Equal(1.2f, PlayerControl.PlayerInput.magnitude, 3);
		Host.Key(KeyCode.W, false); Host.Key(KeyCode.LeftShift, false);
		// "Mouse X" turns the soldier's view (its UnitCam's own look), and W then walks it the new way.
		float Yaw(Vector3 v) => (float)(System.Math.Atan2(v.x, v.z) * 180 / System.Math.PI);
		float ahead = Yaw(Cam.forward);
		Host.Axis("Mouse X", 30);
		Host.Frame();
		Host.Axis("Mouse X", 0);
		Assert.InRange(Mathf.DeltaAngle(ahead, Yaw(Cam.forward)), 85, 95);
		at = s.Trans.Position;
		Host.Key(KeyCode.W, true);
		Host.Frames(30);
		Host.Key(KeyCode.W, false);
		Assert.InRange(Mathf.DeltaAngle(Yaw(Cam.forward), Yaw(s.Trans.Position - at)), -30, 30);
		// The menu opened and closed while possessing leaves the camera's own look off.
		Host.Press(KeyCode.Escape); Host.Press(KeyCode.Escape);
		Assert.False(pc.mousecam.enabled);
		Host.Key(KeyCode.Mouse0, true);
		Host.Frame();
		Assert.True(PlayerControl.PlayerAttack);
		Host.Key(KeyCode.Mouse0, false);
		Host.Key(KeyCode.E, true);
		Host.Frame();
		Assert.False(PlayerControl.PlayerAttack);
		Assert.True(s.PlayerBlock);
		Host.Key(KeyCode.E, false);
		Host.Frames(12);
		Assert.False(s.PlayerBlock);
		Host.Press(KeyCode.Mouse1);
		Assert.False(PlayerControl.Posses);
		Assert.Null(PlayerControl.Dude);
		Assert.False(s.InputMove || s.Trans.IsPlayer);
		Assert.True(pc.mousecam.enabled && pc.fly.enabled);
		Assert.Null(Cam.parent);
		Assert.False(pc.HPUI.gameObject.activeSelf);
		// A click on the frame the aim's quarter-second grace runs out takes the soldier it was on.
		s = Aim(ai[1], 1);
		Cam.LookAt(Cam.position + Vector3.up);
		Host.Frames(6);
		Host.Press(KeyCode.Mouse1);
		Assert.Null(pc.SelectedDude.HitDude);
		Assert.Same(s.Trans, PlayerControl.Dude);
		Assert.True(s.InputMove && Cam.parent == pc.UnitCam);
		Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
	}

	[Fact]
	public void PlayerControl_OrdersRallyAttackGuardAndDisbandAndTheSoldierShoutsTheRally()
	{
		CompanyAI[] ai = Battle();
		PlayerControl pc = Host.Find<PlayerControl>();
		// The soldier's company holds its ground and cheers (C), so its soldiers speak (CompanyAI's dialogue).
		ai[1].DefenseHotKey = false;
		Host.Press(KeyCode.C);
		SpriteManager.Soldier s = Possess(ai[1]);
		Host.Press(KeyCode.V);
		Assert.True(pc.OrderOptions.gameObject.activeSelf);
		Host.Key(KeyCode.Alpha1, true);
		Host.Frame();
		Assert.Equal(pc.Selected, pc.Orders[0].color);
		Assert.Equal(pc.Normal, pc.Orders[1].color);
		Host.Key(KeyCode.Alpha1, false);
		Host.Frame();
		Assert.False(pc.OrderOptions.gameObject.activeSelf);
		Assert.True(PlayerControl.PlayerRally);
		// The possessed soldier shouts a Rally clip; the rallied soldiers of its team near it follow it.
		Host.Frame();
		Assert.False(PlayerControl.PlayerOrdered);
		Assert.Contains(Host.Find<UnitSoundManage>().Sources, x => x.unit == s && x.source.clip.name == "rally");
		Host.Frames(4);
		int n = PlayerControl.AiToCommand.Count;
		Assert.True(n > 3);
		Assert.All(PlayerControl.AiToCommand, t => Assert.True(t.Sold.Team == 1 && t.Sold.Leader == s.Trans && t.Sold.FollowLeader));
		Assert.Equal("Soldiers Rallied: " + n, pc.Rallied.text);
		// The crowd answers a second after the order.
		Assert.Null(pc.CSound.clip);
		Assert.True(Host.RunUntil(() => pc.CSound.isPlaying, 30));
		Assert.Same(pc.CrowdResponse, pc.CSound.clip);
		// 2 sends them at the enemy under the crosshair.
		SpriteManager.Soldier enemy = ai[0].Units.OrderBy(u => Vector3.Distance(u.Trans.Position, s.Trans.Position)).First();
		Cam.LookAt(enemy.Trans.Position + Vector3.down * 0.5f);
		Host.Press(KeyCode.V);
		Host.Press(KeyCode.Alpha2);
		Assert.Same(enemy.Trans, pc.SelectedDude.HitDude);
		Assert.All(PlayerControl.AiToCommand, t => Assert.True(t.Sold.Enemy == enemy && t.Sold.ForceAttack && !t.Sold.FollowLeader));
		// 3 guards the aim point, 6 disbands.
		Host.Press(KeyCode.V);
		Host.Press(KeyCode.Alpha3);
		Assert.All(PlayerControl.AiToCommand, t => Assert.True(t.Sold.GuardLocation && t.Sold.GoalLocation == PlayerControl.PlayerLook && !t.Sold.ForceAttack));
		Host.Press(KeyCode.V);
		Host.Press(KeyCode.Alpha6);
		Assert.Empty(PlayerControl.AiToCommand);
	}

	[Fact]
	public void CompanyAI_ThePossessedSoldierSwingsAtNothingWhenItsFoeFallsAndRunsWithNoFoeLeft()
	{
		CompanyAI[] ai = Battle();
		// A company that rams from a run.
		ai[1].RamSpeedMin = 0.3f;
		SpriteManager.Soldier s = Possess(ai[1]);
		// Mouse0 held; its foe in reach falls to another blow just as its own blow is due.
		Host.Key(KeyCode.Mouse0, true);
		Host.Frame();
		SpriteManager.Soldier foe = ai[0].Units[0];
		s.Enemy = foe; s.EnemyDistance = 0; foe.HP = 0;
		s.DoDamage = true; s.AttackIdle = false; s.Trans.PlayOnce = false;
		Host.Frame();
		Host.Key(KeyCode.Mouse0, false);
		Assert.Equal(ai[1].AttackAnimsId[0], s.Trans.Animation);
		Assert.False(s.Attacking);
		// Every foe fallen, it runs faster than its company rams, with nothing to ram.
		foreach (SpriteManager.Soldier u in ai[0].Units) u.HP = 0;
		Host.Key(KeyCode.W, true); Host.Key(KeyCode.LeftShift, true);
		Host.Frames(30);
		Assert.True(s.CurrentSpeed > ai[1].RamSpeedMin);
		Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
	}

	[Fact]
	public void SlowTime_PEasesTimeToTheSliderAndBackAndPossessionForcesItOff()
	{
		CompanyAI[] ai = Battle();
		SlowTime slow = Scenes.Battle;
		slow.TimeScaler.value = 0.25f;
		Host.Press(KeyCode.P);
		Assert.Equal(1 - 1 / 30f, Time.timeScale, 4);
		Assert.Equal("0.25X", slow.TimeValue.text);
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("tmscl"));
		Assert.True(slow.Active.isOn);
		Assert.True(Host.RunUntil(() => Time.timeScale == 0.25f, 25));
		Host.Press(KeyCode.P);
		Assert.True(Host.RunUntil(() => Time.timeScale == 1, 25));
		// The toggle does the same; taking over a soldier eases time back.
		slow.Active.isOn = true;
		Assert.True(Host.RunUntil(() => Time.timeScale == 0.25f, 25));
		Possess(ai[1]);
		Assert.True(Host.RunUntil(() => Time.timeScale == 1, 25));
		// The toggle goes off with it, so after giving the soldier back time stays at 1 until it is turned on.
		Assert.False(slow.Active.isOn);
		Host.Press(KeyCode.Mouse1);
		Host.Frames(10);
		Assert.Equal(1, Time.timeScale);
		slow.Active.isOn = true;
		Assert.True(Host.RunUntil(() => Time.timeScale == 0.25f, 25));
	}

	[Fact]
	public void InGameMenu_EscOpensAndClosesTheMenuAndCiniTogglesCinematicMode()
	{
		Battle();
		InGameMenu igm = Host.Find<InGameMenu>();
		MousetimeC look = Host.Find<MousetimeC>();
		Host.Press(KeyCode.Escape);
		Assert.True(igm.Menu.activeSelf);
		Assert.False(Screen.lockCursor);
		Assert.False(look.enabled);
		Assert.False(igm.Slider.activeSelf);
		Host.Press(KeyCode.Escape);
		Assert.False(igm.Menu.activeSelf);
		Assert.True(Screen.lockCursor && look.enabled && igm.Slider.activeSelf);
		igm.HelpMessage.SetActive(true);
		Host.Press(KeyCode.Escape);
		Assert.False(igm.Menu.activeSelf);
		igm.Cini();
		Assert.True(InGameMenu.Cinimatic);
		Assert.Equal("Cinematic Mode On", igm.CiniText.text);
		Assert.False(igm.Cross.activeSelf);
		Host.Frame();
		Assert.DoesNotContain(Host.Labels, l => l.StartsWith("FPS"));
		igm.Cini();
		Assert.Equal("Cinematic Mode Off", igm.CiniText.text);
		Assert.True(igm.Cross.activeSelf);
		igm.Cini();
		Object.Destroy(igm.gameObject);
		Host.Frame();
		Assert.False(InGameMenu.Cinimatic || InGameMenu.Ready || InGameMenu.BattleStarted);
	}

	[Fact]
	public void InGameMenu_TwoChuckCompaniesMeetingFreezeTheGameAndShowChuckErr()
	{
		CompanyAI[] ai = Battle();
		InGameMenu igm = Host.Find<InGameMenu>();
		foreach (CompanyAI a in ai) a.IsChuck = true;
		Host.Press(KeyCode.K);
		// The first blow between them comes some 400 frames later.
		Assert.True(Host.RunUntil(() => CompanyAI.ChuckError, 600));
		Host.Frame();
		Assert.Equal(0, Time.timeScale);
		Assert.True(igm.ChuckErr.activeSelf);
		Assert.False(Screen.lockCursor || Host.Find<MousetimeC>().enabled || igm.Slider.activeSelf);
		Host.Press(KeyCode.Escape);
		Assert.False(igm.Menu.activeSelf);
		Assert.Equal(0, Time.timeScale);
	}

	[Fact]
	public void TimedOrder_AfterKItsCompanyStopsDefendingOnceItsTimeIsUp()
	{
		CompanyAI[] ai = Battle();
		ai[0].DefenseHotKey = false;
		TimedOrder order = ai[0].gameObject.AddComponent<TimedOrder>();
		order.ai = ai[0];
		order.TimeToOrder = 1;
		Host.Frames(40);
		Assert.True(ai[0].Defend);
		Host.Press(KeyCode.K);
		Host.Frames(25);
		Assert.True(ai[0].Defend);
		Assert.True(Host.RunUntil(() => !ai[0].Defend, 10));
	}

	[Fact]
	public void CompanyAI_CTogglesCheeringAndKTogglesDefendOnHotkeyCompaniesOnceReady()
	{
		BattleMenu menu = TestWorld.Menu();
		menu.StartBattle();
		Host.Frames(3);
		CompanyAI[] ai = Companies();
		ai[1].DefenseHotKey = false;
		Host.Press(KeyCode.K);
		Assert.False(InGameMenu.Ready);
		Assert.True(ai[0].Defend && ai[1].Defend);
		Assert.True(Host.RunUntil(() => InGameMenu.Ready, 2000));
		Host.Press(KeyCode.C);
		Assert.True(ai[0].Cheer && ai[1].Cheer);
		Host.Press(KeyCode.C);
		Assert.False(ai[0].Cheer || ai[1].Cheer);
		Host.Press(KeyCode.K);
		Assert.False(ai[0].Defend);
		Assert.True(ai[1].Defend);
	}

	// The shock wave as a scene would hold it: dust decals, the blast and its sound, the GI plane and the day cycle.
	static DeathShockWave ShockWave()
	{
		DeathShockWave shock = Scenes.Make("DeathShockWave").AddComponent<DeathShockWave>();
		shock.Dust = Scenes.Blood("Dust", null);
		shock.ExplosionPrefab = Scenes.Make("Blast", Scenes.Assets.transform, "blast");
		shock.ExplosionSound = Scenes.Make("Boom", Scenes.Assets.transform, "boom");
		GameObject world = Scenes.Make("DayNight");
		shock.dn = world.AddComponent<DayNightCycle>();
		shock.dn.Sun = Scenes.Make("Sun").AddComponent<Light>();
		shock.dn.SunRep = Scenes.Make("SunRep").AddComponent<Light>();
		shock.dn.MoonLight = Scenes.Make("Moon").AddComponent<Light>();
		shock.dn.Sky = new Material(Shader.Find("sky"));
		GameObject gi = Scenes.Make("GI");
		gi.AddComponent<Camera>();
		shock.gi = gi.AddComponent<RenderGIPlane>();
		shock.gi.enabled = false;
		shock.dn.GI = gi.transform;
		return shock;
	}

	[Fact]
	public void DeathShockWave_NFlashesTheSkyAndItsRingKillsEveryUnit()
	{
		Battle();
		DeathShockWave shock = ShockWave();
		Host.Frames(2);
		float intensity = shock.gi.SkyIntensity;
		Cam.position = new Vector3(120, 20, 110);
		Cam.LookAt(new Vector3(120, 0, 120));
		Host.Frame();
		Host.Press(KeyCode.N);
		Assert.Equal(3, GameObject.FindGameObjectsWithTag("boom").Length);
		Host.Frames(13);
		Assert.False(shock.dn.enabled);
		Assert.True(shock.gi.SkyIntensity > intensity + 5);
		Assert.True(GameObject.FindGameObjectWithTag("blast").transform.position == new Vector3(120, 0, 120));
		Host.Frames(10);
		Assert.All(ThreadedMovement.Units, u => Assert.True(u.HP <= 0));
		Assert.True(shock.Dust.TotalDecals > 0);
		Assert.True(Host.RunUntil(() => shock.dn.enabled, 60));
		Assert.Equal(intensity, shock.gi.SkyIntensity, 3);
	}

	[Fact]
	public void DeathShockWave_CreateDeathWaveAloneKillsOnlyWithinItsRange()
	{
		CompanyAI[] ai = Battle();
		DeathShockWave shock = ShockWave();
		Host.Frame();
		Vector3 center = ai[1].transform.position;
		shock.CreateDeathWave(center, 4);
		Host.Frames(2);
		Assert.Empty(shock.Bombs);
		Assert.True(shock.dn.enabled);
		// A soldier is listed in the cells around its own, so the ring of 4 reaches those a few cells farther.
		float Flat(SpriteManager.Soldier u) => Vector2.Distance(new Vector2(u.Trans.Position.x, u.Trans.Position.z), new Vector2(center.x, center.z));
		Assert.All(ThreadedMovement.Units.Where(u => Flat(u) < 4), u => Assert.True(u.HP <= 0));
		Assert.All(ThreadedMovement.Units.Where(u => Flat(u) > 9), u => Assert.Equal(100, u.HP));
	}
}
