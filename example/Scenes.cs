// The start's part of the engine: what the scene files and assets would hold, built in code, and only as far as
// the scripts read them. Art is blank: one-triangle meshes, clips with a length and no curves, silent sounds.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
	public const string Map = "Plains";
	public const int GroundLayer = 8;
	// What the project's assets would be: kept across scene loads, inactive so that nothing in them runs.
	public static GameObject Assets;
	public static TheBattleMaker Library;
	// The scripts the start and the tests drive, as the last build left them.
	public static BattleMenu Menu;
	public static SlowTime Battle;

	// Scenes in build order: 0 the intro, 1 the menu (ExtendedFlycam.LoadMenu), then the maps.
	public static void Register()
	{
		Host.RegisterScene("Intro", () => { });
		Host.RegisterScene("Menu", BuildMenu);
		Host.RegisterScene(Map, BuildBattle);
		Host.RegisterScene("Hills", BuildBattle);
	}

	public static GameObject Make(string name, Transform parent = null, string tag = null)
	{
		GameObject g = new GameObject(name);
		// A null parent leaves the object at the scene root; Unity's bool check also treats a
		// destroyed transform as null.
		if (parent) g.transform.parent = parent;
		if (tag != null) g.tag = tag;
		return g;
	}
	public static T Ui<T>(string name, Transform parent) where T : Component
	{
		GameObject g = Make(name, parent);
		g.AddComponent<RectTransform>();
		return g.AddComponent<T>();
	}
	public static Dropdown Drop(string name, Transform parent, params string[] options)
	{
		Dropdown d = Ui<Dropdown>(name, parent);
		d.image = Ui<Image>(name + " Image", d.transform);
		d.captionText = Ui<Text>(name + " Label", d.transform);
		foreach (string o in options) d.options.Add(new Dropdown.OptionData { text = o });
		// Refreshed after the options go in, so the caption shows the option at the current value.
		d.RefreshShownValue();
		return d;
	}
	public static InputField Field(string name, Transform parent, string text)
	{
		InputField f = Ui<InputField>(name, parent);
		f.text = text;
		return f;
	}
	public static Mesh Triangle()
	{
		return new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(0.5f, 0, 0) }, triangles = new[] { 0, 1, 2 } };
	}
	public static AnimationClip Clip(string name, float length)
	{
		return new AnimationClip { name = name, clipLength = length };
	}
	public static AudioClip Sound(string name)
	{
		// 4410 samples at 44100 Hz in one channel is a tenth of a second.
		return AudioClip.Create(name, 4410, 1, 44100, false);
	}
	public static AudioClip[] Sounds(string name) { return new[] { Sound(name) }; }

	static void AssetsOnce()
	{
		// Built once: the first scene load makes them, DontDestroyOnLoad keeps them, and later
		// loads return here.
		if (Assets) return;
		Assets = Make("Assets");
		// Made inactive before any component is added, so nothing made under it ever gets Awake or
		// Update.
		Assets.SetActive(false);
		Object.DontDestroyOnLoad(Assets);
		GameObject lib = Make("BattleLibrary", Assets.transform);
		Library = lib.AddComponent<TheBattleMaker>();
		// Unit ids are list indices, Swordsman 0 and Archer 1, and each category's Units list
		// refers to them.
		Library.UnitLibrary = new List<TheBattleMaker.BattleUnit> { Unit("Swordsman", 1.5f), Archer() };
		Library.CategoryLibrary = new List<TheBattleMaker.UnitCategory> {
			new TheBattleMaker.UnitCategory { CategoryName = "Infantry", Units = new List<int> { 0 }, StartingAmount = 16 },
			new TheBattleMaker.UnitCategory { CategoryName = "Archers", Units = new List<int> { 1 }, StartingAmount = 16 } };
	}

	// A ranged unit type: its company shoots from UnitAttackRange through the "Arrows" MassProjectile.
	static TheBattleMaker.BattleUnit Archer()
	{
		TheBattleMaker.BattleUnit archer = Unit("Archer", 1.5f);
		CompanyAI ai = archer.ArmyPrefab.GetComponent<CompanyAI>();
		// The tag must match the MassProjectile object that BuildBattle tags "Arrows".
		ai.Ranged = true; ai.ProjectileTag = "Arrows"; ai.UnitAttackRange = 25; ai.Accuracy = 0.02f; ai.UnitDamage = 34;
		return archer;
	}

	// A unit type: the army prefab (a company) and the character prefab that draws its soldiers.
	public static TheBattleMaker.BattleUnit Unit(string name, float runSpeed)
	{
		GameObject character = Character(name);
		GameObject army = Make(name + " Company", Assets.transform, "company");
		CompanyAI ai = army.AddComponent<CompanyAI>();
		ai.CharacterName = name;
		ai.CharacterPrefab = character;
		// A layer mask with only the ground layer's bit: 1 << 8 is 256.
		ai.GroundCollision = 1 << GroundLayer;
		ai.TimeMult = 1;
		ai.Defend = true;
		// These ids index the clips in the order Character adds them: Idle 0, Walk 1, Run 2,
		// Attack 3, Death 4, Block 5, Cheer 6.
		ai.IdleAnimId = 0; ai.WalkAnimId = 1; ai.RunAnimId = 2; ai.AttackAnimsId = new[] { 3 };
		ai.DeathAnimId = 4; ai.BlockAnimId = 5; ai.CheerAnim = 6;
		// A blow may be blocked in the idle pause after an attack, which a slowest attack of 1.5 gives.
		ai.BlockChance = 0.3f; ai.SlowestAttackAnim = 1.5f;
		// Matches the four materials that Character puts in MyRandMats.
		ai.RandomMaterialAmount = 4;
		ai.SwordHits = Sounds("hit"); ai.SwordBlocks = Sounds("block"); ai.InBattle = Sounds("battle");
		ai.ChargingSounds = Sounds("charge"); ai.DeathSounds = Sounds("death"); ai.Rally = Sounds("rally");
		ai.FireSound = Sounds("fire"); ai.SplatSound = Sound("splat");
		return new TheBattleMaker.BattleUnit { UnitName = name, CharacterPrefab = character, ArmyPrefab = army, HP = 100, Unitdamage = 10, RunSpeed = runSpeed };
	}

	static GameObject Character(string name)
	{
		GameObject root = Make(name + " Character", Assets.transform);
		GameObject rig = Make("Rig", root.transform);
		Animation anim = rig.AddComponent<Animation>();
		SkinnedMeshRenderer body = Make("Body", rig.transform).AddComponent<SkinnedMeshRenderer>();
		body.sharedMesh = Triangle();
		Material look = new Material(Shader.Find("Standard")) { name = name };
		body.sharedMaterials = new[] { look };
		CharacterRenderer cr = root.AddComponent<CharacterRenderer>();
		// This order fixes the animation ids that Unit assigns, so add a name only at the end.
		string[] names = { "Idle", "Walk", "Run", "Attack", "Death", "Block", "Cheer" };
		List<CharacterRenderer.SolidAnimation> clips = new List<CharacterRenderer.SolidAnimation>();
		foreach (string n in names)
		{
			// Each clip lasts one second, which is ten frames at the FrameRate of 10.
			AnimationClip c = Clip(n, 1);
			anim.AddClip(c, n);
			clips.Add(new CharacterRenderer.SolidAnimation { AnimationName = n, TheAnimation = c, FrameRate = 10 });
		}
		cr.TheDude = new CharacterRenderer.Character {
			CharacterName = name, CharacterAnimator = anim, Animations = clips.ToArray(),
			CharacterMeshLOD = new[] { new CharacterRenderer.SkinnedRenderers { LODDistance = 1000, CharacterMeshs = new[] {
				new CharacterRenderer.SkinnedMeshes { CMesh = body, RenderAllMaterials = true, UseRandomMaterial = true } } } } };
		// One random material for each army of this type that the menu's four slots can give (TeamColor 0 to 3).
		cr.MyRandMats = new[] { new CharacterRenderer.RandomMaterials { Materials = new[] {
			new Material(look) { name = "Red" }, new Material(look) { name = "Blue" }, new Material(look) { name = "Green" }, new Material(look) { name = "Yellow" } } } };
		return root;
	}

	// The menu scene: BattleMenu with its slots, the map data, the custom unit form.
	public static void BuildMenu()
	{
		AssetsOnce();
		GameObject canvas = Make("Canvas");
		canvas.AddComponent<RectTransform>();
		BattleMenu menu = Menu = Make("BattleMenu").AddComponent<BattleMenu>();
		// Each panel lies within 80..160, where CompanyAI lets soldiers stand on the 240 grid, an army's half width
		// inside it. A second map: the same battle ground under its own scene, centred elsewhere and narrower.
		menu.MapsDat = new[] { MapInfo("Plains", Map, new Vector3(120, 0, 120), 30), MapInfo("Hills", "Hills", new Vector3(115, 0, 125), 25) };
		menu.MapImage = Ui<Image>("MapImage", canvas.transform);
		RectTransform mapRect = menu.MapImage.rectTransform;
		mapRect.sizeDelta = new Vector2(400, 400);
		menu.MapSel = Drop("MapSel", canvas.transform);
		menu.Weather = Drop("Weather", canvas.transform, "Random", "Clear", "Overcast", "Storm");
		// Option h starts the battle at hour h + 1 (DayNightCycle).
		string[] hours = new string[24];
		// Option 0 reads "1:00" and option 23 reads "0:00", because the modulo wraps 24 to 0.
		for (int h = 0; h < 24; h++) hours[h] = (h + 1) % 24 + ":00";
		menu.Time = Drop("Time", canvas.transform, hours);
		menu.BattleLibrary = Library;
		GameObject loading = Make("Loading", canvas.transform);
		loading.SetActive(false);
		menu.LoadMenus = new[] { loading };
		Color[] colours = { Color.red, Color.blue, Color.green, Color.yellow };
		menu.PlayerBattle = new BattleMenu.UnitUI[4];
		for (int i = 0; i < 4; i++)
		{
			Transform slot = Make("Slot" + (i + 1), canvas.transform).transform;
			BattleMenu.UnitUI ui = new BattleMenu.UnitUI();
			ui.category = Drop("Category", slot);
			ui.unit = Drop("Unit", slot);
			ui.team = Drop("Team", slot, "Team 1", "Team 2", "Team 3", "Team 4");
			// Each slot starts on its own team, so slot i is on Team i + 1.
			ui.team.value = i;
			ui.Orders = Drop("Orders", slot, "Attack", "Hold");
			ui.amount = Field("Amount", slot, "0");
			ui.rank = Field("Rank", slot, "1.5");
			ui.Army = Ui<Image>("Army", mapRect);
			// Slots 0 to 3 sit at (100,200), (300,200), (100,360) and (300,360) in the 400 by 400
			// map image.
			ui.Army.rectTransform.localPosition = new Vector3(100 + 200 * (i % 2), 200 + 160 * (i / 2), 0);
			// Even slots turn 90 degrees and odd ones 270, so the two columns face each other.
			ui.Army.rectTransform.localEulerAngles = new Vector3(0, 0, i % 2 == 0 ? 90 : 270);
			DragArmy drag = ui.Army.gameObject.AddComponent<DragArmy>();
			drag.Father = mapRect;
			ui.ArmyArrow = Ui<Image>("Arrow", ui.Army.transform);
			ui.UnitColor = colours[i];
			// Changing a slot's category refreshes the unit lists through the menu.
			ui.category.onValueChanged.AddListener(v => menu.UpdateUnitSubs());
			menu.PlayerBattle[i] = ui;
		}
		menu.MapSel.onValueChanged.AddListener(v => menu.ChangeMap());

		UnitCustomize custom = Make("UnitCustomize", canvas.transform).AddComponent<UnitCustomize>();
		custom.bm = Library;
		custom.BattleMen = menu;
		custom.DefaultCharacter = 0;
		// There is one model per unit type, keyed by its library index; only the one for
		// DefaultCharacter 0 starts active.
		for (int u = 0; u < Library.UnitLibrary.Count; u++)
		{
			GameObject model = Make(Library.UnitLibrary[u].UnitName + " Model", custom.transform);
			model.SetActive(u == 0);
			custom.CharactersView.Add(new UnitCustomize.CharacterView { Model = model, LibraryId = u });
		}
		custom.CharacterViewList = Drop("CharacterViewList", canvas.transform);
		custom.CustomViewList = Drop("CustomViewList", canvas.transform);
		custom.Health = Field("Health", canvas.transform, "100");
		custom.Damage = Field("Damage", canvas.transform, "10");
		custom.AttackSpeed = Field("AttackSpeed", canvas.transform, "1");
		custom.Move = Field("Move", canvas.transform, "1");
		custom.Name = Field("Name", canvas.transform, "");
		custom.CharacterViewList.onValueChanged.AddListener(v => custom.UpdateCharacterView());
	}

	static MapData MapInfo(string name, string scene, Vector3 centre, float width)
	{
		MapData map = Make("MapData " + name, Assets.transform).AddComponent<MapData>();
		map.MapName = name; map.SceneName = scene; map.CenterPos = centre; map.MapWidth = width;
		map.MapSprite = new Sprite();
		return map;
	}

	// The map's battle scene: ground, grid, movement, the battle log and its UI, projectiles, blood, sounds,
	// the player's controls and the main camera.
	public static void BuildBattle()
	{
		AssetsOnce();
		GameObject ground = Make("Ground");
		ground.layer = GroundLayer;
		BoxCollider box = ground.AddComponent<BoxCollider>();
		// A centre y of -0.5 and a height of 1 put the top face at y = 0, and 240 by 240 from the
		// origin matches the grid's 240.
		box.center = new Vector3(120, -0.5f, 120);
		box.size = new Vector3(240, 1, 240);
		UnitGrid grid = Make("UnitGrid").AddComponent<UnitGrid>();
		grid.GridSize = 240; grid.UnitSize = 1; grid.GroundCollision = 1 << GroundLayer;

		GameObject camObj = Make("Main Camera", null, "MainCamera");
		camObj.transform.position = new Vector3(120, 20, 100);
		Camera cam = camObj.AddComponent<Camera>();
		camObj.AddComponent<AudioListener>();
		MousetimeC look = camObj.AddComponent<MousetimeC>();
		ExtendedFlycam fly = camObj.AddComponent<ExtendedFlycam>();

		ThreadedMovement tm = Make("ThreadedMovement").AddComponent<ThreadedMovement>();
		tm.Cam = camObj.transform; tm.StressAmount = 1; tm.MaxPathRange = 40;

		GameObject canvas = Make("Canvas");
		canvas.AddComponent<RectTransform>();
		// Program reads the victor text through Battle.
		SlowTime slow = Battle = Make("BattleLog", null, "battle").AddComponent<SlowTime>();
		slow.Victorious = Ui<Text>("Victorious", canvas.transform);
		// Hidden until the battle ends; Program waits for it to turn active.
		slow.Victorious.gameObject.SetActive(false);
		slow.Active = Ui<Toggle>("SlowMotion", canvas.transform);
		slow.TimeScaler = Ui<Slider>("TimeScaler", canvas.transform);
		slow.TimeScaler.value = 0.5f;
		slow.TimeValue = Ui<Text>("TimeValue", canvas.transform);
		CrowdSounds crowd = Make("CrowdSounds").AddComponent<CrowdSounds>();
		crowd.Cam = camObj.transform;
		// Each crowd loop is a looping clip on its own child of CrowdSounds.
		AudioSource Loop(string n) { AudioSource s = Make(n, crowd.transform).AddComponent<AudioSource>(); s.clip = Sound(n); s.loop = true; return s; }
		crowd.CheerMed = Loop("CheerMed"); crowd.CheerLoud = Loop("CheerLoud"); crowd.CheerFight = Loop("CheerFight");
		crowd.CheerFightSmall = Loop("CheerFightSmall"); crowd.Running = Loop("Running"); crowd.Swords = Loop("Swords");
		crowd.SwordsSmall = Loop("SwordsSmall");
		slow.CrowdS = crowd;

		// This is the tag that the Archer's ProjectileTag names.
		MassProjectile arrows = Make("Arrows", null, "Arrows").AddComponent<MassProjectile>();
		arrows.Mesh = Triangle(); arrows.Mat = new Material(Shader.Find("Standard")); arrows.Cam = camObj.transform;
		arrows.BulletHits = Sounds("arrowhit"); arrows.BulletWizz = Sounds("wizz"); arrows.MoveSpeed = 30;
		arrows.StickIntoGround = true; arrows.Impact = Blood("Dust", null);
		Blood("Blood", "blood");
		Blood("BloodSplat", "bloodsplat");
		UnitSoundManage sounds = Make("UnitSounds", null, "unitsounds").AddComponent<UnitSoundManage>();
		// Made under the inactive Assets, so this object itself stays inactive.
		GameObject source = Make("AudioSource", Assets.transform);
		source.AddComponent<AudioSource>();
		sounds.AudioPrefab = source;

		PlayerControl player = Make("PlayerControl").AddComponent<PlayerControl>();
		player.Cam = camObj.transform;
		player.UnitCam = Make("UnitCam").transform;
		MousetimeC unitLook = player.UnitCam.gameObject.AddComponent<MousetimeC>();
		player.PossessMessage = Make("PossessMessage", canvas.transform);
		player.mousecam = look; player.fly = fly;
		player.HPUI = Make("HPUI", canvas.transform).transform;
		player.CrossHair = Make("CrossHair", canvas.transform).transform;
		player.bar = Ui<Image>("HPBar", player.HPUI);
		player.Txt = Ui<Text>("HPText", player.HPUI);
		player.OrderOptions = Make("OrderOptions", canvas.transform).transform;
		player.CrowdResponse = Sound("response");
		player.CSound = player.gameObject.AddComponent<AudioSource>();
		// A mask of the ground layer alone, 256.
		player.RayLay = 1 << GroundLayer;
		player.Rallied = Ui<Text>("Rallied", canvas.transform);
		player.Selected = Color.yellow; player.Normal = Color.white;
		player.Orders = new Text[6];
		for (int i = 0; i < 6; i++) player.Orders[i] = Ui<Text>("Order" + (i + 1), player.OrderOptions);
		player.HPUI.gameObject.SetActive(false); player.OrderOptions.gameObject.SetActive(false);

		InGameMenu igm = Make("InGameMenu").AddComponent<InGameMenu>();
		igm.Menu = Make("Menu", canvas.transform); igm.Menu.SetActive(false);
		igm.Slider = Make("Slider", canvas.transform);
		igm.ChuckErr = Make("ChuckErr", canvas.transform); igm.ChuckErr.SetActive(false);
		igm.LoadingUnits = Make("LoadingUnits", canvas.transform);
		igm.PressK = Make("PressK", canvas.transform); igm.PressK.SetActive(false);
		igm.HelpMessage = Make("HelpMessage", canvas.transform); igm.HelpMessage.SetActive(false);
		igm.Cross = Make("Cross", canvas.transform);
		igm.CiniText = Ui<Text>("CiniText", canvas.transform);
		igm.ms = look; igm.ms2 = unitLook;
		fly.Menu = igm.Menu; fly.Slider = igm.Slider; fly.ChuckErr = igm.ChuckErr; fly.ms = look;

		// The world: the day from the menu's time, the weather from the menu's choice (Clear, Overcast, Storm) or a random day.
		GameObject world = Make("World");
		DayNightCycle day = world.AddComponent<DayNightCycle>();
		day.Sun = Make("Sun", world.transform).AddComponent<Light>();
		day.SunRep = Make("SunRep", world.transform).AddComponent<Light>();
		day.MoonLight = Make("Moon", world.transform).AddComponent<Light>();
		day.GI = Make("GI", world.transform).transform;
		// Its Awake has already run by the time AddComponent returns; disabling it only stops its
		// Update.
		day.GI.gameObject.AddComponent<RenderGIPlane>().enabled = false;
		day.Sky = new Material(Shader.Find("Skybox"));
		WeatherGenerator weather = world.AddComponent<WeatherGenerator>();
		weather.DayNight = day; weather.GI = day.GI.GetComponent<RenderGIPlane>();
		weather.RandomWeather = true;
		// Connections are indices into this array: Clear leads to Overcast, Overcast to Clear or
		// Storm, and Storm back to Overcast. Only Storm rains, at 8000.
		weather.Weathers = new[] { Sky("Clear", new Color(0.3f, 0.5f, 0.9f), 0, 1), Sky("Overcast", Color.white * 0.7f, 0, 0, 2), Sky("Storm", Color.white * 0.3f, 8000, 1) };
		GameObject rain = Make("Rain", world.transform);
		weather.RainPrefab = rain.transform; weather.RainPart = rain.AddComponent<ParticleSystem>(); weather.RainSound = rain.AddComponent<AudioSource>();
	}

	static WeatherGenerator.WeatherColor Sky(string name, Color sky, int rain, params int[] next)
	{
		// Night skies are a tenth of the day colour.
		return new WeatherGenerator.WeatherColor { WeatherName = name, WeatherName2 = name, DaySkyTop = sky, DaySkyHor = sky, MornSkyTop = sky, MornSkyHor = sky,
			NightSkyTop = sky * 0.1f, NightSkyHor = sky * 0.1f, DaySunColor = Color.white, MornSunColor = Color.yellow, NightSunColor = Color.blue,
			Connections = new List<int>(next), RainAmount = rain, Common = 1 };
	}

	public static PartielRender Blood(string name, string tag)
	{
		PartielRender p = Make(name, null, tag).AddComponent<PartielRender>();
		// The drop is made under the inactive Assets, so it never renders itself.
		GameObject drop = Make(name + " Drop", Assets.transform);
		drop.AddComponent<MeshFilter>().sharedMesh = Triangle();
		drop.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		p.Particle = drop;
		p.Amount = 3;
		p.BakeParticles = true;
		p.FPS = 10;
		p.CaptureTime = 0.5f;
		return p;
	}
}
