/*
 * Ordered list of JSON nodes that can be built, read and printed as a JSON array. Typed getters
 * cast the node at an index and pass JsonValue nodes to JsonValue's static converters.
 * Out-of-range indices and slots of the wrong kind therefore yield null, an empty string, 0 or
 * false. Print renders nested nodes recursively, passing level+1 for indentation.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SmallJson
{
	public class JsonArray : JsonBase
	{
		private List<JsonBase> objects = new List<JsonBase> ();
		public JsonArray ()
		{
		}
		public int Length {
			get {
				return this.objects.Count;
			}
		}
		public void Add (JsonBase o)
		{
			this.objects.Add (o);
		}
		public void Add (string value)
		{
			this.objects.Add (new JsonValue(value));
		}
		public void Add (int value)
		{
			this.objects.Add (new JsonValue(value));
		}
		public void Add (double value)
		{
			this.objects.Add (new JsonValue(value));
		}
		
		public JsonBase Get (int index)
		{
			if (index < 0 || index >= this.objects.Count) {
				return null;
			}
			return this.objects [index];
		}
		public T Get<T> (int index) where T:JsonBase
		{
			return this.Get(index) as T;
		}
		public JsonObject GetObject (int index)
		{
			return this.Get<JsonObject>(index);
		}
		public JsonArray GetArray (int index)
		{
			return this.Get<JsonArray>(index);
		}
		public string GetString (int index)
		{
			return JsonValue.GetString( this.Get<JsonValue>(index));
		}
		public int GetInt (int index)
		{
			return JsonValue.GetInt( this.Get<JsonValue>(index));
		}
		public double GetDouble (int index)
		{
			return JsonValue.GetDouble( this.Get<JsonValue>(index));
		}
		public bool GetBool (int index)
		{
			return JsonValue.GetBool( this.Get<JsonValue>(index));
		}
		public JsonBase this [int index] {
			get {
				return this.Get (index);
			}
			set {
				// Assigning past the end pads with nulls: setting index 3 on an empty array adds
				// nulls at 0 to 2 and then assigns; negative indices are ignored.
				if (index >= 0) {
					while (index >= this.objects.Count) {
						this.objects.Add (null);
					}
					this.objects [index] = value;
				}
			}
		}
		public override string Print (bool indent,int level)
		{
			StringBuilder buf = new StringBuilder ();
			if (indent) {
				buf.AppendLine ("[");
			} else {
				buf.Append ('[');
			}
			// Counts down so a comma follows every element but the last: three elements get commas
			// after the first two.
			int index = this.objects.Count;
			for (int i=0; i<this.objects.Count; i++) {
				JsonBase child = this.objects [i];
				if (indent) {
					JsonBase.PrintIndent(string.Empty,level+1,buf);
				}
				// Null slots, including padding from the indexer, print as the null literal.
				buf.Append (child == null ? "null" : child.Print (indent,level+1));
				index--;
				if (index > 0) {
					buf.Append (',');
					if (indent) {
						buf.Append ('\n');
					}
				}
			}
			if (!indent) {
				buf.Append (']');
			} else {
				buf.Append ('\n');
				JsonBase.PrintIndent("]",level,buf);
			}
			return buf.ToString ();
		}
	}

}
