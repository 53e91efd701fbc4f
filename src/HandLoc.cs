using UnityEngine;




public class HandLoc : MonoBehaviour
{
    /// <summary>
    /// These fields hold the controller and the arm joints; this class does nothing with them.
    /// </summary>
    public Transform ControllerPos;
    public Transform HandJoint;
    public Transform ForeArmJoint;
    public Transform ShoulderJoint;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
