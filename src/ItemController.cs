/*
 * Draws an item's cooldown overlay: startCooldown records the start time and duration, then each
 * frame Update shrinks the frozen bar's height from 150 to 0 over that duration, after which both
 * overlays are hidden and GlobalManager.items_blocked is cleared.
 */
using UnityEngine;

public class ItemController : MonoBehaviour {

	private bool cooling_down;
	private float cooldown_time;
	private float cooldown_timer;

	private GameObject freeze_mask;
	private GameObject blocked;

	// Use this for initialization
	void Start () {
		freeze_mask = transform.Find ("freezemask").gameObject;
		blocked = transform.Find ("blocked").gameObject;
	}
	
	// Update is called once per frame
	void Update () {

		if (cooling_down) {

			freeze_mask.SetActive(true);
			blocked.SetActive(true);

			float elapsed = Time.time - cooldown_timer;
				
			// Halfway through a 4-second cooldown, height is 150 - 0.5 * 150 = 75.
			float height = 150f - (elapsed / cooldown_time) * 150f;


			float currentwidth = freeze_mask.transform.Find("frozen").GetComponent<RectTransform>().sizeDelta.x;
			freeze_mask.transform.Find("frozen").GetComponent<RectTransform>().sizeDelta = new Vector2(currentwidth,height);

			if (elapsed >= cooldown_time)
				cooling_down = false;

		} else {
			freeze_mask.SetActive(false);
			blocked.SetActive(false);
			GlobalManager.items_blocked = false;
		}
	}

	public void startCooldown(float t)
	{
		cooldown_timer = Time.time;
		cooldown_time = t;
		cooling_down = true;
	}
}
