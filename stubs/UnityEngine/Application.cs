// Stands in for the Unity engine: Application, Screen, SystemInfo, Cursor.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        // $GAME_DATA_DIR when set, else a folder under the temp dir.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string dataPath => AppContext.BaseDirectory;
        public static string temporaryCachePath => Path.GetTempPath();
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string version { get; set; } = "1.0.0";
        public static string productName => "Game";
        public static string companyName => "";
        public static string identifier => "";
        public static string unityVersion => "2019.4.0f1";
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage
        {
            get
            {
                string iso = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                if (iso == "zh") return CultureInfo.CurrentUICulture.Name.Contains("Hant") || CultureInfo.CurrentUICulture.Name.EndsWith("TW") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                if (iso == "iv") return SystemLanguage.English;
                foreach (SystemLanguage l in Enum.GetValues(typeof(SystemLanguage)))
                    if (l != SystemLanguage.Unknown && l.ToString() != "Hugarian" && l.ToString() != "SerboCroatian")
                    {
                        CultureInfo c = CultureInfo.GetCultures(CultureTypes.NeutralCultures).Find(l.ToString());
                        if (c != null && c.TwoLetterISOLanguageName == iso) return l;
                    }
                return SystemLanguage.Unknown;
            }
        }
        static CultureInfo Find(this CultureInfo[] cultures, string englishName) => Array.Find(cultures, c => c.EnglishName == englishName);

        public static event Action quitting;
        public static event Action<string, string, LogType> logMessageReceived;
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            Debug.Log("Application.Quit(" + exitCode + ")");
            quitting?.Invoke();
            EngineHost.Quit();
        }
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
        public static StackTraceLogType GetStackTraceLogType(LogType logType) => StackTraceLogType.ScriptOnly;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static int sleepTimeout { get; set; } = -2;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file).Trim();
            }
        }
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int graphicsMemorySize => 1024;
        public static int maxTextureSize => 16384;
        public static int processorCount => Environment.ProcessorCount;
        public static string graphicsDeviceName => "None";
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
