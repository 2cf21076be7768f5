/*
 * The start: plays the Unity engine's part for the game. It builds the scenes "Menu" and "Level" in
 * code, loads the menu, advances simulated time in fixed frames and takes the player's commands from
 * standard input, one a line (click, set, drag, wait, show, quit).
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class HostOptions
{
	public bool editor, offline;
	public string dataPath, savePath, registrationUrl = "http://127.0.0.1:8080/register";

	public static HostOptions parse(string[] args)
	{
		var o = new HostOptions();
		for (int i = 0; i < args.Length; i++) {
			switch (args[i]) {
				case "--editor": o.editor = true; break;
				case "--offline": o.offline = true; break;
				case "--data": o.dataPath = args[++i]; break;
				case "--save": o.savePath = args[++i]; break;
				case "--registration": o.registrationUrl = args[++i]; break;
				default: throw new ArgumentException("Unknown option " + args[i]);
			}
		}
		return o;
	}
}

public static class Host
{
	public static HostOptions options;

	public static void Main(string[] args)
	{
		start(HostOptions.parse(args));
		string line;
		while ((line = Console.ReadLine()) != null) {
			if (!execute(line, Console.Out)) break;
		}
	}

	/// <summary>The repository's folder (it holds Resources/), found upward from the program.</summary>
	public static string repositoryPath()
	{
		for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (Directory.Exists(Path.Combine(d.FullName, "Resources")) && File.Exists(Path.Combine(d.FullName, "Game.sln"))) return d.FullName;
		return Directory.GetCurrentDirectory();
	}

	/// <summary>Starts the game as the engine does: menu scene, application focus, first frames.</summary>
	public static void start(HostOptions o)
	{
		options = o;
		Application.isEditor = o.editor;
		Application.platform = o.editor ? RuntimePlatform.LinuxEditor : RuntimePlatform.LinuxPlayer;
		Application.dataPath = o.dataPath ?? repositoryPath();
		Application.persistentDataPath = o.savePath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pipecube");
		Application.internetReachability = o.offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
		Engine.registerScene("Menu", MenuScene.build);
		Engine.registerScene("Level", LevelScene.build);
		Engine.loadScene("Menu");
		Engine.frame();
		Engine.broadcast("OnApplicationFocus", true);
		Engine.run(0.5f);
	}

	/// <summary>Runs one command; false once the game quits.</summary>
	public static bool execute(string line, TextWriter output)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		string rest = line.Trim().Substring(words[0].Length).Trim();
		switch (words[0]) {
			case "click": {
				var b = find<Button>(rest);
				if (b == null) { output.WriteLine("No active button named " + rest); return true; }
				b.onClick.Invoke();
				Engine.frame();
				return true;
			}
			case "set": {
				int space = rest.IndexOf(' ');	// the name is one word; an input's text may hold spaces
				string name = space < 0 ? rest : rest.Substring(0, space), value = space < 0 ? "" : rest.Substring(space + 1);
				if (!set(name, value)) output.WriteLine("No active input named " + name);
				else Engine.frame();
				return true;
			}
			case "drag": {
				var p = words.Skip(1).Select(w => float.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
				if (p.Length != 4) { output.WriteLine("drag X1 Y1 X2 Y2"); return true; }
				drag(new Vector3(p[0], p[1]), new Vector3(p[2], p[3]));
				return true;
			}
			case "wait":
				Engine.run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
				return true;
			case "show":
				output.Write(show());
				return true;
			case "quit":
				Engine.broadcast("OnApplicationQuit");
				return false;
			default:
				output.WriteLine("Unknown command " + words[0] + " (click, set, drag, wait, show, quit)");
				return true;
		}
	}

	/// <summary>Active and enabled, under no disabled Canvas; a selectable also needs its graphic shown to take clicks.</summary>
	static bool visible(Component c)
	{
		if (!(c && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled) && (!(c is Selectable s) || s.image == null || s.image.enabled))) return false;
		for (var p = c.transform; p != null; p = p.parent) if (p.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled) return false;
		return true;
	}

	/// <summary>The active component of that object name, or of a button whose label reads so.</summary>
	public static T find<T>(string name) where T : Component
	{
		var all = UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().Where(visible).ToList();
		return all.LastOrDefault(c => c.name == name) ?? all.LastOrDefault(c => label(c) == name);
	}

	static string label(Component c)
	{
		var t = c.GetComponentInChildren<Text>();
		if (t != null && visible(t)) return t.text;
		var m = c.GetComponentInChildren<TextMesh>();
		return m != null && m.gameObject.activeInHierarchy ? m.text : null;
	}

	/// <summary>" [label]" when the component has a label, else nothing.</summary>
	static string labelled(Component c) { return label(c) is string l && l != "" ? " [" + l + "]" : ""; }

	static bool set(string name, string value)
	{
		var field = find<InputField>(name);
		if (field != null) { field.text = value; field.onEndEdit.Invoke(value); return true; }
		var slider = find<Slider>(name);
		if (slider != null) { slider.value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); return true; }
		var toggle = find<Toggle>(name);
		if (toggle != null) { toggle.isOn = value == "1" || value.ToLower() == "true" || value.ToLower() == "on"; return true; }
		return false;
	}

	/// <summary>Presses at a, moves to b over frames and releases; equal points click.</summary>
	public static void drag(Vector3 a, Vector3 b)
	{
		Input.setMouse(a, false); Engine.frame();
		Input.setMouse(a, true); Engine.frame();
		int steps = a == b ? 0 : 10;
		for (int i = 1; i <= steps; i++) { Input.setMouse(Vector3.Lerp(a, b, (float)i / steps), true); Engine.frame(); }
		Input.setMouse(b, false); Engine.frame();
		Engine.run(1f);
	}

	/// <summary>What the screen holds: texts, buttons, images with their sprites, inputs and the objects that take mouse clicks.</summary>
	public static string show()
	{
		var s = new StringBuilder();
		foreach (Text t in UnityEngine.Object.FindObjectsOfType(typeof(Text)))
			if (visible(t) && !string.IsNullOrEmpty(t.text) && t.GetComponentInParentButton() == null) s.AppendLine("text: " + t.text.Replace("\n", " / "));
		foreach (Button b in UnityEngine.Object.FindObjectsOfType(typeof(Button)))
			if (visible(b)) s.AppendLine("button: " + b.name + labelled(b));
		foreach (Image i in UnityEngine.Object.FindObjectsOfType(typeof(Image)))
			if (visible(i) && i.sprite != null) s.AppendLine("image: " + i.name + (i.GetComponentInParentButton() is Button b ? labelled(b) : "") + " = " + i.sprite.name);
		foreach (Slider sl in UnityEngine.Object.FindObjectsOfType(typeof(Slider)))
			if (visible(sl)) s.AppendLine("slider: " + sl.name + " = " + sl.value);
		foreach (Toggle tg in UnityEngine.Object.FindObjectsOfType(typeof(Toggle)))
			if (visible(tg)) s.AppendLine("toggle: " + tg.name + " = " + tg.isOn);
		foreach (InputField f in UnityEngine.Object.FindObjectsOfType(typeof(InputField)))
			if (visible(f)) s.AppendLine("input: " + f.name + " = " + f.text);
		var cam = Camera.main;
		if (cam != null)
			foreach (Collider c in UnityEngine.Object.FindObjectsOfType(typeof(Collider)))
				if (c.enabled) {
					Vector3 p = cam.WorldToScreenPoint(c.transform.position);
					if (p.z > 0) s.AppendLine(string.Format("object: {0} at {1:0} {2:0}{3}", c.name, p.x, p.y, labelled(c)));
				}
		return s.ToString();
	}

	static Button GetComponentInParentButton(this Component t)
	{
		for (var p = t.transform.parent; p != null; p = p.parent) if (p.GetComponent<Button>() != null) return p.GetComponent<Button>();
		return null;
	}
}
