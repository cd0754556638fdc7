using UnityEngine;

public static partial class Scenes {
	// game_2, the solo challenge.
	public static void Solo() {
	}
}
