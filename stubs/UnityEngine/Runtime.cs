// Stand-in for the Unity engine: time, input that host/ or a test sets, screen, application,
// log, PlayerPrefs in memory and Resources read from the Resources folder beside the build.
// Written from the scripts' calls; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine {
	public static class Time {
		public static float time, deltaTime, realtimeSinceStartup;
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static int frameCount;
		internal static void Reset() { time = deltaTime = realtimeSinceStartup = 0; fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0; }
	}

	public enum KeyCode { None, Escape, LeftArrow, RightArrow }
	public enum TouchPhase { Began, Moved, Ended, Canceled }
	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	// Input that host/ or a test sets: the mouse, keys and acceleration. There are no touches.
	public static class Input {
		public static Vector3 mousePosition;
		public static Vector3 acceleration;
		static readonly HashSet<int> held = new HashSet<int>(), held_before = new HashSet<int>(), was_held = new HashSet<int>();
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keys_before = new HashSet<KeyCode>(), keys_was = new HashSet<KeyCode>();

		public static void SetMouseButton(int button, bool down) { if (down) held.Add(button); else held.Remove(button); }
		public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }

		internal static void BeginFrame() {
			was_held.Clear(); was_held.UnionWith(held_before); held_before.Clear(); held_before.UnionWith(held);
			keys_was.Clear(); keys_was.UnionWith(keys_before); keys_before.Clear(); keys_before.UnionWith(keys);
		}
		internal static void Reset() {
			held.Clear(); held_before.Clear(); was_held.Clear(); keys.Clear(); keys_before.Clear(); keys_was.Clear();
			mousePosition = Vector3.zero; acceleration = Vector3.zero;
		}

		public static bool GetMouseButton(int b) { return held_before.Contains(b); }
		public static bool GetMouseButtonDown(int b) { return held_before.Contains(b) && !was_held.Contains(b); }
		public static bool GetMouseButtonUp(int b) { return !held_before.Contains(b) && was_held.Contains(b); }
		public static bool GetKey(KeyCode k) { return keys_before.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return keys_before.Contains(k) && !keys_was.Contains(k); }
		/// <summary>
		/// Always empty here, where Unity lists each current touch on a touch screen.
		/// </summary>
		public static Touch[] touches { get { return new Touch[0]; } }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class Screen {
		/// <summary>
		/// Fixed sizes and density here, where Unity reads them from the display.
		/// </summary>
		public static int width = 1280, height = 720;
		public static float dpi = 320f;
		public static int sleepTimeout;
	}

	public enum SystemLanguage { English, Spanish, French }

	public static class Application {
		public static string version = "1.0";
		public static bool isEditor = true;
		public static int targetFrameRate;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static string loadedLevelName = "";
		public static string lastOpenedURL;

		/// <summary>
		/// Only records the address in lastOpenedURL, where Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url) { lastOpenedURL = url; }
		public static void LoadLevel(string name) { Engine.RequestLoad(name); }
		public static AsyncOperation LoadLevelAsync(string name) { Engine.RequestLoad(name); return new AsyncOperation(); }
		internal static void Reset() { loadedLevelName = ""; lastOpenedURL = null; systemLanguage = SystemLanguage.English; }
	}

	/// <summary>
	/// Has no members here, where Unity's AsyncOperation reports isDone and progress.
	/// </summary>
	public class AsyncOperation : YieldInstruction { }

	public static class Debug {
		public static readonly List<string> lines = new List<string>();
		public static void Log(object message) {
			string s = message == null ? "Null" : message.ToString();
			lines.Add(s);
			Console.WriteLine(s);
		}
	}

	// In memory, for the process.
	public static class PlayerPrefs {
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static int GetInt(string key, int def = 0) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : def; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static string GetString(string key, string def = "") { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : def; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static void DeleteAll() { values.Clear(); }
	}

	public static class Handheld {
		public static int vibrations;
		/// <summary>
		/// Only counts the calls, where Unity vibrates the device.
		/// </summary>
		public static void Vibrate() { vibrations++; }
	}

	public static class AudioSettings {
		/// <summary>
		/// In this stub it follows Time.realtimeSinceStartup, where Unity gives the audio system's
		/// own clock.
		/// </summary>
		public static double dspTime { get { return Time.realtimeSinceStartup; } }
		/// <summary>
		/// Fixed here, where Unity reports the output device's rate.
		/// </summary>
		public static int outputSampleRate = 44100;
	}

	// Assets: blank placeholders that keep a name.
	public class Sprite : Object { }
	public class AudioClip : Object { public float length = 1f; }
	public class TextAsset : Object { public string text = ""; }
	public class RuntimeAnimatorController : Object { }

	// Reads the Resources folder beside the build output: a file's name without its extension is the
	// asset's name, the extension gives its type; a folder is a sprite sheet. Prefabs are the ones
	// that host/ registers.
	public static class Resources {
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		static Object Load(string path, Type type) {
			Object prefab;
			if (registered.TryGetValue(path, out prefab)) return type.IsInstanceOfType(prefab) ? prefab : null;
			string dir = Path.GetDirectoryName(Path.Combine(Root, path));
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*")) {
				Object asset = Asset(file);
				if (asset != null && type.IsInstanceOfType(asset)) return asset;
			}
			string sheet = Path.Combine(Root, path);
			if (Directory.Exists(sheet) && type.IsAssignableFrom(typeof(Sprite))) return LoadAll<Sprite>(path).FirstOrDefault();
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object {
			string dir = Path.Combine(Root, path);
			List<T> found = new List<T>();
			if (Directory.Exists(dir)) {
				foreach (string file in Directory.GetFiles(dir).OrderBy(f => Regex.Replace(Path.GetFileName(f), @"\d+", m => m.Value.PadLeft(10, '0')), StringComparer.Ordinal)) {
					T asset = Asset(file) as T;
					if (asset != null) found.Add(asset);
				}
			} else {
				T one = Load<T>(path);
				if (one != null) found.Add(one);
			}
			return found.ToArray();
		}

		static Object Asset(string file) {
			Object asset;
			if (loaded.TryGetValue(file, out asset)) return asset;
			string name = Path.GetFileNameWithoutExtension(file);
			switch (Path.GetExtension(file)) {
				case ".png": asset = new Sprite(); break;
				case ".wav": asset = new AudioClip(); break;
				case ".controller": asset = new RuntimeAnimatorController(); break;
				case ".txt": asset = new TextAsset { text = File.ReadAllText(file) }; break;
				default: return null;
			}
			asset.name = name;
			loaded[file] = asset;
			return asset;
		}
	}
}
