/*
 * While the parent Mixto is handled or flying, pins this shadow child at height 0.3, 0.15 back on
 * z from its parent; otherwise it stays where the hierarchy puts it.
 */
using UnityEngine;

public class ShadowFix : MonoBehaviour {

		void FixedUpdate () {
				if (transform.parent.gameObject.GetComponent<Mixto> ().handling || transform.parent.gameObject.GetComponent<Mixto> ().flying) {
						transform.position = new Vector3 (transform.parent.position.x, 0.3f, transform.parent.position.z - 0.15f);
				}
		}
}
