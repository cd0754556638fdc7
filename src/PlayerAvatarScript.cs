/*
 * Lets a lobby avatar be dragged with the mouse in world space. Update samples the mouse each
 * frame and, during a drag, stores the world point in the static drag_point. OnMouseDrag moves the
 * avatar and records its player_id in the static dragged_player. dragThis and dropThis place it
 * under the mouse while keeping its own z.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerAvatarScript : MonoBehaviour {
	/// <summary>
	/// Shared by all avatars; each instance's Start resets both of these statics.
	/// </summary>
	public static int dragged_player = 0;
	public static Vector2 drag_point;
	public int player_id;
	public string ip;
	float x;
	float y;
	bool dragging;

	void Start () {
		dragged_player = 0;
		drag_point = new Vector2 (0, 0);
		dragging = false;
	}
	
	void Update () {
		x = Input.mousePosition.x;
		y = Input.mousePosition.y;

		// A depth of minus the camera's z maps the mouse onto the z=0 plane for a camera facing
		// along +z.
		if (dragging)
						drag_point = new Vector2 (Camera.main.ScreenToWorldPoint (new Vector3 (x, y, -Camera.main.transform.position.z)).x, Camera.main.ScreenToWorldPoint (new Vector3 (x, y, -Camera.main.transform.position.z)).y);
	}

	public void setText (string t) {
		transform.Find("Canvas").Find("ip_text").GetComponent<Text> ().text = t;
	}

	void OnMouseUp () {
		dragging = false;
	}

	void OnMouseDrag () {
		dragged_player = player_id;
		dragging = true;
		// Uses the mouse position sampled in Update, placing the avatar on that same plane.
		transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (x,y,-Camera.main.transform.position.z));
	}

	public void dragThis () {
		// Keeps the avatar's current z and converts with the mouse's own z, unlike OnMouseDrag.
		transform.position = new Vector3 (Camera.main.ScreenToWorldPoint (Input.mousePosition).x, Camera.main.ScreenToWorldPoint (Input.mousePosition).y, transform.position.z);
	}

	public void dropThis () {
		dragging = false;
		transform.position = new Vector3 (Camera.main.ScreenToWorldPoint (Input.mousePosition).x, Camera.main.ScreenToWorldPoint (Input.mousePosition).y, transform.position.z);
	}
}
