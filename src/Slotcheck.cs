/*
 * Logs its object's name on start and logs 3D trigger enters and exits; it never touches position,
 * colors or set.
 */
using UnityEngine;

public class Slotcheck : MonoBehaviour {
	public int position;

	public Color[] colors;
	public bool set;

	void Start () {
		Debug.Log ("start in: " + this.name);
	}

	void OnTriggerEnter (Collider other) {
		Debug.Log ("enter");
	}

	void OnTriggerExit (Collider other) {
		Debug.Log ("exit");
	}
}
