/*
 * Spins the sprite by a fixed angle each frame. At random intervals, change reverses the spin, may
 * mirror the sprite on either axis, and may pick a new colour from colors.
 */
using UnityEngine;

public class DiscoVariantController : MonoBehaviour {

    private float beat_timer;
    public Color[] colors;
    private float beat_time = 0.5f;
    private float rotate_speed = -1f;
    private float change_time = 0.5f;

    // Use this for initialization
    void Start () {
        beat_timer = Time.time;	
	}
	
	// Update is called once per frame
	void Update () {
        transform.Rotate(new Vector3(0, 0, rotate_speed));
        if (Time.time-beat_timer > change_time)
        {
            change();
        }
	}

    void change() {
        beat_timer = Time.time;
        // The integer Random.Range excludes its upper bound, so the multiplier is 2 to 6, giving
        // 1.0 to 3.0 seconds.
        change_time = beat_time*Random.Range(2,7);
        rotate_speed = -rotate_speed;
        // Range(0, 2) returns 0 or 1, so each flip or recolour has an even chance.
        if (Random.Range(0, 2) == 0)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
        if (Random.Range(0, 2) == 0)
        {
            transform.localScale = new Vector3(transform.localScale.x, -transform.localScale.y, transform.localScale.z);
        }
        if (Random.Range(0, 2) == 0)
        {
            // The colors array needs at least one entry, or this index throws.
            GetComponent<SpriteRenderer>().color = colors[Random.Range(0,colors.Length)];
        }
    }
}
