using UnityEngine;

/// <summary>
/// AutoMarketPrice
/// 
/// use:
/// - put this script in a UI element (eg: Text) and attach a value (eg: "MINERUSM-ITEM-A")
/// </summary>
public class AutoMarketPrice : MonoBehaviour {
	public string item_id;

	private void Start() {
		string price = GlobalManager.GetMarketPrice(item_id);
		// An empty price leaves the Text's existing content in place as a fallback.
		if (price != string.Empty)
			GetComponent<UnityEngine.UI.Text>().text = price;
	}
}
