/*
 * Shows or hides groups of renderers depending on whether Player is inside this room's trigger.
 * Start collects the renderers under Visible and NotVisible. Update applies PlayerEnter or
 * PlayerExit once at the start and then on each change of PlayerPresent. While any partner reports
 * the player present, this room makes no change; a change missed then is applied later, because
 * last is updated only when a change is applied.
 */
using UnityEngine;
using System.Collections.Generic;



[System.Serializable]
public class OCRoom : MonoBehaviour
{

	public Transform Player;
	public bool PlayerPresent;
	public OCRoom[] Partners;

	private bool last;
	private bool Startvis;
	public GameObject[] Visible;
	public GameObject[] NotVisible;

	private List<Renderer> visible;
	private List<Renderer> notvisible;


	private void Start()
	{
		Startvis = true;
		visible = new List<Renderer>();
		notvisible = new List<Renderer>();

		for (int n = 0; n < Visible.Length; n++)
		{
			Renderer[] renderers;
			renderers = Visible[n].GetComponentsInChildren<Renderer>();
			for (int m = 0; m < renderers.Length; m++)
			{
				visible.Add(renderers[m]);
			}	
		}
		for (int n = 0; n < NotVisible.Length; n++)
		{
			notvisible.AddRange(NotVisible[n].GetComponentsInChildren<Renderer>());
		}
	}


	private void Update()
	{
		bool neighboursee = false;
		if (Partners.Length > 0)
		{
			for (int n = 0; n < Partners.Length; n++)
			{
				if (Partners[n].PlayerPresent)
				{
					neighboursee = true;
				}
			}
		}


		if (!neighboursee)
		{
			if (Startvis || PlayerPresent != last)
			{
				Startvis = false;
				last = PlayerPresent;
				if (PlayerPresent)
				{
					PlayerEnter();
				}
				else
				{
					PlayerExit();
				}
			}
		}
	}



	private void PlayerExit()
	{
		for (int n = 0; n < visible.Count; n++)
		{
			visible[n].enabled = false;
		}
		for (int n = 0; n < notvisible.Count; n++)
		{
			notvisible[n].enabled = true;
		}
	}

	private void PlayerEnter()
	{
		for (int n = 0; n < visible.Count; n++)
		{
			visible[n].enabled = true;
		}
		for (int n = 0; n < notvisible.Count; n++)
		{
			notvisible[n].enabled = false;
		}
	}


	private void OnTriggerEnter(Collider other)
	{
		// Only Player's own transform counts; a collider on one of its children has a different
		// transform and is ignored.
		if (other.transform == Player)
		{
			PlayerPresent = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.transform == Player)
		{
			PlayerPresent = false;
		}
	}



}
