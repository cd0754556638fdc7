/*
 * Colors a countdown Text with colors[1] once its number is 5 or lower, and with colors[0]
 * otherwise or when the text is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerColor : MonoBehaviour {
    public Color[] colors;

    void FixedUpdate () {
        if(GetComponent<Text>().text.Length > 0 && int.Parse(GetComponent<Text>().text) <= 5)
            GetComponent<Text>().color = colors[1];
        else
            GetComponent<Text>().color = colors[0];
    }
}
