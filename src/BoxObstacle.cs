/*
 * Marks grid cells around an obstacle as occupied on request. Setting Fill makes the next Update
 * run FillGrid once: cells this object claimed earlier are released, then a breadth-first spread
 * from the cell under it claims unoccupied cells up to GridRange connection steps away.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoxObstacle : MonoBehaviour
{
	public bool Fill=false;
	List<UnitGrid.GridPoint> FilledGrids;
	public int GridRange=10;



	void Start ()
	{
		FilledGrids = new List<UnitGrid.GridPoint> ();
	}

	void Update ()
	{
		if (Fill) {
			FillGrid ();
			Fill = false;
		}
	}

	void FillGrid(){
		Vector3 pos = transform.position;
		// Only the recorded cells are released, so cells occupied by others stay untouched; red
		// debug lines show each released cell.
		if (FilledGrids.Count > 0) {
			for (int i = 0; i < FilledGrids.Count; i++) {
				Vector2 gridpos = FilledGrids [i].Position;
				Debug.DrawLine (pos, new Vector3(gridpos.x,pos.y,gridpos.y),Color.red);
				UnitGrid.TheGrid [FilledGrids [i].GId].Occupied = false;
			}
			FilledGrids.Clear ();
		}
		List<UnitGrid.GridPoint> unusedpoints = new List<UnitGrid.GridPoint> ();
		for (int d = 0; d < GridRange; d++) {
			List<UnitGrid.GridPoint> NextSearchPoints = new List<UnitGrid.GridPoint> ();
			if (d == 0) {
				int posgrid = UnitGrid.GetGridPosition (pos);
				unusedpoints.Add (UnitGrid.TheGrid [posgrid]);
				if (!UnitGrid.TheGrid [posgrid].Occupied) {
					FilledGrids.Add (UnitGrid.TheGrid [posgrid]);
				}
			}
			for (int i = 0; i < unusedpoints.Count; i++) {
					UnitGrid.TheGrid [unusedpoints [i].GId].Occupied = true;
					for (int k = 0; k < unusedpoints [i].Connections.Length; k++) {
						// Cells already occupied are neither expanded nor recorded, so the spread
						// stops at them.
						if (!UnitGrid.TheGrid [unusedpoints [i].Connections [k]].Occupied) {
							UnitGrid.TheGrid [unusedpoints [i].Connections [k]].Occupied = true;
							NextSearchPoints.Add (UnitGrid.TheGrid [unusedpoints [i].Connections [k]]);
							FilledGrids.Add (UnitGrid.TheGrid [unusedpoints [i].Connections [k]]);
						}
					}
				
			}
			unusedpoints = NextSearchPoints;
		}
	}
}
