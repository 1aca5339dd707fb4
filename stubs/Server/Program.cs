// Stand-in for the game's own server. It keeps everything in memory on 127.0.0.1 (or the loopback address given).
using System;
using System.Threading;

public static class Program
{
    public static int Main(string[] args)
    {
        string host = args.Length > 0 ? args[0] : "127.0.0.1";
        var server = GameServer.Start(host);
        Console.WriteLine("server stand-in on " + host + ", ports " + string.Join(", ", GameServer.DefaultPorts) + "; Ctrl+C stops it");
        var syllableSites = SyllableSites.Start(host);
        Console.WriteLine("syllable sites' stand-in on " + host + ", ports " + string.Join(", ", SyllableSites.DefaultPorts));
        Console.WriteLine("for the clinic logo upload, the seasonal logos and AnalyzeText's sites start the Player with GAME_HOSTS=\"gw.trainingapp.example=" + host + ":8000 www.howmanysyllables.com=" + host + ":8010 www.silbentrennung24.de=" + host + ":8011\"");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
        server.Stop();
        syllableSites.Stop();
        return 0;
    }
}
