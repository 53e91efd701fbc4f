using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestWorld
{
	// A new engine with its own empty prefs file.
	public static void Fresh()
	{
		string prefs = Path.Combine(Path.GetTempPath(), "battlesim-tests", "prefs.txt");
		Host.Reset(prefs);
		PlayerPrefs.DeleteAll();
	}

	// The start's menu scene in a new engine.
	public static BattleMenu Menu()
	{
		Fresh();
		return Program.OpenMenu();
	}

	// A still box collider on a layer, as a scene's ground or wall.
	public static void Box(string name, int layer, Vector3 center, Vector3 size)
	{
		GameObject g = new GameObject(name);
		g.layer = layer;
		BoxCollider b = g.AddComponent<BoxCollider>();
		b.center = center; b.size = size;
	}

	// The battle's companies, in the order TheBattleMaker made them.
	public static CompanyAI[] Companies()
	{
		return GameObject.FindGameObjectsWithTag("company").Select(g => g.GetComponent<CompanyAI>()).ToArray();
	}
}
