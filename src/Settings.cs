/*
 * Keeps graphics-quality dropdowns in PlayerPrefs. Start loads stored values into the dropdowns
 * and writes them straight back. SaveSettings stores the current selections, and ChangeOverall
 * copies the Overall choice to the five detail dropdowns. Stored values are the dropdown index
 * plus one.
 */
using UnityEngine;
using UnityEngine.UI;

public class Settings : MonoBehaviour {
    public Dropdown Overall;
    public Dropdown TerrainQ;
    public Dropdown Post;
    public Dropdown Shad;
    public Dropdown CharacterDetail;
    public Dropdown CharacterAnimation;
	// Use this for initialization
	void Start () {

        // A missing key defaults to the current index plus one, so after the -1 below that
        // dropdown stays as it is.
        int savedTQ = PlayerPrefs.GetInt("TQ", TerrainQ.value + 1);
        int savedPost = PlayerPrefs.GetInt("Post", Post.value + 1);
        int savedShad = PlayerPrefs.GetInt("Shad", Shad.value + 1);
        int savedCD = PlayerPrefs.GetInt("CD", CharacterDetail.value + 1);
        int savedCA = PlayerPrefs.GetInt("CA", CharacterAnimation.value + 1);

        TerrainQ.value = savedTQ -1;
        Post.value = savedPost - 1;
        Shad.value = savedShad - 1;
        CharacterDetail.value = savedCD -1;
        CharacterAnimation.value = savedCA -1;

        // Saving at once creates any keys that were missing.
        SaveSettings();
	}

    public void SaveSettings()
    {
        PlayerPrefs.SetInt("TQ", TerrainQ.value + 1);
        PlayerPrefs.SetInt("Post", Post.value + 1);
        PlayerPrefs.SetInt("Shad", Shad.value + 1);
        PlayerPrefs.SetInt("CD", CharacterDetail.value + 1);
        PlayerPrefs.SetInt("CA", CharacterAnimation.value + 1);


        
    }

    public void ChangeOverall()
    {
        // Overall's index is copied as-is, so every dropdown must list its options in the same
        // order.
        TerrainQ.value = Overall.value;
        Post.value = Overall.value;
        CharacterDetail.value = Overall.value;
        CharacterAnimation.value = Overall.value;
        Shad.value = Overall.value;

    }


}
