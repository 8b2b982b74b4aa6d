// Stand-in for Unity's engine, not Unity itself: time, screen, input, saved prefs, the application,
// resources read from the Resources folder beside the program, and the components whose rendering,
// sound and animation are not rebuilt (they only keep their state). The host sets Input, Screen and
// PlayerPrefs.path.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class Time {
		public static float deltaTime;
	}

	public static class Screen {
		public static int width, height;
	}

	public enum KeyCode { Escape }

	public struct Touch {
		public Vector2 position;
	}

	public static class Input {
		public static bool multiTouchEnabled;
		public static bool mouseButtonDown;
		public static Vector3 mousePosition;
		public static Touch[] touches = new Touch[0];
		public static List<KeyCode> keysDown = new List<KeyCode>();

		public static int touchCount {
			get { return touches.Length; }
		}

		/// <summary>
		/// Only button 0 is ever down here; Unity also reports buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButton(int button) {
			return button == 0 && mouseButtonDown;
		}

		public static bool GetKeyDown(KeyCode key) {
			return keysDown.Contains(key);
		}
	}

	// Kept in a plain file of key=value lines; with no file the first start begins.
	public static class PlayerPrefs {
		static string file;
		static Dictionary<string, int> values = new Dictionary<string, int>();

		public static string path {
			get { return file; }
			set {
				file = value;
				values = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new Dictionary<string, int>();
			}
		}

		public static int GetInt(string key) {
			int value;
			values.TryGetValue(key, out value);
			return value;
		}

		public static void SetInt(string key, int value) {
			values[key] = value;
			// Writes the whole file on every call, where Unity keeps changes in memory until Save
			// or quitting.
			if (file != null) File.WriteAllLines(file, values.Select(p => p.Key + "=" + p.Value));
		}
	}

	public enum SystemLanguage { English, German, French, Spanish, Portuguese, Italian, Russian, Slovak, Unknown }

	public static class Application {
		public static bool quit;

		public static void Quit() {
			quit = true;
		}

		// The process's culture (LANG), by its language's English name.
		public static SystemLanguage systemLanguage {
			get {
				CultureInfo culture = CultureInfo.CurrentCulture;
				if (!culture.IsNeutralCulture && culture.Parent.Name != "") culture = culture.Parent;
				SystemLanguage language;
				return System.Enum.TryParse(culture.EnglishName, out language) ? language : SystemLanguage.Unknown;
			}
		}
	}

	public static class Debug {
		// The engine's log file is not kept.
		public static void Log(object message) {
		}
	}

	public class TextAsset : Object {
		public byte[] bytes;
	}

	public static class Resources {
		static string Root {
			get { return Path.Combine(System.AppContext.BaseDirectory, "Resources"); }
		}

		// A text file, by its path without the extension.
		public static Object Load(string path) {
			// A missing folder throws DirectoryNotFoundException here, where Unity's Load gives
			// null. Any file found comes back as a TextAsset, whatever its kind.
			string file = Directory.GetFiles(Path.Combine(Root, Path.GetDirectoryName(path)), Path.GetFileName(path) + ".*").FirstOrDefault();
			return file == null ? null : new TextAsset { name = path, bytes = File.ReadAllBytes(file) };
		}

		// The Wavefront models of a folder, sorted by name, kept as assets under an inactive holder.
		public static Object[] LoadAll(string path, System.Type systemTypeInstance) {
			GameObject holder = new GameObject("Resources/" + path);
			holder.SetActive(false);
			// systemTypeInstance is ignored: only .obj files are read, each as a GameObject, where
			// Unity filters the folder's assets by that type.
			return Directory.GetFiles(Path.Combine(Root, path), "*.obj").OrderBy(f => f, System.StringComparer.Ordinal).Select(f => (Object)Model(f, holder.transform)).ToArray();
		}

		// "v x y z r g b" lines (vertex colours) and "f a b c" faces; normals from the faces.
		static GameObject Model(string file, Transform holder) {
			List<Vector3> vertices = new List<Vector3>();
			List<Color> colors = new List<Color>();
			List<int> triangles = new List<int>();
			foreach (string line in File.ReadAllLines(file)) {
				string[] p = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
				if (p.Length < 4 || (p[0] != "v" && p[0] != "f")) continue;
				float[] f = p.Skip(1).Select(s => float.Parse(s.Split('/')[0], CultureInfo.InvariantCulture)).ToArray();
				if (p[0] == "v") {
					vertices.Add(new Vector3(f[0], f[1], f[2]));
					colors.Add(f.Length > 5 ? new Color(f[3], f[4], f[5], 1) : Color.white);
				} else {
					for (int i = 1; i + 1 < f.Length; i++) triangles.AddRange(new int[] { (int)f[0] - 1, (int)f[i] - 1, (int)f[i + 1] - 1 });
				}
			}
			System.Numerics.Vector3[] normals = new System.Numerics.Vector3[vertices.Count];
			for (int i = 0; i < triangles.Count; i += 3) {
				System.Numerics.Vector3 a = vertices[triangles[i]].N;
				System.Numerics.Vector3 n = System.Numerics.Vector3.Cross(vertices[triangles[i + 1]].N - a, vertices[triangles[i + 2]].N - a);
				for (int j = 0; j < 3; j++) normals[triangles[i + j]] += n;
			}
			GameObject model = new GameObject(Path.GetFileNameWithoutExtension(file));
			model.transform.parent = holder;
			model.AddComponent<MeshFilter>().mesh = new Mesh { vertices = vertices.ToArray(), colors = colors.ToArray(), triangles = triangles.ToArray(), normals = normals.Select(n => Vector3.U(System.Numerics.Vector3.Normalize(n))).ToArray() };
			model.AddComponent<MeshRenderer>().materials = new Material[] { new Material { name = model.name } };
			return model;
		}
	}

	public class Mesh : Object {
		public Vector3[] vertices;
		public Vector3[] normals;
		public Color[] colors;
		public int[] triangles;

		/// <summary>
		/// Always one submesh here, and GetTriangles ignores its index and returns every triangle.
		/// </summary>
		public int subMeshCount {
			get { return 1; }
		}

		public int[] GetTriangles(int submesh) {
			return triangles;
		}
	}

	public class Material : Object {
		public Color color;
		public Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void SetColor(string name, Color value) {
			colors[name] = value;
		}
	}

	public class Sprite : Object {
	}

	public class AudioClip : Object {
	}

	public class MeshFilter : Component {
		public Mesh mesh;
	}

	public class MeshRenderer : Component {
		public Material[] materials = new Material[1];
		public bool enabled = true;

		public Material material {
			get { return materials[0]; }
			set { materials[0] = value; }
		}
	}

	public class TrailRenderer : Component {
		public Color startColor, endColor;

		public void Clear() {
		}
	}

	public class Camera : Component {
		public float orthographicSize;
		public Color backgroundColor;
	}

	public class Animator : Component {
		public string state;

		public void Play(string stateName, int layer = -1) {
			state = stateName;
		}
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public bool isPlaying;
		public AudioClip lastPlayed;

		public void Play() {
			isPlaying = true;
		}

		public void Stop() {
			isPlaying = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale) {
			lastPlayed = clip;
		}
	}

	// Off Android, as here, there is no Java to call.
	public class AndroidJavaObject {
		public T Call<T>(string methodName, params object[] args) {
			throw new System.PlatformNotSupportedException();
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) {
			throw new System.PlatformNotSupportedException("AndroidJavaClass " + className);
		}

		public T CallStatic<T>(string methodName, params object[] args) {
			throw new System.PlatformNotSupportedException();
		}

		public T GetStatic<T>(string fieldName) {
			throw new System.PlatformNotSupportedException();
		}
	}

	public class RequireComponent : System.Attribute {
		/// <summary>
		/// The attribute does nothing here; Unity adds the required component when this one is
		/// added.
		/// </summary>
		public RequireComponent(System.Type requiredComponent) {
		}
	}

	public class HideInInspector : System.Attribute {
	}
}
