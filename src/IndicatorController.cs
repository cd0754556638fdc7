/*
 * Keeps this indicator active only when its parent's name, after the first character, matches the
 * local player.
 */
using UnityEngine;

public class IndicatorController : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// A parent named like "P2" gives 2 - 1 = 1, so the indicator stays only for player id 1.
		if (int.Parse (transform.parent.name.Substring (1)) - 1 != NetworkManager.my_player_id) {
			gameObject.SetActive(false);
		}
	}
}
