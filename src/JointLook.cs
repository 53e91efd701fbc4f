/*
 * Each LateUpdate, turns the object to face along the line from Target to itself. It blends from
 * the previous frame's rotation by 8 × deltaTime so the turn is eased.
 */
using UnityEngine;

public class JointLook : MonoBehaviour
{
    public Transform Target;
    Quaternion last;
    // Use this for initialization
    void Start()
    {

    }

    void LateUpdate()
    {
        transform.rotation = Quaternion.Slerp(last, Quaternion.LookRotation(transform.position - Target.position), 8 * Time.deltaTime);
        last = transform.rotation;

    }
}
