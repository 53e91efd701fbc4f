/*
 * Drives the in-battle overlay. It waits until every character in CharacterRenderer.AllCharacters
 * reports complete, shows a prompt, and starts the battle when K is released. Escape toggles the
 * pause menu, and CompanyAI.ChuckError brings up an error panel and freezes time. Ready,
 * BattleStarted and Cinimatic are static so other scripts can read them, and Start and OnDestroy
 * reset them so a reloaded scene starts clean.
 */
using UnityEngine;
using UnityEngine.UI;
public class InGameMenu : MonoBehaviour {

	public GameObject Menu;
    public GameObject Slider;
	public GameObject ChuckErr;
    public GameObject LoadingUnits;
    public GameObject PressK;
    public MousetimeC ms;
    public MousetimeC ms2;
    public GameObject HelpMessage;

    public static bool Ready;
    public static bool BattleStarted;
    public static bool Cinimatic;
    public GameObject Cross;
    public Text CiniText;

    int vtimer;
    void Start () {
        Ready = false;
        BattleStarted = false;
	}
	
	// Update is called once per frame
	void Update () {
        vtimer++;

        // The completeness check only begins once more than 10 frames have passed.
        if (vtimer > 10)
        {

            if (!BattleStarted && CharacterRenderer.AllCharacters != null)
            {
                int icomplete = 0;

                for (int i = 0; i < CharacterRenderer.AllCharacters.Count; i++)
                {
                    if (CharacterRenderer.AllCharacters[i].IsComplete)
                    {
                        icomplete++;


                    }
                }

                // An empty list also passes, since 0 >= 0. Checking PressK keeps this block from
                // running again while the prompt is showing.
                if (icomplete >= CharacterRenderer.AllCharacters.Count && !PressK.activeInHierarchy)
                {
                    PressK.SetActive(true);
                    LoadingUnits.SetActive(false);
                    Ready = true;

                }
                if (PressK.activeInHierarchy && Input.GetKeyUp(KeyCode.K))
                {
                    BattleStarted = true;
                    PressK.SetActive(false);


                }

            }
        }
		if(!CompanyAI.ChuckError){

			if(Input.GetKeyUp(KeyCode.Escape) && !HelpMessage.activeInHierarchy){


                Menu.gameObject.SetActive(!Menu.gameObject.activeInHierarchy);
                // The cursor is locked exactly when the menu is hidden.
                Screen.lockCursor = !Menu.gameObject.activeInHierarchy;
				ms2.enabled = !Menu.gameObject.activeInHierarchy;
				// When ms is a child of ms2, only ms2 is toggled.
				if(ms.transform.parent == ms2.transform)
				{
				}
				else
				{
					ms.enabled = !Menu.gameObject.activeInHierarchy;
				}
				Slider.SetActive(!Slider.gameObject.activeInHierarchy);
			}
		}
		else
		{
			Menu.gameObject.SetActive(false);
			Screen.lockCursor = false;
			ms.enabled = false;
			Slider.SetActive(false);
			ChuckErr.SetActive(true);
			// This branch repeats every frame while ChuckError holds, keeping time at zero and the
			// error panel shown.
			Time.timeScale = 0;
		}
	}

    public void Cini()
    {
        Cinimatic = !Cinimatic;
        if (Cinimatic)
        {
            CiniText.text = "Cinematic Mode On";
        }
        else
        {
            CiniText.text = "Cinematic Mode Off";
        }
        // The crosshair is hidden while cinematic mode is on.
        Cross.SetActive(!Cinimatic);
    }


    void OnDestroy()
    {
        Ready = false;
        BattleStarted = false;
        Cinimatic = false;
    }
}
