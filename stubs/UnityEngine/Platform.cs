/*
 * Stands in for the Unity engine's platform services: Application, Screen, Input with the mouse
 * messages to colliders, PlayerPrefs (kept in a file), Resources (text assets read from disk), WWW
 * (a real HTTP GET) and Ping (a real ping).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer, LinuxPlayer, LinuxEditor }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { English, German }
	public enum KeyCode { LeftAlt }
	public struct Touch {}

	public static class Application
	{
		public static bool isEditor;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static string dataPath = ".", persistentDataPath = ".";
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static List<string> openedUrls = new List<string>();
		/// <summary>
		/// Only records the address in openedUrls and writes it to the console, whereas Unity's
		/// OpenURL hands the address to the system to open.
		/// </summary>
		public static void OpenURL(string url) { openedUrls.Add(url); Console.WriteLine("OpenURL: " + url); }
		public static void LoadLevel(string name) { Engine.requestScene(name); }
	}

	public static class Screen
	{
		public static int width = 1024, height = 768;
		public static float dpi = 160;
	}

	public static class Input
	{
		public static Vector3 mousePosition;
		static bool[] held = new bool[3], prev = new bool[3], frameHeld = new bool[3];
		public static bool touchSupported;
		public static Touch[] touches = new Touch[0];
		static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static Collider over, pressed;

		/// <summary>The host's side: where the pointer is and which buttons are held.</summary>
		public static void setMouse(Vector3 position, bool button0, bool button1 = false) { mousePosition = position; held[0] = button0; held[1] = button1; }
		internal static void reset() { held = new bool[3]; prev = new bool[3]; frameHeld = new bool[3]; keys.Clear(); over = pressed = null; mousePosition = Vector3.zero; }
		internal static void beginFrame() { frameHeld = (bool[])held.Clone(); }
		internal static void endFrame() { prev = frameHeld; }

		public static bool GetMouseButton(int b) { return frameHeld[b]; }
		public static bool GetMouseButtonDown(int b) { return frameHeld[b] && !prev[b]; }
		public static bool GetMouseButtonUp(int b) { return !frameHeld[b] && prev[b]; }
		/// <summary>
		/// The key set is only ever cleared in this class, so GetKey gives false for every key,
		/// whereas Unity reports whether that key is held.
		/// </summary>
		public static bool GetKey(KeyCode k) { return keys.Contains(k); }

		internal static void sendMouseEvents() {
			Camera cam = Camera.main;
			Collider hit = null;
			if (cam != null && Physics.Raycast(cam.ScreenPointToRay(mousePosition), out RaycastHit h)) hit = h.collider;
			if (over && over != hit) Engine.send(over.gameObject, "OnMouseExit", null);
			if (hit && over != hit) Engine.send(hit.gameObject, "OnMouseEnter", null);
			over = hit;
			if (hit) Engine.send(hit.gameObject, "OnMouseOver", null);
			if (GetMouseButtonDown(0) && hit) { pressed = hit; Engine.send(hit.gameObject, "OnMouseDown", null); }
			if (pressed && GetMouseButton(0)) Engine.send(pressed.gameObject, "OnMouseDrag", null);
			if (GetMouseButtonUp(0) && pressed) {
				var p = pressed; pressed = null;
				if (p) {
					Engine.send(p.gameObject, "OnMouseUp", null);
					if (p == hit) Engine.send(p.gameObject, "OnMouseUpAsButton", null);
				}
			}
		}
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> cache;
		static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static Dictionary<string, string> prefs {
			get {
				if (cache == null) {
					cache = new Dictionary<string, string>();
					if (File.Exists(file))
						foreach (var line in File.ReadAllLines(file)) { int i = line.IndexOf('='); if (i > 0) cache[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1)); }
				}
				return cache;
			}
		}
		/// <summary>
		/// Every change rewrites the whole file of escaped key=value lines at once, whereas Unity
		/// keeps changes in memory and writes them on PlayerPrefs.Save or when the application
		/// quits.
		/// </summary>
		static void set(string key, string v) {
			prefs[key] = v;
			save();
		}
		public static void SetInt(string key, int v) { set(key, v.ToString()); }
		public static void SetFloat(string key, float v) { set(key, v.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string v) { set(key, v); }
		public static int GetInt(string key, int d = 0) { return prefs.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : d; }
		public static float GetFloat(string key, float d = 0) { return prefs.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : d; }
		public static string GetString(string key, string d = "") { return prefs.TryGetValue(key, out var v) ? v : d; }
		public static void DeleteKey(string key) { prefs.Remove(key); save(); }
		static void save() { Directory.CreateDirectory(Application.persistentDataPath); File.WriteAllLines(file, prefs.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))); }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(TextAsset)); }
		/// <summary>
		/// The type argument is ignored: the first file matching the name under dataPath/Resources
		/// comes back as a TextAsset of its raw bytes, whereas Unity loads an asset of the
		/// requested type from the built resources.
		/// </summary>
		public static Object Load(string path, Type type) {
			string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
			if (file == null) return null;
			return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
		}
		/// <summary>Every live object of the type, inactive ones too.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type) {
			return Engine.allObjects().SelectMany(g => g.components.Cast<Object>().Prepend(g)).Where(o => type.IsInstanceOfType(o) && !o.destroyed).ToArray();
		}
	}

	public class WWW : IDisposable
	{
		static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		Task task;
		public string url, error;
		public byte[] bytes = new byte[0];
		public WWW(string url) {
			this.url = url;
			// With reachability set to NotReachable no request is sent and error is set at once,
			// whereas Unity's WWW does not consult internetReachability.
			if (Application.internetReachability == NetworkReachability.NotReachable) { error = "No connection"; task = Task.CompletedTask; return; }
			task = Task.Run(async () => {
				try {
					var r = await client.GetAsync(url);
					bytes = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode) error = ((int)r.StatusCode) + " " + r.ReasonPhrase;
				} catch (Exception e) { error = e.Message; }
			});
		}
		public bool isDone { get { return task.IsCompleted; } }
		public string text { get { return isDone ? System.Text.Encoding.UTF8.GetString(bytes) : ""; } }
		/// <summary>The host's side: blocks until the answer is in (a frame loop would wait for it).</summary>
		public void waitDone() { task.Wait(); }
		/// <summary>Releases the request; the answer is read in full by then, so nothing is held here.</summary>
		public void Dispose() {}
	}

	public class Ping
	{
		Task<System.Net.NetworkInformation.PingReply> task;
		public string ip;
		public Ping(string address) {
			ip = address;
			if (Application.internetReachability == NetworkReachability.NotReachable) task = new TaskCompletionSource<System.Net.NetworkInformation.PingReply>().Task;
			else try { task = new System.Net.NetworkInformation.Ping().SendPingAsync(address, 2000); } catch (Exception) { task = null; }
		}
		/// <summary>Done once answered; never without a network.</summary>
		public bool isDone { get { return task == null || task.IsCompleted; } }
	}
}
