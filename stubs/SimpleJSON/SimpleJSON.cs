// Stand-in for the SimpleJSON library: a JSON node tree (objects, arrays, strings, numbers, booleans, null) that parses and writes JSON text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string json) { return JSONNode.Parse(json); }
	}

	public abstract class JSONNode
	{
		public virtual JSONNode this[int index] { get { return null; } set { } }
		public virtual JSONNode this[string key] { get { return null; } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }

		public virtual void Add(string key, JSONNode item) { }
		public virtual void Add(JSONNode item) { Add(null, item); }

		internal abstract void Write(StringBuilder sb);

		public override string ToString()
		{
			var sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		// Null or empty text gives an empty object; malformed text throws, as the library does.
		public static JSONNode Parse(string json)
		{
			if (string.IsNullOrEmpty(json)) return new JSONObject();
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true })) {
				return Read(doc.RootElement);
			}
		}

		static JSONNode Read(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				var obj = new JSONObject();
				foreach (JsonProperty p in e.EnumerateObject()) obj[p.Name] = Read(p.Value);
				return obj;
			case JsonValueKind.Array:
				var arr = new JSONArray();
				foreach (JsonElement item in e.EnumerateArray()) arr.Add(Read(item));
				return arr;
			case JsonValueKind.String: return new JSONString(e.GetString());
			case JsonValueKind.Number: return new JSONNumber(e.GetDouble());
			case JsonValueKind.True: return new JSONBool(true);
			case JsonValueKind.False: return new JSONBool(false);
			default: return new JSONNull();
			}
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}

		public static implicit operator JSONNode(string s) { return s == null ? (JSONNode)new JSONNull() : new JSONString(s); }
		public static implicit operator JSONNode(double n) { return new JSONNumber(n); }
		public static implicit operator JSONNode(float n) { return new JSONNumber(n); }
		public static implicit operator JSONNode(int n) { return new JSONNumber(n); }
		public static implicit operator JSONNode(long n) { return new JSONNumber(n); }
		public static implicit operator JSONNode(bool b) { return new JSONBool(b); }
		public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }

		static bool IsNullLike(object o) { return o == null || o is JSONNull || o is JSONLazyCreator; }

		// A missing member (lazy creator) and a JSON null compare equal to null.
		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b)) return true;
			bool aNull = IsNullLike(a), bNull = IsNullLike(b);
			if (aNull && bNull) return true;
			return !aNull && a.Equals(b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
		public override int GetHashCode() { return base.GetHashCode(); }
	}

	public class JSONObject : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		readonly Dictionary<string, JSONNode> _dict = new Dictionary<string, JSONNode>();
		readonly List<string> _order = new List<string>();

		public override int Count { get { return _dict.Count; } }

		public override JSONNode this[string key] {
			get {
				JSONNode node;
				return _dict.TryGetValue(key, out node) ? node : new JSONLazyCreator(this, key);
			}
			set { Add(key, value); }
		}

		public override JSONNode this[int index] {
			get { return index >= 0 && index < _order.Count ? _dict[_order[index]] : null; }
			set { if (index >= 0 && index < _order.Count) _dict[_order[index]] = value ?? new JSONNull(); }
		}

		public override void Add(string key, JSONNode item)
		{
			// Unlike the library, which gives a keyless member a new GUID as its key, this uses
			// the current member count, so adding with no key to {"1":x} gets the key "1" and
			// replaces x.
			if (key == null) key = _order.Count.ToString();
			if (!_dict.ContainsKey(key)) _order.Add(key);
			_dict[key] = item ?? new JSONNull();
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			foreach (string key in _order) yield return new KeyValuePair<string, JSONNode>(key, _dict[key]);
		}
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < _order.Count; i++) {
				if (i > 0) sb.Append(',');
				WriteString(sb, _order[i]);
				sb.Append(':');
				_dict[_order[i]].Write(sb);
			}
			sb.Append('}');
		}
	}

	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		readonly List<JSONNode> _list = new List<JSONNode>();

		public override int Count { get { return _list.Count; } }

		// Reading past the end gives a lazy node; writing past the end appends.
		public override JSONNode this[int index] {
			get { return index >= 0 && index < _list.Count ? _list[index] : new JSONLazyCreator(this); }
			set {
				if (value == null) value = new JSONNull();
				if (index >= 0 && index < _list.Count) _list[index] = value;
				else _list.Add(value);
			}
		}

		public override JSONNode this[string key] {
			get { return new JSONLazyCreator(this); }
			set { Add(value); }
		}

		public override void Add(string key, JSONNode item) { _list.Add(item ?? new JSONNull()); }

		public IEnumerator<JSONNode> GetEnumerator() { return _list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < _list.Count; i++) {
				if (i > 0) sb.Append(',');
				_list[i].Write(sb);
			}
			sb.Append(']');
		}
	}

	public class JSONString : JSONNode
	{
		string _data;
		public JSONString(string data) { _data = data ?? ""; }
		public override string Value { get { return _data; } set { _data = value ?? ""; } }
		internal override void Write(StringBuilder sb) { WriteString(sb, _data); }
		public override bool Equals(object obj)
		{
			if (obj is string s) return s == _data;
			if (obj is JSONString js) return js._data == _data;
			return false;
		}
		public override int GetHashCode() { return _data.GetHashCode(); }
	}

	/// <summary>
	/// Unlike the library, which compares numbers by value, this class keeps reference equality, so
	/// a parsed node == 5 is false here.
	/// </summary>
	public class JSONNumber : JSONNode
	{
		double _data;
		public JSONNumber(double data) { _data = data; }
		public override string Value {
			get { return _data.ToString("R", CultureInfo.InvariantCulture); }
			set { double d; if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) _data = d; }
		}
		internal override void Write(StringBuilder sb) { sb.Append(Value); }
	}

	public class JSONBool : JSONNode
	{
		bool _data;
		public JSONBool(bool data) { _data = data; }
		public override string Value { get { return _data ? "true" : "false"; } set { bool b; if (bool.TryParse(value, out b)) _data = b; } }
		internal override void Write(StringBuilder sb) { sb.Append(Value); }
	}

	public class JSONNull : JSONNode
	{
		public override string Value { get { return "null"; } set { } }
		internal override void Write(StringBuilder sb) { sb.Append("null"); }
	}

	// The node a missing member or index gives: assigning through it creates the object or array
	// in its parent, so node["a"]["b"] = x builds {"a":{"b":x}}.
	internal class JSONLazyCreator : JSONNode
	{
		JSONNode _parent;
		readonly string _key;

		public JSONLazyCreator(JSONNode parent, string key = null) { _parent = parent; _key = key; }

		T Set<T>(T node) where T : JSONNode
		{
			if (_parent != null) {
				if (_key == null) _parent.Add(node);
				else _parent.Add(_key, node);
				_parent = null;
			}
			return node;
		}

		public override JSONNode this[int index] {
			get { return new JSONLazyCreator(this); }
			set { Set(new JSONArray()).Add(value); }
		}

		public override JSONNode this[string key] {
			get { return new JSONLazyCreator(this, key); }
			set { Set(new JSONObject()).Add(key, value); }
		}

		public override void Add(JSONNode item) { Set(new JSONArray()).Add(item); }
		public override void Add(string key, JSONNode item) { Set(new JSONObject()).Add(key, item); }

		internal override void Write(StringBuilder sb) { sb.Append("null"); }
	}
}
