/*
 * Stands in for Unity's UI (UnityEngine.UI) and its events (UnityEngine.Events): buttons, toggles,
 * sliders, input fields, texts and images as state, with listeners added in code or wired by the host
 * (persistent listeners, which a clone points at its own objects as the engine does).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	/// <summary>A listener wired in the scene: a target object and a method by name, with an optional argument.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;
		public object argument;
		public bool hasArgument;
		internal void invoke(object dynamicArg) {
			if (!target) return;
			var m = Engine.method(target.GetType(), method);
			if (m == null) throw new MissingMethodException(target.GetType().Name, method);
			Engine.call(target, m, hasArgument ? argument : dynamicArg);
		}
	}

	[Serializable]
	public class UnityEventBase
	{
		public List<PersistentCall> persistentCalls = new List<PersistentCall>();
		public void AddPersistentListener(Object target, string method) { persistentCalls.Add(new PersistentCall { target = target, method = method }); }
		public void AddPersistentListener(Object target, string method, object argument) { persistentCalls.Add(new PersistentCall { target = target, method = method, argument = argument, hasArgument = true }); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction a) { (listeners ??= new List<UnityAction>()).Add(a); }
		public void Invoke() {
			foreach (var c in persistentCalls.ToArray()) c.invoke(null);
			foreach (var a in (listeners ?? new List<UnityAction>()).ToArray()) a();
		}
	}

	[Serializable]
	public class UnityEvent<T> : UnityEventBase
	{
		public void Invoke(T arg) {
			foreach (var c in persistentCalls.ToArray()) c.invoke(arg);
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public Material material;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}
	public class MaskableGraphic : Graphic {}
	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
		public float lineSpacing = 1;
		/// <summary>Lines the text wraps to in its rectangle (a fixed glyph width of half the font size), times the line height.</summary>
		public float preferredHeight {
			get {
				// Without a RectTransform a width of 1000 is assumed, whereas Unity computes this
				// height by laying the text out with the font's real glyph sizes.
				float width = rectTransform != null ? Math.Max(1, rectTransform.rect.width) : 1000;
				int perLine = Math.Max(1, (int)(width / (fontSize * 0.5f)));
				int lines = (text ?? "").Split('\n').Sum(p => Math.Max(1, (p.Length + perLine - 1) / perLine));
				return lines * fontSize * lineSpacing;
			}
		}
	}
	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}
	public class Selectable : MonoBehaviour
	{
		public Graphic targetGraphic;
		public Image image { get { return targetGraphic as Image ?? GetComponent<Image>(); } set { targetGraphic = value; } }
	}
	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent {}
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> {}
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool _isOn;
		public bool isOn { get { return _isOn; } set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
	}
	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> {}
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue = 0, maxValue = 1;
		public bool wholeNumbers;
		float _value;
		public float value {
			get { return _value; }
			set {
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == _value) return;
				_value = v; onValueChanged.Invoke(v);
			}
		}
		public float normalizedValue {
			get { return maxValue == minValue ? 0 : Mathf.InverseLerp(minValue, maxValue, _value); }
			set { this.value = Mathf.Lerp(minValue, maxValue, value); }
		}
	}
	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> {}
		[Serializable] public class OnChangeEvent : UnityEvent<string> {}
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChange = new OnChangeEvent();
		string _text = "";
		public string text { get { return _text; } set { _text = value ?? ""; onValueChange.Invoke(_text); } }
	}
}
