/*
 * Holds only empty Start and Update methods, so it does nothing.
 */
using UnityEngine;

public class UnitOrder : MonoBehaviour
{

	void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}

}
