// The start: plays the engine's part. It loads the menu, lets the player's choice stand (the slots saved by an
// earlier run, else the first category in the first two slots), presses Start, plays the battle, presses K at
// the prompt, and ends when SlowTime names the victor.
using System;
using UnityEngine;

public static class Program
{
	public static int Main()
	{
		BattleMenu menu = OpenMenu();
		if (!StartBattle(menu)) return Fail("The armies were never ready");
		if (!Fight()) return Fail("No victor within the frame bound");
		Console.WriteLine(Scenes.Battle.Victorious.text + " (" + Time.frameCount + " frames)");
		return 0;
	}

	// The menu scene after its first frames; with no saved slots the player picks the first category in two.
	public static BattleMenu OpenMenu()
	{
		Scenes.Register();
		Host.LoadScene("Menu");
		Host.Frames(3);
		BattleMenu menu = Scenes.Menu;
		if (!PlayerPrefs.HasKey("cat1"))
			for (int i = 0; i < 2; i++) menu.PlayerBattle[i].category.value = 1;
		Host.Frames(2);
		return menu;
	}

	// The Start button (save the slots, start the battle), then the battle's frames until the prompt shows.
	public static bool StartBattle(BattleMenu menu)
	{
		menu.SaveLast();
		menu.StartBattle();
		Host.Frame();
		return Host.RunUntil(() => InGameMenu.Ready, 2000);
	}

	// K, then the battle until SlowTime names the victor.
	public static bool Fight()
	{
		Host.Press(KeyCode.K);
		return Host.RunUntil(() => CompanyAI.BattleOver, 20000) && Host.RunUntil(() => Scenes.Battle.Victorious.gameObject.activeSelf, 5);
	}

	static int Fail(string why)
	{
		Console.WriteLine(why);
		return 1;
	}
}
