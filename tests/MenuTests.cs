/*
 * Drives the menu, settings and intro scripts through a simulated engine host. Each test starts
 * from TestWorld.Fresh or Menu(), then sets dropdowns, text fields, keys, the mouse or prefs. It
 * runs frames with Host.Frame or RunUntil and asserts on the state that results. Prefs are the
 * shared store between a save and a later Restart. The tests that change static fields
 * (CustomUnits, the GraphicsSettings levels, the culture) put them back themselves.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menu's saved battles, custom units, army markers and maps, the graphics settings and the intro screens.
public class MenuTests
{
	static BattleMenu Menu() => TestWorld.Menu();
	// A second start: a new engine reading the same prefs file, with the statics a new process has fresh.
	static BattleMenu Restart()
	{
		// Reset is given the same prefs path, so whatever SaveLast and SaveCharacter wrote is read
		// again by the new menu.
		Host.Reset(Host.PrefsPath);
		// Nulled so the custom units have to come back from prefs rather than from the list left
		// over in memory; the reload test then expects exactly one.
		UnitCustomize.CustomUnits = null;
		return Program.OpenMenu();
	}
	static string[] Texts(Dropdown d) => d.options.Select(o => o.text).ToArray();
	/// <summary>
	/// Positions are compared within a distance of 0.001, since float transforms are not expected
	/// to match bit for bit.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.001f, expected + " != " + actual);
	/// <summary>
	/// Single fails the test unless exactly one company has that team.
	/// </summary>
	static CompanyAI Company(int team) => TestWorld.Companies().Single(a => a.Team == team);

	[Fact]
	public void BattleMenu_SaveLastAndLoadLastBringBackTheSlotsMarkersAndMap()
	{
		BattleMenu menu = Menu();
		BattleMenu.UnitUI s = menu.PlayerBattle[1];
		s.team.value = 3; s.Orders.value = 1; s.amount.text = "40"; s.rank.text = "2";
		s.Army.rectTransform.localPosition = new Vector3(300, 120, 0);
		// A marker angle of 45 must come back as Facing 225; the drag test shows the same offset,
		// where 60 gives 240.
		s.Army.rectTransform.localEulerAngles = new Vector3(0, 0, 45);
		menu.PlayerBattle[2].category.value = 2;
		menu.Weather.value = 2; menu.Time.value = 10; menu.MapSel.value = 1;
		menu.SaveLast();
		// Written after the save, so the reload meets a stored category of 9 against three entries
		// and must still open the menu.
		PlayerPrefs.SetInt("cat4", 9); // a category past the list (None, Infantry, Archers)
		menu = Restart();
		Assert.Equal((2, 10, "Hills"), (menu.Weather.value, menu.Time.value, menu.MapDat.MapName));
		Assert.Same(menu.MapsDat[1].MapSprite, menu.MapImage.sprite);
		s = menu.PlayerBattle[1];
		// Slot 1's category was never changed, so it is expected back at 1 with the Swordsman
		// caption next to the saved team, orders, amount and rank.
		Assert.Equal((1, "Swordsman", 3, 1, "40", "2"), (s.category.value, s.unit.captionText.text, s.team.value, s.Orders.value, s.amount.text, s.rank.text));
		Near(new Vector3(300, 120, 0), s.Army.rectTransform.localPosition);
		Assert.Equal(225, s.Army.GetComponent<DragArmy>().Facing, 3);
		Assert.Equal((2, "Archer"), (menu.PlayerBattle[2].category.value, menu.PlayerBattle[2].unit.captionText.text));
		// Slot 0 was left untouched and shows category 1 with amount 16 after the reload.
		Assert.Equal((1, "16"), (menu.PlayerBattle[0].category.value, menu.PlayerBattle[0].amount.text));
		// The fourth slot is expected at None.
		Assert.Equal(0, menu.PlayerBattle[3].category.value);
	}

	[Fact]
	public void UnitCustomize_SaveCharacterMakesACustomUnitThatTheBattleUses()
	{
		BattleMenu menu = Menu();
		UnitCustomize form = Host.Find<UnitCustomize>();
		CompanyAI archer = Scenes.Library.UnitLibrary[1].ArmyPrefab.GetComponent<CompanyAI>();
		archer.UnitHealth = 80; archer.UnitDamage = 6;
		// Viewer 1 shows only its own model and fills Health and Damage from library entry 1's
		// prefab, set just above to 80 and 6.
		form.CharacterViewList.value = 1;
		Assert.Equal((false, true), (form.CharactersView[0].Model.activeSelf, form.CharactersView[1].Model.activeSelf));
		Assert.Equal(("80", "6"), (form.Health.text, form.Damage.text));
		// An empty Move must not throw when the next frame reads it; the log is searched for any
		// exception text.
		form.Move.text = "";
		Host.Frame();
		Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
		form.Name.text = "Ranger"; form.Health.text = "150"; form.AttackSpeed.text = "1.5"; form.Move.text = "25";
		Host.Frame();
		// The frame brings a typed Move of 25 down to 10.
		Assert.Equal("10", form.Move.text);
		form.SaveCharacter();
		// The first saved unit adds a fourth category, Custom, to every slot.
		Assert.All(menu.PlayerBattle, p => Assert.Equal(new[] { "None", "Infantry", "Archers", "Custom" }, Texts(p.category)));
		menu.PlayerBattle[0].category.value = 3;
		// Custom lists only the saved units by name, and choosing it sets the slot's amount to
		// 250.
		Assert.Equal(("Ranger", "250"), (menu.PlayerBattle[0].unit.options.Single().text, menu.PlayerBattle[0].amount.text));
		menu.PlayerBattle[0].amount.text = "9";
		menu.StartBattle();
		Host.Frames(2);
		CompanyAI ai = Company(0);
		// The company keeps the library unit's name, Archer, while health, attack speed and move
		// come from the saved entry; damage is the 6 the form was filled with.
		Assert.Equal(("Archer", 9, 150, 6), (ai.CharacterName, ai.Amount, ai.UnitHealth, ai.UnitDamage));
		Assert.Equal((1.5f, 10f), (ai.AttackAnimationSpeed, ai.UnitMoveSpeed));
	}

	[Fact]
	public void UnitCustomize_SameNameOverwritesAndTheListComesBackOnTheNextStartForLoadUnit()
	{
		BattleMenu menu = Menu();
		UnitCustomize form = Host.Find<UnitCustomize>();
		form.Name.text = "Ranger"; form.Health.text = "120";
		// The first save is under viewer 0; the second save, under the same name, replaces it
		// instead of adding one, as the single entry with ViewerId 1 shows.
		form.SaveCharacter();
		form.CharacterViewList.value = 1;
		// Typed, saved and loaded again under a culture whose decimal separator is a comma.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			// Under de-DE, "1,5" must be read as 1.5; after the culture is restored, the form
			// shows it again as "1.5".
			form.Health.text = "150"; form.Damage.text = "25"; form.AttackSpeed.text = "1,5"; form.Move.text = "2";
			form.SaveCharacter();
			menu.PlayerBattle[1].category.value = 3;
			menu.SaveLast();
			menu = Restart();
		}
		finally { CultureInfo.CurrentCulture = culture; }
		// Restart makes new components, so the form is looked up again.
		form = Host.Find<UnitCustomize>();
		UnitCustomize.CustomUnit u = Assert.Single(UnitCustomize.CustomUnits);
		Assert.Equal(("Ranger", 1, 1, 150, 25, 1.5f, 2f), (u.Name, u.LibraryId, u.ViewerId, u.Hp, u.Damage, u.AttackMult, u.MoveMult));
		// The load list starts with None, so the first saved unit sits at index 1.
		Assert.Equal(new[] { "None", "Ranger" }, Texts(form.CustomViewList));
		Assert.True(menu.PlayerBattle[1].Custom);
		Assert.Equal("Ranger", menu.PlayerBattle[1].unit.options.Single().text);
		form.CustomViewList.value = 1;
		// LoadUnit selects the unit's viewer again and fills every field from the stored values.
		form.LoadUnit();
		Assert.Equal((1, "Ranger", "150", "25", "1.5", "2"), (form.CharacterViewList.value, form.Name.text, form.Health.text, form.Damage.text, form.AttackSpeed.text, form.Move.text));
	}

	[Fact]
	public void UnitCustomize_DeleteUnitRemovesItAndTheLastTakesTheCustomCategoryAway()
	{
		BattleMenu menu = Menu();
		UnitCustomize form = Host.Find<UnitCustomize>();
		form.Name.text = "Ranger"; form.SaveCharacter();
		form.Name.text = "Guard"; form.SaveCharacter();
		menu.PlayerBattle[0].category.value = 3;
		// Index 1 in the slot's Custom list is Guard, the second unit saved.
		menu.PlayerBattle[0].unit.value = 1;
		// Index 1 in CustomViewList is Ranger, because index 0 is None.
		form.CustomViewList.value = 1;
		form.DeleteUnit();
		Host.Frame();
		Assert.Equal("Guard", UnitCustomize.CustomUnits.Single().Name);
		// Each stored name is followed by a comma, so one remaining unit leaves "Guard,".
		Assert.Equal("Guard,", PlayerPrefs.GetString("ccnames"));
		// The slot stays on Guard, which has moved down to index 0.
		Assert.Equal(("Custom", 0, "Guard"), (menu.PlayerBattle[0].category.captionText.text, menu.PlayerBattle[0].unit.value, menu.PlayerBattle[0].unit.captionText.text));
		Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
		form.CustomViewList.value = 1;
		// Deleting the last unit empties the stored names and removes Custom from every slot; the
		// slot that was on Custom falls back to None and hides its marker, while slot 1 keeps its
		// category.
		form.DeleteUnit();
		Assert.Empty(UnitCustomize.CustomUnits);
		Assert.Equal("", PlayerPrefs.GetString("ccnames"));
		Assert.Equal(new[] { "None" }, Texts(form.CustomViewList));
		BattleMenu.UnitUI s = menu.PlayerBattle[0];
		Assert.Equal(new[] { "None", "Infantry", "Archers" }, Texts(s.category));
		Assert.Equal((0, false, false, "None"), (s.category.value, s.Custom, s.Army.gameObject.activeSelf, s.unit.options.Single().text));
		Assert.Equal(1, menu.PlayerBattle[1].category.value);
	}

	[Fact]
	public void DragArmy_LeftDragMovesRightDragTurnsAndStartBattleFollows()
	{
		BattleMenu menu = Menu();
		Image marker = menu.PlayerBattle[0].Army;
		DragArmy drag = marker.GetComponent<DragArmy>();
		// A ScaleArmy copy parented to the marker is expected to follow its position and angle.
		DragArmy copy = Scenes.Ui<DragArmy>("ScaleArmy", marker.transform.parent);
		copy.ScaleArmy = true; copy.Parent = marker.transform;
		// With the left button held at (300, 100), a drag places the marker, which gives MapCord
		// (0.5, -0.5).
		Host.Key(KeyCode.Mouse0, true);
		Host.Mouse(new Vector3(300, 100, 0));
		Host.Frame();
		drag.OnDrag();
		// With the right button held instead, the next drag turns the marker rather than moving
		// it.
		Host.Key(KeyCode.Mouse0, false); Host.Key(KeyCode.Mouse1, true);
		Host.Frame();
		Assert.Equal(new Vector2(0.5f, -0.5f), drag.MapCord);
		Host.Mouse(new Vector3(300, 130, 0));
		drag.OnDrag();
		Host.Frame();
		// The mouse 30 above gives a marker angle of 60 and Facing 240.
		Assert.Equal(60, marker.rectTransform.localEulerAngles.z, 3);
		Assert.Equal(240, drag.Facing, 3);
		Near(marker.rectTransform.localPosition, copy.transform.localPosition);
		Assert.Equal(60, copy.transform.localEulerAngles.z, 3);
		menu.StartBattle();
		Host.Frame();
		// StartBattle places the army from the marker's map position and uses Facing as its y
		// rotation.
		TheBattleMaker.Army army = Host.Find<TheBattleMaker>().Armies[0];
		Near(new Vector3(135, 0, 105), army.Position);
		Assert.Equal(240, army.Rotation.y, 3);
	}

	[Fact]
	public void MapData_HandsTheMenuTheChosenMapsNameSceneCentreWidthAndSprite()
	{
		BattleMenu menu = Menu();
		// The map dropdown lists each MapData's name; choosing Hills sets MapDat and the preview
		// sprite.
		Assert.Equal(new[] { "Plains", "Hills" }, Texts(menu.MapSel));
		menu.MapSel.value = 1;
		Assert.Equal("Hills", menu.MapSel.captionText.text);
		Assert.Same(menu.MapsDat[1], menu.MapDat);
		Assert.Same(menu.MapsDat[1].MapSprite, menu.MapImage.sprite);
		menu.StartBattle();
		Host.Frames(2);
		// The first marker sits at 100 of 400 (MapCord -0.5) and mid-height: 12.5 west of the Hills' centre.
		Near(new Vector3(102.5f, 0, 125), Company(0).transform.position);
		// The battle scene is expected to exist after the two frames.
		Assert.NotNull(Scenes.Battle);
	}

	[Fact]
	public void MapData_AtEditTimeSetsTheMapFromItsGridAndWritesItsImage()
	{
		TestWorld.Fresh();
		// The image is written under this data path's MapsUEBS folder; the old file is deleted
		// first, so the read below sees this run's write.
		string data = Path.Combine(Path.GetTempPath(), "battlesim-tests", "Assets");
		Directory.CreateDirectory(Path.Combine(data, "MapsUEBS"));
		File.Delete(Path.Combine(data, "MapsUEBS", "Hills.png"));
		Host.DataPath = data;
		MapData map = null, prefab = null;
		Camera cam = null;
		Host.Build(() =>
		{
			GameObject assets = new GameObject("Assets");
			// The prefab's parent is inactive, so its MapData is not updated on its own and only
			// receives the copied values.
			assets.SetActive(false);
			prefab = Scenes.Make("MapData Prefab", assets.transform).AddComponent<MapData>();
			UnitGrid grid = new GameObject("UnitGrid").AddComponent<UnitGrid>();
			grid.GridSize = 100; grid.UnitSize = 1; grid.transform.position = new Vector3(10, 2, 20);
			cam = new GameObject("MapCamera").AddComponent<Camera>();
			cam.targetTexture = new RenderTexture(64, 64, 24);
			map = new GameObject("MapData").AddComponent<MapData>();
			map.MapName = "Hills"; map.MapGrid = grid; map.CameraMap = cam; map.MapDataPrefab = prefab;
			map.UpdateMapInfo = true;
		});
		Host.Frame();
		// While playing, the flag stays set and nothing is computed.
		Assert.True(map.UpdateMapInfo);
		// In edit mode the update runs: grid 100 times unit 1 gives width 50, and the centre is
		// the grid position plus (50, 0, 50), that is (60, 2, 70). The camera becomes orthographic
		// with size 50, 200 above the centre, looking down.
		Host.IsPlaying = false;
		Host.Frame();
		Assert.Equal((50f, 50f, true, "Hills", 50f), (map.MapWidth, cam.orthographicSize, cam.orthographic, prefab.MapName, prefab.MapWidth));
		Near(new Vector3(60, 2, 70), map.CenterPos);
		Near(map.CenterPos, map.transform.position);
		Near(map.CenterPos, prefab.CenterPos);
		Near(new Vector3(60, 202, 70), cam.transform.position);
		Near(Vector3.down, cam.transform.forward);
		Assert.False(map.UpdateMapInfo);
		map.UpdateMapImage = true;
		Host.Frame();
		byte[] png = File.ReadAllBytes(Path.Combine(data, "MapsUEBS", "Hills.png"));
		// The PNG signature comes first, and byte 19 is the low byte of the IHDR width, 64 like
		// the render texture.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
		Assert.Equal(64, png[19]);
		Assert.Equal(64, map.MapImage.width);
		Assert.False(map.UpdateMapImage);
	}

	static Dropdown Levels(string name) => Scenes.Drop(name, null, "Very low", "Low", "Medium", "High", "Ultra");

	[Fact]
	public void Settings_StartLoadsTheSavedLevelsAndChangeOverallSetsAllFive()
	{
		TestWorld.Fresh();
		PlayerPrefs.SetInt("TQ", 2); PlayerPrefs.SetInt("Post", 3); PlayerPrefs.SetInt("Shad", 1); PlayerPrefs.SetInt("CD", 5);
		Settings s = null;
		Host.Build(() =>
		{
			s = new GameObject("Settings").AddComponent<Settings>();
			// Each dropdown holds five levels, Very low to Ultra.
			s.Overall = Levels("Overall"); s.TerrainQ = Levels("TQ"); s.Post = Levels("Post"); s.Shad = Levels("Shad");
			s.CharacterDetail = Levels("CD"); s.CharacterAnimation = Levels("CA");
			s.CharacterAnimation.value = 3;
		});
		Dropdown[] five = { s.TerrainQ, s.Post, s.Shad, s.CharacterDetail, s.CharacterAnimation };
		string[] keys = { "TQ", "Post", "Shad", "CD", "CA" };
		Host.Frame();
		// Stored levels are one above the dropdown index, so TQ 2 loads as 1; CA has no pref,
		// keeps its 3 and is saved as 4.
		Assert.Equal(new[] { 1, 2, 0, 4, 3 }, five.Select(d => d.value));
		Assert.Equal(new[] { 2, 3, 1, 5, 4 }, keys.Select(k => PlayerPrefs.GetInt(k)));
		// Overall index 1 is copied to all five dropdowns and saved as 2.
		s.Overall.value = 1;
		s.ChangeOverall();
		s.SaveSettings();
		Assert.All(five, d => Assert.Equal(1, d.value));
		Assert.All(keys, k => Assert.Equal(2, PlayerPrefs.GetInt(k)));
	}

	[Fact]
	public void GraphicsSettings_AppliesTheSavedLevelsWhichCharacterRendererReadsOrKeepsTheInspectors()
	{
		TestWorld.Fresh();
		PlayerPrefs.SetInt("CA", 2); PlayerPrefs.SetInt("CD", 5); PlayerPrefs.SetInt("TQ", 1); PlayerPrefs.SetInt("Post", 3); PlayerPrefs.SetInt("Shad", 5);
		Terrain terrain = null;
		CharacterRenderer cr = null;
		Host.Build(() =>
		{
			terrain = new GameObject("Terrain").AddComponent<Terrain>();
			new GameObject("GraphicsSettings").AddComponent<GraphicsSettings>().terrain = terrain;
			cr = new GameObject("Character").AddComponent<CharacterRenderer>();
			cr.Cam = cr.transform;
			cr.TheDude = new CharacterRenderer.Character { CharacterName = "Dude",
				Animations = new[] { new CharacterRenderer.SolidAnimation { AnimationName = "Idle", TheAnimation = Scenes.Clip("Idle", 1), FrameRate = 10 } },
				CharacterMeshLOD = new[] { new CharacterRenderer.SkinnedRenderers { LODDistance = 100, CharacterMeshs = new CharacterRenderer.SkinnedMeshes[0] } } };
		});
		Host.Frame();
		// Read into tuples before any assertion, so the statics can be reset before a failure
		// could stop the test.
		var applied = (GraphicsSettings.animationResolution, GraphicsSettings.CharacterLOD, GraphicsSettings.TerrainQuality, GraphicsSettings.PostQuality, GraphicsSettings.ShadowQual);
		// Terrain level 1 gives pixel error 30, billboard distance 10 and no detail objects;
		// shadow level 5 gives all shadows, distance 200, two cascades and very high resolution.
		Assert.Equal((30f, 10f, 0f), (terrain.heightmapPixelError, terrain.treeBillboardDistance, terrain.detailObjectDistance));
		Assert.Equal((ShadowQuality.All, 200f, 2, ShadowResolution.VeryHigh), (QualitySettings.shadows, QualitySettings.shadowDistance, QualitySettings.shadowCascades, QualitySettings.shadowResolution));
		Assert.Equal(AnisotropicFiltering.ForceEnable, QualitySettings.anisotropicFiltering);
		// Animation level 2 gives 0.6, so frame rate 10 becomes 6; detail level 5 gives 1.5, so
		// LOD distance 100 becomes 150.
		Assert.Equal((6, 150f, 99, true), (cr.TheDude.Animations[0].FrameRate, cr.TheDude.CharacterMeshLOD[0].LODDistance, cr.MaxShadowLOD, cr.CastShadows));
		Host.Build(() =>
		{
			GraphicsSettings g = new GameObject("Overridden").AddComponent<GraphicsSettings>();
			// With OverRideLoaded it applies its own fields instead of prefs: characterLOD 2 gives
			// 0.6, and AnimationResolution is taken as 1.5.
			g.terrain = terrain; g.OverRideLoaded = true;
			g.terrainQuality = 3; g.shadowQual = 1; g.postQuality = 1; g.characterLOD = 2; g.AnimationResolution = 1.5f;
		});
		var kept = (GraphicsSettings.animationResolution, GraphicsSettings.CharacterLOD, GraphicsSettings.TerrainQuality, GraphicsSettings.PostQuality, GraphicsSettings.ShadowQual);
		// Back to a new process's statics before asserting, so that later battles bake as usual.
		GraphicsSettings.animationResolution = 1; GraphicsSettings.CharacterLOD = 1; GraphicsSettings.ShadowQual = 4;
		GraphicsSettings.TerrainQuality = 0; GraphicsSettings.PostQuality = 0;
		Assert.Equal((0.6f, 1.5f, 1, 3, 5), applied);
		Assert.Equal((1.5f, 0.6f, 3, 1, 1), kept);
		// The inspector levels reach the engine too: terrain 3 gives pixel error 16, and shadow 1
		// turns shadows off.
		Assert.Equal((16f, ShadowQuality.Disable, AnisotropicFiltering.Disable), (terrain.heightmapPixelError, QualitySettings.shadows, QualitySettings.anisotropicFiltering));
	}

	[Fact]
	public void Quit_ExitGameEndsTheProgram()
	{
		TestWorld.Fresh();
		quit q = null;
		Host.Build(() => q = new GameObject("Quit").AddComponent<quit>());
		Host.Frame();
		Assert.False(Host.QuitRequested);
		q.exitgame();
		Assert.True(Host.QuitRequested);
		Assert.Contains("game quit", Host.Log);
	}

	[Fact]
	public void TextMove_TheIntroRisesPlaysItsSoundsShowsTheThemeFadesAndLoadsTheMenu()
	{
		TestWorld.Fresh();
		bool loaded = false;
		Host.RegisterScene("MainMenu", () => loaded = true);
		TextMove t = null;
		Host.Build(() =>
		{
			t = new GameObject("Title").AddComponent<TextMove>();
			t.MaxHeight = 20; t.SplashHeight = 5; t.ThemeHeight = 10;
			t.Theme = new GameObject("Theme"); t.Theme.SetActive(false);
			// Each clip is 441000 samples at 44100 Hz, 10 seconds long, so it is still playing
			// when checked.
			t.DeepSound = AudioClip.Create("deep", 441000, 1, 44100, false);
			t.SurfaceSound = AudioClip.Create("surface", 441000, 1, 44100, false);
			t.source = t.gameObject.AddComponent<AudioSource>();
			t.source2 = new GameObject("Music").AddComponent<AudioSource>();
			t.Cam = new GameObject("Camera").transform;
			t.Cam.position = new Vector3(0, 0, -10);
			t.fade = new GameObject("Fade").AddComponent<Fading>();
		});
		// The surface sound starts at pitch 0.8 once the title passes SplashHeight 5.
		Assert.True(Host.RunUntil(() => t.source.isPlaying, 60));
		Assert.Equal((t.SurfaceSound, 0.8f), (t.source.clip, t.source.pitch));
		Assert.InRange(t.transform.position.y, 5, 5.4f);
		// The theme appears near ThemeHeight 10, and near MaxHeight 20 the deep sound replaces the
		// clip.
		Assert.True(Host.RunUntil(() => t.Theme.activeSelf, 60));
		Assert.InRange(t.transform.position.y, 10, 10.4f);
		Assert.True(Host.RunUntil(() => t.source.clip == t.DeepSound, 200));
		Assert.True(t.source.isPlaying);
		Assert.InRange(t.transform.position.y, 19.8f, 20);
		// At the top the fade out starts, the music is at zero or below, and the camera aims 8
		// above the title and 0.5 toward itself.
		Assert.True(Host.RunUntil(() => t.fade.FadeOut, 100));
		Assert.True(t.source2.volume <= 0);
		Vector3 look = t.transform.position + new Vector3(0, 8, -0.5f) - t.Cam.position;
		Assert.True(Vector3.Dot(t.Cam.forward, look.normalized) > 0.9998f);
		// MainMenu loads only after the fade, when CurFade is at least 0.9.
		Assert.False(loaded);
		Assert.True(Host.RunUntil(() => loaded, 40));
		Assert.InRange(t.fade.CurFade, 0.9f, 1);
	}

	[Fact]
	public void Fading_AfterStartWaitFadesToBlackAndBackInLoopsDrawnOverTheScreen()
	{
		TestWorld.Fresh();
		Fading f = null;
		Host.Build(() =>
		{
			f = new GameObject("Fade").AddComponent<Fading>();
			f.fadespeed = 2; f.FadeOut = true; f.LoopFades = true;
		});
		// For the first 15 frames the fade has not begun; 45 frames later it is halfway.
		Host.Frames(15);
		Assert.Equal(0, f.CurFade);
		Host.Frames(45);
		Assert.Equal(0.5f, f.CurFade, 1);
		// OnGUI draws one black texture over the whole screen, with alpha equal to CurFade.
		var drawn = GUI.textures.Single();
		Assert.Equal((new Rect(0, 0, Screen.width, Screen.height), 0.5f), (drawn.rect, (float)System.Math.Round(drawn.color.a, 1)));
		Assert.True(((Texture2D)drawn.image).GetPixel(0, 0) == Color.black);
		// Black is reached in the frame the fade turns back, so that frame already takes one step off.
		Assert.True(Host.RunUntil(() => f.FadeIn, 40));
		Assert.Equal(1 - 1 / 60f, f.CurFade, 4);
		// With LoopFades it also turns around at 0.
		Assert.True(Host.RunUntil(() => f.FadeOut, 70));
		Assert.Equal(0, f.CurFade);
		Host.Frames(30);
		// NoFade draws the texture fully transparent while CurFade keeps its value.
		f.NoFade = true;
		Host.Frame();
		Assert.True(f.CurFade > 0.4f);
		Assert.Equal(0, GUI.textures.Single().color.a);
	}

	[Fact]
	public void PlayVideo_StartsAndStopsTheMovieOnlyWhenPlayMovieChanges()
	{
		TestWorld.Fresh();
		MovieTexture movie = new MovieTexture();
		PlayVideo v = null;
		Host.Build(() => { v = new GameObject("Video").AddComponent<PlayVideo>(); v.tex = movie; v.PlayMovie = true; });
		Host.Frame();
		Assert.True(movie.isPlaying);
		v.PlayMovie = false;
		Host.Frame();
		Assert.False(movie.isPlaying);
		// A movie started by hand keeps playing, because the script acts only when PlayMovie
		// changes.
		movie.Play();
		Host.Frame();
		Assert.True(movie.isPlaying);
	}

	[Fact]
	public void ZoomUI_TheScrollWheelZoomsTheMapPanelBetween1Point1And20()
	{
		TestWorld.Fresh();
		ZoomUI z = null;
		Host.Build(() =>
		{
			z = new GameObject("Zoom").AddComponent<ZoomUI>();
			z.Canv = Scenes.Ui<RectTransform>("Canvas", null);
			z.parent = Scenes.Ui<RectTransform>("Panel", z.Canv);
			z.parent.sizeDelta = new Vector2(400, 300);
			z.mytrans = Scenes.Ui<RectTransform>("Map", z.parent);
			z.mytrans.sizeDelta = new Vector2(400, 300);
			z.mytrans.localPosition = new Vector3(-40, -100, 0);
		});
		Host.Axis("Mouse ScrollWheel", 0.4f);
		Host.Frame();
		// Scale 1 grows by 0.4 * 0.5 to 1.2; the pivot is x 40/0.2/400 = 0.5, y the 0.2 floor over 300; the shift is
		// pivot * 0.4 * 400 * (1.2 * 0.8 / 2).
		Assert.Equal(1.2f, z.Scale, 4);
		Near(new Vector3(1.2f, 1.2f, 1.2f), z.mytrans.localScale);
		Assert.Equal(0.5f, z.Piv.x, 4);
		Near(new Vector3(-78.4f, -100.0512f, 0), z.mytrans.position);
		// A step below the floor ends at 1.1 and leaves the position unchanged.
		Host.Axis("Mouse ScrollWheel", -1);
		Host.Frame();
		Assert.Equal(1.1f, z.Scale, 4);
		Near(new Vector3(-78.4f, -100.0512f, 0), z.mytrans.position);
		// A step of 40, past the upper bound, leaves the scale at 1.1.
		Host.Axis("Mouse ScrollWheel", 40);
		Host.Frame();
		Assert.Equal(1.1f, z.Scale, 4);
	}
}
