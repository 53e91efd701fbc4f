/*
 * Spawns one individual per frame while Space is held, or once when SpawnNow is ticked, at this
 * transform with forward scaled by 25.
 */
using UnityEngine;

public class TestAISpawn : MonoBehaviour 
{
	public CompanyAI ai;
	public bool SpawnNow;

	void Update()
	{
		if (SpawnNow || Input.GetKey (KeyCode.Space))
		{
			ai.SpawnIndividual (transform.position, transform.rotation, transform.forward * 25);
			SpawnNow = false;
		}
	}
}
