/*
 * Holds two static flags for shared use; Start and Update do nothing.
 */
using UnityEngine;

public class GodPowers : MonoBehaviour {

    public static bool ThrowDudeEquiped;
    public static bool Nuke;
	void Start () {

	}
	
	void Update () {
		
	}
}
