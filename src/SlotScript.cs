/*
 * Marks a lobby slot taken when a player avatar's position lies inside its 2D collider. Each frame
 * it checks avatars 0 to player_count-1 in order, tints the slot with the first match's colour and
 * writes this slot's position into that player's entry. It then asks the NetworkManager on
 * GameManager to re-check readiness.
 */
using UnityEngine;

public class SlotScript : MonoBehaviour {
	public int position;
	public Color[] colors;
	public bool set;

	void Update () {
		set = false;
		for (int i = 0; i < NetworkManager.player_count; i++) {
			GameObject avatar = GameObject.Find ("MainMenuController").GetComponent<MainMenuController>().avatars[i];

			// The first overlapping avatar wins, so lower ids take precedence; colors needs an
			// entry for each player id.
			if (GetComponent<BoxCollider2D>().OverlapPoint(new Vector2(avatar.transform.position.x, avatar.transform.position.y))) {
				GetComponent<SpriteRenderer>().color = colors[i];
				NetworkManager.local_player_positions[i] = position;
				set = true;
				break;
			}
		}

		if (!set) {
			// An empty slot turns white, but the player's stored position is not cleared.
			GetComponent<SpriteRenderer>().color = new Color(1f,1f,1f,1f);
		}
		// Game manager is in charge of send RPC when all the slotcontrols were filled
		GameObject.Find ("GameManager").GetComponent<NetworkManager>().slotChanged ();
	}
}
