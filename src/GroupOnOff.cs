/*
 * Keys 5, 6 and 7 each flip the active state of one of three assigned objects, checked separately
 * every frame.
 */
using UnityEngine;

public class GroupOnOff : MonoBehaviour {
	
	public	GameObject object1;
	public	GameObject object2;
	public	GameObject object3;
	
	void Start () 
	{
	
	}
	
	void Update () 
	{
		if(Input.GetKeyDown(KeyCode.Alpha5))
		{
			// activeSelf is the object's own flag, so a child under an inactive parent still
			// toggles.
			if(!object1.activeSelf)
			{
				object1.SetActive(true);
			}
			else
			{
				object1.SetActive(false);
			}
		}
		
		if(Input.GetKeyDown(KeyCode.Alpha6))
		{
			if(!object2.activeSelf)
			{
				object2.SetActive(true);
			}
			else
			{
				object2.SetActive(false);
			}
		}
		
		if(Input.GetKeyDown(KeyCode.Alpha7))
		{
			if(!object3.activeSelf)
			{
				object3.SetActive(true);
			}
			else
			{
				object3.SetActive(false);
			}
		}
	}
	
}
