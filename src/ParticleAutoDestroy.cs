/*
 * Destroys its own object once the assigned particle system's duration has passed after Start.
 */
using UnityEngine;

public class ParticleAutoDestroy : MonoBehaviour {
		public ParticleSystem particle;

		void Start () {
				Destroy (gameObject, particle.duration);
		}
}
