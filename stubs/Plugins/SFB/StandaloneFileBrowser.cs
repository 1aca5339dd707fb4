// Stands in for StandaloneFileBrowser (SFB, the native file dialog): shows no dialog and returns the file the Player was told to pick (NextPick, else $GAME_PICK_FILE), or none (cancelled).
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>The file the next dialog returns, once; set by the Player or a test.</summary>
        public static string NextPick { get; set; }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string pick = NextPick ?? Environment.GetEnvironmentVariable("GAME_PICK_FILE");
            NextPick = null;
            return string.IsNullOrEmpty(pick) ? new string[0] : new[] { pick };
        }
    }
}
