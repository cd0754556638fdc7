using UnityEngine;
using System;
using System.Collections;

public static class SuperHelpers {

	/// <summary>
	/// Used when the screen reports no dpi (Screen.dpi is 0 where it cannot be read).
	/// </summary>
	const float fallback_dpi = 160f;

	/// <summary>
	/// Screen pixels in one centimetre; e.g. 254 dpi gives 100.
	/// </summary>
	public static float ScreenPixelsPerCm {
		get {
			float dpi = Screen.dpi;
			if(dpi <= 0f) dpi = fallback_dpi;
			return dpi / 2.54f;
		}
	}

	/// <summary>
	/// True percent times out of 100: 0 never, 100 always.
	/// </summary>
	public static bool getChance(int percent){
		return UnityEngine.Random.Range(0, 100) < percent;
	}

	/// <summary>
	/// Shuffles the first n entries in place (Fisher-Yates) and leaves the rest; returns the same array.
	/// </summary>
	public static int[] shuffleIArray(int[] array, int n){
		if(n > array.Length) n = array.Length;
		for(int i = n - 1; i > 0; i--){
			int j = UnityEngine.Random.Range(0, i + 1);
			int tmp = array[i];
			array[i] = array[j];
			array[j] = tmp;
		}
		return array;
	}

	public static T GetRandomEnum<T>(){
		Array values = Enum.GetValues(typeof(T));
		return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
	}

	/// <summary>
	/// Moves the camera by random offsets of up to magnitude on x and y every frame for seconds,
	/// then puts it back where it was.
	/// </summary>
	public static IEnumerator ShakeCam(GameObject cam, float seconds, float magnitude){
		Vector3 origin = cam.transform.localPosition;
		float elapsed = 0f;
		while(elapsed < seconds){
			elapsed += Time.deltaTime;
			cam.transform.localPosition = origin + new Vector3(UnityEngine.Random.Range(-magnitude, magnitude), UnityEngine.Random.Range(-magnitude, magnitude), 0f);
			yield return null;
		}
		cam.transform.localPosition = origin;
	}
}
