using SmallJson;

namespace SerializeUtils
{
	/// <summary>
	/// A batch of stats waiting to be sent, in the order they were pushed. Encode writes it as one
	/// JSON document: {"game": tag, "stats": [{"key": k, "int": v} or {"key": k, "str": v}, ...]}.
	/// </summary>
	public class StatPacket
	{
		private JsonArray stats = new JsonArray();

		public int Count
		{
			get { return stats.Length; }
		}

		public void Add(string key, int value)
		{
			JsonObject stat = new JsonObject();
			stat.Add("key", key);
			stat.Add("int", value);
			stats.Add(stat);
		}

		public void Add(string key, string value)
		{
			JsonObject stat = new JsonObject();
			stat.Add("key", key);
			stat.Add("str", value);
			stats.Add(stat);
		}

		public string Encode(string gameTag)
		{
			JsonObject root = new JsonObject();
			root.Add("game", gameTag);
			root.Add("stats", stats);
			return JsonBase.Encode(root);
		}
	}
}
