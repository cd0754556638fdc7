/*
 * Hides its own GameObject by deactivating it whenever disappear is called.
 */
using UnityEngine;

public class GenericAnimEvents : MonoBehaviour {

	public void disappear()
	{
		gameObject.SetActive (false);
	}
}
