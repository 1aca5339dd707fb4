// Stands in for Crosstales OnlineCheck (a store asset that watches the internet connection): it reports the connection as up; the Player or a test may set it down.
namespace Crosstales.OnlineCheck
{
    public static class OnlineCheck
    {
        public static bool isInternetAvailable { get; set; } = true;
    }
}
