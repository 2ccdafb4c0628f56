// Runs the stats service replacement on its own: `dotnet run --project stubs/StatsServer [PORT]`.
// It prints the address to give the game in STATS_URL, then each stat as it arrives, until input ends.
using System;

namespace StatsService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new StatsServer(port))
            {
                server.OnStat = stat => Console.WriteLine(stat);
                Console.WriteLine("stats service listening; STATS_URL=" + server.Url);
                while (Console.ReadLine() != null) { }
            }
        }
    }
}
