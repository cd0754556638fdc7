/*
 * Animates a renderer's texture and transform. Update scrolls the main texture offset, flips and
 * scales the vertical speed on a long/short timer, and can pulse the scale and sway the rotation
 * with sine waves. setZoomLevel and setDisplacementLevel start coroutines that ease the scale
 * toward a multiple of the original and wind the horizontal speed down. forceReverse jumps into
 * the reverse phase at once.
 */
using UnityEngine;
using System.Collections;

public class ScrollTexture : MonoBehaviour {

		public bool pulse;
		public bool rotate;
		public float speed_x;
		public float speed_y;
		public float pulse_strength;
		public float pulse_speed;
		public float rotate_strength;
		public float rotate_speed;
		public float large_interval;
		public float short_interval;
		public float speed_change_range;

		/// <summary>
		/// Offsets wrap to stay roughly within -1..1.
		/// </summary>
		float offset_x;
		float offset_y;
		float interval_counter;
		bool moving_forward = true;


		Vector3 original_size;
		Quaternion qStart;
		Quaternion qEnd;
		float zoom_step;
		float zoom_level = 1;
		float zoom_speed = 1;
		float zoom_decay = 0.5f;
		float zoom_time = 2f;
		float displacement_level;
		float displacement_speed = 5;
		float displacement_decay = 0.5f;
		float displacement_time = 1f;

		void Start () {
				original_size = transform.localScale;

				// Calculate rotation start and end points
				qStart = Quaternion.AngleAxis (transform.rotation.eulerAngles.z + rotate_strength, Vector3.forward);
				qEnd = Quaternion.AngleAxis (transform.rotation.eulerAngles.z - rotate_strength, Vector3.forward);

				interval_counter = Time.time;
		}

		void Update () {

				if (moving_forward) {
						// The forward phase lasts large_interval and the reverse phase
						// short_interval. Entering reverse multiplies speed_y by
						// -speed_change_range and leaving divides by it, so speed 2 with range 3
						// becomes -6, then 2 again.
						if (Time.time - interval_counter > large_interval) {
								moving_forward = false;
								speed_y *= -speed_change_range;
								interval_counter = Time.time;
						}
				} else {
						if (Time.time - interval_counter > short_interval) {
								moving_forward = true;
								speed_y /= -speed_change_range;
								interval_counter = Time.time;
						}
				}

				// Moves per frame, not per second, scaled down by 1000.
				offset_x -= speed_x / 1000;
				offset_y -= speed_y / 1000;

				// Wraps by one tile, once per frame.
				if (offset_x < -1) {
						offset_x += 1;
				} else if (offset_x > 1) {
						offset_x -= 1;
				}

				if (offset_y < -1) {
						offset_y += 1;
				} else if (offset_y > 1) {
						offset_y -= 1;
				}

				// Renderer.material gives this renderer its own material instance.
				GetComponent<Renderer> ().material.mainTextureOffset = new Vector2 (offset_x, offset_y);


				// (sin+1)/2 maps the wave to 0..1, sweeping between the original size and
				// original*pulse_strength.
				if (pulse)
						transform.localScale = Vector3.Lerp (original_size, original_size * pulse_strength, (Mathf.Sin (Time.time * pulse_speed) + 1) / 2);

				if (rotate)
						transform.rotation = Quaternion.Lerp (qStart, qEnd, (Mathf.Sin (Time.time * rotate_speed) + 1) / 2);
		}

		/// <summary>
		/// Each call starts another coroutine; earlier ones keep running and share zoom_step.
		/// </summary>
		public void setZoomLevel (float level) {
				zoom_level = level;
				zoom_step = 0;
				StartCoroutine (adjustZoom ());
		}

		IEnumerator adjustZoom () {
				while (zoom_step < this.zoom_time) {
						zoom_step += Time.deltaTime;
						var t = zoom_step / this.zoom_time;
						// Smootherstep curve 6t^5 - 15t^4 + 10t^3; lerping from the current scale
						// with it reaches the target when t hits 1 after zoom_time seconds.
						t = t * t * t * (t * (6f * t - 15f) + 10f);

						transform.localScale = Vector3.Lerp (transform.localScale, original_size * zoom_level, t);
						yield return null;
				}
		}

		public void setDisplacementLevel (float level) {
				// Sets the horizontal speed to the level; the coroutine then subtracts
				// displacement_decay each frame for displacement_time seconds and finally sets it
				// to 0.
				displacement_level = level;
				speed_x = displacement_level;
				StartCoroutine (adjustDisplacement ());
		}

		IEnumerator adjustDisplacement () {
				float tiempo = Time.time;
				while (Time.time - tiempo < this.displacement_time) {
						speed_x -= displacement_decay;
						yield return null;
				}
			speed_x = 0;
		}
		
		public void forceReverse () {
				// The flip happens only while |speed_y| is under 10, but the phase and timer reset
				// regardless, and leaving the phase still divides by the range.
				if (Mathf.Abs(speed_y) < 10)
					speed_y *= -speed_change_range;
				moving_forward = false;
				interval_counter = Time.time;
		}
}
