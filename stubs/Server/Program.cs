// Stand-in for the game's own server. It keeps everything in memory on 127.0.0.1.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
