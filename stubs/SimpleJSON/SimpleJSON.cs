// Stand-in for the SimpleJSON reader: JSON.Parse, the JSONNode indexer, AsInt, string conversion
// and ToString, reading through System.Text.Json. Text that is not JSON parses to null.
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		private readonly JsonElement _element; // default (Undefined) for a key that is missing

		internal JSONNode(JsonElement element) { _element = element; }

		public JSONNode this[string key] {
			get {
				JsonElement child;
				return new JSONNode(_element.ValueKind == JsonValueKind.Object && _element.TryGetProperty(key, out child) ? child : default(JsonElement));
			}
		}

		// A string's text, any other value's JSON text; null for a missing key or JSON null.
		public string Value {
			get {
				switch (_element.ValueKind) {
				case JsonValueKind.Undefined:
				case JsonValueKind.Null: return null;
				case JsonValueKind.String: return _element.GetString();
				default: return _element.GetRawText();
				}
			}
		}

		public int AsInt {
			get {
				double d;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
			}
		}

		public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }

		public override string ToString() { return _element.ValueKind == JsonValueKind.Undefined ? "" : _element.GetRawText(); }
	}

	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			if (text == null) return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(text))
					return new JSONNode(doc.RootElement.Clone());
			} catch (JsonException) {
				return null;
			}
		}
	}
}
