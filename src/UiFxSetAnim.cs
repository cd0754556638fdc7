/*
 * Plays the Animator state named anim_var on first start and again each time the object is
 * re-enabled.
 */
using UnityEngine;

public class UiFxSetAnim : MonoBehaviour {

    public string anim_var;

    void Start() {
        GetComponent<Animator> ().Play (anim_var);
    }

    void OnEnable() {
        GetComponent<Animator> ().Play (anim_var);
    }
}
