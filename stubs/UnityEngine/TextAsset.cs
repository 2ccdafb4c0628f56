// Part of the engine stand-in: text assets, the raw bytes of a text or binary file.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        TextAsset() : this(new byte[0]) { }

        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text ?? "")) { }

        /// <summary>Stand-in only: a text asset over raw file bytes.</summary>
        public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

        public string text
        {
            get
            {
                string s = System.Text.Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes { get { return (byte[])data.Clone(); } }
    }
}
