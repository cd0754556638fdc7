/*
 * Spins a blast decal's child sprite to a random angle once, at start.
 */
using UnityEngine;

public class BlastDecalAutoRotation : MonoBehaviour {
	void Start() {
		// Integer Random.Range excludes 360, giving whole degrees 0 to 359.
		transform.Find("sprite").Rotate(0, 0, Random.Range(0, 360));
	}
}
