/*
 * Base for the game tests: before each test the constructor puts the engine, the random seed, the
 * store and ad results, and the game's global and network statics back to fixed values. The
 * helpers look up scene objects and texts by name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Every test starts from nothing: the stand-in's state and the game's statics reset, host/'s scenes
// registered. Boot() starts the game as host/ does, up to the initialised menu.
public abstract class GameTest {
	protected GameTest() {
		Engine.Reset();
		// A fixed seed makes the random draws repeat from run to run.
		UnityEngine.Random.InitState(7);
		Soomla.Store.Market.Pays = false;
		// Purchases fail and ads report skipped unless a test sets otherwise.
		Advertisement.Result = ShowResult.Skipped;
		GlobalManager.current_mode = 0;
		GlobalManager.current_variant = 0;
		GlobalManager.current_duration = 3;
		GlobalManager.ResetModifiers();
		GlobalManager.mixtonite = 0;
		GlobalManager.infinite_power = false;
		GlobalManager.show_me_the_money = true;
		GlobalManager.items_blocked = false;
		GlobalManager.unlock_marker = false;
		GlobalManager.extras_unlocks[1] = GlobalManager.extras_unlocks[3] = false;
		NetworkManager.my_player_id = 0;
		NetworkManager.player_count = 0;
		NetworkManager.local_player_positions = null;
		NetworkManager.all_players_ready = false;
		ModIndicator.current_mods.Clear();
		Scenes.RegisterAll();
	}

	protected static void Boot() {
		Engine.LoadScene("boot");
		Engine.Run(0.5f);
	}

	protected static void Frames(float seconds) { Engine.Run(seconds); }
	protected static GameObject Find(string name) { return GameObject.Find(name); }
	protected static string TextOf(GameObject go) { return go.GetComponent<Text>().text; }
	protected static MainMenuController Menu { get { return Find("MainMenuController").GetComponent<MainMenuController>(); } }
	protected static NetworkManager Net { get { return Find("GameManager").GetComponent<NetworkManager>(); } }
	protected static SoundManager Sound { get { return Find("GameManager").GetComponent<SoundManager>(); } }
}
