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

        // Values are stored as index + 1. The current dropdown value is used as the default when a
        // key is missing, and the loaded value is turned back into an index by subtracting 1.
        int i = PlayerPrefs.GetInt("TQ", TerrainQ.value + 1);
        int i2 = PlayerPrefs.GetInt("Post", Post.value + 1);
        int i3 = PlayerPrefs.GetInt("Shad", Shad.value + 1);
        int i4 = PlayerPrefs.GetInt("CD", CharacterDetail.value + 1);
        int i5 = PlayerPrefs.GetInt("CA", CharacterAnimation.value + 1);

        TerrainQ.value = i -1;
        Post.value = i2 - 1;
        Shad.value = i3 - 1;
        CharacterDetail.value = i4 -1;
        CharacterAnimation.value = i5 -1;

        // Saving right away writes the defaults on the first run, so every key exists from then
        // on.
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
        // Overall's index is copied to each dropdown, so all of them must list matching quality
        // levels.
        TerrainQ.value = Overall.value;
        Post.value = Overall.value;
        CharacterDetail.value = Overall.value;
        CharacterAnimation.value = Overall.value;
        Shad.value = Overall.value;

    }


}
