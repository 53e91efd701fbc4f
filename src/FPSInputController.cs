using UnityEngine;

[RequireComponent (typeof(CharacterMotor))]
[AddComponentMenu("Character/FPS Input Controller")]
public class FPSInputController : MonoBehaviour
{
	private CharacterMotor motor;
	public SteamVR_TrackedObject Ob;
	public Transform Hand;
	
	void  Awake ()
	{
		motor = GetComponent<CharacterMotor>();
	}
	void  Update ()
	{
		// Get the input vector from keyboard or analog stick
		Vector3 directionVector =  new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
		if (directionVector != Vector3.zero) {
			// Get the length of the directon vector and then normalize it
			// Dividing by the length is cheaper than normalizing when we already have the length anyway
			float directionLength = directionVector.magnitude;
			directionVector = directionVector / directionLength;
			
			// Make sure the length is no bigger than 1
			directionLength = Mathf.Min(1, directionLength);
			
			// Make the input vector more sensitive towards the extremes and less sensitive in the middle
			// This makes it easier to control slow speeds when using analog sticks
			directionLength = directionLength * directionLength;
			
			// Multiply the normalized direction vector by the modified length
			directionVector = directionVector * directionLength;
		}
		
		// Apply the direction to the CharacterMotor
				float move = 0;
				// Walking happens only while the tracked controller is active and its touchpad is
				// held; the stick vector above does not move the motor.
				if (Ob.gameObject.activeInHierarchy && SteamVR_Controller.Input((int)Ob.index).GetPress (SteamVR_Controller.ButtonMask.Touchpad)) {
						move = 1;
				}
				transform.rotation = Hand.rotation;

				// Only the hand's yaw is kept, so tilting the controller never tips the character.
				Vector3 rota = transform.eulerAngles;
				rota.z = 0;
				rota.x = 0;
				transform.eulerAngles = rota;


				motor.inputMoveDirection = transform.forward*move;
		motor.inputJump = Input.GetButton("Jump");
	}
}
