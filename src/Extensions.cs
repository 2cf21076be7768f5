using System;
using System.Collections.Generic;
using System.Linq;

namespace Extensions {
	public static class DictionaryExtensions {
		/// <summary>
		/// The pairs as a URL query: key=value joined by '&', both URL-encoded.
		/// </summary>
		public static string ToQueryString(this Dictionary<string, string> prms) {
			return string.Join("&", prms.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
		}
	}
}
