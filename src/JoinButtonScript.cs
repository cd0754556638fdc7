/*
 * Stores a game index that other code sets and reads; it has no behaviour of its own.
 */
using UnityEngine;

public class JoinButtonScript : MonoBehaviour {

	public int game_index;
}
