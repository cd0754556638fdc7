// Stand-in for the Unity engine: the built-in components that the scripts use. What renders, sounds
// or emits keeps its state and does nothing else; cameras, colliders and raycasts are real maths.
// Written from the scripts' calls; not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine {
	/// <summary>
	/// Built-in components that keep whatever state the scripts set and read, with camera
	/// projection, box bounds and raycasts worked out as maths.
	/// </summary>
	public enum TransparencySortMode { Default, Orthographic }

	public class Camera : Behaviour {
		/// <summary>
		/// A new camera starts orthographic here, while a new Unity camera starts in perspective.
		/// </summary>
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public TransparencySortMode transparencySortMode;

		// The first active camera.
		public static Camera main {
			get {
				// Unity picks an enabled camera tagged MainCamera; here the tag is not checked.
				foreach (GameObject go in Engine.objects) {
					Camera c = go.GetComponent<Camera>();
					if (c && c.isActiveAndEnabled) return c;
				}
				return null;
			}
		}

		float aspect { get { return (float)Screen.width / Screen.height; } }

		// The point at depth p.z in front of the camera, in world space.
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float nx = p.x / Screen.width * 2f - 1f, ny = p.y / Screen.height * 2f - 1f;
			float half_h = orthographic ? orthographicSize : p.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			return transform.position + transform.rotation * new Vector3(nx * half_h * aspect, ny * half_h, p.z);
		}

		public Ray ScreenPointToRay(Vector3 p) {
			if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0f)), transform.forward);
			return new Ray(transform.position, ScreenToWorldPoint(new Vector3(p.x, p.y, 1f)) - transform.position);
		}
	}

	public class Material {
		public Vector2 mainTextureOffset;
		public Color color = Color.white;
	}

	public class Renderer : Component {
		public Material material = new Material();
		public bool enabled = true;
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	// Remembers the state last played and its parameters.
	public class Animator : Behaviour {
		public RuntimeAnimatorController runtimeAnimatorController;
		public string state;
		public readonly List<string> played = new List<string>();
		public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public void Play(string name) { state = name; played.Add(name); }
		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
	}

	// Remembers what it played.
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float pitch = 1f;
		public bool isPlaying;
		public readonly List<AudioClip> one_shots = new List<AudioClip>();
		public void PlayOneShot(AudioClip c) { one_shots.Add(c); }
		public void PlayOneShot(AudioClip c, float volume) { one_shots.Add(c); }
		public void Play() { isPlaying = true; }
		public void PlayDelayed(float delay) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleSystem : Component {
		/// <summary>
		/// Stays true until Stop is called, while a Unity system that does not loop stops by
		/// itself.
		/// </summary>
		public bool isPlaying;
		public float duration = 1f;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Collider : Component {
		public bool enabled = true;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Vector3 ClosestPointOnBounds(Vector3 p) { return bounds.ClosestPoint(p); }
	}

	// World bounds: the box through the transform chain, as an axis-aligned box around its corners.
	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public override Bounds bounds {
			get {
				Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
				for (int i = 0; i < 8; i++) {
					Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
					Vector3 w = transform.TransformPoint(corner);
					lo = Vector3.Min(lo, w); hi = Vector3.Max(hi, w);
				}
				return new Bounds((lo + hi) * 0.5f, hi - lo);
			}
		}
	}

	public class BoxCollider2D : Component {
		public Vector2 offset;
		public Vector2 size = new Vector2(1, 1);
		public bool OverlapPoint(Vector2 p) {
			Vector3 c = transform.TransformPoint(new Vector3(offset.x, offset.y, 0));
			Vector3 s = transform.lossyScale;
			// Rotation is ignored and only the scaled box around the centre is tested, unlike
			// Unity, which tests the rotated box.
			return Math.Abs(p.x - c.x) <= Math.Abs(size.x * s.x) / 2 && Math.Abs(p.y - c.y) <= Math.Abs(size.y * s.y) / 2;
		}
	}

	public struct RaycastHit {
		public Collider collider;
		public Vector3 point;
		public float distance;
		public Transform transform { get { return collider.transform; } }
	}

	public static class Physics {
		// The nearest active BoxCollider that the ray enters.
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) {
			hit = new RaycastHit();
			bool found = false;
			foreach (GameObject go in Engine.objects) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				BoxCollider box = go.GetComponent<BoxCollider>();
				float d;
				// The box's axis-aligned world bounds are tested, so a rotated box is hit over its
				// larger enclosing box, unlike Unity.
				if (box && box.enabled && box.bounds.IntersectRay(ray, out d) && d <= maxDistance && (!found || d < hit.distance)) {
					hit = new RaycastHit { collider = box, distance = d, point = ray.GetPoint(d) };
					found = true;
				}
			}
			return found;
		}
	}
}

namespace UnityEngine.Events {
	public class UnityEvent {
		readonly List<Action> listeners = new List<Action>();
		public void AddListener(Action a) { listeners.Add(a); }
		public void Invoke() { foreach (Action a in listeners.ToArray()) a(); }
	}
}

namespace UnityEngine.UI {
	public class Graphic : Behaviour {
		public Color color = Color.white;
	}
	public class Text : Graphic {
		public string text = "";
	}
	public class Image : Graphic {
		public Sprite sprite;
	}
	public class Button : Behaviour {
		public UnityEngine.Events.UnityEvent onClick = new UnityEngine.Events.UnityEvent();
	}
	public class CanvasGroup : Behaviour {
		public float alpha = 1f;
		public bool interactable = true;
	}
}
