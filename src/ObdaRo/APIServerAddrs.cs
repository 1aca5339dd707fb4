/*
 * Holds the base URLs that API calls put in front of their endpoint paths. They are kept as static
 * fields that start on the production values and are switched as a group. The static constructor
 * applies the choice saved in HaPlayerPrefs without writing it back, while SwitchToThis applies a
 * new choice and saves it. An empty input or "prod" selects production, "dev" and "local" select
 * fixed alternatives, and any other text is taken as a host whose fixed ports form each URL. The
 * getters return whatever was last applied, and GetChosenServerDisplay builds a label from the
 * user data URL.
 */
using UnityEngine;

namespace ObdaRo
{
    public static class APIServerAddrs
    {
        // switchable servers ("prod"/"dev"/"local"); any other text input is used as host address of all switchable servers
        private const string PROD_INPUT = "prod";
        private const string DEV_INPUT = "dev";
        private const string LOCAL_INPUT = "local";
        private const string PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR = "LOCAL_HEADAPP_SERVER_ADDR";
        /// <summary>
        /// Last applied choice, returned to prefill the input field: empty for production, the
        /// keyword for dev or local, otherwise the normalised host text.
        /// </summary>
        private static string CurrentAddr = "";

        // prod:
        private const string PROD_CLINIC_LOGO_SERVER = "https://gw.trainingapp.example/";
        private static string _ClinicLogoServer = PROD_CLINIC_LOGO_SERVER;

        private const string PROD_MEMO_IMG_UPLOAD_SERVER = "https://bef.trainingapp.example/";
        private const string LOCALHOST_MEMO_IMG_UPLOAD_SERVER = "";
        private static string _MemoImgUploadServer = PROD_MEMO_IMG_UPLOAD_SERVER;

        private const string PROD_USER_DATA_SERVER = "https://ff.trainingapp.example/";
        private const string DEVEL_USER_DATA_SERVER = "";
        private const string LOCALHOST_USER_DATA_SERVER = "";
        private static string _UserDataServer = PROD_USER_DATA_SERVER;

        private static string _ImageServer = PROD_IMAGE_SERVER;
        public static string  DEVEL_IMAGE_SERVER = "";
        public static string PROD_IMAGE_SERVER = "https://ldg.trainingapp.example/";
        public static string LOCALHOST_IMAGE_SERVER = "";

        private static string _ViscResultImageServer = PROD_VISC_RESULT_IMAGE_SERVER;
        public static string DEVEL_VISC_RESULT_IMAGE_SERVER = "";
        public static string PROD_VISC_RESULT_IMAGE_SERVER = "https://ew.trainingapp.example/";
        public static string LOCALHOST_VISC_RESULT_IMAGE_SERVER = "";

        private static string _ViscResultEmailServer = PROD_VISC_RESULT_IMAGE_SERVER;
        public static string DEVEL_VISC_RESULT_EMAIL_SERVER = "";
        public static string PROD_VISC_RESULT_EMAIL_SERVER = "https://mw.trainingapp.example/";
        public static string LOCALHOST_VISC_RESULT_EMAIL_SERVER = "";

        /// <summary>
        /// Runs before any member is first used, so the getters already return the saved choice.
        /// Passing false avoids writing back the preference it has just read.
        /// </summary>
        static APIServerAddrs()
        {
            // enable switchable APIServerAddrs (use playerprefs, and read/apply entry if present):
            _SwitchToThis(HaPlayerPrefs.GetString(PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR), false);
        }

        public static string ClinicLogoServer()
        {
            return _ClinicLogoServer;
        }

        public static string MemoImgUploadServer()
        {
            return _MemoImgUploadServer;
        }

        public static string UserDataServer()
        {
            return _UserDataServer;
        }

        public static string ImageServer()
        {
            return _ImageServer;
        }

        public static string VISCResultImageServer()
        {
            return _ViscResultImageServer;
        }

        public static string VISCResultEMailServer()
        {
            return _ViscResultEmailServer;
        }

        private static void SwitchToProdServers()
        {
            CurrentAddr = "";
            _ClinicLogoServer = PROD_CLINIC_LOGO_SERVER;
            _MemoImgUploadServer = PROD_MEMO_IMG_UPLOAD_SERVER;
            _UserDataServer = PROD_USER_DATA_SERVER;
            _ImageServer = PROD_IMAGE_SERVER;
            _ViscResultImageServer = PROD_VISC_RESULT_IMAGE_SERVER;
            _ViscResultEmailServer = PROD_VISC_RESULT_EMAIL_SERVER;
        }
        /// <summary>
        /// Dev keeps the clinic logo and memo uploads on production. Local keeps only the clinic
        /// logo there.
        /// </summary>
        private static void SwitchToDevelServers()
        {
            CurrentAddr = DEV_INPUT;
            _ClinicLogoServer = PROD_CLINIC_LOGO_SERVER; // just stays prod
            _MemoImgUploadServer = PROD_MEMO_IMG_UPLOAD_SERVER; // stays prod
            _UserDataServer = DEVEL_USER_DATA_SERVER;
            _ImageServer = DEVEL_IMAGE_SERVER;
            _ViscResultImageServer = DEVEL_VISC_RESULT_IMAGE_SERVER;
            _ViscResultEmailServer = DEVEL_VISC_RESULT_EMAIL_SERVER;
        }
        private static void SwitchToLocalServers()
        {
            CurrentAddr = LOCAL_INPUT;
            _ClinicLogoServer = PROD_CLINIC_LOGO_SERVER;
            _MemoImgUploadServer = LOCALHOST_MEMO_IMG_UPLOAD_SERVER;
            _UserDataServer = LOCALHOST_USER_DATA_SERVER;
            _ImageServer = LOCALHOST_IMAGE_SERVER;
            _ViscResultImageServer = LOCALHOST_VISC_RESULT_IMAGE_SERVER;
            _ViscResultEmailServer = LOCALHOST_VISC_RESULT_EMAIL_SERVER;
        }

        /// <summary>
        /// Lowercases and then trims the input, so " Dev " matches "dev". Each branch changes the
        /// preference only when doPlayerprefsWrite is set, and then applies its servers. For
        /// production the key is deleted rather than set to "prod", so a missing key and production
        /// mean the same thing at the next start.
        /// </summary>
        public static void _SwitchToThis(string addr, bool doPlayerprefsWrite)
        {
            addr = addr.ToLower();
            addr = addr.Trim();
            if (string.IsNullOrEmpty(addr) || addr == PROD_INPUT)
            {
                if (doPlayerprefsWrite)
                {
                    HaPlayerPrefs.DeleteKey(PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR);
                }
                SwitchToProdServers();
                return;
            }
            if (addr == DEV_INPUT)
            {
                if (doPlayerprefsWrite)
                {
                    HaPlayerPrefs.SetString(PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR, DEV_INPUT);
                }
                SwitchToDevelServers();
                return;
            }
            if (addr == LOCAL_INPUT)
            {
                if (doPlayerprefsWrite)
                {
                    HaPlayerPrefs.SetString(PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR, LOCAL_INPUT);
                }
                SwitchToLocalServers();
                return;
            }

            if (doPlayerprefsWrite)
            {
                HaPlayerPrefs.SetString(PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR, addr);
            }
            CurrentAddr = addr;
            _ClinicLogoServer = PROD_CLINIC_LOGO_SERVER; // just stays prod
            _MemoImgUploadServer = string.Format("http://{0}:8002/", addr);
            _UserDataServer = string.Format("http://{0}:8000/", addr);
            _ImageServer = string.Format("http://{0}:5000/", addr);
            _ViscResultImageServer = string.Format("http://{0}:8003/", addr);
            _ViscResultEmailServer = string.Format("http://{0}:8005/", addr);
        }

        /// <summary>
        /// Public entry for a server chosen by the user. Unlike the static constructor, it saves
        /// the choice so the next start applies it again.
        /// </summary>
        public static void SwitchToThis(string addr)
        {
            _SwitchToThis(addr, true);
        }

        public static string GetAddrInputFieldPrefill()
        {
            return CurrentAddr;
        }

        /// <summary>
        /// Compares only the user data URL, first against production, then dev, then local, and the
        /// first match wins. Production gives an empty label, and a host choice falls through to
        /// show CurrentAddr.
        /// </summary>
        public static string GetChosenServerDisplay()
        {
            if (_UserDataServer == PROD_USER_DATA_SERVER)
            {
                return "";
            }
            if (_UserDataServer == DEVEL_USER_DATA_SERVER)
            {
                return "API-Server: dev";
            }
            if (_UserDataServer == LOCALHOST_USER_DATA_SERVER)
            {
                return "API-Server: local";

            }
            return "API-Server: " + CurrentAddr;
        }
    }
}
