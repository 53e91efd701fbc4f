/*
 * Keeps a pool of spawned collider objects matched to the units listed in the grid cell under this
 * object. Each LateUpdate it grows the pool to the cell's unit count, copies each unit's position
 * and rotation onto one pooled object, and parks the rest far below the scene; OnDestroy removes
 * the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColliderSpawn : MonoBehaviour
{
	public GameObject ColSpawn;
	public List<UnitIndividual> Colliders;
	public List<CharacterRenderer.CharacterTransform> UnitCue;
	public int Gridspot;


	void Start ()
	{

	}

	void LateUpdate ()
	{
		Vector3 pos = transform.position;
		Gridspot = UnitGrid.GetGridPosition (pos);
		UnitCue = UnitGrid.TheGrid [Gridspot].AllUnits;

		Quaternion rot = transform.rotation;

		// The pool never shrinks: with 3 colliders and 5 units two are spawned, and if units drop
		// to 2 the extra three are parked.
		if (Colliders.Count < UnitCue.Count) {
			int Multi = UnitCue.Count - Colliders.Count;
			for (int i = 0; i < Multi; i++) {
				GameObject obj = Instantiate (ColSpawn, transform.position, rot);
				UnitIndividual getuniti = (UnitIndividual)obj.GetComponent ("UnitIndividual");
				Colliders.Add (getuniti);
			}
		}

		for (int i = 0; i < Colliders.Count; i++) {
			if (i < UnitCue.Count) {
				Colliders [i].Trans = UnitCue [i];
				Colliders [i].transform.position = new Vector3 (Colliders [i].Trans.Position.x,Colliders [i].Trans.Position.y,Colliders [i].Trans.Position.z);
				Colliders [i].transform.rotation = Colliders [i].Trans.Rotation;
			} else {
				if (Colliders [i].Trans != null) {
					Colliders[i].transform.position = new Vector3 (0, -99999, 0);
				}
				Colliders [i].Trans = null;
			}
		}
	}

	void OnDestroy(){
		for (int i = 0; i < Colliders.Count; i++) {
			if (Colliders [i].gameObject) {
				Destroy (Colliders [i].gameObject);
			}
		}
	}
}
