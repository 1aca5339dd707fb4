// The Player: stand-in for the engine's player. It starts the game at LoginScene and reads typed commands from stdin.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        var player = new ScenePlayer();
        player.LoadScene(args.Length > 0 ? args[0] : "LoginScene");
        string line;
        while (!player.Quit && (line = Console.ReadLine()) != null)
        {
            string output = player.Command(line);
            if (output.Length > 0)
            {
                Console.WriteLine(output);
            }
        }
        return 0;
    }
}
