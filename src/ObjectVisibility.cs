using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Estimates how lit this object is, from 0 to 1, by summing the tagged lights that can reach it.
/// </summary>
public class ObjectVisibility : MonoBehaviour
{
	public float Visibility;
	public float DefaultAmbient = 0.05f;
	public LayerMask Layers;
	public static List<Light> lights;
	public static bool AddedLights;
	public Color Brightest;
	public Color Darkest;
	public Material BrightIndicate;
	public float MoveMult;

    void Awake()
    {
		
		// The light cache is static and shared. AddedLights is never set here, so each instance's
		// Awake rebuilds it from objects tagged "light".
		if (AddedLights == false)
		{
			lights = new List<Light>();
			var gos = GameObject.FindGameObjectsWithTag("light");
			for (var i = 0; i < gos.Length; i++)
			{
				// An object with the tag but no Light component adds a null entry, and
				// SumLightVisibility then throws on it.
				var light = gos[i].GetComponent<Light>();
				lights.Add(light);
			}
		}

    }

    // Update is called once per frame
    void Update()
    {
		SumLightVisibility();
		if (BrightIndicate)
		{
			Brightest.a = 1;
			Darkest.a = 1;
			BrightIndicate.color = Color.Lerp(Darkest, Brightest, Visibility);
		}
		// MoveMult is reset after use, so anything that changes it has to set it again every
		// frame, before this Update runs.
		MoveMult = 1;
    }
	void SumLightVisibility()
	{
		// get cached copy of our position
		var pos = transform.position;

		// loop through the cache and check if each light is on
		Visibility = 0;
		for (var i = 0; i < lights.Count; i++)
		{
			// Each light contributes half its intensity times its mean colour, so a white light of
			// intensity 1 gives 0.5.
			float lightIntensity = ((lights[i].color.r + lights[i].color.g + lights[i].color.b) / 3) * (lights[i].intensity*0.5f);

			if (lights[i].type == LightType.Directional)
			{
				Vector3 forwardAway = pos;
				// A directional light is tested by casting 9999 units back toward where its rays
				// come from.
				forwardAway = pos - (lights[i].transform.forward * 9999);
				if (IsShaded(pos, forwardAway))
				{
					lightIntensity = 0;
				}


			}
			else
			{
				var dist = Vector3.Distance(pos, lights[i].transform.position);

				// Quadratic falloff to zero at range: at half range a light keeps (1-0.5)^2 = 25%
				// of its value.
				lightIntensity *= Mathf.Pow(1f - Mathf.Min(1f, (dist / lights[i].range)), 2);
				if (lightIntensity > 0.001f)
				{
					// Only shadow-casting lights are raycast, and only when they contribute above
					// 0.001.
					if ((lights[i].shadows == LightShadows.Soft || lights[i].shadows == LightShadows.Hard) && IsShaded(pos, lights[i].transform.position))
					{
						lightIntensity = 0;
					}

				}
			}
			Visibility += lightIntensity;
			
		}
		Visibility += DefaultAmbient;
		Visibility *= MoveMult;
		Visibility = Mathf.Min(1, Visibility);
	}

	/* Check if there are any obstruction between the light and the object
     * so we can ignore the visibility from these lights
     */
	bool IsShaded(Vector3 mypos, Vector3 lightpos)
	{
		bool Blocked = false;
		RaycastHit LightBlockingHit = new RaycastHit();
		Physics.Linecast(mypos, lightpos, out LightBlockingHit, Layers);
		if (LightBlockingHit.transform)
		{
			Blocked = true;
		}
		return Blocked;
	}
}
