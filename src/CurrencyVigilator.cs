/*
 * Shows the player's currency in a child Text label, or swaps in a child "infinite" object while
 * GlobalManager.infinite_power is set. Start picks which child is visible. Update refreshes the
 * label from GlobalManager.mixtonite every frame while show_me_the_money is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyVigilator : MonoBehaviour {

    public int balance;

    void Start() {
        if (GlobalManager.infinite_power)
        {
            transform.Find("Text").gameObject.SetActive(false);
            transform.Find("infinite").gameObject.SetActive(true);
        }
        else
        {
            transform.Find("Text").gameObject.SetActive(true);
            transform.Find("infinite").gameObject.SetActive(false);
            ShowMeTheMoney();
        }
        
        
	}
	
	// Update is called once per frame
	void Update () {
        if(!GlobalManager.infinite_power){
            if (GlobalManager.show_me_the_money)
            {
                ShowMeTheMoney();
            }
        } else {
            // Update never switches back to the label once infinite_power turns on.
            transform.Find("Text").gameObject.SetActive(false);
            transform.Find("infinite").gameObject.SetActive(true);
        }
	}

    void ShowMeTheMoney() {
        balance = GlobalManager.mixtonite;
        // Appending an empty string converts the int balance to its text form.
        transform.Find("Text").GetComponent<Text>().text = balance + "";
    }

    public void SetBalance(int amount) {
        balance = amount;
        transform.Find("Text").GetComponent<Text>().text = balance + "";
    }

    /// <summary>
    /// Shows the stored balance, so the amount argument has no effect.
    /// </summary>
    public void SetText(int amount) {
        transform.Find("Text").GetComponent<Text>().text = balance + "";
    }
    
}
