// Stand-in for the Flurry analytics plugin (Analytics.Flurry): records the app version, the
// session key and every event with its parameters in public fields, and prints each event.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Analytics
{
	public class Flurry : MonoSingleton<Flurry>
	{
		public enum EventKind { Log, Begin, End }

		public class LoggedEvent
		{
			public string name;
			public Dictionary<string, string> parameters; // null when logged without parameters
			public EventKind kind;
		}

		public readonly List<LoggedEvent> events = new List<LoggedEvent>();
		public string appVersion;
		public string sessionApiKey; // null until StartSession

		public void LogAppVersion(string version) { appVersion = version; }

		public void StartSession(string apiKeyIOS, string apiKeyAndroid)
		{
			sessionApiKey = Application.platform == RuntimePlatform.IPhonePlayer ? apiKeyIOS : apiKeyAndroid;
			Debug.Log("Flurry session started, version " + appVersion);
		}

		public EventRecordStatus LogEvent(string eventName) { return record(eventName, null, EventKind.Log); }
		public EventRecordStatus LogEvent(string eventName, Dictionary<string, string> parameters) { return record(eventName, parameters, EventKind.Log); }
		public EventRecordStatus BeginLogEvent(string eventName) { return record(eventName, null, EventKind.Begin); }
		public EventRecordStatus BeginLogEvent(string eventName, Dictionary<string, string> parameters) { return record(eventName, parameters, EventKind.Begin); }
		public void EndLogEvent(string eventName) { record(eventName, null, EventKind.End); }
		public void EndLogEvent(string eventName, Dictionary<string, string> parameters) { record(eventName, parameters, EventKind.End); }

		private EventRecordStatus record(string eventName, Dictionary<string, string> parameters, EventKind kind)
		{
			events.Add(new LoggedEvent { name = eventName, parameters = parameters == null ? null : new Dictionary<string, string>(parameters), kind = kind });
			string text = parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
			Debug.Log("Flurry " + kind + " " + eventName + text);
			// This stub always returns Recorded; the real plugin can also report failure or
			// exceeded limits.
			return EventRecordStatus.Recorded;
		}
	}
}
