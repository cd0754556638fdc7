/*
 * Sets this Image to opaque white, then lowers alpha by 0.02 per fixed step and deactivates the
 * object after about 50 steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiFxSimplefade : MonoBehaviour {

    Image img;

	void Start () {
        img = GetComponent<Image>();
        img.color = new Color(1,1,1,1);
	}
	
	void FixedUpdate () {
        if(img.color.a > 0) {
            img.color = new Color(1,1,1,img.color.a-0.02f);
            if(img.color.a <= 0) {
                gameObject.SetActive(false);
            }
        }
	}
}
