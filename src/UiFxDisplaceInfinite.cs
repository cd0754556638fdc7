/*
 * Moves a UI element every fixed step and snaps it back to start_x, start_y once it passes
 * limit_x.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiFxDisplaceInfinite : MonoBehaviour {

    public float speed = 8;

    public float limit_x = -280.0f;
    public float limit_y = -280.0f;

    public float start_x = 272.0f;
    public float start_y = 272.0f;

    void FixedUpdate () {

        float x = GetComponent<RectTransform> ().anchoredPosition.x;
        float y = GetComponent<RectTransform> ().anchoredPosition.y;

        // The direction comes from where the limit lies relative to the start. Toward a lower
        // limit, both x and y drop by speed; otherwise only x grows. With the defaults, x steps
        // 272, 264, and so on, resetting once it reaches -280 or below.
        if (limit_x < start_x) {
            if (x <= limit_x)
                GetComponent<RectTransform> ().anchoredPosition = new Vector2 (start_x, start_y);
            else
                GetComponent<RectTransform> ().anchoredPosition = new Vector2 (x - speed, y - speed);
        } else {
            if (x >= limit_x)
                GetComponent<RectTransform> ().anchoredPosition = new Vector2 (start_x, start_y);
            else
                GetComponent<RectTransform> ().anchoredPosition = new Vector2 (x + speed, y);
        }
    }
}
