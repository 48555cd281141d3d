// Stand-in for the Unity engine's core (UnityEngine): scene objects, components and their lifecycle,
// time, input, prefs and level loading, kept to what the game's scripts, the start and the tests call.
// EngineHost is the host's side: a fresh start, frames, keys, prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum RuntimePlatform { Android, WebGLPlayer }
	public enum KeyCode { Backspace, Escape }

	public class Object {
		string objectName;
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		// A destroyed object equals null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static T Instantiate<T>(T original) where T : Object {
			Transform t = Root(original).transform;
			return Instantiate(original, t.position, t.rotation);
		}

		// Copies the object with its children and components; references into the original lead to the
		// copies. The copy wakes at once.
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			var map = new Dictionary<Object, Object>();
			GameObject source = Root(original), copy = Copy(source, null, map);
			foreach (Object o in map.Values) {
				for (Type type = o.GetType(); type != typeof(Object); type = type.BaseType) {
					// Every field is copied, private and unserialized ones too, and references are
					// remapped only in plain fields and arrays, not in lists; Unity copies only
					// serialized fields.
					foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						object value = f.GetValue(o);
						if (value is Object r && map.TryGetValue(r, out Object m)) {
							f.SetValue(o, m);
						} else if (value is Object[] array) {
							array = (Object[])array.Clone();
							for (int i = 0; i < array.Length; i++) {
								if (array[i] is Object e && map.TryGetValue(e, out m))
									array[i] = m;
							}
							f.SetValue(o, array);
						}
					}
				}
			}
			copy.name = source.name + "(Clone)";
			copy.transform.localPosition = position;
			copy.transform.localRotation = rotation;
			EngineHost.Wake(copy, false);
			return (T)map[original];
		}

		static GameObject Copy(GameObject g, Transform parent, Dictionary<Object, Object> map) {
			var copy = (GameObject)g.MemberwiseClone();
			map[g] = copy;
			copy.persistent = false;
			copy.components = g.components.Select(c => {
				var n = (Component)c.MemberwiseClone();
				n.gameObject = copy;
				n.awoken = n.started = false;
				return (Component)(map[c] = n);
			}).ToList();
			Transform t = copy.transform = (Transform)map[g.transform];
			t.parent = parent;
			if (parent is null)
				EngineHost.roots.Add(copy);
			t.children = g.transform.children.Select(c => Copy(c.gameObject, t, map).transform).ToList();
			return copy;
		}

		static GameObject Root(Object o) => o as GameObject ?? ((Component)o).gameObject;

		// Takes the object, or a component alone, out of the scene at once.
		public static void Destroy(Object obj) {
			// Unity delays the removal to the end of the frame and calls OnDisable and OnDestroy;
			// here the object goes at once and neither is called.
			if (obj is GameObject g) {
				g.transform.SetParent(null);
				EngineHost.roots.Remove(g);
				Kill(g);
			} else {
				((Component)obj).gameObject.components.Remove((Component)obj);
				obj.destroyed = true;
			}
		}

		static void Kill(GameObject g) {
			g.destroyed = true;
			g.components.ForEach(c => c.destroyed = true);
			g.transform.children.ForEach(t => Kill(t.gameObject));
		}

		// Keeps the root of obj, with all under it, through the loads that follow.
		public static void DontDestroyOnLoad(Object obj) {
			Transform t = Root(obj).transform;
			while (t.parent is not null)
				t = t.parent;
			t.gameObject.persistent = true;
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool persistent;
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name) {
			this.name = name;
			components.Add(transform = new Transform { gameObject = this });
			EngineHost.roots.Add(this);
		}

		public Transform transform { get; internal set; }
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent is null ? EngineHost.roots.Contains(this) : transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) {
			if (value == activeSelf)
				return;
			var was = activeInHierarchy ? EngineHost.Behaviours(this) : null;
			activeSelf = value;
			if (was == null) {
				EngineHost.Wake(this, true);
			} else {
				foreach (Behaviour b in was.Where(b => b.awoken && b.enabled))
					b.Call("OnDisable");
			}
		}

		public T AddComponent<T>() where T : Component, new() {
			var c = new T { gameObject = this };
			components.Add(c);
			EngineHost.Wake(this, false);
			return c;
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool received = false;
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
				received |= b.Call(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		// Only active objects of the scene are found.
		public static GameObject Find(string name) => name == null ? null : EngineHost.Active(EngineHost.roots).FirstOrDefault(g => g.name == name);
	}

	public class Component : Object {
		internal bool awoken, started;

		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
		public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
	}

	public class Transform : Component {
		internal Transform parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero, localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

		public Vector3 position {
			get { return parent is null ? localPosition : parent.TransformPoint(localPosition); }
			set {
				if (parent is null) {
					localPosition = value;
				} else {
					Vector3 p = Quaternion.Inverse(parent.rotation) * (value - parent.position), s = parent.lossyScale;
					localPosition = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
				}
			}
		}

		public Quaternion rotation {
			get { return parent is null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

		// Direct children only, inactive ones too.
		public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

		// Keeps the world position and rotation.
		public void SetParent(Transform p) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			if (parent is null)
				EngineHost.roots.Remove(gameObject);
			else
				parent.children.Remove(this);
			parent = p;
			if (p is null)
				EngineHost.roots.Add(gameObject);
			else
				p.children.Add(this);
			position = pos;
			rotation = rot;
		}
	}

	public class Behaviour : Component {
		bool on = true;

		public bool enabled {
			get { return on; }
			set {
				if (on == value)
					return;
				on = value;
				if (awoken && gameObject.activeInHierarchy)
					Call(value ? "OnEnable" : "OnDisable");
			}
		}

		public bool isActiveAndEnabled => on && !destroyed && gameObject.activeInHierarchy;

		internal bool Call(string methodName, object value = null) {
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { value }, null);
			return m != null;
		}
	}

	public class MonoBehaviour : Behaviour {
		public void Invoke(string methodName, float time) => EngineHost.Later(this, time, methodName);
		public void StartCoroutine(IEnumerator routine) => EngineHost.Step(this, routine);
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float timeScale = 1;
	}

	public static class Input {
		public static bool GetKeyUp(KeyCode key) => EngineHost.released.Contains(key);
	}

	// In memory only.
	public static class PlayerPrefs {
		internal static Dictionary<string, int> ints = new Dictionary<string, int>();
		public static int GetInt(string key, int defaultValue) => ints.GetValueOrDefault(key, defaultValue);
		public static void SetInt(string key, int value) => ints[key] = value;
	}

	public static class Application {
		/// <summary>
		/// Always Android, whereas Unity reports the platform the game runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static void LoadLevel(int index) => EngineHost.Load(index);
	}

	public static class Resources {
		public static Object Load(string path) => EngineHost.resources.GetValueOrDefault(path);
	}

	public static class Debug {
		/// <summary>
		/// Writes to standard output, in the same stream as the game's status lines, whereas Unity
		/// writes to its own console and log.
		/// </summary>
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
	}

	public static class EngineHost {
		internal static List<GameObject> roots = new List<GameObject>();
		internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static HashSet<KeyCode> released = new HashSet<KeyCode>();
		static List<(MonoBehaviour owner, float at, object job)> later = new List<(MonoBehaviour, float, object)>();
		static Action[] levels = new Action[0];
		static bool loading;

		// A fresh start of the game: nothing in the scene or the prefs, time running; levels[n] builds level n.
		public static void Start(params Action[] levelBuilders) {
			roots.ToList().ForEach(Object.Destroy);
			levels = levelBuilders;
			resources.Clear();
			PlayerPrefs.ints.Clear();
			later.Clear();
			Time.timeScale = 1;
		}

		// Takes g out of the scene, as a prefab, to be had under a name from Resources.Load.
		public static GameObject Prefab(GameObject g, string name = null) {
			roots.Remove(g);
			if (name != null)
				resources[name] = g;
			return g;
		}

		// The key counts as released during the next frame.
		public static void ReleaseKey(KeyCode key) => released.Add(key);

		public static void Frame(float seconds) {
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			var live = Active(roots).SelectMany(g => g.components.OfType<Behaviour>()).Where(b => b.awoken && b.enabled).ToList();
			foreach (Behaviour b in live.Where(b => !b.started && b.isActiveAndEnabled)) {
				b.started = true;
				b.Call("Start");
			}
			foreach (Behaviour b in live.Where(b => b.isActiveAndEnabled))
				b.Call("Update");
			foreach (var job in later.Where(j => j.at <= Time.time).ToList()) {
				later.Remove(job);
				// Only a destroyed owner drops its job, so coroutines go on after their object is
				// deactivated, while Unity stops them.
				if (job.owner == null)
					continue;
				if (job.job is string method)
					job.owner.Call(method);
				else
					Step(job.owner, (IEnumerator)job.job);
			}
			released.Clear();
		}

		// Clears all but the kept objects, builds the level, then wakes what it built.
		internal static void Load(int level) {
			roots.Where(g => !g.persistent).ToList().ForEach(Object.Destroy);
			var kept = roots.ToList();
			loading = true;
			if (level < levels.Length)
				levels[level]();
			loading = false;
			roots.Except(kept).ToList().ForEach(g => Wake(g, false));
		}

		internal static void Later(MonoBehaviour owner, float delay, object job) => later.Add((owner, Time.time + delay, job));

		internal static void Step(MonoBehaviour owner, IEnumerator routine) {
			if (routine.MoveNext())
				Later(owner, (routine.Current as WaitForSeconds)?.seconds ?? 0, routine);
		}

		// Every active object under the given ones, themselves included, parents first.
		internal static IEnumerable<GameObject> Active(IEnumerable<GameObject> from) {
			foreach (GameObject g in from.Where(g => g.activeSelf).ToList()) {
				yield return g;
				foreach (GameObject c in Active(g.transform.children.Select(t => t.gameObject)))
					yield return c;
			}
		}

		internal static List<Behaviour> Behaviours(GameObject g) => Active(new[] { g }).SelectMany(o => o.components.OfType<Behaviour>()).ToList();

		// Awakes what never woke; with enable, OnEnable for the rest too.
		internal static void Wake(GameObject g, bool enable) {
			if (loading || !g.activeInHierarchy)
				return;
			foreach (Behaviour b in Behaviours(g).Where(b => !b.destroyed)) {
				if (!b.awoken) {
					b.awoken = true;
					b.Call("Awake");
					if (b.enabled)
						b.Call("OnEnable");
				} else if (enable && b.enabled) {
					b.Call("OnEnable");
				}
			}
		}
	}
}
