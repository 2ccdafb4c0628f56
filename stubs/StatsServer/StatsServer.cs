// A small replacement for the stats service that the game's stats uplink (Stats.CalderenUplink through
// CalderenLink) posts to; the real service can't be had. It listens on loopback only, takes the JSON
// batches posted to /api/stats ({"game": tag, "stats": [{"key", "int" or "str"}, ...]}), keeps every
// stat in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace StatsService
{
    public class StatsServer : IDisposable
    {
        public const string StatsPath = "/api/stats";

        /// <summary>One received stat: the game tag of its batch, its key, and its int or string value.</summary>
        public class Stat
        {
            public string Game;
            public string Key;
            public string Value;
            public bool IsInt;

            public override string ToString() { return Game + " " + Key + " = " + (IsInt ? Value : "\"" + Value + "\""); }
        }

        readonly TcpListener listener;
        readonly List<Stat> stats = new List<Stat>();
        int batches;
        volatile bool stopped;

        /// <summary>Called for each stat as it arrives (on a worker thread).</summary>
        public Action<Stat> OnStat;

        /// <summary>Starts listening on 127.0.0.1 at the given port (0 picks a free one).</summary>
        public StatsServer(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "StatsServer" }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>The address the uplink posts to.</summary>
        public string Url { get { return "http://127.0.0.1:" + Port + StatsPath; } }

        public List<Stat> Stats { get { lock (stats) return new List<Stat>(stats); } }

        public int Batches { get { lock (stats) return batches; } }

        /// <summary>Waits until the condition holds or the time runs out; returns whether it holds.</summary>
        public bool WaitUntil(Func<StatsServer, bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            lock (stats)
            {
                while (!condition(this))
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) return false;
                    Monitor.Wait(stats, left);
                }
                return true;
            }
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
        }

        void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Answers the requests of one connection until the client closes it.</summary>
        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (!stopped && HandleRequest(stream)) { }
                }
                catch (IOException) { }
            }
        }

        bool HandleRequest(Stream stream)
        {
            string requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine)) return false;
            string[] parts = requestLine.Split(' ');
            int length = 0;
            bool close = false;
            string header;
            while (!string.IsNullOrEmpty(header = ReadLine(stream)))
            {
                int colon = header.IndexOf(':');
                if (colon < 0) continue;
                string name = header.Substring(0, colon).Trim().ToLowerInvariant();
                string value = header.Substring(colon + 1).Trim();
                if (name == "content-length") length = int.Parse(value);
                else if (name == "connection" && value.Equals("close", StringComparison.OrdinalIgnoreCase)) close = true;
            }
            byte[] body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0) return false;
                read += n;
            }

            string method = parts[0];
            string path = parts.Length > 1 ? parts[1] : "";
            if (path != StatsPath) Respond(stream, 404, "not found");
            else if (method == "POST")
            {
                string error = Receive(Encoding.UTF8.GetString(body));
                if (error == null) Respond(stream, 200, "ok");
                else Respond(stream, 400, error);
            }
            else Respond(stream, 405, "method not allowed");
            return !close;
        }

        /// <summary>Keeps the stats of one posted batch; returns an error text for a malformed one.</summary>
        string Receive(string json)
        {
            var received = new List<Stat>();
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    JsonElement root = doc.RootElement;
                    if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("stats", out JsonElement list) || list.ValueKind != JsonValueKind.Array)
                        return "expected {\"game\", \"stats\": [...]}";
                    string game = root.TryGetProperty("game", out JsonElement g) ? g.ToString() : "";
                    foreach (JsonElement item in list.EnumerateArray())
                    {
                        if (item.ValueKind != JsonValueKind.Object || !item.TryGetProperty("key", out JsonElement key)) return "stat without key";
                        if (item.TryGetProperty("int", out JsonElement i)) received.Add(new Stat { Game = game, Key = key.ToString(), Value = i.ToString(), IsInt = true });
                        else if (item.TryGetProperty("str", out JsonElement s)) received.Add(new Stat { Game = game, Key = key.ToString(), Value = s.ToString() });
                        else return "stat without value";
                    }
                }
            }
            catch (JsonException e)
            {
                return "bad JSON: " + e.Message;
            }
            lock (stats)
            {
                stats.AddRange(received);
                batches++;
                Monitor.PulseAll(stats);
            }
            if (OnStat != null) foreach (Stat stat in received) OnStat(stat);
            return null;
        }

        static void Respond(Stream stream, int status, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            string reason = status == 200 ? "OK" : status == 400 ? "Bad Request" : status == 404 ? "Not Found" : "Method Not Allowed";
            string head = "HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + body.Length + "\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (b == '\n') return sb.ToString().TrimEnd('\r');
                sb.Append((char)b);
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }
    }
}
