/*
 * A flying arrow that turns its nose toward its velocity, removes itself after Life seconds, and
 * damages any unit it touches.
 */
using UnityEngine;

public class ArrowTurn : MonoBehaviour {

	private float ltimer;
	public int Damage = 1000;
	public float Life = 4f;
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		ltimer += Time.deltaTime;
		if(ltimer >= Life){
			Destroy(gameObject);
		}
		transform.forward = Vector3.Slerp(transform.forward,GetComponent<Rigidbody>().velocity.normalized,Time.deltaTime);
	}



	void OnTriggerEnter(Collider collision){
		// Colliders without a UnitIndividual are ignored, and the arrow keeps flying.
		UnitIndividual ui = (UnitIndividual) collision.transform.GetComponent("UnitIndividual");

		if(ui){
			ui.DamageUnit(Damage);
			Destroy(gameObject);
		}


	}

}
