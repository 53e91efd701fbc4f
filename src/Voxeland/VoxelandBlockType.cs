/*
 * A serializable settings record for one block type, holding its textures, colors, tiling, grass
 * and fill flags, and prefab list.
 */
using UnityEngine;
using System;


namespace Voxeland
{

[Serializable]
public class VoxelandBlockType 
{
	public string name;
	
	public Texture texture = null;
	public Texture bumpTexture = null;
	public Texture specGlossMap = null;
	public Color specular;

	public Color color = new Color(0.77f, 0.77f, 0.77f, 1);
	public float tile = 0.25f; // 1/4
	public bool grass = true;
	public Color grassTint = Color.white;
	public float smooth = 1;



	public bool filledPrefabs = false;
	public bool filledTerrain = true;
	public bool filledAmbient = true;

	/// <summary>
	/// Starts as an empty array rather than null.
	/// </summary>
	public Transform[] prefabs = new Transform[0];


	/// <summary>
	/// One flag sets both terrain and ambient fill, while prefab fill stays false.
	/// </summary>
	public VoxelandBlockType(string n, bool f) 
	{
		name = n;
		filledTerrain = f;
		filledAmbient = f;
	}
}
}
