using UnityEngine;

public static partial class Scenes {
	// game_0 (Run) and game_1 (Stop).
	public static void Game(int mode) {
	}
}
