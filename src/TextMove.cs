/*
 * Raises this object toward MaxHeight, slowing as it nears, while the camera turns to look just
 * above it. It plays sounds after six seconds and on passing SplashHeight, and shows Theme above
 * ThemeHeight. Once it nearly stops, audio fades, Fading fades out, and MapToLoad loads after
 * DelayAfterStop.
 */
using UnityEngine;

public class TextMove : MonoBehaviour {

	public float MoveSpeed = 5f;
	public float MaxHeight;
	public float DelayAfterStop = 4f;
	public string MapToLoad = "MainMenu";

	public float SplashHeight;
	public float ThemeHeight;

	private float dtimer;
	public GameObject Theme;
	public AudioClip DeepSound;
	public AudioClip SurfaceSound;
	public AudioSource source;
	public AudioSource source2;

	private float timer;
	private bool playdeep;
	private bool playsurface;

	public Transform Cam;

	public Fading fade;
	private bool faded;
	void Start () {
		playdeep = true;
		playsurface = true;
	}
	
	// Update is called once per frame
	void Update () {
		timer +=Time.deltaTime;
		if(timer > 6 && playdeep){
			playdeep = false;
			source.clip = DeepSound;
			source.Play();
		}

		if(Cam){
			Vector3 camtarg = transform.position;
			camtarg.y += 8;
			camtarg.z -= 0.5f;
			Cam.rotation = Quaternion.Lerp(Cam.rotation,Quaternion.LookRotation(camtarg-Cam.position),2f*Time.deltaTime);
		}
		// At 3 below MaxHeight this gives min(2,3)*0.5 = 1; at 0.1 below it gives 0.05, which is
		// under 0.1 and starts the stop timer.
		float MaxMove = Mathf.Min(2,MaxHeight - transform.position.y)* 0.5f;
		if(transform.position.y > ThemeHeight){
			Theme.SetActive(true);
		}
		if(MaxMove < 0.1f){
			dtimer += Time.deltaTime;
			source.volume -= Time.deltaTime;
			if(source2){
				source2.volume -= Time.deltaTime;
			}
			// Starting fadespeed seconds early lets the fade end as the level loads.
			if(fade && !faded &&dtimer > DelayAfterStop - fade.fadespeed){
				fade.FadeOut = true;
				faded = true;
			}
			if( dtimer> DelayAfterStop){
				Application.LoadLevel(MapToLoad);
			}
		}
		if(transform.position.y > SplashHeight && playsurface){
			source.clip = SurfaceSound;
			source.Play();
			source.pitch = 0.8f;
			playsurface = false;
		}
		float Speed = MoveSpeed * MaxMove;
		transform.position += transform.up * Speed * Time.deltaTime;
	}
}
