using System;
using UnityEngine;
using UnityEngine.UI;

// The start: plays the engine's part. Registers the scenes in build order, loads the first, steps
// frames for a few simulated seconds and prints what the game logs and what the menu shows.
public static class Program {
	public static int Main() {
		Scenes.RegisterAll();
		Engine.LoadScene(Scenes.build_order[0]);
		Engine.Run(3f);

		MainMenuController menu = GameObject.Find("MainMenuController").GetComponent<MainMenuController>();
		Console.WriteLine("scene: " + Application.loadedLevelName);
		Console.WriteLine("version: " + menu.menu.transform.Find("version_txt").GetComponent<Text>().text);
		Console.WriteLine("create button: " + menu.create_button.transform.Find("Text").GetComponent<Text>().text);
		Console.WriteLine("find button: " + menu.find_button.transform.Find("Text").GetComponent<Text>().text);
		Console.WriteLine("tutorial open: " + menu.menu.transform.Find("HelpPanel").gameObject.activeSelf);
		return 0;
	}
}
