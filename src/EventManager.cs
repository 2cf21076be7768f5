using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An event by type name with its arguments.
/// </summary>
public class CustomEvent {
	public string type;
	public Dictionary<string, object> arguments = new Dictionary<string, object>();

	public CustomEvent(string type) {
		this.type = type;
	}
}

/// <summary>
/// Sends each dispatched event, by method name, to the live objects that listen to its type.
/// </summary>
public class EventManager {

	private static EventManager instance;
	private Dictionary<string, List<KeyValuePair<GameObject, string>>> listeners = new Dictionary<string, List<KeyValuePair<GameObject, string>>>();

	public static EventManager getInstance() {
		if (null == instance) {
			instance = new EventManager();
		}
		return instance;
	}

	public void addEventListener(string type, GameObject listener, string method) {
		if (!listeners.ContainsKey(type)) {
			listeners[type] = new List<KeyValuePair<GameObject, string>>();
		}
		listeners[type].Add(new KeyValuePair<GameObject, string>(listener, method));
	}

	public void dispatchEvent(CustomEvent evt) {
		if (!listeners.ContainsKey(evt.type)) {
			return;
		}
		listeners[evt.type].RemoveAll(l => null == l.Key);
		foreach (KeyValuePair<GameObject, string> l in listeners[evt.type].ToArray()) {
			if (null != l.Key) {
				l.Key.SendMessage(l.Value, evt, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
