using UnityEngine;

public class KillUnitCollision : MonoBehaviour
{
	public Rigidbody bod;
	public int Damage = 1000;
    // Update is called once per frame
    void Update()
    {
		if (bod)
		{
			if (Input.GetKeyUp(KeyCode.I))
			{
				bod.useGravity = true;
			}
		}
    }
	void OnTriggerEnter(Collider collision)
	{
		// The component is looked up by string name, so renaming UnitIndividual breaks this lookup
		// without a compile error.
		UnitIndividual hitObject = (UnitIndividual)collision.transform.GetComponent("UnitIndividual");

		if (hitObject)
		{


			hitObject.DamageUnit(Damage);



		}
	}
}
