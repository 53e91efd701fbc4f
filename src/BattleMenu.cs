/*
 * Runs a pre-battle setup menu in which each PlayerBattle slot picks a category, unit, team,
 * orders, amount and rank, and has a draggable marker on the map image. Start fills the map and
 * category dropdowns, records each slot's starting team and marker position, then restores the
 * last saved setup from PlayerPrefs. Every frame the object marks itself as persistent again and
 * resizes the markers from amount and rank. StartBattle turns the filled slots into
 * TheBattleMaker.Army entries and loads the chosen map's scene. Because this object survives the
 * load, OnLevelWasLoaded then clones BattleLibrary, hands it the armies and the unit library, and
 * destroys the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class BattleMenu : MonoBehaviour {
    /// <summary>
    /// Widgets and state for one army slot; each entry of PlayerBattle is one army the player can
    /// place.
    /// </summary>
    [Serializable]
    public class UnitUI
    {
        public Dropdown category;
        public Dropdown unit;
        public Dropdown team;
        public Dropdown Orders;
        public InputField amount;
        public Image Army;
        public Image ArmyArrow;
        /// <summary>
        /// Category index the unit dropdown was last built for. UpdateUnitSubs rebuilds a slot only
        /// when the current category differs, and UpdateMenuLibrary sets it to -1 so the next call
        /// always rebuilds.
        /// </summary>
        public int LastCat;
        public Color UnitColor;
        public InputField rank;
        /// <summary>
        /// StartingTeam and StartingPos are captured by UpdateMenuLibrary from the scene layout,
        /// before saved settings are applied, and UpdateUnitSubs puts them back when the slot is
        /// set to None.
        /// </summary>
        public int StartingTeam;
        public Vector3 StartingPos;
        /// <summary>
        /// Set when the chosen category option reads "Custom"; the unit dropdown index then points
        /// into UnitCustomize.CustomUnits instead of a library category's Units list.
        /// </summary>
        public bool Custom;

    }

    [Serializable]
    public class UnitData
    {
        public int unit;
        public int team;
        public int amount;
        public int CloneCount;
    }

    public MapData MapDat;
    public Image MapImage;
    public MapData[] MapsDat;

    public string SelectedMap = "DesertCity";
    /// <summary>
    /// Template whose gameObject is cloned in the battle scene; the menu also reads CategoryLibrary
    /// and UnitLibrary from it.
    /// </summary>
    public TheBattleMaker BattleLibrary;
    public TheBattleMaker BattleMaker;
 
    public Dropdown MapSel;
    public Dropdown Weather;
    /// <summary>
    /// Inside this class the name Time refers to this dropdown, not to UnityEngine.Time.
    /// </summary>
    public Dropdown Time;

    public UnitUI[] PlayerBattle;
    /// <summary>
    /// Armies built by StartBattle; the same list is handed to the cloned battle maker after the
    /// scene loads.
    /// </summary>
    public List<TheBattleMaker.Army> bl;
    /// <summary>
    /// Order matters: UpdateMenuLibrary records starting teams and marker positions before LoadLast
    /// overwrites them with saved values, and LoadLast checks saved categories against the options
    /// UpdateMenuLibrary builds.
    /// </summary>
    void Start()
    {
        ChangeMap();
        GenerateMaps();
        DontDestroyOnLoad(gameObject);
        UpdateMenuLibrary();
        LoadLast();
    }
    void Update()
    {
        DontDestroyOnLoad(gameObject);
        UpdateScale();

    }
    /// <summary>
    /// Set only when StartBattle actually loads a scene, so OnLevelWasLoaded builds a battle only
    /// after that load.
    /// </summary>
    bool FindBattle = false;
    bool Loaded = false;
    public void StartBattle()
    {
        Loaded = true;
        bl = new List<TheBattleMaker.Army> { };
        // Weather option 0 becomes -1 and turns random weather on; any option k above 0 fixes
        // weather k - 1.
        WeatherGenerator.StaticWeather = Weather.value - 1;
        DayNightCycle.SetTime = true;
        DayNightCycle.TimeSet = Time.value;
        if (Weather.value > 0)
        {
            WeatherGenerator.GenerateRandom = false;
        }
        else
        {
            WeatherGenerator.GenerateRandom = true;
        }
       
        for (int i = 0; i < PlayerBattle.Length; i++)
        {
            // Only slots with a category other than None and a positive amount become armies.
            // int.Parse requires the amount field to hold a whole number here.
            if (PlayerBattle[i].category.value > 0 && int.Parse(PlayerBattle[i].amount.text) > 0 )
            {
                TheBattleMaker.Army TheArmy = new TheBattleMaker.Army();
                
                for (int m = 0; m < LoadMenus.Length; m++)
                {
                    LoadMenus[m].SetActive(true);
                }
                int UnitID = 0;
                if (PlayerBattle[i].Custom)
                {
                    // A custom slot's unit index selects an entry of UnitCustomize.CustomUnits,
                    // whose LibraryId is the unit library index. Otherwise the unit index goes
                    // into the category's Units list, with the category shifted down by one
                    // because option 0 is None.
                    UnitID = UnitCustomize.CustomUnits[PlayerBattle[i].unit.value].LibraryId;
                }
                else
                {
                    UnitID = BattleLibrary.CategoryLibrary[PlayerBattle[i].category.value - 1].Units[
                    PlayerBattle[i].unit.value];
                }
                // Gives slots that share a unit distinct colour indices. Each earlier slot with
                // the same unit adds one, starting from 0. For example, if slots 0, 2 and 3 all
                // use unit 5, slot 0 gets 0 (set below), slot 2 gets 1 and slot 3 gets 2. A unit
                // used by only one slot keeps -1.
                int TeamColorID = -1;
                int amountofname = 0;
                for (int G = 0; G < PlayerBattle.Length; G++)
                {
                    if (PlayerBattle[G].category.value > 0 && int.Parse(PlayerBattle[G].amount.text) > 0)
                    {
                        int UnitBID = 0;
                        if (PlayerBattle[G].Custom)
                        {
                            UnitBID = UnitCustomize.CustomUnits[PlayerBattle[G].unit.value].LibraryId;
                        }
                        else
                        {
                            UnitBID = BattleLibrary.CategoryLibrary[PlayerBattle[G].category.value - 1].Units[
                           PlayerBattle[G].unit.value];
                        }
                        if (UnitID == UnitBID)
                        {
                            amountofname += 1;
                            if (G < i)
                            {
                                if (TeamColorID == -1)
                                {
                                    TeamColorID = 0;
                                }
                                TeamColorID += 1;
                            }
                        }
                    }
                    
                }
                // The first of several slots sharing a unit saw no earlier match, so it is given 0
                // here; amountofname counts the slot itself.
                if ( amountofname > 1 && TeamColorID == -1)
                {
                    TeamColorID = 0;
                }
                TheArmy.TeamColor = TeamColorID;
                Debug.Log("Unit chosen: " + UnitID);
                TheArmy.Team = PlayerBattle[i].team.value;
                TheArmy.Unit = UnitID;
                TheArmy.Amount = int.Parse(PlayerBattle[i].amount.text);
                // FrontRat is read straight from the rank field, the same value UpdateScale uses
                // to stretch the marker.
                TheArmy.FrontRat = float.Parse(PlayerBattle[i].rank.text);
                TheArmy.ArmyName = PlayerBattle[i].unit.options[PlayerBattle[i].unit.value].text;
                if (PlayerBattle[i].Custom)
                {
                    TheArmy.Custom = true;
                    TheArmy.CustomUnit = UnitCustomize.CustomUnits[PlayerBattle[i].unit.value];
                }
                // Only order option 1 sets HoldPosition; other options leave the Army's default.
                if (PlayerBattle[i].Orders.value == 1)
                {
                    TheArmy.HoldPosition = true;
                }
                DragArmy ArmyDrag = (DragArmy)PlayerBattle[i].Army.GetComponent("DragArmy");
                // MapCord, scaled by MapWidth, is an offset from CenterPos, and its y component
                // goes to world z. For example, with CenterPos (0,0,0), MapWidth 200 and MapCord
                // (0.25, -0.1), the army is placed at (50, 0, -20).
                Vector3 pos = MapDat.CenterPos;
                pos.x += ArmyDrag.MapCord.x * MapDat.MapWidth;
                pos.z += ArmyDrag.MapCord.y * MapDat.MapWidth;
                TheArmy.Position = pos;
                TheArmy.Rotation = new Vector3(0, 0, 0);
                TheArmy.Rotation.y = ArmyDrag.Facing;

                bl.Add(TheArmy);
            }
        }
        // With no qualifying slot the method only logs, and the menu and scene stay as they are.
        if (bl.Count <= 0)
        {
            Debug.Log("No Units");
        }
        else
        {
            Debug.Log("Starting battle.. ");
            FindBattle = true;
            // GenerateMaps adds MapSel options in MapsDat order, so the dropdown index picks the
            // matching scene.
            SceneManager.LoadScene(MapsDat[MapSel.value].SceneName);
        }


    }
    /// <summary>
    /// Runs in the newly loaded scene because DontDestroyOnLoad kept this object alive. It acts
    /// only when FindBattle was set by StartBattle.
    /// </summary>
    void OnLevelWasLoaded(int lv)
    {
        Debug.Log("Weather is " + WeatherGenerator.StaticWeather);
        if (FindBattle)
        {
            // Starts the new battle with an empty static character list.
            CharacterRenderer.AllCharacters = new List<CharacterRenderer.CharacterClass> { };
            Debug.Log("Level Loaded, finding battle");
            GameObject BattleSys = Instantiate(BattleLibrary.gameObject, new Vector3(0, 0, 0), transform.rotation) as GameObject;

            
            BattleMaker = (TheBattleMaker)BattleSys.GetComponent("TheBattleMaker");
            Debug.Log(BattleMaker.transform.name + " instantiated");

            // Armies and UnitLibrary are assigned after activation. Code on the clone that runs on
            // enable does not see them yet, while its Start and later methods do.
            BattleSys.SetActive(true);
            BattleMaker.Armies = bl;
            BattleMaker.UnitLibrary = BattleLibrary.UnitLibrary;
            // Destroying the menu here keeps the persistent object from carrying into later
            // scenes.
            Destroy(gameObject);


        }
    }
    /// <summary>
    /// Rebuilds the unit dropdown of each slot whose category changed since LastCat, and resets
    /// that slot's default amount. Slots with an unchanged category are left untouched, so restored
    /// or edited values survive repeated calls.
    /// </summary>
    public void UpdateUnitSubs()
    {
        for (int i = 0; i < PlayerBattle.Length; i++)
        {
	        if (PlayerBattle[i].LastCat != PlayerBattle[i].category.value)
	        {
	            PlayerBattle[i].Custom = false;
	            PlayerBattle[i].LastCat = PlayerBattle[i].category.value;
                PlayerBattle[i].unit.value = 0;
	            PlayerBattle[i].unit.options.Clear();
	            PlayerBattle[i].unit.options = new List<Dropdown.OptionData>();
	            Dropdown.OptionData Generic = new Dropdown.OptionData();

	            // Choosing None puts the slot back to its starting team and marker position, hides
	            // the marker, and sets rank to 1.5 and amount to 0, so StartBattle skips the slot.
	            if (PlayerBattle[i].category.value == 0)
	            {
	                Generic.text = "None";
	                PlayerBattle[i].Army.rectTransform.localPosition = PlayerBattle[i].StartingPos;
	                PlayerBattle[i].team.value = PlayerBattle[i].StartingTeam;
                    PlayerBattle[i].rank.text = "" + 1.5f;
                    PlayerBattle[i].unit.options.Add(Generic);
                    PlayerBattle[i].Army.gameObject.SetActive(false);
                    PlayerBattle[i].amount.text = "" + 0;
                }
	            else
	            {
	                PlayerBattle[i].Army.gameObject.SetActive(true);
	            }
                PlayerBattle[i].unit.value = 1;

                PlayerBattle[i].Custom = false;
                if (PlayerBattle[i].category.options[PlayerBattle[i].category.value].text == "Custom")
                {
                    PlayerBattle[i].Custom = true;
                }
                // && binds tighter than ||, so this reads (a library category in range) or Custom.
                // The Custom option sits after all library categories, so its value minus one
                // equals CategoryLibrary.Count, and only the Custom flag lets it through.
                if (PlayerBattle[i].category.value > 0 && PlayerBattle[i].category.value - 1 < BattleLibrary.CategoryLibrary.Count || PlayerBattle[i].Custom)
	            {
	                if (PlayerBattle[i].Custom)
                    {
                        // Custom units start at 250; library categories use their own
                        // StartingAmount.
                        PlayerBattle[i].amount.text = "" +250;
                    }
	                else
                    {
                        PlayerBattle[i].amount.text = "" + BattleLibrary.CategoryLibrary[PlayerBattle[i].category.value - 1].StartingAmount;
                    }
	                int UnitLibrarySize = 0;
	                if (PlayerBattle[i].Custom)
                    {
                        UnitLibrarySize = UnitCustomize.CustomUnits.Count;
                    }
	                else
                    {
                        UnitLibrarySize = BattleLibrary.CategoryLibrary[PlayerBattle[i].category.value - 1].Units.Count;
                    }

	                for (int n = 0; n < UnitLibrarySize; n++)
	                {
	                    Dropdown.OptionData Custom = new Dropdown.OptionData();
	                    string UName = string.Empty;


	                    if (PlayerBattle[i].Custom)
	                    {
	                        UName = UnitCustomize.CustomUnits[n].Name;
	                    }
	                    else
	                    {
	                        // A category's Units list holds unit library indices, which are looked
	                        // up here for the display name.
	                        UName = BattleLibrary.UnitLibrary[BattleLibrary.CategoryLibrary[PlayerBattle[i].category.value - 1].Units[n]].UnitName;
	                    }
	                    PlayerBattle[i].unit.captionText.text = UName;
	                    Custom.text = UName;
	                    PlayerBattle[i].unit.options.Add(Custom);
	                    PlayerBattle[i].unit.value = n;
	                }
	            }
	            // The loop leaves the value on the last option; resetting it to 0 selects the
	            // first unit.
	            PlayerBattle[i].unit.value = 0;
        }

        }
    }
    /// <summary>
    /// Resizes each active slot's marker to match its formation. The side length in soldiers is the
    /// whole part of the square root of the amount, at least 1, plus one. Each side is multiplied
    /// by the unit prefab's file or rank spacing and converted to map-image scale with MapRatio,
    /// which is 0.5 / MapWidth. The marker never shrinks below ArmyDrag.scale.
    /// </summary>
    public void UpdateScale()
    {
        for (int i = 0; i < PlayerBattle.Length; i++)
        {
            if (PlayerBattle[i].category.value > 0)
            {
                DragArmy ArmyDrag = (DragArmy)PlayerBattle[i].Army.GetComponent("DragArmy");
                float MapRatio = 1f / MapDat.MapWidth / 2;

                // A slot whose amount or rank is blank or being typed keeps its marker as it is.
                if (!int.TryParse(PlayerBattle[i].amount.text, out int UAmount)) continue;
                float UCount = UAmount;
                // For example, an amount of 100 gives sqrt 10, so UCount is 11; an amount of 0
                // gives max(1, 0) = 1, so UCount is 2.
                UCount = (int)Mathf.Max(1, Mathf.Sqrt(UCount)) + 1;

                int catID = PlayerBattle[i].category.value;
                int UID = PlayerBattle[i].unit.value;
                CompanyAI sim = new CompanyAI();
                if (PlayerBattle[i].Custom)
                {
                    sim = (CompanyAI)BattleLibrary.UnitLibrary[UnitCustomize.CustomUnits[UID].LibraryId].ArmyPrefab.GetComponent("CompanyAI");
                }
                else
                {
                    sim = (CompanyAI)BattleLibrary.UnitLibrary[BattleLibrary.CategoryLibrary[catID - 1].Units[UID]].ArmyPrefab.GetComponent("CompanyAI");
                }

                float xMov = UCount * sim.Spacing;
                float yMov = UCount * sim.SpacingRanks;

                // For example, with MapWidth 100 (MapRatio 0.005), UCount 11 and Spacing 1, xScale
                // = 0.005 * 11 + 0.01 = 0.065.
                float xScale = MapRatio * xMov + MapRatio * 2;
                float yScale = MapRatio * yMov + MapRatio * 2;

                if (!float.TryParse(PlayerBattle[i].rank.text, out float rats)) continue;

                // Rank trades width for depth: x is divided by it and y multiplied by it. Rank 2
                // halves one axis and doubles the other.
                PlayerBattle[i].Army.transform.localScale = new Vector3(Mathf.Max(ArmyDrag.scale, yScale) / rats, Mathf.Max(ArmyDrag.scale, xScale) * rats, 1f);



                

            }
        }
    }
    /// <summary>
    /// Restores weather, time, map and every slot from PlayerPrefs. Slot keys are numbered from 1,
    /// so slot 0 uses "cat1", "unit1" and so on. Defaults keep the current widget values where a
    /// key is missing.
    /// </summary>
    public void LoadLast()
    {
        Debug.Log(PlayerPrefs.HasKey("cat0"));
        Weather.value = PlayerPrefs.GetInt("Weather", 0);
        Time.value = PlayerPrefs.GetInt("Time", 6);
        // The Custom option must be appended before saved categories are checked against the
        // option count; without it, a saved Custom choice would be rejected.
        AddCustomSection();
        RefreshCustomUnits();
        for (int i = 0; i < PlayerBattle.Length; i++)
        {
            string StrI = "" + (i +1 );
            
            string cat = "cat" + StrI;
            string unit = "unit" + StrI;
            string team = "team" + StrI;
            string order = "order" + StrI;
            string amount = "amount" + StrI;
            string x = "x" + StrI;
            string y = "y" + StrI;
            string zrot = "zrot" + StrI;
            string rank1 = "rank" + StrI;
            string map = "map" + StrI;
            // A saved category at or beyond the option count, such as Custom when no custom units
            // exist, is ignored, and the slot keeps its current category.
            if ( PlayerPrefs.GetInt(cat, 0) < PlayerBattle[i].category.options.Count)
                     PlayerBattle[i].category.value = PlayerPrefs.GetInt(cat, 0);
            if (PlayerBattle[i].category.value != 0)
            {
                // Matching LastCat to the restored category makes UpdateUnitSubs treat the slot as
                // unchanged, so it does not wipe the unit, amount and rank restored below.
                PlayerBattle[i].LastCat = PlayerPrefs.GetInt(cat, 0);

                PlayerBattle[i].unit.value = PlayerPrefs.GetInt(unit, 0);
                
                
                    PlayerBattle[i].team.value = PlayerPrefs.GetInt(team, PlayerBattle[i].team.value);
               
                PlayerBattle[i].Orders.value = PlayerPrefs.GetInt(order, 0);
                PlayerBattle[i].amount.text = "" + PlayerPrefs.GetInt(amount, 0);
                PlayerBattle[i].rank.text = "" + PlayerPrefs.GetFloat(rank1, 1.5f);
                // The map is stored under every slot's key. Each slot with a category sets MapSel
                // again, so the last such slot decides.
                MapSel.value = PlayerPrefs.GetInt(map, 0);
                Vector3 newPos = new Vector3(PlayerPrefs.GetFloat(x, PlayerBattle[i].Army.rectTransform.localPosition.x),
                    PlayerPrefs.GetFloat(y, PlayerBattle[i].Army.rectTransform.localPosition.y), PlayerBattle[i].Army.rectTransform.localPosition.z);

                PlayerBattle[i].Army.rectTransform.localPosition = newPos;

                newPos = new Vector3(PlayerBattle[i].Army.rectTransform.localEulerAngles.x, PlayerBattle[i].Army.rectTransform.localEulerAngles.y, PlayerPrefs.GetFloat(zrot, PlayerBattle[i].Army.rectTransform.localEulerAngles.z));

                PlayerBattle[i].Army.rectTransform.localEulerAngles = newPos;

                }
            
        }
        Debug.Log("Settings loaded" + PlayerBattle[0].category.value);
    }
    /// <summary>
    /// Writes the same keys LoadLast reads, for every slot including empty ones. Parse is used here
    /// instead of TryParse, so the amount and rank fields must hold valid numbers.
    /// </summary>
    public void SaveLast()
    {
        PlayerPrefs.SetInt("Weather", Weather.value);
        PlayerPrefs.SetInt("Time", Time.value);
        for (int i = 0; i < PlayerBattle.Length; i++)
        {
            string StrI = "" + (i + 1);
            
            string cat = "cat" + StrI;
            string unit = "unit" + StrI;
            string team = "team" + StrI;
            string order = "order" + StrI;
            string amount = "amount" + StrI;
            string x = "x" + StrI;
            string y = "y" + StrI;
            string zrot = "zrot" + StrI;
            string rank1 = "rank" + StrI;
            string map = "map" + StrI;
            PlayerPrefs.SetInt(cat, PlayerBattle[i].category.value);
            PlayerPrefs.SetInt(unit, PlayerBattle[i].unit.value);
            PlayerPrefs.SetInt(team, PlayerBattle[i].team.value);
            PlayerPrefs.SetInt(order, PlayerBattle[i].Orders.value);
            PlayerPrefs.SetInt(amount, int.Parse(PlayerBattle[i].amount.text));
            PlayerPrefs.SetFloat(x, PlayerBattle[i].Army.rectTransform.localPosition.x);
            PlayerPrefs.SetFloat(y, PlayerBattle[i].Army.rectTransform.localPosition.y);
            PlayerPrefs.SetFloat(zrot, PlayerBattle[i].Army.rectTransform.localEulerAngles.z);
            PlayerPrefs.SetFloat(rank1, float.Parse(PlayerBattle[i].rank.text));
            PlayerPrefs.SetInt(map, MapSel.value);
        }
        Debug.Log("Settings saved " +PlayerBattle[0].category.value);
    }
    /// <summary>
    /// Rebuilds each slot's category dropdown as None followed by every library category name, so
    /// option m + 1 is CategoryLibrary[m]. Any Custom option is dropped by the Clear and must be
    /// added again by AddCustomSection.
    /// </summary>
    public void UpdateMenuLibrary()
    {
        for (int i = 0; i < PlayerBattle.Length; i++)
        {
            PlayerBattle[i].category.options.Clear();
            PlayerBattle[i].category.options.Add(new Dropdown.OptionData());
            PlayerBattle[i].category.options[0].text = "None";
            for (int m = 0; m < BattleLibrary.CategoryLibrary.Count; m++)
            {
                // This per-slot setup sits inside the category loop, so it runs once per category
                // and only when the library has at least one. It records the starting team and
                // position, forces a rebuild through LastCat = -1, and tints the slot's widgets
                // with its opaque UnitColor.
                PlayerBattle[i].StartingTeam = PlayerBattle[i].team.value;
                PlayerBattle[i].StartingPos = PlayerBattle[i].Army.rectTransform.localPosition;
                PlayerBattle[i].LastCat = -1;
                PlayerBattle[i].UnitColor.a = 1;
                PlayerBattle[i].team.image.color = PlayerBattle[i].UnitColor;
                PlayerBattle[i].unit.image.color = PlayerBattle[i].UnitColor;
                PlayerBattle[i].category.image.color = PlayerBattle[i].UnitColor;
                PlayerBattle[i].Army.color = PlayerBattle[i].UnitColor;
                PlayerBattle[i].ArmyArrow.color = PlayerBattle[i].UnitColor;
                // Adds an option only while there are fewer than one per category plus None, so
                // option m + 1 exists before it is named.
                if (PlayerBattle[i].category.options.Count - 1 < BattleLibrary.CategoryLibrary.Count)
                {
                    PlayerBattle[i].category.options.Add(new Dropdown.OptionData());
                }
                PlayerBattle[i].category.options[m + 1].text = BattleLibrary.CategoryLibrary[m].CategoryName;
            }
        }

    }
    /// <summary>
    /// Keeps a single "Custom" category option present exactly while custom units exist. The add
    /// path searches every option, but the removal path only checks the last one, so Custom is
    /// expected to stay the final option.
    /// </summary>
    public void AddCustomSection()
    {
        if (UnitCustomize.CustomUnits.Count > 0)
        {
            for (int i = 0; i < PlayerBattle.Length; i++)
            {
                bool Found = false;

                for (int m = 0; m < PlayerBattle[i].category.options.Count; m++)
                {
                    if (PlayerBattle[i].category.options[m].text == "Custom")
                    {
                        Found = true;
                    }
                }
                if (!Found)
                {
                    PlayerBattle[i].category.options.Add(new Dropdown.OptionData());
                    PlayerBattle[i].category.options[PlayerBattle[i].category.options.Count - 1].text = "Custom";
                }
            }
        }
        else
        {
            Debug.Log("no custom detected");
            for (int i = 0; i < PlayerBattle.Length; i++)
            {
                if (PlayerBattle[i].category.options[PlayerBattle[i].category.options.Count - 1].text == "Custom")
                {
                    // A slot that had Custom selected is reset to None before the option
                    // disappears, so its value never points past the list.
                    if (PlayerBattle[i].category.value == PlayerBattle[i].category.options.Count - 1)
                    {
                        PlayerBattle[i].unit.value = 0;
                        PlayerBattle[i].category.value = 0;
                        PlayerBattle[i].Custom = false;
                        
                    }

                    PlayerBattle[i].category.options.RemoveAt(PlayerBattle[i].category.options.Count - 1);
                }
            }
        }

    }
    /// <summary>
    /// Refills the unit dropdown of slots showing the Custom category with the current custom unit
    /// names, so unit index m matches CustomUnits[m]. Nothing changes when no custom units exist.
    /// </summary>
    public void RefreshCustomUnits()
    {
        if (UnitCustomize.CustomUnits.Count > 0)
        {
            for (int i = 0; i < PlayerBattle.Length; i++)
            {
                if (PlayerBattle[i].category.options[PlayerBattle[i].category.value].text == "Custom")
                {
                    PlayerBattle[i].unit.options.Clear();
                    for (int m = 0; m < UnitCustomize.CustomUnits.Count; m++)
                    {
                        PlayerBattle[i].unit.options.Add(new Dropdown.OptionData());
                        PlayerBattle[i].unit.options[m].text = UnitCustomize.CustomUnits[m].Name;
                    }
                    // A unit deleted since the slot chose one may leave its index past the list.
                    PlayerBattle[i].unit.value = Mathf.Min(PlayerBattle[i].unit.value, UnitCustomize.CustomUnits.Count - 1);
                }
            }
        }
    }
    /// <summary>
    /// Objects switched on by StartBattle once a slot qualifies as an army.
    /// </summary>
    public GameObject[] LoadMenus;

    /// <summary>
    /// Points MapDat, which StartBattle and UpdateScale use for positions and scale, and the
    /// preview image at the selected map.
    /// </summary>
    public void ChangeMap()
    {
        MapDat = MapsDat[MapSel.value];
        MapImage.sprite = MapsDat[MapSel.value].MapSprite;
    }
    /// <summary>
    /// Fills MapSel with one option per MapsDat entry in the same order. RefreshShownValue updates
    /// the caption to the new options.
    /// </summary>
    void GenerateMaps()
    {
        MapSel.options = new List<Dropdown.OptionData>();
        for (int i = 0; i < MapsDat.Length; i++)
        {
            MapSel.options.Add(new Dropdown.OptionData());
            MapSel.options[MapSel.options.Count - 1].text = MapsDat[i].MapName;
        }
        MapSel.RefreshShownValue();
    }
}
