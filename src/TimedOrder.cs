/*
 * Once the K key is released, adds scaled frame time each frame; when TimeToOrder seconds have
 * passed it stops counting and sets Defend false on the assigned CompanyAI.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimedOrder : MonoBehaviour
{

    public CompanyAI ai;
    float timer;
    bool Started;
    public float TimeToOrder = 30;

	
	
	void Start () {
		
	}

	void Update ()
    {
        if (Input.GetKeyUp(KeyCode.K))
        {
            Started = true;
        }

        if (Started)
        {
            timer += Time.deltaTime;
            if (timer >= TimeToOrder)
            {
                Started = false;
                ai.Defend = false;
            }
        }
    }

}
