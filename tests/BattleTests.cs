/*
 * Plays the battle start from menu to victory through the TestWorld and Host harness. Menu()
 * yields the opening menu, whose dropdowns and text fields the tests set as a player would.
 * BattleMenu.StartBattle or Program.StartBattle then carries those choices into TheBattleMaker,
 * the CompanyAI companies, the UnitGrid, the baked characters and the HUD. Time moves only through
 * Host.Frame, Host.Frames and Host.RunUntil, the last given a condition and a frame bound, and
 * after Program.Fight only one side has units left. Every test begins with Menu() or
 * TestWorld.Fresh(), and many checks read static game state such as CompanyAI.BattleOver and
 * UnitGrid.TheGrid.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The start's menu and battle, played through the game's own scripts.
public class BattleTests
{
	static BattleMenu Menu() => TestWorld.Menu();
	static CompanyAI[] Companies() => TestWorld.Companies();

	[Fact]
	public void BattleMenu_StartFillsTheMenuAndACategoryChangeRebuildsItsSlot()
	{
		BattleMenu menu = Menu();
		// The menu opens on Plains with slot 0 holding 16 Swordsmen, while slot 2's army marker
		// stays hidden.
		Assert.Equal("Plains", menu.MapSel.captionText.text);
		Assert.Equal(new[] { "None", "Infantry", "Archers" }, menu.PlayerBattle[0].category.options.Select(o => o.text));
		Assert.Equal("Swordsman", menu.PlayerBattle[0].unit.options[0].text);
		Assert.Equal("16", menu.PlayerBattle[0].amount.text);
		Assert.False(menu.PlayerBattle[2].Army.gameObject.activeSelf);
		// 16 units give a side of 5; Spacing 3 and SpacingRanks 2 on a map 30 wide, rank 1.5.
		float ratio = 1f / 30 / 2;
		Vector3 scale = menu.PlayerBattle[0].Army.transform.localScale;
		// With ratio 1/60 the width is 12/60 ÷ 1.5 ≈ 0.133 and the height 17/60 × 1.5 = 0.425, so
		// the rank factor narrows the marker and lengthens it.
		Assert.Equal((ratio * 10 + ratio * 2) / 1.5f, scale.x, 4);
		Assert.Equal((ratio * 15 + ratio * 2) * 1.5f, scale.y, 4);
		// The Dropdown raises onValueChanged only when the value actually changes, so this rebuild
		// depends on slot 0 not already being on None.
		menu.PlayerBattle[0].category.value = 0;
		Assert.Equal("None", menu.PlayerBattle[0].unit.options.Single().text);
		Assert.Equal("0", menu.PlayerBattle[0].amount.text);
		Assert.False(menu.PlayerBattle[0].Army.gameObject.activeSelf);
	}

	[Fact]
	public void BattleMenu_StartBattleTurnsTheSlotsIntoArmiesAndLoadsTheMap()
	{
		BattleMenu menu = Menu();
		// Orders index 1 shows up below as HoldPosition on the second army.
		menu.PlayerBattle[1].Orders.value = 1;
		// Slot 2 gets a category but an amount of 0, so it yields no army and only two are made.
		menu.PlayerBattle[2].category.value = 1;
		menu.PlayerBattle[2].amount.text = "0";
		menu.StartBattle();
		Host.Frame();
		TheBattleMaker maker = Host.Find<TheBattleMaker>();
		Assert.Equal(2, maker.Armies.Count);
		Assert.Equal(new[] { 0, 1 }, maker.Armies.Select(a => a.Team));
		Assert.Equal(new[] { false, true }, maker.Armies.Select(a => a.HoldPosition));
		Assert.Equal(new[] { 0, 1 }, maker.Armies.Select(a => a.TeamColor));
		// The markers sit at 100 and 300 of a map panel 400 wide: half of MapWidth 30 either side of the centre.
		Assert.Equal(105, maker.Armies[0].Position.x, 3);
		// Their midpoint, 120, is the map's centre, and 105 and 135 lie 15 to either side of it.
		Assert.Equal(135, maker.Armies[1].Position.x, 3);
		Assert.Equal(270, maker.Armies[0].Rotation.y, 3);
		// A destroyed UnityEngine.Object converts to false, so this checks the menu is gone once
		// the battle starts.
		Assert.False(menu);
	}

	[Fact]
	public void BattleMenu_WithNoArmyLeftLogsNoUnitsAndStays()
	{
		BattleMenu menu = Menu();
		// With slot 0 on None and slot 1 at 0 units, no army is left to build.
		menu.PlayerBattle[0].category.value = 0;
		menu.PlayerBattle[1].amount.text = "0";
		menu.StartBattle();
		Host.Frame();
		Assert.Contains("No Units", Host.Log);
		// The menu stays alive instead of closing, and no object tagged battle exists.
		Assert.True(menu);
		Assert.Null(GameObject.FindGameObjectWithTag("battle"));
	}

	[Fact]
	public void Start_ASavedPrefsFileChoosesTheArmies()
	{
		TestWorld.Fresh();
		// Four armies on the Hills, their markers at the panel's corners: three Infantry (team colours 0, 1, 2) and Archers.
		int[] cats = { 1, 1, 2, 1 }, teams = { 0, 2, 1, 3 }, amounts = { 9, 25, 8, 12 }, xs = { 0, 400, 0, 400 }, ys = { 0, 400, 400, 0 };
		// Each slot writes nine keys numbered from 1, so slot 1 gives cat1=1, unit1=0, team1=0,
		// amount1=9, rank1=1, x1=0, y1=0, zrot1=45 and map1=1; the zrot values run 45, 135, 225,
		// 315.
		File.WriteAllLines(Host.PrefsPath, new[] { "Time=14" }.Concat(Enumerable.Range(0, 4).SelectMany(i => new[] {
			"cat" + (i + 1) + "=" + cats[i], "unit" + (i + 1) + "=0", "team" + (i + 1) + "=" + teams[i], "amount" + (i + 1) + "=" + amounts[i],
			"rank" + (i + 1) + "=1", "x" + (i + 1) + "=" + xs[i], "y" + (i + 1) + "=" + ys[i], "zrot" + (i + 1) + "=" + (45 + 90 * i), "map" + (i + 1) + "=1" })));
		Host.PrefsPath = Host.PrefsPath;
		BattleMenu menu = Program.OpenMenu();
		string hour = menu.Time.captionText.text;
		Assert.True(Program.StartBattle(menu));
		CompanyAI[] ai = Companies();
		// Amounts and teams come through in slot order, and each company spawns exactly its amount
		// of units.
		Assert.Equal(amounts, ai.Select(a => a.Amount));
		Assert.Equal(teams, ai.Select(a => a.Team));
		// SetRandom numbers the three Infantry companies 0, 1, 2 in slot order and gives the
		// Archers company -1.
		Assert.Equal(new[] { 0, 1, -1, 2 }, ai.Select(a => a.SetRandom));
		Assert.Equal(amounts, ai.Select(a => a.Units.Count));
		Host.Frame();
		// The four companies hold 9 + 25 + 8 + 12 = 54 units, so one frame must draw at least one
		// mesh per unit.
		Assert.True(Host.DrawMeshCalls >= amounts.Sum());
		// The hour the menu shows is the hour the battle starts at.
		Assert.Equal(hour, (int)Host.Find<DayNightCycle>().CurrentHour + ":00");
		bool blocked = false;
		Host.Press(KeyCode.K);
		// K starts the battle; blocked is ORed on every check of the condition, so it stays true
		// once any unit has shown its company's block animation before BattleOver, within 20000
		// frames.
		Assert.True(Host.RunUntil(() => { blocked |= ai.Any(a => a.Units.Any(u => u.Trans.Animation == a.BlockAnimId)); return CompanyAI.BattleOver; }, 20000));
		Assert.True(blocked);
		// The victory banner must appear within 5 more frames, and no logged line may mention an
		// exception.
		Assert.True(Host.RunUntil(() => Scenes.Battle.Victorious.gameObject.activeSelf, 5));
		Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
	}

	[Fact]
	public void TheBattleMaker_SpawnsEachArmyAndGroupsTheTeams()
	{
		Assert.True(Program.StartBattle(Menu()));
		CompanyAI[] ai = Companies();
		// With the default menu the two companies sit at x 105 and 135, the places TheBattleMaker
		// was given, each with a front row of 6.
		Assert.Equal(new[] { 105f, 135f }, ai.Select(a => Mathf.Round(a.transform.position.x)));
		Assert.Equal(new[] { 6, 6 }, ai.Select(a => a.FrontRow));
		Assert.Equal(new[] { 0, 1 }, ai.Select(a => a.SetRandom));
		// Team names count from 1 while Team values count from 0, and carry the unit name with an
		// s added.
		Assert.Equal(new[] { "Team: 1 (Swordsmans)", "Team: 2 (Swordsmans)" }, Scenes.Battle.Teams.Select(t => t.TeamName));
		// The camera starts 6 up, over the first company's x of 105.
		Assert.Equal(6, Camera.main.transform.position.y, 3);
		Assert.Equal(105, Camera.main.transform.position.x, 3);
	}

	[Fact]
	public void UnitGrid_BuildsTheGridFromGroundRaycasts()
	{
		TestWorld.Fresh();
		Host.Build(() =>
		{
			// The ground spans 0 to 20 in x and z with its top at y 0, matching GridSize 20 and
			// UnitSize 1 for 400 cells.
			TestWorld.Box("Ground", 8, new Vector3(10, -0.5f, 10), new Vector3(20, 1, 20));
			TestWorld.Box("Hill", 8, new Vector3(15, 1, 5), new Vector3(2, 2, 2));
			TestWorld.Box("Wall", 20, new Vector3(5, 1, 15), new Vector3(2, 2, 2));
			TestWorld.Box("7", 30, new Vector3(15, 0.5f, 15), new Vector3(2, 1, 2));
			UnitGrid g = new GameObject("UnitGrid").AddComponent<UnitGrid>();
			// GroundCollision takes in layers 8, 20 and 30, so the grid's raycasts reach every
			// box; the assertions tie the layer-20 wall to Occupied and the layer-30 box named 7
			// to DamageZone 7.
			g.GridSize = 20; g.UnitSize = 1; g.GroundCollision = (1 << 8) | (1 << 20) | (1 << 30);
		});
		UnitGrid.GridPoint hill = UnitGrid.TheGrid[UnitGrid.GetGridPosition(new Vector3(15.1f, 0, 5.1f))];
		// The hill box is 2 high and centred at y 1, so its top, 2, is the ground height there,
		// with a straight-up normal.
		Assert.Equal(2, hill.GroundHeight, 3);
		Assert.Equal(Vector3.up, hill.GroundNorm);
		Assert.True(UnitGrid.TheGrid[UnitGrid.GetGridPosition(new Vector3(5.1f, 0, 15.1f))].Occupied);
		Assert.Equal(7, UnitGrid.TheGrid[UnitGrid.GetGridPosition(new Vector3(15.1f, 0, 15.1f))].DamageZone);
		UnitGrid.GridPoint flat = UnitGrid.TheGrid[UnitGrid.GetGridPosition(new Vector3(3.1f, 0, 3.1f))];
		Assert.False(flat.Occupied);
		Assert.Equal(new Vector2(3, 3), flat.Position);
		// A point far off the grid gives the last cell, 20 × 20 − 1 = 399.
		Assert.Equal(399, UnitGrid.GetGridPosition(new Vector3(1000, 0, 1000)));
		// A unit at a row's end occupies the cells beside it: none off the grid, none across at the next row's start.
		var t = new CharacterRenderer.CharacterTransform();
		UnitGrid.OccupyPosition(19, t, 1, false);
		// Rows are 20 long, so 19 ends row 0 and 39 ends row 1; with 18 and 38 the four cells form
		// a 2×2 block.
		Assert.Equal(new[] { 18, 19, 38, 39 }, UnitGrid.TheGrid.Where(p => p.AllUnits.Contains(t)).Select(p => p.GId));
	}

	[Fact]
	public void UnitGrid_ComputePathLeadsEachFloodToItsTarget()
	{
		TestWorld.Fresh();
		Transform corner = null, middle = null;
		Host.Build(() =>
		{
			TestWorld.Box("Ground", 8, new Vector3(10, -0.5f, 10), new Vector3(20, 1, 20));
			UnitGrid g = new GameObject("UnitGrid").AddComponent<UnitGrid>();
			g.GridSize = 20; g.UnitSize = 1; g.GroundCollision = 1 << 8; g.PathRange = 4;
			corner = new GameObject("Corner").transform; corner.position = new Vector3(-1, 0, -1);
			middle = new GameObject("Middle").transform; middle.position = new Vector3(10.1f, 0, 10.1f);
		});
		// Floods are numbered in the order they are asked for, the corner's 1 and the middle's 2;
		// the corner at (-1, -1) lies off the ground.
		Assert.Equal(1, UnitGrid.ComputePathToTarget(corner));
		Assert.Equal(2, UnitGrid.ComputePathToTarget(middle));
		// Seven frames let the floods spread before any step is read.
		Host.Frames(7);
		Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
		// The middle's flood has started again; its cell keeps distance 0, so the cell beside it steps straight to it.
		Assert.Equal(new Vector3(10, 0, 10), UnitGrid.GetBestPath(UnitGrid.GetGridPosition(new Vector3(11.1f, 0, 10.1f)), 2));
		// The middle's flood never comes beside the corner: the cell there gives its own place.
		Assert.Equal(new Vector3(0, 0, 1), UnitGrid.GetBestPath(1, 2));
	}

	[Fact]
	public void CharacterRenderer_BakesEveryClipThenDrawsEveryUnit()
	{
		BattleMenu menu = Menu();
		// Beside its body the soldier has a part combined from two skins, the first skin's two materials one for each.
		CharacterRenderer.Character dude = Scenes.Library.UnitLibrary[0].CharacterPrefab.GetComponent<CharacterRenderer>().TheDude;
		SkinnedMeshRenderer body = dude.CharacterMeshLOD[0].CharacterMeshs[0].CMesh;
		SkinnedMeshRenderer shield = Scenes.Make("Shield", body.transform.parent).AddComponent<SkinnedMeshRenderer>();
		shield.sharedMesh = Scenes.Triangle();
		shield.sharedMaterials = new[] { body.sharedMaterial, new Material(body.sharedMaterial) };
		// LOD 0's mesh list becomes the body plus a combined entry whose skins are the shield,
		// first, and the body.
		dude.CharacterMeshLOD[0].CharacterMeshs = new[] { dude.CharacterMeshLOD[0].CharacterMeshs[0],
			new CharacterRenderer.SkinnedMeshes { CombineSkins = new[] { shield, body }, RenderAllMaterials = true, UseRandomMaterial = true } };
		Assert.True(Program.StartBattle(menu));
		CharacterRenderer cr = Host.Find<CharacterRenderer>();
		// The single character is already complete when StartBattle returns.
		Assert.True(CharacterRenderer.AllCharacters.Single().IsComplete);
		foreach (CharacterRenderer.SolidAnimation a in cr.TheDude.Animations)
			Assert.True(a.LOD[0].Meshes.Count >= a.FrameRate);
		var frames = cr.TheDude.Animations[1].LOD[0].Meshes.Select(m => m.Mesh[0]).ToList();
		Assert.Equal(frames.Count, frames.Distinct().Count());
		// Mesh[1] is the combined entry, checked in every baked frame of clip 1.
		Assert.All(cr.TheDude.Animations[1].LOD[0].Meshes, m => Assert.Equal(2, m.Mesh[1].subMeshCount));
		Host.Frame();
		// Two companies of 16 make 32 units, so 96 calls is three per unit on average.
		Assert.True(Host.DrawMeshCalls >= 96);
		float before = CharacterRenderer.AllCharacters[0].CharacterRenders[0].PlayTime;
		Host.Frames(2);
		// PlayTime advancing over two frames shows the units' animation is running.
		Assert.NotEqual(before, CharacterRenderer.AllCharacters[0].CharacterRenders[0].PlayTime);
		// Combining the units' meshes instead of drawing each.
		cr.CombineMeshes = true;
		Host.Frames(2);
		Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
	}

	[Fact]
	public void InGameMenu_ShowsLoadingUntilBakedThenPressKStartsTheBattle()
	{
		BattleMenu menu = Menu();
		menu.StartBattle();
		// Twenty frames are too few for baking, so the loading notice shows and Ready is still
		// false.
		Host.Frames(20);
		InGameMenu igm = Host.Find<InGameMenu>();
		Assert.True(igm.LoadingUnits.activeSelf);
		Assert.False(InGameMenu.Ready);
		// Baking ends within 2000 frames, swapping the loading notice for the Press K prompt.
		Assert.True(Host.RunUntil(() => InGameMenu.Ready, 2000));
		Assert.True(igm.PressK.activeSelf);
		Assert.False(igm.LoadingUnits.activeSelf);
		// A single K press starts the battle and hides the prompt.
		Host.Press(KeyCode.K);
		Assert.True(InGameMenu.BattleStarted);
		Assert.False(igm.PressK.activeSelf);
	}

	[Fact]
	public void CompanyAI_SpawnsItsSoldiersMarchesAndFights()
	{
		Assert.True(Program.StartBattle(Menu()));
		CompanyAI[] ai = Companies();
		// The first company's blows splash, and it has no hit sounds.
		ai[0].SplashRange = 2; ai[0].SplashDamage = 10; ai[0].SwordHits = new AudioClip[0];
		// Each company spawns its 16 soldiers standing at y 1 to one decimal place, and the first
		// company's only enemy is the second.
		Assert.All(ai, a => Assert.Equal(16, a.Units.Count));
		Assert.All(ai, a => Assert.All(a.Units, u => Assert.Equal(1, u.Trans.Position.y, 1)));
		Assert.Same(ai[1], ai[0].EnemysAI.Single());
		Vector3 start = ai[0].transform.position;
		// Program.Fight runs the battle to its end, and the first company must have left the place
		// it spawned at.
		Assert.True(Program.Fight());
		Assert.NotEqual(start, ai[0].transform.position);
		CompanyAI winner = ai.Single(a => a.UnitsLeft > 0), loser = ai.Single(a => a.UnitsLeft == 0);
		Assert.Equal(16, winner.EnemiesKilled);
		// Every loss of the winner was a kill by the loser: if 10 of the winner are left, the
		// loser killed 6.
		Assert.Equal(16, loser.EnemiesKilled + winner.UnitsLeft);
		// Each soldier's character starts in the frame its company made it, and nothing aimed at throws no more.
		Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
	}

	[Fact]
	public void ThreadedMovement_BringsTheSoldiersTogether()
	{
		Assert.True(Program.StartBattle(Menu()));
		CompanyAI[] ai = Companies();
		float Gap() => Vector3.Distance(ai[0].Units[0].Trans.Position, ai[1].Units[0].Trans.Position);
		float before = Gap();
		Host.Press(KeyCode.K);
		// After K the two first soldiers must close by more than 10 within 1500 frames.
		Assert.True(Host.RunUntil(() => Gap() < before - 10, 1500));
		// A traced path keeps the unit's own last clear cell first, the cell steering counts from.
		Assert.True(Host.RunUntil(() => ThreadedMovement.Units.Any(u => u.Path.Count >= 2 && u.Path[0] == u.LastClear), 300));
		// Some unit's HP must then fall below 100 within 600 more frames.
		Assert.True(Host.RunUntil(() => ThreadedMovement.Units.Any(u => u.HP < 100), 600));
	}

	[Fact]
	public void SlowTime_TalliesTheTeamsAndNamesTheVictor()
	{
		Assert.True(Program.StartBattle(Menu()));
		Host.Frame();
		// One frame after the start the HUD lists each team with its remaining count and kills.
		Assert.Contains("Team: 1 (Swordsmans): Remaining: 16.  Enemies Killed: 0", Host.Labels);
		Assert.True(Program.Fight());
		// The pattern takes either team as the victor, since the outcome is not fixed.
		Assert.Matches(@"^Team: [12] \(Swordsmans\) Is Victorious!$", Scenes.Battle.Victorious.text);
		Assert.True(CompanyAI.BattleOver);
	}
}
