/*
 * Map from keys to JSON nodes backed by a Dictionary, with typed getters, enumeration over its
 * pairs and a recursive Print. Missing keys or nodes of another kind yield null, an empty string
 * or 0 through JsonValue's converters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SmallJson
{
	public class JsonObject : JsonBase,IEnumerable<KeyValuePair<string,JsonBase>>
	{
		private Dictionary<string, JsonBase> objects = new Dictionary<string, JsonBase> ();
		public JsonObject ()
		{
		}
		/// <summary>
		/// Keeps the given dictionary rather than a copy, so later changes on either side show in
		/// both.
		/// </summary>
		public JsonObject (Dictionary<string, JsonBase> objs)
		{
			this.objects = objs;
		}
		IEnumerator<KeyValuePair<string, JsonBase>> IEnumerable<KeyValuePair<string, JsonBase>>.GetEnumerator ()
		{
			return this.objects.GetEnumerator ();
		}
		IEnumerator IEnumerable.GetEnumerator ()
		{
			return this.objects.GetEnumerator ();
		}

		public int Length {
			get {
				return this.objects.Count;
			}
		}
		public List<string> GetKeys ()
		{
			// Returns a snapshot of the keys, so changing the object afterwards does not alter the
			// list.
			return new List<string>(this.objects.Keys);
		}

		public void Add (string name, JsonBase o)
		{
			// Assigning by key replaces any existing entry, so keys stay unique; the indexer
			// setter goes through here too.
			this.objects [name] = o;
		}
		public void Add (string name, string value)
		{
			this.Add (name, new JsonValue (value));
		}
		public void Add (string name, int value)
		{
			this.Add (name, new JsonValue (value));
		}
		public void Add (string name, double value)
		{
			this.Add (name, new JsonValue (value));
		}

		public JsonBase Get (string name)
		{
			JsonBase o;
			// On a missing key TryGetValue leaves o null, which is then returned.
			this.objects.TryGetValue (name, out o);
			return o;
		}
		public T Get<T> (string name) where T:JsonBase
		{
			return this.Get (name) as T;
		}
		public JsonObject GetObject (string name)
		{
			return this.Get<JsonObject> (name);
		}
		public JsonArray GetArray (string name)
		{
			return this.Get<JsonArray> (name);
		}
		public string GetString (string name)
		{
			return JsonValue.GetString( this.Get<JsonValue>(name));
		}
		public int GetInt (string name)
		{
			return JsonValue.GetInt( this.Get<JsonValue>(name));
		}
		public double GetDouble (string name)
		{
			return JsonValue.GetDouble( this.Get<JsonValue>(name));
		}

		public JsonBase this [string index] {
			get {
				return this.Get (index);
			}
			set {
				this.Add (index, value);
			}
		}

		public override string Print (bool indent,int level)
		{
			StringBuilder buf = new StringBuilder ();
			if (indent) {
				buf.AppendLine ("{");
			} else {
				buf.Append ('{');
			}
			// Entries print in the dictionary's enumeration order; the countdown puts a comma
			// after every entry but the last.
			int index = this.objects.Count;
			foreach (KeyValuePair<string,JsonBase> kv in this.objects) {
				if (!indent) {
					JsonBase.PrintLiteral (kv.Key, buf);
				} else {
					// With indentation the key is printed indented at level+1, and its value
					// follows on the same line.
					JsonBase.PrintIndentLiteral (kv.Key, level+1, buf);
				}
				buf.Append (": ");
				buf.Append (kv.Value.Print (indent,level+1));
				index--;
				if (index > 0) {
					buf.Append (',');
					if (indent) {
						buf.Append ('\n');
					}
				}
			}
			if (!indent) {
				buf.Append ('}');
			} else {
				buf.Append ('\n');
				JsonBase.PrintIndent("}",level,buf);
			}
			return buf.ToString ();
		}
	}
}
