using UnityEngine;
using System.Collections;

public class GooglyEyesScript : MonoBehaviour {

	private float max_angle = 20f;
	private float speed = 10f;

	private float max_spin = 50f;
	private float spin_time = 1.6f;

	private float spin_step;

	private int direction = 1;
	private bool shake;
	
	private Quaternion qStart;
	private Quaternion qEnd;
	// Use this for initialization
	void Start () {
		qStart = Quaternion.AngleAxis(max_angle, Vector3.forward);
		qEnd = Quaternion.AngleAxis(-max_angle, Vector3.forward);

		StartCoroutine (RandomShake ());
	}

	void FixedUpdate()
	{
		// Tilting right past 0.75 of gravity restarts the spin each step while held.
		if(Input.acceleration.normalized.x > 0.75)
		{
			Shake();
		}

		if (shake) {
			if(spin_step < spin_time)
			{
				spin_step += Time.deltaTime;
				float value = spin_step / spin_time;
				
				// Ease-out: 1 - sin(t*pi/2) falls from 1 to 0, so spin per step starts at max_spin
				// and slows to zero.
				value = 1 - (Mathf.Sin(value * Mathf.PI * 0.5f));
				float angle = Mathf.Lerp(0, max_spin, value);
				
				transform.Rotate(Vector3.forward, angle * direction);
			}
			else
			{
				shake = false;
				// Each finished spin schedules the next random one, two to nine whole seconds
				// later; one still waiting from before a tilt is dropped.
				StopAllCoroutines ();
				StartCoroutine (RandomShake ());
			}
		} else {
			// Idle wobble swings between +20 and -20 degrees, mapping sine from [-1,1] to [0,1].
			transform.rotation = Quaternion.Lerp(qStart, qEnd, (Mathf.Sin(Time.time * speed) + 1.0f) / 2.0f);
		}
	}

	void Shake()
	{
		shake = true;
		spin_step = 0;
	}

	IEnumerator RandomShake()
	{
		yield return new WaitForSeconds (Random.Range (2, 10));

		Shake ();
	}
}
