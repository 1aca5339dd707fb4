// The Player: stand-in for the engine's player. It starts the game at LoginScene.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
