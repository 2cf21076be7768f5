/*
 * Builds the objects of the scenes in code: what Unity's scene and prefab files would hold (objects,
 * components, inspector values, button wiring, blank art and sound placeholders).
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Ui
{
	/// <summary>A plain object (3D or logic), under parent when given.</summary>
	public static GameObject obj(string name, Transform parent = null, bool active = true)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.SetActive(active);
		return go;
	}

	/// <summary>A UI object with a RectTransform, under parent when given.</summary>
	public static GameObject node(string name, Transform parent = null, bool active = true)
	{
		var go = new GameObject(name, typeof(RectTransform));
		if (parent != null) go.transform.SetParent(parent, false);
		go.SetActive(active);
		return go;
	}

	public static T add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

	public static Text text(Transform parent, string name, string value = "", bool active = true)
	{
		var t = add<Text>(node(name, parent, active));
		t.text = value;
		return t;
	}

	public static Image image(Transform parent, string name, bool active = true)
	{
		var i = add<Image>(node(name, parent, active));
		i.sprite = sprite(name);
		return i;
	}

	/// <summary>A button wired to target.method (with an argument when given), with a label child when label is set.</summary>
	public static Button button(Transform parent, string name, UnityEngine.Object target = null, string method = null, object arg = null, string label = null, bool active = true)
	{
		var go = node(name, parent, active);
		add<Image>(go);
		var b = add<Button>(go);
		if (target != null) wire(b, target, method, arg);
		if (label != null) text(go.transform, "Label", label);
		return b;
	}

	public static void wire(Button b, UnityEngine.Object target, string method, object arg = null)
	{
		if (arg == null) b.onClick.AddPersistentListener(target, method);
		else b.onClick.AddPersistentListener(target, method, arg);
	}

	public static Toggle toggle(Transform parent, string name, UnityEngine.Object target = null, string method = null)
	{
		var t = add<Toggle>(node(name, parent));
		if (target != null) t.onValueChanged.AddPersistentListener(target, method);
		return t;
	}

	public static Slider slider(Transform parent, string name, float min = 0, float max = 1, UnityEngine.Object target = null, string method = null)
	{
		var s = add<Slider>(node(name, parent));
		s.minValue = min; s.maxValue = max;
		if (target != null) s.onValueChanged.AddPersistentListener(target, method);
		return s;
	}

	public static InputField input(Transform parent, string name, UnityEngine.Object target = null, string method = null)
	{
		var f = add<InputField>(node(name, parent));
		text(f.transform, "Text");
		if (target != null) f.onEndEdit.AddPersistentListener(target, method);
		return f;
	}

	/// <summary>A holder for prefabs: inactive, so that its templates never wake; kept across scene loads.</summary>
	public static Transform prefabs(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		Engine.keep(go);
		return go.transform;
	}

	public static Sprite sprite(string name) { return new Sprite { name = name }; }
	public static Material material(string name, Color color) { return new Material { name = name, color = color }; }
	public static AudioClip clip(string name, float length = 1) { return new AudioClip(name, length); }
}
