/*
 * Holds any JSON scalar as its text and decides at print time whether to emit it bare or as a
 * quoted, escaped string.
 */
using System.Globalization;

namespace SmallJson
{
	// リテラル表現
	// jsonの仕様に従って識別する
	public class JsonValue : JsonBase
	{
		private string value;
		public JsonValue (string value)
		{
			this.value = value;
		}
		public JsonValue (int value)
		{
			this.value = value.ToString ();
		}
		public JsonValue (double value)
		{
			// Invariant culture keeps a dot as the decimal separator, so 1.5 is stored as "1.5".
			this.value = value.ToString (CultureInfo.InvariantCulture);
		}

		public void SetValue (string v)
		{
			this.value = v;
		}

		public string GetValue ()
		{
			return value;
		}

		public static string GetString (JsonValue v)
		{
			return v == null ? string.Empty : v.value;
		}
		public static int GetInt (JsonValue v)
		{
			// int.Parse uses the current culture and throws on text such as "1.5".
			return v == null ? 0 : int.Parse (v.value);
		}
		public static double GetDouble (JsonValue v)
		{
			return v == null ? 0.0d : double.Parse (v.value, CultureInfo.InvariantCulture);
		}
		public static bool GetBool (JsonValue v)
		{
			// Only the exact lowercase text "true" counts as true.
			return v == null ? false : v.value == "true";
		}

		private static bool IsNumeric (string str)
		{
			double v;
			// The last character must be a digit: "5." parses but is printed quoted, while "-3e2"
			// is printed bare.
			return double.TryParse (str, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out v)
				&& str[str.Length - 1] >= '0' && str[str.Length - 1] <= '9';
		}

		public override string Print (bool indent,int level)
		{
			// Text equal to "true", "false" or "null" is emitted bare even when it came from the
			// string constructor.
			if (IsNumeric (this.value) || this.value == "true" || this.value == "false" || this.value == "null") {
				return value;
			} else {
				return '"' + JsonBase.EscapeLiteral (this.value) + '"';
			}
		}

		public override string ToString ()
		{
			return this.value;
		}
	}
}
