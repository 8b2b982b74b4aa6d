// Stand-in for Unity's engine, not Unity itself: objects, the hierarchy, the lifecycle and
// coroutines, written from the game's calls only. Engine.Frame is the host's frame call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Num = System.Numerics;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) {
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b) {
			return (a || b) ? ReferenceEquals(a, b) : true;
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object o) {
			return base.Equals(o);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		// Copies the object with its children and components; references into the original point into the copy.
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			// Only a GameObject is copied here, so a component passed in gives null and fails in
			// Copy; Unity also clones from a component and returns the clone's component. Unity
			// copies only serialized fields, whereas this stub clones every field shallowly.
			GameObject copy = Copy(original as GameObject, map);
			foreach (Component c in map.Values.OfType<Component>()) {
				for (System.Type t = c.GetType(); t != typeof(Component); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						object v = f.GetValue(c);
						Object o = v as Object;
						Object[] a = v as Object[];
						if (!ReferenceEquals(o, null) && map.ContainsKey(o)) {
							f.SetValue(c, map[o]);
						} else if (a != null) {
							a = (Object[])a.Clone();
							for (int i = 0; i < a.Length; i++) {
								if (!ReferenceEquals(a[i], null) && map.ContainsKey(a[i])) a[i] = map[a[i]];
							}
							f.SetValue(c, a);
						}
					}
				}
			}
			copy.transform.parent = parent;
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			if (copy.activeInHierarchy) Engine.Activate(copy);
			return (T)(Object)copy;
		}

		static GameObject Copy(GameObject original, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(original.name + "(Clone)");
			go.components.Clear();
			go.activeSelf = original.activeSelf;
			map[original] = go;
			foreach (Component c in original.components) {
				Component copy = c.Copy();
				copy.gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
				MonoBehaviour b = copy as MonoBehaviour;
				if (!ReferenceEquals(b, null)) {
					b.awoken = b.started = false;
					Engine.behaviours.Add(b);
				}
			}
			go.transform.children = new List<Transform>();
			foreach (Transform child in original.transform.children) {
				Copy(child.gameObject, map).transform.parent = go.transform;
			}
			return go;
		}

		/// <summary>
		/// Here Destroy acts at once, ignores anything but a GameObject and calls neither OnDisable
		/// nor OnDestroy. Unity also destroys components, delays destruction until after the
		/// current Update loop and calls both methods.
		/// </summary>
		public static void Destroy(Object obj) {
			GameObject go = obj as GameObject;
			if (!go) return;
			go.transform.parent = null;
			Engine.Kill(go);
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		public bool activeSelf = true;

		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		// As in the engine, a destroyed object's transform can no longer be reached.
		public Transform transform {
			get {
				if (destroyed) throw new System.InvalidOperationException("The object " + name + " has been destroyed");
				return (Transform)components[0];
			}
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		// A Transform added to a new object (a RectTransform) takes the place of its plain one.
		public T AddComponent<T>() where T : Component, new() {
			T c = new T();
			c.gameObject = this;
			Transform t = c as Transform;
			if (!ReferenceEquals(t, null) && components.Count > 0) {
				t.localPosition = transform.localPosition;
				t.parent = transform.parent;
				transform.parent = null;
				components[0] = t;
			} else {
				components.Add(c);
			}
			MonoBehaviour b = c as MonoBehaviour;
			if (!ReferenceEquals(b, null)) {
				Engine.behaviours.Add(b);
				if (activeInHierarchy) Engine.Wake(b);
			}
			return c;
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>() {
			return components.OfType<T>().ToArray();
		}

		/// <summary>
		/// Deactivating calls no OnDisable here, unlike Unity.
		/// </summary>
		public void SetActive(bool value) {
			if (value == activeSelf) return;
			bool was = activeInHierarchy;
			activeSelf = value;
			if (!was && activeInHierarchy) Engine.Activate(this);
		}

		/// <summary>
		/// Only an exact name matches here; Unity also accepts a path with slashes.
		/// </summary>
		public static GameObject Find(string name) {
			return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform {
			get { return gameObject.transform; }
		}

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>() {
			return gameObject.GetComponents<T>();
		}

		internal Component Copy() {
			return (Component)MemberwiseClone();
		}
	}

	public enum Space { World, Self }

	public class Transform : Component, IEnumerable {
		public Vector3 localPosition;
		internal Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Transform parent {
			get { return parentTransform; }
			// Reparenting here keeps the local position, rotation and scale, so the world ones
			// change; Unity's parent setter keeps the world ones.
			set {
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
			}
		}

		Num.Matrix4x4 World() {
			Num.Matrix4x4 m = Num.Matrix4x4.CreateScale(localScale.N) * Num.Matrix4x4.CreateFromQuaternion(localRotation.q) * Num.Matrix4x4.CreateTranslation(localPosition.N);
			return parent == null ? m : m * parent.World();
		}

		public Vector3 position {
			get { return Vector3.U(World().Translation); }
			set {
				Num.Matrix4x4 inverse = Num.Matrix4x4.Identity;
				if (parent != null) Num.Matrix4x4.Invert(parent.World(), out inverse);
				localPosition = Vector3.U(Num.Vector3.Transform(value.N, inverse));
			}
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
		}

		public Vector3 localEulerAngles {
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public void Translate(Vector3 translation) {
			position = position + rotation * translation;
		}

		public void Translate(float x, float y, float z) {
			Translate(new Vector3(x, y, z));
		}

		public void Rotate(Vector3 eulers, Space relativeTo) {
			if (relativeTo == Space.World) rotation = Quaternion.Euler(eulers) * rotation;
			else localRotation = localRotation * Quaternion.Euler(eulers);
		}

		public void Rotate(float x, float y, float z, Space relativeTo) {
			Rotate(new Vector3(x, y, z), relativeTo);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Num.Vector3 f = Num.Vector3.Normalize((worldPosition - position).N);
			Num.Vector3 r = Num.Vector3.Normalize(Num.Vector3.Cross(worldUp.N, f));
			Num.Vector3 u = Num.Vector3.Cross(f, r);
			rotation = new Quaternion(Num.Quaternion.CreateFromRotationMatrix(new Num.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1)));
		}

		public IEnumerator GetEnumerator() {
			return children.ToArray().GetEnumerator();
		}
	}

	public struct Rect {
		public float width, height;
	}

	public class RectTransform : Transform {
		public Rect rect;
	}

	public class MonoBehaviour : Component {
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine c = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(Coroutine routine) {
			routine.done = true;
		}
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		object waitFor;
		int frame = -1;
		double until;

		// Runs to the next yield once what it waits for is over: a frame (null), game time or another coroutine.
		internal void Step() {
			if (done) return;
			if (!owner || !owner.gameObject.activeInHierarchy) {
				done = true;
				return;
			}
			Coroutine other = waitFor as Coroutine;
			if ((waitFor == null && frame == Engine.frame) || Engine.time < until || (other != null && !other.done)) return;
			try {
				if (!routine.MoveNext()) {
					done = true;
					return;
				}
			} catch (System.Exception e) {
				// An error ends this coroutine only, and is logged, as in the engine.
				System.Console.Error.WriteLine(e.Message);
				done = true;
				return;
			}
			waitFor = routine.Current;
			frame = Engine.frame;
			WaitForSeconds wait = waitFor as WaitForSeconds;
			until = wait == null ? 0 : Engine.time + wait.seconds;
		}
	}

	// The host's side of the engine: the scene's objects, the frame call and a fresh start.
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static int frame;
		internal static double time;

		// One frame: Start before the first Update, Update while active, then the coroutines that are due.
		public static void Frame(float deltaTime) {
			Time.deltaTime = deltaTime;
			time += deltaTime;
			frame++;
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (b.destroyed || !b.gameObject.activeInHierarchy) continue;
				if (!b.started) {
					b.started = true;
					Call(b, "Start");
				}
				Call(b, "Update");
			}
			foreach (Coroutine c in coroutines.ToArray()) c.Step();
			coroutines.RemoveAll(c => c.done);
			behaviours.RemoveAll(b => b.destroyed);
			Input.keysDown.Clear();
		}

		public static void Reset() {
			foreach (GameObject o in objects.ToArray()) Object.Destroy(o);
			behaviours.Clear();
			coroutines.Clear();
		}

		// Awake (the first time) and OnEnable for what has just become active; a coroutine whose object
		// is no longer active ends at its next step.
		internal static void Activate(GameObject go) {
			foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray()) {
				if (go.activeInHierarchy) Wake(b);
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				if (child.gameObject.activeSelf) Activate(child.gameObject);
			}
		}

		internal static void Wake(MonoBehaviour b) {
			if (!b.awoken) {
				b.awoken = true;
				Call(b, "Awake");
			}
			Call(b, "OnEnable");
		}

		internal static void Kill(GameObject go) {
			foreach (Transform child in go.transform.children) Kill(child.gameObject);
			go.destroyed = true;
			objects.Remove(go);
			foreach (Component c in go.components) c.destroyed = true;
		}

		static void Call(MonoBehaviour b, string method) {
			MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			// An exception from a message method escapes Frame here; Unity logs it and goes on
			// with the other scripts.
			if (m != null) m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}
}
