// Stand-in for the outside motor component CharacterMotor, a small working replacement written from the calls in src/.
using UnityEngine;

public class CharacterMotor : MonoBehaviour
{
	public Vector3 inputMoveDirection;
	public bool inputJump;
	public float speed = 6;
	public float jumpSpeed = 6;

	void Update()
	{
		float dt = Time.deltaTime;
		transform.position += inputMoveDirection * speed * dt;
		if (inputJump)
			transform.position += Vector3.up * jumpSpeed * dt;
	}
}
