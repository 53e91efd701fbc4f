/*
 * Applies damage by subtracting it from the HP of the linked transform's soldier.
 */
using UnityEngine;

public class UnitIndividual : MonoBehaviour
{
    public CharacterRenderer.CharacterTransform Trans;

	void Start ()
    {
		
	}
	
	
	void Update ()
    {
		
	}

    public void DamageUnit(int Damage)
    {
        Trans.Sold.HP -= Damage;        
    }
}
