/*
 * Sets the attached camera to sort transparent objects along its view axis.
 */
using UnityEngine;

public class CameraDepthSorting : MonoBehaviour {

    void Awake() {
        GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
    }
}
