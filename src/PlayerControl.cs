/*
 * Handles the player's camera, targeting and possession of a soldier, and publishes the result
 * through statics such as PlayerLook, PlayerInput, Posses and Dude. Each frame it raycasts from
 * the camera to find the look point and the selected soldier, and toggles possession on right
 * click. While possessing, it drives the soldier from input, keeps the camera behind it, and uses
 * number keys to give orders to the soldiers in AiToCommand. Start must run before Update, because
 * it creates AiToCommand.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class PlayerControl : MonoBehaviour
{
	public Transform Cam;
	public Transform UnitCam;
	public static bool Posses;
	public GameObject PossessMessage;
	private bool lastp;
	public MousetimeC mousecam;
	public ExtendedFlycam fly;
	public int Team = 2;
	public static Vector3 PlayerInput;
	public static CharacterRenderer.CharacterTransform Dude;
	public int MaxAi = 100;
	private float btimer;
	private bool blocking;
	public static bool PlayerAttack;
	public static Vector3 PlayerMove;
	public Transform HPUI;
	public Transform CrossHair;
	public Image bar;
	public Text Txt;
	public static bool PlayerRally;
	public float PlayerInfluence = 10;
	public static float playerinfluence;
	public static List<CharacterRenderer.CharacterTransform> AiToCommand;
	public Transform OrderOptions;
	public AudioClip CrowdResponse;
	public AudioSource CSound;
	private float ctimer;
	private bool playsound;
	public static bool PlayerOrdered;
	public LayerMask RayLay;
	public static Vector3 PlayerLook;
	public Text Rallied;
	public Text[] Orders;
	public Color Selected;
	public Color Normal;
	public MassProjectile.RayHit SelectedDude;
	private int prcount;
	private float nulltimer;
	public static bool HoldGround;
	private Vector3 zero = new Vector3(0,0,0);
    public static int maxai = 100;
    // Start is called before the first frame update
    void Start()
    {
		// Forcing alpha to 1 keeps the order texts opaque whatever alpha the inspector colors
		// have.
		Selected.a = 1;
		Normal.a = 1;
		for (int i = 0; i < Orders.Length; i++)
		{
			
			Orders[i].color = Normal;
		}
		AiToCommand = new List<CharacterRenderer.CharacterTransform>();
	}

    // Update is called once per frame
    void Update()
    {
		Rallied.text = "Soldiers Rallied: " + AiToCommand.Count;
		// The possess prompt shows only during battle, while not possessing, with a soldier under
		// the crosshair.
		if (InGameMenu.BattleStarted && !Posses)
		{
			
			if (SelectedDude != null)
			{
				if (SelectedDude.HitDude != null)
				{
					PossessMessage.SetActive(true);
				}
				else
				{
					PossessMessage.SetActive(false);
				}
			}
		}
		else
		{
			PossessMessage.SetActive(false);
		}
		if (PlayerRally)
		{
			// PlayerRally acts as a pulse: prcount counts the frames it stays true and clears it
			// once the count passes 4. Because prcount++ still runs on the clearing frame, the
			// next pulse starts counting from 1.
			if (prcount > 4)
			{
				prcount = 0;
				PlayerRally = false;
			}
			prcount++;
		}
		// Inspector values are copied into statics every frame, so they can be read without a
		// reference to this component.
		playerinfluence = PlayerInfluence;
		maxai = MaxAi;
		if(Input.GetKeyUp(KeyCode.Mouse1) && InGameMenu.BattleStarted)
		{

			
			// On a soldier, right click flips possession; with no soldier hit, it can only end
			// possession.
			if (SelectedDude != null || Posses)
			{
				if(SelectedDude.HitDude != null)
				{
					Posses = !Posses;
				
				}
				else if (Posses)
				{
					Posses = !Posses;
				}


			}
			
            
			
		}
		// Possession is forced off during cinematics, and the lastp check below handles the exit
		// in the same frame.
		if (InGameMenu.Cinimatic)
		{
			Posses = false;
			if (PossessMessage.activeInHierarchy)
			{
				PossessMessage.SetActive(false);
			}
		}
		// PlayerLook is the first RayLay hit within 9999 units, or else a point 400 units ahead. A
		// selected soldier overrides it below.
		RaycastHit PlayerHit = new RaycastHit();
		Physics.Raycast(Cam.position, Cam.forward, out PlayerHit, 9999, RayLay);
		if (PlayerHit.transform)
		{
			PlayerLook = PlayerHit.point;
		}
		else
		{
			
            PlayerLook = Cam.position + (Cam.forward * 400);
		}
        
		// The old selection's flag is cleared before the new cast, so PlayerSelected follows the
		// current selection.
		if (SelectedDude != null && SelectedDude.HitDude != null)
			SelectedDude.HitDude.Sold.PlayerSelected = false;
		Vector3 pos = Cam.position;
		pos -= (Cam.right * 0.1f);
		MassProjectile.RayHit tempdude = SelectedDude;
		if (!InGameMenu.Cinimatic)
		{
			if (Dude != null)
			{
				SelectedDude = MassProjectile.RayCast(pos, Cam.forward, 200, Dude, true);
			}
			else
			{
				SelectedDude = MassProjectile.RayCast(pos, Cam.forward, 200, null, false);
			}
		}
		// A miss keeps the previous selection until 0.25 s of consecutive misses have built up;
		// the timer then resets and the empty result goes through. At 60 fps that is about 15
		// frames of grace.
		if (SelectedDude.HitDude == null)
		{
			nulltimer += Time.deltaTime;
			if (nulltimer < 0.25f)
			{
				SelectedDude = tempdude;
			}
			else
			{
				nulltimer = 0;
			}
		}
		else
		{
			nulltimer = 0;
		}
		if (SelectedDude != null && SelectedDude.HitDude != null)
		{
			SelectedDude.HitDude.Sold.PlayerSelected = true;
			PlayerLook = SelectedDude.HitPoint;
		}
		// The crowd sound plays one second after an order sets playsound.
		if (playsound)
		{
			ctimer += Time.deltaTime;
			if (ctimer > 1)
			{
				CSound.clip = CrowdResponse;
				CSound.Play();
				ctimer = 0;
				playsound = false;
			}
		}
		// Possession changes are handled once, on the frame Posses first differs from lastp.
		if (lastp != Posses)
		{
			lastp = Posses;
			if (Posses)
			{
				int controldude = (int)(ThreadedMovement.Units.Count * UnityEngine.Random.value);
				if (SelectedDude.HitDude !=null)
				{
					Dude = SelectedDude.HitDude;
				}
				else
				{
					// This frame's aim missed: the click was on the soldier aimed at before it.
					Dude = tempdude.HitDude;
				}
				// On entry, the free cameras turn off and Cam is parented to UnitCam. It moves
				// back 1.3 × CharacterHeight and aims 0.8 × height above UnitCam; a height of 2
				// gives 2.6 back and 1.6 up.
				mousecam.enabled = false;
				fly.enabled = false;
				Cam.position = UnitCam.position;
				UnitCam.rotation = Cam.rotation;
				Cam.parent = UnitCam;
				HPUI.gameObject.SetActive(true);

				Vector3 dir = UnitCam.forward;
				Cam.position -= dir * Dude.Sold.MyMaster.CharacterHeight * 1.3f;
				Vector3 low = UnitCam.position;
				low += UnitCam.up * (Dude.Sold.MyMaster.CharacterHeight * 0.8f);
				Cam.rotation = UnitCam.rotation;
				Cam.LookAt(low);
			}
			else
			{
				// On exit, orders are cancelled and the soldier's input is cleared before Dude
				// becomes null, because these steps read Dude.
				CancelOrders();
				Dude.Sold.InputMove = false;
				Dude.Sold.InputDirection = new Vector3(0, 0, 0);
				Dude.IsPlayer = false;
				Cam.parent = null;
				mousecam.enabled = true;
				fly.enabled = true;
				
				HPUI.gameObject.SetActive(false);
				if (OrderOptions.gameObject.activeInHierarchy)
				{
					OrderOptions.gameObject.SetActive(false);
				}
				Dude = null;

			}

		}
		if (Posses)
		{
			if (Input.GetKeyUp(KeyCode.V))
			{
				// V toggles the menu and resets every text to Normal. Holding 1–6 highlights an
				// order, and releasing the key issues it and closes the menu, so Orders needs at
				// least six entries.
				OrderOptions.gameObject.SetActive(!OrderOptions.gameObject.activeInHierarchy);
				for (int i = 0; i < Orders.Length; i++)
				{

					Orders[i].color = Normal;
				}
			}
			if (OrderOptions.gameObject.activeInHierarchy)
			{
				if (Input.GetKey(KeyCode.Alpha1))
				{
					Orders[0].color = Selected;
				}
				if (Input.GetKey(KeyCode.Alpha2))
				{
					Orders[1].color = Selected;
				}
				if (Input.GetKey(KeyCode.Alpha3))
				{
					Orders[2].color = Selected;
				}
				if (Input.GetKey(KeyCode.Alpha4))
				{
					Orders[3].color = Selected;
				}
				if (Input.GetKey(KeyCode.Alpha5))
				{
					Orders[4].color = Selected;
				}
				if (Input.GetKey(KeyCode.Alpha6))
				{
					Orders[5].color = Selected;
				}
				if (Input.GetKeyUp(KeyCode.Alpha1))
				{
					
					OrderOptions.gameObject.SetActive(!OrderOptions.gameObject.activeInHierarchy);
					// Order 1 only raises the PlayerRally pulse.
					PlayerRally = true;
					playsound = PlayerOrdered = true;
				}
				if (Input.GetKeyUp(KeyCode.Alpha2))
				{
					
					OrderOptions.gameObject.SetActive(!OrderOptions.gameObject.activeInHierarchy);
					HoldGround = false;
					// Order 2 assigns a target only when the selected soldier's team differs from
					// Dude's.
					if (SelectedDude != null && SelectedDude.HitDude != null && SelectedDude.HitDude.Sold.Team != Dude.Sold.Team)
					{
						playsound = PlayerOrdered = true;
						for (int i = 0; i < AiToCommand.Count; i++)
						{
							AiToCommand[i].Sold.FollowLeader = false;
							AiToCommand[i].Sold.GuardLocation = false;
							AiToCommand[i].Sold.Enemy = SelectedDude.HitDude.Sold;
							AiToCommand[i].Sold.ForceAttack = true;
						}
					}
				}
				if (Input.GetKeyUp(KeyCode.Alpha3))
				{
					
					OrderOptions.gameObject.SetActive(!OrderOptions.gameObject.activeInHierarchy);
					playsound = PlayerOrdered = true;
					HoldGround = false;
					// Order 3 sends every commanded soldier to guard the current PlayerLook.
					for (int i = 0; i < AiToCommand.Count; i++)
					{
						AiToCommand[i].Sold.FollowLeader = false;
						AiToCommand[i].Sold.GuardLocation = true;
						AiToCommand[i].Sold.GoalLocation = PlayerLook;
						AiToCommand[i].Sold.ForceAttack = false;
					}
				}
				if (Input.GetKeyUp(KeyCode.Alpha4))
				{
					
					OrderOptions.gameObject.SetActive(!OrderOptions.gameObject.activeInHierarchy);
					playsound = PlayerOrdered = true;
					// Orders 4 and 5 both set FollowLeader and differ only in HoldGround.
					HoldGround = true;
					for (int i = 0; i < AiToCommand.Count; i++)
					{
						AiToCommand[i].Sold.GuardLocation = false;
						AiToCommand[i].Sold.FollowLeader = true;
						AiToCommand[i].Sold.ForceAttack = false;
					}
				}
				if (Input.GetKeyUp(KeyCode.Alpha5))
				{
					
					OrderOptions.gameObject.SetActive(!OrderOptions.gameObject.activeInHierarchy);
					playsound = PlayerOrdered = true;
					HoldGround = false;
					for (int i = 0; i < AiToCommand.Count; i++)
					{
						AiToCommand[i].Sold.GuardLocation = false;
						AiToCommand[i].Sold.FollowLeader = true;
						AiToCommand[i].Sold.ForceAttack = false;
					}
				}
				if (Input.GetKeyUp(KeyCode.Alpha6))
				{
					HoldGround = false;
					OrderOptions.gameObject.SetActive(!OrderOptions.gameObject.activeInHierarchy);
					playsound = PlayerOrdered = true;
					for (int i = 0; i < AiToCommand.Count; i++)
					{
						AiToCommand[i].Sold.Leader = null;
						AiToCommand[i].Sold.FollowLeader = false;
						AiToCommand[i].Sold.ForceAttack = false;
						AiToCommand[i].Sold.GuardLocation = false;
						AiToCommand[i].Sold.GoalLocation = zero;
						AiToCommand[i].Sold.GotoLocation = false;
					}
					// Order 6 releases every commanded soldier, clears its goals and empties the
					// list.
					AiToCommand.Clear();
				}

			}
			// A block keeps PlayerBlock true for 0.4 s, and another E press is accepted only 1 s
			// after the last one.
			if (!blocking && Input.GetKeyDown(KeyCode.E))
			{
				Dude.Sold.PlayerBlock = true;
				blocking = true;
				Debug.Log("attemping block");
			}
			if (blocking)
			{
				btimer += Time.deltaTime;
				if (btimer >= 0.4f)
					Dude.Sold.PlayerBlock = false;
				if (btimer >= 1)
				{
					blocking = false;
					btimer = 0;
				}
			}
			if (Input.GetKeyDown(KeyCode.Mouse0))
			{
				PlayerAttack = true;
			}
			if (Input.GetKeyUp(KeyCode.Mouse0))
			{
				PlayerAttack = false;
			}
			// UnitCam sits 0.3 × height above the soldier and 0.2 × height to its left along the
			// camera's flattened right; a height of 2 gives 0.6 up and 0.4 left.
			Vector3 UnitControlHeight = Dude.Position;
			UnitControlHeight.y += Dude.Sold.MyMaster.CharacterHeight * 0.3f;
			Vector3 right = UnitCam.right;
			right.y = 0;
			right = right.normalized;
			UnitControlHeight -= right * (Dude.Sold.MyMaster.CharacterHeight * 0.2f);
			UnitCam.position = UnitControlHeight;
			Dude.Sold.InputDirection = PlayerInput;
			Dude.IsPlayer = true;
			Dude.Sold.InputMove = true;
			bar.fillAmount = (float)Dude.Sold.HP / (float)Dude.Sold.MyMaster.UnitHealth;
			// The bar shows HP as a fraction of UnitHealth, and the text clamps negative HP to 0.
			Txt.text = Dude.Sold.MyMaster.DisplayedName + ":  " + Mathf.Max(0, Dude.Sold.HP) + " / " + Dude.Sold.MyMaster.UnitHealth;
			// PlayerMove is applied only while the soldier is alive.
			if (Dude.Sold.HP > 0)
			{
				Dude.Position += PlayerMove * Time.deltaTime;
			}
		}
		// S replaces W instead of cancelling it, and A and D are added on top. The result is
		// flattened, normalized and scaled by 0.54, or 1.2 with Shift. This runs even when not
		// possessing, but only a possessed Dude consumes it.
		if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.S))
		{
			Vector3 Input2D = new Vector3(0, 0, 0);
			if (Input.GetKey(KeyCode.W))
			{
				Input2D = Cam.forward;
			}
			if (Input.GetKey(KeyCode.S))
			{
				Input2D = -Cam.forward;
			}
			if (Input.GetKey(KeyCode.A))
			{
				Input2D += -Cam.right;
			}
			if (Input.GetKey(KeyCode.D))
			{
				Input2D += Cam.right;
			}
			Input2D.y = 0;
			float mult = 0.54f;
			if (Input.GetKey(KeyCode.LeftShift))
			{
				mult = 1.2f;
			}
			PlayerInput = Input2D.normalized * mult;
		}
		else
		{
			PlayerInput = new Vector3(0, 0, 0);
		}
	}
	/// <summary>
	/// Every commanded soldier loses its leader, goal and order flags, and the list is emptied.
	/// </summary>
	void CancelOrders()
	{
		for (int i = 0; i < AiToCommand.Count; i++)
		{

			AiToCommand[i].Sold.Leader = null;

			AiToCommand[i].Sold.GoalLocation = new Vector3(0, 0, 0);
			AiToCommand[i].Sold.GuardLocation = false;
			AiToCommand[i].Sold.FollowLeader = false;
			AiToCommand[i].Sold.ForceAttack = false;
		}
		AiToCommand.Clear();
	}
	/// <summary>
	/// Statics outlive this component, so possession state is cleared when it is destroyed.
	/// </summary>
	void OnDestroy()
	{
		Posses = false;
		Dude = null;


	}

}
