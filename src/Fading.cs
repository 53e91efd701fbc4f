/*
 * Draws a full-screen black overlay with alpha CurFade. After StartWait seconds, FadeOut raises
 * CurFade and FadeIn lowers it, each at 1/fadespeed per second. With LoopFades the two alternate,
 * and other scripts start a fade by setting a flag.
 */
using UnityEngine;

public class Fading : MonoBehaviour {

	public string LevelToLoad;

	public float StartWait = 1f;
	private float starttime;

	public bool FadeOut;
	public bool FadeIn;
	public float CurFade;
	public Texture2D FadeTXT;
	public float fadespeed = 1f;
	public bool LoopFades;
	public bool NoFade;
	

	void Start () {
		FadeTXT = new Texture2D(1,1);
		FadeTXT.SetPixel(0,0,Color.black);
		FadeTXT.Apply();
	}
	
	// Update is called once per frame
	void Update () {

		if(FadeIn){
			// A fade-in from zero first jumps to full black so there is something to fade from.
			if(CurFade == 0){
				CurFade = 1f;
			}
		}

		// No fade moves until the start timer passes StartWait; after that the timer stops
		// counting.
		if(starttime >= StartWait){



			if (FadeOut){
				CurFade += Time.deltaTime/fadespeed;

				if(CurFade >=1){
					CurFade = 1;
					FadeOut = false;

					if(LoopFades){
						FadeIn = true;
					}

				}

			}

			if (FadeIn){

				
				CurFade -= Time.deltaTime/fadespeed;
				
				if(CurFade <=0){
					CurFade = 0;
					FadeIn = false;

					if(LoopFades){
						FadeOut = true;
					}
				}
			}



		}else{
			starttime += Time.deltaTime;
		}

		
	}

	void OnGUI(){
		GUI.color = new Color(1,1,1,CurFade);
		if(NoFade){
			GUI.color = new Color(1,1,1,0);
		}
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), FadeTXT);
		GUI.color = new Color(1,1,1,1);
	}
}
