/*
 * Mirrors a skeleton's pose each frame. It reads the local rotation of each assigned bone
 * Transform after animation has posed it, applies a per-bone Euler offset, and writes the result
 * back reflected. The head, neck, three spine bones and hips are reflected in place, while each
 * left limb bone receives its right counterpart's captured rotation and vice versa, so the pose
 * swaps sides. Update runs first in a frame and syncs the per-bone XY flags from the master
 * mirrorXY toggle. LateUpdate then captures every rotation before writing any, and picks one of
 * two reflections per bone from that bone's flag. Nothing is written unless mirrorYZ or mirrorXY
 * is on, and unassigned bones are skipped.
 */
using UnityEngine;
//mirroring animator on TRANSFORMS (MUST BE TRANSFORM)

public class SimpleMirrorAnimation : MonoBehaviour
{

	//Animation Conversion variables;
	public bool mirrorYZ;
	/// <summary>
	/// Master toggle for the XY reflection. While it is on, Update sets all per-bone XY flags true
	/// once, after which each can be cleared individually; while it is off, Update forces them all
	/// false every frame. Either this or mirrorYZ also enables the write-back in LateUpdate.
	/// </summary>
	public bool mirrorXY;
	/// <summary>
	/// Records that the per-bone flags were already switched on during the current stretch of
	/// mirrorXY being on, so Update stops overwriting flags cleared afterwards; it is reset
	/// whenever mirrorXY is off.
	/// </summary>
	private bool alreadySet;

	/// <summary>
	/// Every bone below repeats this group: an optional Transform, a per-bone XY flag, a private
	/// rotation filled in LateUpdate, and three Euler offsets. A null Transform skips that bone in
	/// both the capture and the write pass.
	/// </summary>
	public Transform head;
	/// <summary>
	/// When true, this bone is reflected by negating x and y of its quaternion; when false, by
	/// negating y and z. Update overwrites it from mirrorXY as described there.
	/// </summary>
	public bool mirrorHeadXY;
	/// <summary>
	/// Holds this frame's captured rotation with the offset applied. It is filled before any bone
	/// is written, so writes to other bones in the same frame cannot change it.
	/// </summary>
	private Quaternion headRotation;
	/// <summary>
	/// Offsets are Euler angles in degrees, multiplied on the right of the captured rotation, so
	/// they turn the bone about its own local axes before reflection. Zero on all three leaves the
	/// pose unchanged, while the default of 1 on each adds a one-degree turn about each axis.
	/// </summary>
	public float headXOffset = 1f;
	public float headYOffset = 1f;
	public float headZOffset = 1f;

	/// <summary>
	/// Neck, like the head, is a centre bone and is reflected in place rather than swapped with
	/// another bone.
	/// </summary>
	public Transform neck;
	public bool mirrorNeckXY;
	private Quaternion neckRotation;
	public float neckXOffset = 1f;
	public float neckYOffset = 1f;
	public float neckZOffset = 1f;

	/// <summary>
	/// Spine2, spine1 and spine are also centre bones, each written back from its own capture.
	/// </summary>
	public Transform spine2;
	public bool mirrorSpine2XY;
	private Quaternion spine2Rotation;
	public float spine2XOffset = 1f;
	public float spine2YOffset = 1f;
	public float spine2ZOffset = 1f;

	public Transform spine1;
	public bool mirrorSpine1XY;
	private Quaternion spine1Rotation;
	public float spine1XOffset = 1f;
	public float spine1YOffset = 1f;
	public float spine1ZOffset = 1f;

	public Transform spine;
	public bool mirrorSpineXY;
	private Quaternion spineRotation;
	public float spineXOffset = 1f;
	public float spineYOffset = 1f;
	public float spineZOffset = 1f;

	/// <summary>
	/// Hips are reflected in place like the spine; only localRotation is ever written, so the hips'
	/// position is left to the animation.
	/// </summary>
	public Transform hips;
	public bool mirrorHipsXY;
	private Quaternion hipsRotation;
	public float hipsXOffset = 1f;
	public float hipsYOffset = 1f;
	public float hipsZOffset = 1f;


	/// <summary>
	/// Left-side bones: each one's capture, with these left-named offsets, is written to the
	/// matching right-side bone, so these offsets shape the pose that ends up on the right side.
	/// </summary>
	public Transform leftShoulder;
	public bool mirrorLeftShoulderXY;
	private Quaternion leftShoulderRotation;
	public float leftShoulderXOffset = 1f;
	public float leftShoulderYOffset = 1f;
	public float leftShoulderZOffset = 1f;

	/// <summary>
	/// The left arm's capture is copied to the right arm; its own Transform instead receives the
	/// right arm's capture.
	/// </summary>
	public Transform leftArm;
	public bool mirrorLeftArmXY;
	private Quaternion leftArmRotation;
	public float leftArmXOffset = 1f;
	public float leftArmYOffset = 1f;
	public float leftArmZOffset = 1f;

	public Transform leftForeArm;
	public bool mirrorLeftForearmXY;
	private Quaternion leftForeArmRotation;
	public float leftForeArmXOffset = 1f;
	public float leftForeArmYOffset = 1f;
	public float leftForeArmZOffset = 1f;

	public Transform leftHand;
	public bool mirrorLeftHandXY;
	private Quaternion leftHandRotation;
	public float leftHandXOffset = 1f;
	public float leftHandYOffset = 1f;
	public float leftHandZOffset = 1f;


	/// <summary>
	/// Left leg bones, from thigh down to toe end, pair with the same-named right leg bones and
	/// swap in the same way as the arm bones.
	/// </summary>
	public Transform leftThigh;
	public bool mirrorLeftThighXY;
	private Quaternion leftThighRotation;
	public float leftThighXOffset = 1f;
	public float leftThighYOffset = 1f;
	public float leftThighZOffset = 1f;

	public Transform leftShin;
	public bool mirrorLeftShinXY;
	private Quaternion leftShinRotation;
	public float leftShinXOffset = 1f;
	public float leftShinYOffset = 1f;
	public float leftShinZOffset = 1f;


	public Transform leftFoot;
	public bool mirrorLeftFootXY;
	private Quaternion leftFootRotation;
	public float leftFootXOffset = 1f;
	public float leftFootYOffset = 1f;
	public float leftFootZOffset = 1f;

	public Transform leftToe;
	public bool mirrorLeftToeXY;
	private Quaternion leftToeRotation;
	public float leftToeXOffset = 1f;
	public float leftToeYOffset = 1f;
	public float leftToeZOffset = 1f;

	public Transform leftToeEnd;
	public bool mirrorLeftToeEndXY;
	private Quaternion leftToeEndRotation;
	public float leftToeEndXOffset = 1f;
	public float leftToeEndYOffset = 1f;
	public float leftToeEndZOffset = 1f;


	/// <summary>
	/// Right-side bones mirror the left group: their captures, with these right-named offsets, end
	/// up on the matching left bone.
	/// </summary>
	public Transform rightShoulder;
	public bool mirrorRightShoulderXY;
	private Quaternion rightShoulderRotation;
	public float rightShoulderXOffset = 1f;
	public float rightShoulderYOffset = 1f;
	public float rightShoulderZOffset = 1f;

	public Transform rightArm;
	public bool mirrorRightArmXY;
	private Quaternion rightArmRotation;
	public float rightArmXOffset = 1f;
	public float rightArmYOffset = 1f;
	public float rightArmZOffset = 1f;

	public Transform rightForeArm;
	public bool mirrorRightForearmXY;
	private Quaternion rightForeArmRotation;
	public float rightForeArmXOffset = 1f;
	public float rightForeArmYOffset = 1f;
	public float rightForeArmZOffset = 1f;

	public Transform rightHand;
	public bool mirrorRightHandXY;
	private Quaternion rightHandRotation;
	public float rightHandXOffset = 1f;
	public float rightHandYOffset = 1f;
	public float rightHandZOffset = 1f;


	/// <summary>
	/// Right leg bones pair with the left leg bones by name, thigh to toe end.
	/// </summary>
	public Transform rightThigh;
	public bool mirrorRightThighXY;
	private Quaternion rightThighRotation;
	public float rightThighXOffset = 1f;
	public float rightThighYOffset = 1f;
	public float rightThighZOffset = 1f;

	public Transform rightShin;
	public bool mirrorRightShinXY;
	private Quaternion rightShinRotation;
	public float rightShinXOffset = 1f;
	public float rightShinYOffset = 1f;
	public float rightShinZOffset = 1f;


	public Transform rightFoot;
	public bool mirrorRightFootXY;
	private Quaternion rightFootRotation;
	public float rightFootXOffset = 1f;
	public float rightFootYOffset = 1f;
	public float rightFootZOffset = 1f;

	public Transform rightToe;
	public bool mirrorRightToeXY;
	private Quaternion rightToeRotation;
	public float rightToeXOffset = 1f;
	public float rightToeYOffset = 1f;
	public float rightToeZOffset = 1f;

	public Transform rightToeEnd;
	public bool mirrorRightToeEndXY;
	private Quaternion rightToeEndRotation;
	public float rightToeEndXOffset = 1f;
	public float rightToeEndYOffset = 1f;
	public float rightToeEndZOffset = 1f;



	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		// Switches all 24 per-bone flags on only on the first frame mirrorXY is seen true. Once
		// alreadySet is raised, this branch is skipped, so a flag cleared later stays cleared.
		// Example: tick mirrorXY, then untick mirrorHipsXY on a later frame, and the hips use the
		// YZ reflection while every other bone uses XY.
		if (mirrorXY && !alreadySet)
		{
			mirrorHeadXY = true;
			mirrorNeckXY = true;
			mirrorHipsXY = true;
			mirrorLeftArmXY = true;
			mirrorLeftFootXY = true;
			mirrorLeftForearmXY = true;
			mirrorLeftHandXY = true;
			mirrorLeftShinXY = true;
			mirrorLeftShoulderXY = true;
			mirrorLeftThighXY = true;
			mirrorLeftToeEndXY = true;
			mirrorLeftToeXY = true;
			mirrorRightArmXY = true;
			mirrorRightFootXY = true;
			mirrorRightForearmXY = true;
			mirrorRightHandXY = true;
			mirrorRightShinXY = true;
			mirrorRightShoulderXY = true;
			mirrorRightThighXY = true;
			mirrorRightToeEndXY = true;
			mirrorRightToeXY = true;
			mirrorSpine1XY = true;
			mirrorSpine2XY = true;
			mirrorSpineXY = true;
			// Raised last so that on the following frames, with mirrorXY still on, neither branch
			// runs.
			alreadySet = true;
		}
		else if (!mirrorXY)
		{
			// Runs on every frame mirrorXY is off. A per-bone flag ticked on its own is cleared
			// again before the next LateUpdate, so every bone falls back to the YZ reflection.
			mirrorHeadXY = false;
			mirrorNeckXY = false;
			mirrorHipsXY = false;
			mirrorLeftArmXY = false;
			mirrorLeftFootXY = false;
			mirrorLeftForearmXY = false;
			mirrorLeftHandXY = false;
			mirrorLeftShinXY = false;
			mirrorLeftShoulderXY = false;
			mirrorLeftThighXY = false;
			mirrorLeftToeEndXY = false;
			mirrorLeftToeXY = false;
			mirrorRightArmXY = false;
			mirrorRightFootXY = false;
			mirrorRightForearmXY = false;
			mirrorRightHandXY = false;
			mirrorRightShinXY = false;
			mirrorRightShoulderXY = false;
			mirrorRightThighXY = false;
			mirrorRightToeEndXY = false;
			mirrorRightToeXY = false;
			mirrorSpine1XY = false;
			mirrorSpine2XY = false;
			mirrorSpineXY = false;
			// Clearing alreadySet lets the next switch-on of mirrorXY set all flags true again.
			alreadySet = false;
		}
	}



	/// <summary>
	/// Runs after Update, and in Unity's frame order after any Animator has posed the bones, so the
	/// captures are this frame's animated pose. It works in two passes: it first reads and offsets
	/// every assigned bone, then writes each bone only if a mirror mode is on. The split is needed
	/// because left and right bones exchange rotations; a single pass would let the second bone of
	/// each pair read its partner's already-mirrored value.
	/// </summary>
	void LateUpdate()
	{

		if (head != null)
		{
			// Multiplying on the right applies the offset in the bone's local frame. For example,
			// offsets (0, 90, 0) add a 90-degree turn about the bone's own Y axis on top of the
			// captured pose, before reflection.
			headRotation = head.transform.localRotation * Quaternion.Euler(headXOffset, headYOffset, headZOffset);
		}
		if (neck != null)
		{
			neckRotation = neck.transform.localRotation * Quaternion.Euler(neckXOffset, neckYOffset, neckZOffset);
		}
		if (spine2 != null)
		{
			spine2Rotation = spine2.transform.localRotation * Quaternion.Euler(spine2XOffset, spine2YOffset, spine2ZOffset);
		}
		if (spine1 != null)
		{
			spine1Rotation = spine1.transform.localRotation * Quaternion.Euler(spine1XOffset, spine1YOffset, spine1ZOffset);
		}
		if (spine != null)
		{
			spineRotation = spine.transform.localRotation * Quaternion.Euler(spineXOffset, spineYOffset, spineZOffset);
		}
		if (hips != null)
		{
			hipsRotation = hips.transform.localRotation * Quaternion.Euler(hipsXOffset, hipsYOffset, hipsZOffset);
		}

		// Left and right captures are stored under their own side's names; the exchange happens
		// only in the write pass.
		if (leftShoulder != null)
		{
			leftShoulderRotation = leftShoulder.transform.localRotation * Quaternion.Euler(leftShoulderXOffset, leftShoulderYOffset, leftShoulderZOffset);
		}
		if (leftArm != null)
		{
			leftArmRotation = leftArm.transform.localRotation * Quaternion.Euler(leftArmXOffset, leftArmYOffset, leftArmZOffset);
		}
		if (leftForeArm != null)
		{
			leftForeArmRotation = leftForeArm.transform.localRotation * Quaternion.Euler(leftForeArmXOffset, leftForeArmYOffset, leftForeArmZOffset);
		}
		if (leftHand != null)
		{
			leftHandRotation = leftHand.transform.localRotation * Quaternion.Euler(leftHandXOffset, leftHandYOffset, leftHandZOffset);
		}

		if (leftThigh != null)
		{
			leftThighRotation = leftThigh.transform.localRotation * Quaternion.Euler(leftThighXOffset, leftThighYOffset, leftThighZOffset);
		}
		if (leftShin != null)
		{
			leftShinRotation = leftShin.transform.localRotation * Quaternion.Euler(leftShinXOffset, leftShinYOffset, leftShinZOffset);
		}
		if (leftFoot != null)
		{
			leftFootRotation = leftFoot.transform.localRotation * Quaternion.Euler(leftFootXOffset, leftFootYOffset, leftFootZOffset);
		}
		if (leftToe != null)
		{
			leftToeRotation = leftToe.transform.localRotation * Quaternion.Euler(leftToeXOffset, leftToeYOffset, leftToeZOffset);
		}
		if (leftToeEnd != null)
		{
			leftToeEndRotation = leftToeEnd.transform.localRotation * Quaternion.Euler(leftToeEndXOffset, leftToeEndYOffset, leftToeEndZOffset);

		}

		// Right-side captures are taken here too, even on frames with no mirror mode, and are then
		// left unused.
		if (rightShoulder != null)
		{
			rightShoulderRotation = rightShoulder.transform.localRotation * Quaternion.Euler(rightShoulderXOffset, rightShoulderYOffset, rightShoulderZOffset);
		}
		if (rightArm != null)
		{
			rightArmRotation = rightArm.transform.localRotation * Quaternion.Euler(rightArmXOffset, rightArmYOffset, rightArmZOffset);
		}
		if (rightForeArm != null)
		{
			rightForeArmRotation = rightForeArm.transform.localRotation * Quaternion.Euler(rightForeArmXOffset, rightForeArmYOffset, rightForeArmZOffset);
		}
		if (rightHand != null)
		{
			rightHandRotation = rightHand.transform.localRotation * Quaternion.Euler(rightHandXOffset, rightHandYOffset, rightHandZOffset);
		}

		if (rightThigh != null)
		{
			rightThighRotation = rightThigh.transform.localRotation * Quaternion.Euler(rightThighXOffset, rightThighYOffset, rightThighZOffset);
		}
		if (rightShin != null)
		{
			rightShinRotation = rightShin.transform.localRotation * Quaternion.Euler(rightShinXOffset, rightShinYOffset, rightShinZOffset);
		}
		if (rightFoot != null)
		{
			rightFootRotation = rightFoot.transform.localRotation * Quaternion.Euler(rightFootXOffset, rightFootYOffset, rightFootZOffset);
		}
		if (rightToe != null)
		{
			rightToeRotation = rightToe.transform.localRotation * Quaternion.Euler(rightToeXOffset, rightToeYOffset, rightToeZOffset);
		}
		if (rightToeEnd != null)
		{
			rightToeEndRotation = rightToeEnd.transform.localRotation * Quaternion.Euler(rightToeEndXOffset, rightToeEndYOffset, rightToeEndZOffset);
		}



		// Without either mode the captures are discarded and the animated pose stays untouched.
		// With mirrorYZ alone, every bone gets the YZ reflection because Update has forced all XY
		// flags false.
		if (mirrorYZ || mirrorXY)
			{
			//head
			if (head != null)
			{
				// Writes the captured rotation first, then reads it back from the Transform to
				// build the reflection. The reflection therefore acts on the offset rotation, not
				// the raw pose.
				head.transform.localRotation = headRotation;

				if (!mirrorHeadXY)
				{
					// Negating y and z while keeping x and w reflects the rotation across the
					// local YZ plane. Example: a 90-degree turn about Y, (0, 0.707, 0, 0.707),
					// becomes (0, -0.707, 0, 0.707), the same turn the other way, while a turn
					// about X, (0.707, 0, 0, 0.707), is unchanged.
					head.transform.localRotation = new Quaternion(head.transform.localRotation.x, head.transform.localRotation.y * -1, head.transform.localRotation.z * -1, head.transform.localRotation.w);
				}
				else
				{
					// Negating x and y while keeping z and w reflects across the local XY plane
					// instead. The 90-degree turn about X becomes (-0.707, 0, 0, 0.707), while a
					// turn about Z is kept. Only signs change, so the result stays a unit
					// quaternion.
					head.transform.localRotation = new Quaternion(head.transform.localRotation.x * -1, head.transform.localRotation.y * -1, head.transform.localRotation.z, head.transform.localRotation.w);
				}
			}

			//neck
			if (neck != null)
			{
				// Neck uses its own capture and the same two reflections as the head; centre bones
				// never exchange values with other bones.
				neck.transform.localRotation = neckRotation;

				if (!mirrorNeckXY)
				{
					neck.transform.localRotation = new Quaternion(neck.transform.localRotation.x, neck.transform.localRotation.y * -1, neck.transform.localRotation.z * -1, neck.transform.localRotation.w);
				}
				else
				{
					neck.transform.localRotation = new Quaternion(neck.transform.localRotation.x * -1, neck.transform.localRotation.y * -1, neck.transform.localRotation.z, neck.transform.localRotation.w);
				}
			}

			//spine2
			if (spine2 != null)
			{
				spine2.transform.localRotation = spine2Rotation;

				if (!mirrorSpine2XY)
				{
					spine2.transform.localRotation = new Quaternion(spine2.transform.localRotation.x, spine2.transform.localRotation.y * -1, spine2.transform.localRotation.z * -1, spine2.transform.localRotation.w);
				}
				else
				{
					spine2.transform.localRotation = new Quaternion(spine2.transform.localRotation.x * -1, spine2.transform.localRotation.y * -1, spine2.transform.localRotation.z, spine2.transform.localRotation.w);
				}
			}

			//spine1
			if (spine1 != null)
			{
				// Each centre-bone block touches only its own Transform and cached field, so the
				// blocks can be reordered without changing the result.
				spine1.transform.localRotation = spine1Rotation;

				if (!mirrorSpine1XY)
				{
					spine1.transform.localRotation = new Quaternion(spine1.transform.localRotation.x, spine1.transform.localRotation.y * -1, spine1.transform.localRotation.z * -1, spine1.transform.localRotation.w);
				}
				else
				{
					spine1.transform.localRotation = new Quaternion(spine1.transform.localRotation.x * -1, spine1.transform.localRotation.y * -1, spine1.transform.localRotation.z, spine1.transform.localRotation.w);
				}
			}

			//spine
			if (spine != null)
			{
				spine.transform.localRotation = spineRotation;

				if (!mirrorSpineXY)
				{
					spine.transform.localRotation = new Quaternion(spine.transform.localRotation.x, spine.transform.localRotation.y * -1, spine.transform.localRotation.z * -1, spine.transform.localRotation.w);
				}
				else
				{
					spine.transform.localRotation = new Quaternion(spine.transform.localRotation.x * -1, spine.transform.localRotation.y * -1, spine.transform.localRotation.z, spine.transform.localRotation.w);
				}
			}

			//hips
			if (hips != null)
			{
				// Hips are the last centre bone written; the flag checked is mirrorHipsXY, which
				// Update keeps in step with mirrorXY.
				hips.transform.localRotation = hipsRotation;

				if (!mirrorHipsXY)
				{
					hips.transform.localRotation = new Quaternion(hips.transform.localRotation.x, hips.transform.localRotation.y * -1, hips.transform.localRotation.z * -1, hips.transform.localRotation.w);
				}
				else
				{
					hips.transform.localRotation = new Quaternion(hips.transform.localRotation.x * -1, hips.transform.localRotation.y * -1, hips.transform.localRotation.z, hips.transform.localRotation.w);
				}
			}

			//right shoulder
			if (rightShoulder != null)
			{
				// The right shoulder receives the left shoulder's capture, including the left
				// shoulder's offsets, so the right side plays the left side's motion reflected.
				// The right shoulder's own flag chooses the reflection.
				rightShoulder.transform.localRotation = leftShoulderRotation;

				if (!mirrorRightShoulderXY)
				{
					rightShoulder.transform.localRotation = new Quaternion(rightShoulder.transform.localRotation.x, rightShoulder.transform.localRotation.y * -1, rightShoulder.transform.localRotation.z * -1, rightShoulder.transform.localRotation.w);
				}
				else
				{
					rightShoulder.transform.localRotation = new Quaternion(rightShoulder.transform.localRotation.x * -1, rightShoulder.transform.localRotation.y * -1, rightShoulder.transform.localRotation.z, rightShoulder.transform.localRotation.w);
				}
			}

			//right arm
			if (rightArm != null)
			{
				// The right arm takes the left arm's capture; mirrorRightArmXY, not the left flag,
				// selects the reflection.
				rightArm.transform.localRotation = leftArmRotation;

				if (!mirrorRightArmXY)
				{
					rightArm.transform.localRotation = new Quaternion(rightArm.transform.localRotation.x, rightArm.transform.localRotation.y * -1, rightArm.transform.localRotation.z * -1, rightArm.transform.localRotation.w);
				}
				else
				{
					rightArm.transform.localRotation = new Quaternion(rightArm.transform.localRotation.x * -1, rightArm.transform.localRotation.y * -1, rightArm.transform.localRotation.z, rightArm.transform.localRotation.w);
				}
			}

			//right forearm
			if (rightForeArm != null)
			{
				// The right forearm's flag is spelt Forearm while its Transform and cached field
				// use ForeArm; both refer to this bone.
				rightForeArm.transform.localRotation = leftForeArmRotation;

				if (!mirrorRightForearmXY)
				{
					rightForeArm.transform.localRotation = new Quaternion(rightForeArm.transform.localRotation.x, rightForeArm.transform.localRotation.y * -1, rightForeArm.transform.localRotation.z * -1, rightForeArm.transform.localRotation.w);
				}
				else
				{
					rightForeArm.transform.localRotation = new Quaternion(rightForeArm.transform.localRotation.x * -1, rightForeArm.transform.localRotation.y * -1, rightForeArm.transform.localRotation.z, rightForeArm.transform.localRotation.w);
				}
			}

			//right hand
			if (rightHand != null)
			{
				rightHand.transform.localRotation = leftHandRotation;

				if (!mirrorRightHandXY)
				{
					rightHand.transform.localRotation = new Quaternion(rightHand.transform.localRotation.x, rightHand.transform.localRotation.y * -1, rightHand.transform.localRotation.z * -1, rightHand.transform.localRotation.w);
				}
				else
				{
					rightHand.transform.localRotation = new Quaternion(rightHand.transform.localRotation.x * -1, rightHand.transform.localRotation.y * -1, rightHand.transform.localRotation.z, rightHand.transform.localRotation.w);
				}
			}

			//right thigh
			if (rightThigh != null)
			{
				// Legs exchange values the same way the arms do: the right thigh takes the left
				// thigh's capture.
				rightThigh.transform.localRotation = leftThighRotation;

				if (!mirrorRightThighXY)
				{
					rightThigh.transform.localRotation = new Quaternion(rightThigh.transform.localRotation.x, rightThigh.transform.localRotation.y * -1, rightThigh.transform.localRotation.z * -1, rightThigh.transform.localRotation.w);
				}
				else
				{
					rightThigh.transform.localRotation = new Quaternion(rightThigh.transform.localRotation.x * -1, rightThigh.transform.localRotation.y * -1, rightThigh.transform.localRotation.z, rightThigh.transform.localRotation.w);
				}
			}

			//right shin
			if (rightShin != null)
			{
				rightShin.transform.localRotation = leftShinRotation;

				if (!mirrorRightShinXY)
				{
					rightShin.transform.localRotation = new Quaternion(rightShin.transform.localRotation.x, rightShin.transform.localRotation.y * -1, rightShin.transform.localRotation.z * -1, rightShin.transform.localRotation.w);
				}
				else
				{
					rightShin.transform.localRotation = new Quaternion(rightShin.transform.localRotation.x * -1, rightShin.transform.localRotation.y * -1, rightShin.transform.localRotation.z, rightShin.transform.localRotation.w);
				}
			}

			//right foot
			if (rightFoot != null)
			{
				rightFoot.transform.localRotation = leftFootRotation;

				if (!mirrorRightFootXY)
				{
					rightFoot.transform.localRotation = new Quaternion(rightFoot.transform.localRotation.x, rightFoot.transform.localRotation.y * -1, rightFoot.transform.localRotation.z * -1, rightFoot.transform.localRotation.w);
				}
				else
				{
					rightFoot.transform.localRotation = new Quaternion(rightFoot.transform.localRotation.x * -1, rightFoot.transform.localRotation.y * -1, rightFoot.transform.localRotation.z, rightFoot.transform.localRotation.w);
				}
			}

			//right toe
			if (rightToe != null)
			{
				rightToe.transform.localRotation = leftToeRotation;

				if (!mirrorRightToeXY)
				{
					rightToe.transform.localRotation = new Quaternion(rightToe.transform.localRotation.x, rightToe.transform.localRotation.y * -1, rightToe.transform.localRotation.z * -1, rightToe.transform.localRotation.w);
				}
				else
				{
					rightToe.transform.localRotation = new Quaternion(rightToe.transform.localRotation.x * -1, rightToe.transform.localRotation.y * -1, rightToe.transform.localRotation.z, rightToe.transform.localRotation.w);
				}
			}

			//right toe end
			if (rightToeEnd != null)
			{
				// Every value read in this pass comes from the first pass, so writing the right
				// side before the left does not change what either side receives.
				rightToeEnd.transform.localRotation = leftToeEndRotation;

				if (!mirrorRightToeEndXY)
				{
					rightToeEnd.transform.localRotation = new Quaternion(rightToeEnd.transform.localRotation.x, rightToeEnd.transform.localRotation.y * -1, rightToeEnd.transform.localRotation.z * -1, rightToeEnd.transform.localRotation.w);
				}
				else
				{
					rightToeEnd.transform.localRotation = new Quaternion(rightToeEnd.transform.localRotation.x * -1, rightToeEnd.transform.localRotation.y * -1, rightToeEnd.transform.localRotation.z, rightToeEnd.transform.localRotation.w);
				}
			}



			//left shoulder
			if (leftShoulder != null)
			{
				// The left side now takes the right side's captures. Reading the cached
				// rightShoulderRotation rather than the right shoulder's Transform matters,
				// because that Transform was already overwritten above. If rightShoulder is
				// unassigned, its field is never filled and keeps the default Quaternion with all
				// components zero, and that value is written here.
				leftShoulder.transform.localRotation = rightShoulderRotation;

				if (!mirrorLeftShoulderXY)
				{
					leftShoulder.transform.localRotation = new Quaternion(leftShoulder.transform.localRotation.x, leftShoulder.transform.localRotation.y * -1, leftShoulder.transform.localRotation.z * -1, leftShoulder.transform.localRotation.w);
				}
				else
				{
					leftShoulder.transform.localRotation = new Quaternion(leftShoulder.transform.localRotation.x * -1, leftShoulder.transform.localRotation.y * -1, leftShoulder.transform.localRotation.z, leftShoulder.transform.localRotation.w);
				}
			}

			//left arm
			if (leftArm != null)
			{
				// The left arm receives the right arm's capture with the right arm's offsets, then
				// its own flag picks the reflection.
				leftArm.transform.localRotation = rightArmRotation;

				if (!mirrorLeftArmXY)
				{
					leftArm.transform.localRotation = new Quaternion(leftArm.transform.localRotation.x, leftArm.transform.localRotation.y * -1, leftArm.transform.localRotation.z * -1, leftArm.transform.localRotation.w);
				}
				else
				{
					leftArm.transform.localRotation = new Quaternion(leftArm.transform.localRotation.x * -1, leftArm.transform.localRotation.y * -1, leftArm.transform.localRotation.z, leftArm.transform.localRotation.w);
				}
			}

			//left forearm
			if (leftForeArm != null)
			{
				// The left forearm takes the right forearm's cached value; the flag used is
				// mirrorLeftForearmXY.
				leftForeArm.transform.localRotation = rightForeArmRotation;

				if (!mirrorLeftForearmXY)
				{
					leftForeArm.transform.localRotation = new Quaternion(leftForeArm.transform.localRotation.x, leftForeArm.transform.localRotation.y * -1, leftForeArm.transform.localRotation.z * -1, leftForeArm.transform.localRotation.w);
				}
				else
				{
					leftForeArm.transform.localRotation = new Quaternion(leftForeArm.transform.localRotation.x * -1, leftForeArm.transform.localRotation.y * -1, leftForeArm.transform.localRotation.z, leftForeArm.transform.localRotation.w);
				}
			}

			//left hand
			if (leftHand != null)
			{
				leftHand.transform.localRotation = rightHandRotation;

				if (!mirrorLeftHandXY)
				{
					leftHand.transform.localRotation = new Quaternion(leftHand.transform.localRotation.x, leftHand.transform.localRotation.y * -1, leftHand.transform.localRotation.z * -1, leftHand.transform.localRotation.w);
				}
				else
				{
					leftHand.transform.localRotation = new Quaternion(leftHand.transform.localRotation.x * -1, leftHand.transform.localRotation.y * -1, leftHand.transform.localRotation.z, leftHand.transform.localRotation.w);
				}
			}

			//left Thigh
			if (leftThigh != null)
			{
				// The left leg blocks mirror the right leg blocks above, reading the right-side
				// captures taken before any write.
				leftThigh.transform.localRotation = rightThighRotation;

				if (!mirrorLeftThighXY)
				{
					leftThigh.transform.localRotation = new Quaternion(leftThigh.transform.localRotation.x, leftThigh.transform.localRotation.y * -1, leftThigh.transform.localRotation.z * -1, leftThigh.transform.localRotation.w);
				}
				else
				{
					leftThigh.transform.localRotation = new Quaternion(leftThigh.transform.localRotation.x * -1, leftThigh.transform.localRotation.y * -1, leftThigh.transform.localRotation.z, leftThigh.transform.localRotation.w);
				}
			}

			//left shin
			if (leftShin != null)
			{
				leftShin.transform.localRotation = rightShinRotation;

				if (!mirrorLeftShinXY)
				{
					leftShin.transform.localRotation = new Quaternion(leftShin.transform.localRotation.x, leftShin.transform.localRotation.y * -1, leftShin.transform.localRotation.z * -1, leftShin.transform.localRotation.w);
				}
				else
				{
					leftShin.transform.localRotation = new Quaternion(leftShin.transform.localRotation.x * -1, leftShin.transform.localRotation.y * -1, leftShin.transform.localRotation.z, leftShin.transform.localRotation.w);
				}
			}

			//left foot
			if (leftFoot != null)
			{
				// The left foot takes the right foot's capture; as everywhere in this pass, the
				// value is written first and then read back for reflection.
				leftFoot.transform.localRotation = rightFootRotation;

				if (!mirrorLeftFootXY)
				{
					leftFoot.transform.localRotation = new Quaternion(leftFoot.transform.localRotation.x, leftFoot.transform.localRotation.y * -1, leftFoot.transform.localRotation.z * -1, leftFoot.transform.localRotation.w);
				}
				else
				{
					leftFoot.transform.localRotation = new Quaternion(leftFoot.transform.localRotation.x * -1, leftFoot.transform.localRotation.y * -1, leftFoot.transform.localRotation.z, leftFoot.transform.localRotation.w);
				}
			}

			//left toe
			if (leftToe != null)
			{
				leftToe.transform.localRotation = rightToeRotation;

				if (!mirrorLeftToeXY)
				{
					leftToe.transform.localRotation = new Quaternion(leftToe.transform.localRotation.x, leftToe.transform.localRotation.y * -1, leftToe.transform.localRotation.z * -1, leftToe.transform.localRotation.w);
				}
				else
				{
					leftToe.transform.localRotation = new Quaternion(leftToe.transform.localRotation.x * -1, leftToe.transform.localRotation.y * -1, leftToe.transform.localRotation.z, leftToe.transform.localRotation.w);
				}
			}

			//left Toe End
			if (leftToeEnd != null)
			{
				// The left toe end closes the write pass; after it, every assigned bone holds a
				// reflected rotation for this frame until the Animator poses it again.
				leftToeEnd.transform.localRotation = rightToeEndRotation;

				if (!mirrorLeftToeEndXY)
				{
					leftToeEnd.transform.localRotation = new Quaternion(leftToeEnd.transform.localRotation.x, leftToeEnd.transform.localRotation.y * -1, leftToeEnd.transform.localRotation.z * -1, leftToeEnd.transform.localRotation.w);
				}
				else
				{
					leftToeEnd.transform.localRotation = new Quaternion(leftToeEnd.transform.localRotation.x * -1, leftToeEnd.transform.localRotation.y * -1, leftToeEnd.transform.localRotation.z, leftToeEnd.transform.localRotation.w);
				}
			}
		}

	}
}
