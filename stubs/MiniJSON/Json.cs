// Stand-in for the MiniJSON library: reads JSON into Dictionary<string,object>, List<object>, long, double, bool, string and null, and writes those (and any IDictionary/IList) back as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Returns null for null or malformed input, as the library does.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip })) {
					return Read(doc.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				var dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Read(p.Value);
				return dict;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray()) list.Add(Read(item));
				return list;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number:
				long l;
				if (e.TryGetInt64(out l)) return l;
				return e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
			}
		}

		public static string Serialize(object obj)
		{
			var sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object value)
		{
			if (value == null) { sb.Append("null"); return; }
			if (value is string s) { WriteString(sb, s); return; }
			if (value is bool b) { sb.Append(b ? "true" : "false"); return; }
			if (value is IDictionary dict) {
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in dict) {
					if (!first) sb.Append(',');
					first = false;
					WriteString(sb, entry.Key.ToString());
					sb.Append(':');
					Write(sb, entry.Value);
				}
				sb.Append('}');
				return;
			}
			if (value is IList list) {
				sb.Append('[');
				for (int i = 0; i < list.Count; i++) {
					if (i > 0) sb.Append(',');
					Write(sb, list[i]);
				}
				sb.Append(']');
				return;
			}
			if (value is char c) { WriteString(sb, c.ToString()); return; }
			if (value is float f) { sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); return; }
			if (value is double d) { sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return; }
			if (value is decimal m) { sb.Append(m.ToString(CultureInfo.InvariantCulture)); return; }
			if (value is IConvertible conv && value.GetType().IsPrimitive) { sb.Append(conv.ToString(CultureInfo.InvariantCulture)); return; }
			WriteString(sb, value.ToString());
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}
	}
}
