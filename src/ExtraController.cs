/*
 * For id 0, shows exactly one of three child sprites at random or hides all three; other ids do
 * nothing.
 */
using UnityEngine;

public class ExtraController : MonoBehaviour {

	public void Activate(int id) {
        switch (id) {
            case 0:
                transform.Find("sprite_0").gameObject.SetActive(false);
                transform.Find("sprite_1").gameObject.SetActive(false);
                transform.Find("sprite_2").gameObject.SetActive(false);
                // All three are hidden first so only this one stays visible; Range(0,3) yields 0,
                // 1 or 2.
                transform.Find("sprite_" + Random.Range(0,3)).gameObject.SetActive(true);
                break;
        }
	}

    public void Deactivate(int id) {
        switch (id) {
            case 0:
                transform.Find("sprite_0").gameObject.SetActive(false);
                transform.Find("sprite_1").gameObject.SetActive(false);
                transform.Find("sprite_2").gameObject.SetActive(false);
                break;
        }
    }
	
}
