/*
 * Visualizes the unit grid for debugging. Each frame it draws a white line to the position of the
 * grid cell this object occupies, and red lines to each cell connected to it.
 */
using UnityEngine;

public class TestGridPos : MonoBehaviour 
{
	public int mygridpoint;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		mygridpoint = UnitGrid.GetGridPosition (transform.position);
		Vector2 pos = UnitGrid.TheGrid [mygridpoint].Position;
		// Grid positions are 2D, so x maps to world x, y maps to world z, and the height is taken
		// from this object.
		Vector3 pos2 = new Vector3 (pos.x, transform.position.y, pos.y);
		Debug.DrawLine (transform.position, pos2);
		for(int j = 0; j< UnitGrid.TheGrid[mygridpoint].Connections.Length; j++)
		{
			pos = UnitGrid.TheGrid [UnitGrid.TheGrid[mygridpoint].Connections[j]].Position;
			pos2 = new Vector3 (pos.x, transform.position.y, pos.y);
			Debug.DrawLine (transform.position, pos2, Color.red);
		}
	}
}
