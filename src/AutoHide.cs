using UnityEngine;

/// <summary>
/// AutoHide
/// 
/// use:
/// - put this script in a GameObject and attach a delay value
/// - call autoHide() into OnEnable() to autoHide after delay
/// </summary>
public class AutoHide : MonoBehaviour {
	public float delay;
	
	private void OnEnable() {
		autoHide();
	}

	private void OnDisable() {
		// Cancelling the pending call makes each enable start a full new delay, so a timer left
		// from an earlier activation can't hide the object early.
		cancelHide();
	}

	public void autoHide() {
		// Invoked by method name as a string, so renaming waitAndHide stops the hide without any
		// compile error.
		Invoke("waitAndHide", delay);
	}

	public void cancelHide() {
		CancelInvoke("waitAndHide");
	}

	void waitAndHide() {
		gameObject.SetActive(false);
	}
}
