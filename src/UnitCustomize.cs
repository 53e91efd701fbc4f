/*
 * Edits custom unit definitions through input fields and two dropdowns, keeps them in one static
 * list shared by every instance, and stores them in PlayerPrefs as seven parallel comma-separated
 * strings. Awake loads the list before Start fills the character dropdown. Saving and deleting
 * rebuild the custom dropdown, refresh the battle menu's custom section and write the whole list
 * back. Custom dropdown entry 0 is "None", so entry n stands for CustomUnits[n - 1], and every
 * method that reads that dropdown relies on this offset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UnitCustomize : MonoBehaviour {

    [System.Serializable]
    public class CharacterView
    {
        public GameObject Model;
        public int LibraryId;
    }

    [System.Serializable]
    public class CustomUnit
    {
        public int LibraryId;
        public int ViewerId;
        public string Name;
        public int Hp;
        public int Damage;
        public float AttackMult;
        public float MoveMult;
    }


    public List<CharacterView> CharactersView;
    /// <summary>
    /// Replaced with a fresh list on every load; all instances read and write this same list.
    /// </summary>
    public static List<CustomUnit> CustomUnits;
    public static bool ListMade;

    public TheBattleMaker bm;
    public BattleMenu BattleMen;

    public Dropdown CharacterViewList;
    public Dropdown CustomViewList;

    public InputField Health;
    public InputField Damage;
    public InputField AttackSpeed;
    public InputField Move;
    public InputField Name;

    public GameObject current;
    /// <summary>
    /// Index into CharactersView and also the character dropdown's first selection, so
    /// CharactersView needs more entries than this value.
    /// </summary>
    public int DefaultCharacter = 4;

    bool Editing;
    bool UpdateList;

	void Awake ()
    {
        LoadFromHd();
        // A non-empty saved list sets a flag, and the battle menu is refreshed on the first Update
        // rather than here.
        if (CustomUnits.Count > 0)
        {
            UpdateList = true;
        }
	}

    void Start()
    {
        current = CharactersView[DefaultCharacter].Model;

        Debug.Log(CharactersView[DefaultCharacter].Model);

        // Option i is named from the library entry that CharactersView[i] points to, so a dropdown
        // index equals a CharactersView index; UpdateCharacterView and SaveCharacter depend on
        // that.
        for (int i = 0; i < CharactersView.Count; i++)
        {
            CharacterViewList.options.Add(new Dropdown.OptionData());
            CharacterViewList.options[i].text = bm.UnitLibrary[CharactersView[i].LibraryId].UnitName;
        }

        CharacterViewList.value = DefaultCharacter;      



        UpdateCustomDrop();
    }


    void Update()
    {
        // Caps the move multiplier at 10; a blank or non-numeric field (mid-edit) is left as typed.
        if (float.TryParse(Move.text, out float MoveMult) && MoveMult>10)
        {
            Move.text = "" + 10;
        }
        // Runs once after a load that found units; the flag is then cleared.
        if (UpdateList)
        {
            BattleMen.AddCustomSection();
            BattleMen.RefreshCustomUnits();
            UpdateList = false;
        }
    }

 

    public void UpdateCharacterView()
    {
        // Hides the model shown so far before showing the selected one, so only one preview model
        // is active.
        current.SetActive(false);
        CharactersView[CharacterViewList.value].Model.SetActive(true);
        current = CharactersView[CharacterViewList.value].Model;

        // Health and Damage are reset from the CompanyAI on the library entry's ArmyPrefab; the
        // attack and move fields keep whatever they held.
        CompanyAI ai = (CompanyAI)bm.UnitLibrary[CharactersView[CharacterViewList.value].LibraryId].ArmyPrefab.GetComponent("CompanyAI");

        Health.text = "" + ai.UnitHealth;
        Damage.text = "" + ai.UnitDamage;
    }

    public void SaveCharacter()
    {
        // An empty name stores nothing, but the menu refresh, dropdown rebuild and save below
        // still run.
        if (Name.text!=string.Empty)
        {
            Editing = true;
            CustomUnit cu = new CustomUnit();
            int index = -1;
            // The name is the key and the loop does not stop early, so if several units share the
            // name the last match is replaced.
            for (int i = 0; i < CustomUnits.Count;i++ )
            {
                if (CustomUnits[i].Name == Name.text)
                {
                    index = i;
                }
            }
            
          
            // int.Parse and float.Parse throw on a blank or non-numeric field, which ends the
            // method before the list is changed or saved.
            cu.LibraryId = CharactersView[CharacterViewList.value].LibraryId;
            cu.ViewerId = CharacterViewList.value;
            cu.Name = Name.text;
            cu.Hp = int.Parse(Health.text);
            cu.Damage = int.Parse(Damage.text);
            cu.AttackMult = float.Parse(AttackSpeed.text);
            cu.MoveMult = float.Parse(Move.text);
            // Replacing keeps the unit's list position, so its dropdown entry stays at the same
            // index; a new name goes to the end.
            if (index != -1)
            {
                CustomUnits[index] = cu;               
            }
            else
            {
                CustomUnits.Add(cu);
            }
            
           
        }

        BattleMen.AddCustomSection();
        BattleMen.RefreshCustomUnits();

        UpdateCustomDrop();

        SaveToHd();
    }


    /// <summary>
    /// Rebuilds the options from the list: with units A and B the options become None, A, B, at
    /// indices 0, 1, 2.
    /// </summary>
    public void UpdateCustomDrop()
    {
        CustomViewList.ClearOptions();
        CustomViewList.options.Add(new Dropdown.OptionData());
        CustomViewList.options[0].text = "None";
        for (int i = 0; i < CustomUnits.Count; i++)
        {
            CustomViewList.options.Add(new Dropdown.OptionData());
            CustomViewList.options[i+1].text = CustomUnits[i].Name;
        }

        // The options were swapped without changing value, so the caption is redrawn to match the
        // new text at that index.
        CustomViewList.RefreshShownValue();
    }

    /// <summary>
    /// Expects a real unit to be selected; with "None" (value 0) every index below becomes -1 and
    /// throws.
    /// </summary>
    public void LoadUnit()
    {
        Editing = true;
        // The unit's view is selected first; the stats written after it are then taken from the
        // saved unit.
        CharacterViewList.value = CustomUnits[CustomViewList.value - 1].ViewerId;
        Name.text = CustomUnits[CustomViewList.value - 1].Name;

        Damage.text = "" + CustomUnits[CustomViewList.value - 1].Damage;
        Health.text = "" + CustomUnits[CustomViewList.value - 1].Hp;
        AttackSpeed.text = "" + CustomUnits[CustomViewList.value - 1].AttackMult;
        Move.text = "" + CustomUnits[CustomViewList.value - 1].MoveMult;
    }

    public void DeleteUnit()
    {
        // Value 0 is "None", so nothing is removed.
        if (CustomViewList.value > 0)
        {
            Debug.Log("Deleting unit: " + (CustomViewList.value-1));
            CustomUnits.RemoveAt(CustomViewList.value-1);
            // Selects the previous entry: deleting dropdown entry 2 removes CustomUnits[1] and
            // moves the selection to entry 1; deleting entry 1 lands on "None".
            CustomViewList.value--;
            UpdateCustomDrop();
            SaveToHd();

            // The previous unit's fields are loaded only when the selection is still a unit.
            if (CustomViewList.value != 0)
            {
                 LoadUnit();
            }
          

            // Both branches refresh the custom section and unit subs; UpdateMenuLibrary is called
            // only once the last unit is gone.
            if (CustomUnits.Count == 0)
            {
                BattleMen.AddCustomSection();
                BattleMen.RefreshCustomUnits();
                BattleMen.UpdateMenuLibrary();
                BattleMen.UpdateUnitSubs();

                Debug.Log("No custom units");
            }
            else
            {
                BattleMen.AddCustomSection();
                BattleMen.RefreshCustomUnits();
                BattleMen.UpdateUnitSubs();
            }
      
        }

    }

    /// <summary>
    /// Each key holds values with a trailing comma, so "A,B," splits into "A", "B" and an empty
    /// last part, which the Names check skips.
    /// </summary>
    public void LoadFromHd()
    {
        CustomUnits = new List<CustomUnit>();
        string stringnames = PlayerPrefs.GetString("ccnames");
        string stringhp = PlayerPrefs.GetString("cchp");
        string stringdm = PlayerPrefs.GetString("ccdm");
        string stringat = PlayerPrefs.GetString("ccat");
        string stringsp = PlayerPrefs.GetString("ccsp");
        string stringid = PlayerPrefs.GetString("id");
        string stringvid = PlayerPrefs.GetString("vid");

        // With no saved names the list stays empty and the dropdown is not rebuilt here.
        if (stringnames != string.Empty)
        {
            string[] Names = stringnames.Split(","[0]);
            string[] Hp = stringhp.Split(","[0]);
            string[] Dm = stringdm.Split(","[0]);
            string[] At = stringat.Split(","[0]);
            string[] Sp = stringsp.Split(","[0]);
            string[] Id = stringid.Split(","[0]);
            string[] Vid = stringvid.Split(","[0]);

            CustomUnits = new List<CustomUnit>();

            for (int i = 0; i < Names.Length; i++)
            {
                if (Names[i] != string.Empty)
                {
                    CustomUnit cu = new CustomUnit();
                    cu.Name = Names[i];
                    // A missing key splits into a single empty part, so the Length > 1 test keeps
                    // int.Parse off it and the field stays 0; any saved list has at least two
                    // parts because of the trailing comma.
                    if (Hp.Length > i && Hp.Length > 1 )
                    {
                        cu.Hp = int.Parse(Hp[i]);
                    }
                    if (Dm.Length > i && Dm.Length > 1)
                    {
                        cu.Damage = int.Parse(Dm[i]);
                    }
                    if (At.Length > i && At.Length > 1)
                    {
                        // Invariant culture matches SaveToHd, so a value such as 1.5 reads back
                        // the same in every locale.
                        cu.AttackMult = float.Parse(At[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (Sp.Length > i && Sp.Length > 1)
                    {
                        cu.MoveMult = float.Parse(Sp[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (Id.Length > i && Id.Length > 1)
                    {
                        cu.LibraryId = int.Parse(Id[i]);
                    }
                    if (Vid.Length > i && Vid.Length > 1)
                    {
                        cu.ViewerId = int.Parse(Vid[i]);
                    }
                    CustomUnits.Add(cu);
                }

            }
            Debug.Log("Custom units loaded: " + CustomUnits.Count);
            UpdateCustomDrop();
        }
    }

    /// <summary>
    /// Rewrites every key from the whole list; with an empty list all seven become empty strings,
    /// which LoadFromHd reads as no units.
    /// </summary>
    void SaveToHd()
    {     
            string stringnames = string.Empty;
            string stringhp = string.Empty;
            string stringdm = string.Empty;
            string stringat = string.Empty;
            string stringsp = string.Empty;
            string stringid = string.Empty;
            string stringvid = string.Empty;
            // Every key gets one value per unit in the same order, which keeps index i pointing at
            // the same unit in all seven strings.
            for (int i = 0; i < CustomUnits.Count; i++)
            {
                stringnames = stringnames + CustomUnits[i].Name + ",";
                stringhp = stringhp + CustomUnits[i].Hp + ",";
                stringdm = stringdm + CustomUnits[i].Damage + ",";
                stringat = stringat + CustomUnits[i].AttackMult.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                stringsp = stringsp + CustomUnits[i].MoveMult.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                stringid = stringid + CustomUnits[i].LibraryId + ",";
                stringvid = stringvid + CustomUnits[i].ViewerId + ",";
            }
            PlayerPrefs.SetString("ccnames", stringnames);
            PlayerPrefs.SetString("cchp", stringhp);
            PlayerPrefs.SetString("ccdm", stringdm);
            PlayerPrefs.SetString("ccat", stringat);
            PlayerPrefs.SetString("ccsp", stringsp);
            PlayerPrefs.SetString("id", stringid);
            PlayerPrefs.SetString("vid", stringvid);
    }
}
