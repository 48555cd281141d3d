// Stand-in for UnityEngine's components and services that the game touches: colliders and raycasts,
// renderers, text, sound, camera, UI. Nothing is drawn or played: each keeps the state the game sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Collider : Component {
	}

	public class BoxCollider : Collider {
		public Vector3 center = Vector3.zero, size = Vector3.one;
	}

	public struct LayerMask {
		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
	}

	public struct RaycastHit {
		public Collider collider;
		public float distance;
	}

	public class Collision {
		public Collider collider;

		public Collision(Collider collider) {
			this.collider = collider;
		}
	}

	public static class Physics {
		// The nearest active BoxCollider on the mask's layers within the distance; boxes are not rotated.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			hitInfo = new RaycastHit { distance = float.MaxValue };
			Vector3 d = direction * (1 / direction.magnitude);
			foreach (GameObject g in EngineHost.Active(EngineHost.roots).Where(g => (layerMask & 1 << g.layer) != 0)) {
				foreach (BoxCollider box in g.components.OfType<BoxCollider>()) {
					Vector3 c = box.transform.TransformPoint(box.center), h = Vector3.Scale(box.size, box.transform.lossyScale);
					float[] o = { origin.x - c.x, origin.y - c.y, origin.z - c.z }, v = { d.x, d.y, d.z }, e = { Math.Abs(h.x / 2), Math.Abs(h.y / 2), Math.Abs(h.z / 2) };
					float near = 0, far = maxDistance;
					for (int i = 0; i < 3; i++) {
						if (v[i] == 0) {
							if (Math.Abs(o[i]) > e[i])
								far = -1;
						} else {
							float t1 = (-e[i] - o[i]) / v[i], t2 = (e[i] - o[i]) / v[i];
							near = Math.Max(near, Math.Min(t1, t2));
							far = Math.Min(far, Math.Max(t1, t2));
						}
					}
					if (near <= far && near < hitInfo.distance)
						hitInfo = new RaycastHit { collider = box, distance = near };
				}
			}
			return hitInfo.collider is not null;
		}
	}

	public class Material {
		Dictionary<int, float> floats = new Dictionary<int, float>();
		public void SetFloat(int nameID, float value) => floats[nameID] = value;
		public float GetFloat(int nameID) => floats.GetValueOrDefault(nameID);
	}

	public static class Shader {
		static List<string> ids = new List<string>();

		public static int PropertyToID(string name) {
			if (!ids.Contains(name))
				ids.Add(name);
			return ids.IndexOf(name);
		}
	}

	public class MeshRenderer : Component {
		Material own;
		public Material material => own ??= new Material();
	}

	public class TextMesh : Component {
		public string text;
		public int fontSize;
		public float characterSize = 1;
	}

	public class AudioSource : Behaviour {
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Pause or Stop, with or without a clip; in Unity it turns
		/// false when a clip that does not loop ends.
		/// </summary>
		public void Play() => isPlaying = true;
		public void Pause() => isPlaying = false;
		public void Stop() => isPlaying = false;
	}

	public class Camera : Behaviour {
		public float orthographicSize = 5;
		/// <summary>
		/// A fixed height, whereas Unity gives the camera's real pixel height.
		/// </summary>
		public int pixelHeight = 320;

		// The active camera tagged MainCamera.
		public static Camera main => EngineHost.Active(EngineHost.roots).Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault();
	}

	public class Sprite : Object {
	}

	// Keeps the points it laid while emitting, one a frame.
	public class TrailRenderer : Behaviour {
		public bool emitting = true;
		public List<Vector3> points = new List<Vector3>();

		public void Clear() => points.Clear();

		void Update() {
			if (emitting)
				points.Add(transform.position);
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text;
	}

	public class Image : Behaviour {
		public Sprite sprite;
	}
}
