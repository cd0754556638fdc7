/*
 * Swaps this Image's sprite to "franja_style_3" when variant 3 is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteSwitcher : MonoBehaviour {

    void Start () {
        if(GlobalManager.current_variant == 3) {
            GetComponent<Image>().sprite = Resources.Load<Sprite>("franja_style_3");
        }
    }
}
