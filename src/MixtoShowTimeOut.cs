/*
 * Hides its game object five seconds after it becomes active; the flag keeps Update from
 * rescheduling the timer every frame.
 */
using UnityEngine;

public class MixtoShowTimeOut : MonoBehaviour
{
    private bool hiding;

    private void Update()
    {
        if (gameObject.activeSelf && !hiding)
        {
            hiding = true;
            Invoke("hide", 5f);
        }
    }

    private void hide()
    {
        gameObject.SetActive(false);
        hiding = false;
    }
}
