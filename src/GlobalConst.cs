/*
 * Holds the app-wide constants and small lookups: build flags, tables that map modules to groups,
 * language and locale mappings from Unity's system language, UI colors, icon glyph strings,
 * preference accessors, scene names, and input checks for e-mail and password. Most state is
 * static and is set once when the class initialises. Static field initialisers run top to bottom,
 * so derived colors and icon strings depend on their source fields being declared above them. The
 * only lazily built state is the dictionary from module to group, filled on the first
 * GroupOfTrainModule call from MODULE_GROUP_MEMBERS. Preference properties go through
 * HaPlayerPrefs on every access and keep no copy here.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static, so it has no instances; every member is reached as GlobalConst.X, and the non-const
/// fields below are set up once by the type's static initialisation.
/// </summary>
public static class GlobalConst {

	/// <summary>
	/// These flags are compile-time constants, so code that branches on them has its branches fixed
	/// at build time; changing a value needs a rebuild and cannot be toggled at run time.
	/// </summary>
	public const bool IS_HEADAPP = true;
	public const bool SHOW_MARK_CRITICAL_BUTTONS = false;
	public const bool FORCE_TEXTPOOL_FROM_RESOURCE = false;
	public const bool WORK_WITH_TRADE_FAIR_SERVER = false;
	public const bool COMPILE_FOR_NORM_COLLECTION = false;

	/// <summary>
	/// Both language overrides are currently false; nothing in this class reads them, so any
	/// precedence between them is decided by their callers.
	/// </summary>
	public const bool FORCE_GERMAN = false;
	public const bool FORCE_ENGLISH = false;

	/// <summary>
	/// The declaration order is load-bearing: GroupOfTrainModule casts a list index to this enum,
	/// and GroupHasModules casts the enum back to an index into MODULE_GROUP_MEMBERS. So Attention
	/// is 0 and NeuroVitalis is 4. Unknown is 5 and has no list.
	/// </summary>
	public enum HA_ModuleGroups {Attention, Memory, Everyday, Aphasia, NeuroVitalis, Unknown};
	/// <summary>
	/// Fifteen names, which equals NUM_THEMES further down; the two are kept separately, so adding
	/// a name here does not change that count.
	/// </summary>
	public static readonly string[] API_SERVER_THEME_NAMES = {"DailyLiving", "FoodWoMeat", "FoodWMeat", "Drinks", "Sweets", "Animals",
		"Plants", "MyWorld", "Clothes", "Vehicles", "Hobbies", "Professions", "Beauty", "Sports", "Surprise" };
	/// <summary>
	/// Row i holds the modules of group (HA_ModuleGroups)i. Each HA_TrainModule except Unknown
	/// appears in exactly one row (4 + 3 + 2 + 4 + 6 = 19). Inserting or reordering rows silently
	/// reassigns groups unless the HA_ModuleGroups enum is changed to match.
	/// </summary>
	public static readonly List<List<HA_TrainModule>> MODULE_GROUP_MEMBERS = new List<List<HA_TrainModule>> {
		new List<HA_TrainModule>() { HA_TrainModule.ATFO, HA_TrainModule.EYEW, HA_TrainModule.VISE, HA_TrainModule.ALER},
		new List<HA_TrainModule>() { HA_TrainModule.LERN, HA_TrainModule.SMEM, HA_TrainModule.CMEM },
		new List<HA_TrainModule>() { HA_TrainModule.TIME, HA_TrainModule.MEMO },
		new List<HA_TrainModule>() { HA_TrainModule.APH0, HA_TrainModule.APH1, HA_TrainModule.APH2, HA_TrainModule.APH3 },
		new List<HA_TrainModule>() { HA_TrainModule.VISC, HA_TrainModule.VIME, HA_TrainModule.VIPL, HA_TrainModule.VIAT, HA_TrainModule.VISA, HA_TrainModule.VISP }
	};

	/// <summary>
	/// Reverse lookup from module to group, null until the first GroupOfTrainModule call builds it.
	/// Its name reads group-to-module, but the key is the module.
	/// </summary>
	private static Dictionary<HA_TrainModule, HA_ModuleGroups> GroupToTrainModuleMap = null;
	/// <summary>
	/// Returns the group whose row in MODULE_GROUP_MEMBERS contains the module. For example, TIME
	/// is in row 2, so the result is Everyday.
	/// </summary>
	public static HA_ModuleGroups GroupOfTrainModule(HA_TrainModule module) {
		// The map is built only on the first call and reused afterwards, so MODULE_GROUP_MEMBERS
		// must be complete before any lookup; later edits to the lists are not reflected.
		if (GroupToTrainModuleMap == null) {
			GroupToTrainModuleMap = new Dictionary<HA_TrainModule, HA_ModuleGroups>();
			for (int i = 0; i < MODULE_GROUP_MEMBERS.Count; i++) {
				foreach (HA_TrainModule m in MODULE_GROUP_MEMBERS[i]) {
					// The indexer overwrites instead of throwing, so if a module were listed in
					// two rows the later row would win silently.
					GroupToTrainModuleMap[m] = (HA_ModuleGroups)i;
				}
			}
		}
		// With the current tables only HA_TrainModule.Unknown misses here and reaches the throw
		// below.
		if (GroupToTrainModuleMap.ContainsKey(module)) {
			return GroupToTrainModuleMap[module];
		}
		// A plain System.Exception with no message; callers passing Unknown or a module missing
		// from every row must expect it.
		throw new System.Exception();
	}

	public static bool IsScreeningModule(HA_TrainModule tm) {
		// Only VISC counts as a screening module; every other value, Unknown included, returns
		// false.
		return tm == GlobalConst.HA_TrainModule.VISC;
	}

	/// <summary>
	/// Counts the named groups that have at least one module; with the current tables all five rows
	/// are non-empty, so the result is 5.
	/// </summary>
	public static int NumModuleGroups() {
		int ret = 0;
		foreach (HA_ModuleGroups g in System.Enum.GetValues(typeof(HA_ModuleGroups))) {
			// The Unknown test must come first: Unknown casts to index 5, which is past the end of
			// MODULE_GROUP_MEMBERS. The short-circuit && keeps GroupHasModules from indexing out
			// of range.
			if (g != HA_ModuleGroups.Unknown && GroupHasModules(g)) {
				ret++;
			}
		}
		return ret;
	}

	/// <summary>
	/// Expects a group backed by a row; passing Unknown indexes row 5 and throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public static bool GroupHasModules (HA_ModuleGroups aGroup) {
		return MODULE_GROUP_MEMBERS [(int)aGroup].Count > 0;
	}

	/// <summary>
	/// There are twenty values, the same as the number of entries in HA_TrainModuleColor; Unknown
	/// is last and belongs to no group.
	/// </summary>
	public enum HA_TrainModule {
		ATFO, EYEW, SMEM, CMEM, VISE, ALER, MEMO, APH0, APH1, APH2, APH3, LERN, TIME, VISC, VIME, VIPL, VIAT, VISA, VISP, Unknown}

	/// <summary>
	/// Position matters: the index is the language ID, so en-US is 0 and de-DE is 1, and
	/// GetNearestLanguageID hard-codes the 1 for German.
	/// </summary>
	public static readonly string[] AVAILABLE_LANGUAGES = {"en-US", "de-DE"};

	/// <summary>
	/// Maps a culture string to an index in AVAILABLE_LANGUAGES. An exact match returns its index;
	/// otherwise any string containing "de-" gives German (1) and anything else gives English (0).
	/// For example "de-AT" gives 1, "fr-FR" gives 0, and a bare "de" without the hyphen gives 0.
	/// </summary>
	public static int GetNearestLanguageID(string language) {
		// Array.IndexOf accepts a null language and returns -1, but the IndexOf call below then
		// throws on null.
		int langID = System.Array.IndexOf (GlobalConst.AVAILABLE_LANGUAGES, language);
		if (langID >= 0) {
			return langID;
		} else if (language.IndexOf("de-") >= 0) {
			return 1;
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Returns a numeric language ID for a Unity SystemLanguage. The default argument stands for
	/// "use the device language", so the Unknown case inside the switch is reached only when
	/// Application.systemLanguage itself reports Unknown.
	/// </summary>
	public static int GetSystemUnityLCID(SystemLanguage lang = SystemLanguage.Unknown) {
		if (lang == SystemLanguage.Unknown) {
			lang = Application.systemLanguage;
		}
		// Unknown and every language without a case fall back to 1033, the same value English
		// returns.
		switch (lang) {
		case SystemLanguage.Afrikaans: return 1078; 
		case SystemLanguage.Arabic: return 1025; 
		case SystemLanguage.Basque: return 1069; 
		case SystemLanguage.Belarusian: return 1059; 
		case SystemLanguage.Bulgarian: return 1026;
		case SystemLanguage.Catalan: return 1027;
		case SystemLanguage.Chinese: return 1028;
		case SystemLanguage.ChineseSimplified: return 4; // Chinese, simplified
		case SystemLanguage.ChineseTraditional: return 31748; // Chinese, traditional
		case SystemLanguage.Czech: return 1029;
		case SystemLanguage.Danish: return 1030;
		case SystemLanguage.Dutch: return 2067;
		case SystemLanguage.English: return 1033;
		case SystemLanguage.Estonian: return 1061;
		case SystemLanguage.Faroese: return 1080;
		case SystemLanguage.Finnish: return 1035;
		case SystemLanguage.French: return 1036;
		case SystemLanguage.German: return 1031;
		case SystemLanguage.Greek: return 1032;
		case SystemLanguage.Hebrew: return 1037;
		case SystemLanguage.Hungarian: return 1038;
		case SystemLanguage.Icelandic: return 1039;
		case SystemLanguage.Indonesian: return 1057;
		case SystemLanguage.Italian: return 1040;
		case SystemLanguage.Japanese: return 1041;
		case SystemLanguage.Korean: return 1042;
		case SystemLanguage.Latvian: return 1062;
		case SystemLanguage.Lithuanian: return 1063;
		case SystemLanguage.Norwegian: return 1044;
		case SystemLanguage.Polish: return 1045;
		case SystemLanguage.Portuguese: return 1046;
		case SystemLanguage.Romanian: return 1048;
		case SystemLanguage.Russian: return 1049;
		case SystemLanguage.SerboCroatian: return 2074;
		case SystemLanguage.Slovak: return 1051;
		case SystemLanguage.Slovenian: return 1060;
		case SystemLanguage.Spanish: return 3082;
		case SystemLanguage.Swedish: return 1053;
		case SystemLanguage.Thai: return 1054;
		case SystemLanguage.Turkish: return 1055;
		case SystemLanguage.Ukrainian: return 1058;
		case SystemLanguage.Unknown: return 1033;
		case SystemLanguage.Vietnamese: return 1066;
		default: return 1033; 
		}
	}

	/// <summary>
	/// Unlike GetSystemUnityLCID this takes no argument and always reads the device language.
	/// Unknown and languages without a case give "en-US". Feeding the result to
	/// GetNearestLanguageID yields 1 only for German and 0 for every other language here.
	/// </summary>
	public static string GetSystemUnityLocale() {
		switch (Application.systemLanguage) {
		case SystemLanguage.Afrikaans: return "af-ZA";
		case SystemLanguage.Arabic: return "ar-SA";
		case SystemLanguage.Basque: return "eu-ES";
		case SystemLanguage.Belarusian: return "be-BY";
		case SystemLanguage.Bulgarian: return "bg-BG";
		case SystemLanguage.Catalan: return "ca-ES";
		case SystemLanguage.Chinese: return "zh-CN";
		case SystemLanguage.ChineseSimplified: return "zh-CHS";
		case SystemLanguage.ChineseTraditional: return "zh-CHT";
		case SystemLanguage.Czech: return "cs-CZ";
		case SystemLanguage.Danish: return "da-DK";
		case SystemLanguage.Dutch: return "nl-BE";
		case SystemLanguage.English: return "en-US";
		case SystemLanguage.Estonian: return "et-EE";
		case SystemLanguage.Faroese: return "fo-FO";
		case SystemLanguage.Finnish: return "fi-FI";
		case SystemLanguage.French: return "fr-FR";
		case SystemLanguage.German: return "de-DE";
		case SystemLanguage.Greek: return "el-GR";
		case SystemLanguage.Hebrew: return "he-IL";
		case SystemLanguage.Hungarian: return "hu-HU";
		case SystemLanguage.Icelandic: return "is-IS";
		case SystemLanguage.Indonesian: return "id-ID";
		case SystemLanguage.Italian: return "it-IT";
		case SystemLanguage.Japanese: return "ja-JP";
		case SystemLanguage.Korean: return "ko-KR";
		case SystemLanguage.Latvian: return "lv-LV";
		case SystemLanguage.Lithuanian: return "lt-LT";
		case SystemLanguage.Norwegian: return "nb-NO";
		case SystemLanguage.Polish: return "pl-PL";
		case SystemLanguage.Portuguese: return "pt-BR";
		case SystemLanguage.Romanian: return "ro-RO";
		case SystemLanguage.Russian: return "ru-RU";
		case SystemLanguage.SerboCroatian: return "Lt-sr-SP";
		case SystemLanguage.Slovak: return "sk-SK";
		case SystemLanguage.Slovenian: return "sl-SI";
		case SystemLanguage.Spanish: return "es-ES";
		case SystemLanguage.Swedish: return "sv-SE";
		case SystemLanguage.Thai: return "th-TH";
		case SystemLanguage.Turkish: return "tr-TR";
		case SystemLanguage.Ukrainian: return "uk-UA";
		case SystemLanguage.Unknown: return "en-US";
		case SystemLanguage.Vietnamese: return "vi-VN";
		default: return "en-US";
		}
	}

	/// <summary>
	/// Chooses a default skin color from the device language alone; Unknown and languages without a
	/// case get MiddleEuropean.
	/// </summary>
	public static HA_SkinColor GetDefaultSkinColor() {
		switch (Application.systemLanguage) {
		case SystemLanguage.Afrikaans: return HA_SkinColor.MiddleAfrican;
		case SystemLanguage.Arabic: return HA_SkinColor.NorthAfrican;
		case SystemLanguage.Basque: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Belarusian: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Bulgarian: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Catalan: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Chinese: return HA_SkinColor.Asian;
		case SystemLanguage.ChineseSimplified: return HA_SkinColor.Asian;
		case SystemLanguage.ChineseTraditional: return HA_SkinColor.Asian;
		case SystemLanguage.Czech: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Danish: return HA_SkinColor.NorthEuropean;
		case SystemLanguage.Dutch: return HA_SkinColor.NorthEuropean;
		case SystemLanguage.English: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Estonian: return HA_SkinColor.NorthEuropean;
		case SystemLanguage.Faroese: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Finnish: return HA_SkinColor.NorthEuropean;
		case SystemLanguage.French: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.German: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Greek: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Hebrew: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Hungarian: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Icelandic: return HA_SkinColor.NorthEuropean;
		case SystemLanguage.Indonesian: return HA_SkinColor.NorthAfrican;
		case SystemLanguage.Italian: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Japanese: return HA_SkinColor.Asian;
		case SystemLanguage.Korean: return HA_SkinColor.Asian;
		case SystemLanguage.Latvian: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Lithuanian: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Norwegian: return HA_SkinColor.NorthEuropean;
		case SystemLanguage.Polish: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Portuguese: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Romanian: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Russian: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.SerboCroatian: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Slovak: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Slovenian: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Spanish: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Swedish: return HA_SkinColor.NorthEuropean;
		case SystemLanguage.Thai: return HA_SkinColor.Asian;
		case SystemLanguage.Turkish: return HA_SkinColor.SouthEuropean;
		case SystemLanguage.Ukrainian: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Unknown: return HA_SkinColor.MiddleEuropean;
		case SystemLanguage.Vietnamese: return HA_SkinColor.Asian;
		default: return HA_SkinColor.MiddleEuropean;
		}
	}

	/// <summary>
	/// Casts the code point to a single UTF-16 char, so only values up to 0xFFFF survive; larger
	/// ints would be truncated to their low 16 bits. All icon codes below fit, for example
	/// HELP_ICON gives a one-character string.
	/// </summary>
	public static string IconAsString(int icon) {
		return ((char)icon).ToString();
	}

	// Module colors
	public static float GOLDEN_RATIO = (float)1.618033988749895;
	/// <summary>
	/// HABranding.mainColor is read once during static initialisation; the derived gold fields
	/// below are structs computed from that value and do not follow later changes to HACOLOR_GOLD.
	/// </summary>
	public static Color HACOLOR_GOLD = HABranding.mainColor;
	/// <summary>
	/// The HSL and HSV copies are computed eagerly, so each reassignment of the base color must
	/// also recompute them by hand to stay consistent.
	/// </summary>
	public static ColorCalc.HSLColor HACOLOR_GOLD_HSL = new ColorCalc.HSLColor(HACOLOR_GOLD);
	public static ColorCalc.HSVColor HACOLOR_GOLD_HSV = new ColorCalc.HSVColor(HACOLOR_GOLD);
	/// <summary>
	/// Built from HABranding.mainColor directly rather than from HACOLOR_GOLD, so it does not track
	/// a reassigned HACOLOR_GOLD either.
	/// </summary>
	public static Color HACOLOR_GOLD_50ALPHA = ColorCalc.SetAlpha(HABranding.mainColor, 0.5f);
	public static Color HACOLOR_GOLD_BTNHIGHLIGHT = ColorCalc.SetAlpha(HACOLOR_GOLD, 0.63f);
	/// <summary>
	/// Lowers only the saturation of gold to 0.17; hue and alpha come from the base color as
	/// ColorCalc computes them.
	/// </summary>
	public static Color HACOLOR_GOLD_INSTRBACKGROUND = ColorCalc.SetSaturation(HACOLOR_GOLD, 0.17f);
	public static Color HACOLOR_RED = Color.red;
	public static ColorCalc.HSLColor HACOLOR_RED_HSL = new ColorCalc.HSLColor(HACOLOR_RED);
	public static ColorCalc.HSVColor HACOLOR_RED_HSV = new ColorCalc.HSVColor(HACOLOR_RED);
	public static Color HACOLOR_RED_50ALPHA = ColorCalc.SetAlpha(HACOLOR_RED, 0.5f);
	public static Color HACOLOR_GREEN = Color.green;
	public static ColorCalc.HSLColor HACOLOR_GREEN_HSL = new ColorCalc.HSLColor(HACOLOR_GREEN);
	public static ColorCalc.HSVColor HACOLOR_GREEN_HSV = new ColorCalc.HSVColor(HACOLOR_GREEN);
	public static Color HACOLOR_GREEN_QUARTER = ColorCalc.SetSaturation(HACOLOR_GREEN, 0.25f);
	public static Color HACOLOR_GREEN_50ALPHA = ColorCalc.SetAlpha(HACOLOR_GREEN, 0.5f);
	/// <summary>
	/// Color32 components are bytes; converting to Color divides each by 255, so this is about (0,
	/// 0.53, 0.81, 1).
	/// </summary>
	public static Color HACOLOR_BLUE = new Color32(0, 136, 206, 255);
	public static ColorCalc.HSLColor HACOLOR_BLUE_HSL = new ColorCalc.HSLColor(HACOLOR_BLUE);
	public static ColorCalc.HSVColor HACOLOR_BLUE_HSV = new ColorCalc.HSVColor(HACOLOR_BLUE);
	public static Color HACOLOR_PURPLE = new Color32(222, 13, 255, 255);
	public static ColorCalc.HSLColor HACOLOR_PURPLE_HSL = new ColorCalc.HSLColor(HACOLOR_PURPLE);
	public static ColorCalc.HSVColor HACOLOR_PURPLE_HSV = new ColorCalc.HSVColor(HACOLOR_PURPLE);
	public static Color HACOLOR_BAR_GRAY = new Color(0.6f, 0.6f, 0.6f, 0.8f);
	public static Color HACOLOR_LIGHTGRAY = new Color(0.75f, 0.75f, 0.75f);
	/// <summary>
	/// Alpha 128 makes this color about half transparent.
	/// </summary>
	public static Color HACOLOR_DISABLED_BUTTON = new Color32(200, 200, 200, 128);
	/// <summary>
	/// Alpha 248 leaves this color slightly transparent, about 0.97.
	/// </summary>
	public static Color HACOLOR_HINT_BACKGROUND = new Color32(248, 248, 248, 248);
    /// <summary>
    /// All four components are zero, so this is fully transparent black.
    /// </summary>
    public static Color HACOLOR_TRANSPARENT = new Color32(0, 0, 0, 0);
	// Colors are chosen so they correlate to the colors of the themes main images
	// Without any overlay of the theme-images a dark background is needed
	public static Color[] HA_TrainModuleColor = {
		ColorCalc.SetSaturation(HACOLOR_BLUE, 0.7f),
		ColorCalc.SetSaturation(HACOLOR_BLUE, 0.65f),
		ColorCalc.SetSaturation(HACOLOR_RED, 0.65f),
		ColorCalc.SetSaturation(HACOLOR_RED, 0.6f),
		ColorCalc.SetSaturation(HACOLOR_BLUE, 0.6f),
		ColorCalc.SetSaturation(HACOLOR_BLUE, 0.55f),
		ColorCalc.SetSaturation(HACOLOR_PURPLE, 0.65f),
		ColorCalc.SetSaturation(HACOLOR_GREEN, 0.7f),
		ColorCalc.SetSaturation(HACOLOR_GREEN, 0.65f),
		ColorCalc.SetSaturation(HACOLOR_GREEN, 0.6f),
		ColorCalc.SetSaturation(HACOLOR_GREEN, 0.55f),
		ColorCalc.SetSaturation(HACOLOR_RED, 0.7f),
		ColorCalc.SetSaturation(HACOLOR_PURPLE, 0.7f),
		Color.white,
		ColorCalc.SetSaturation(HACOLOR_RED, 0.5f),
		ColorCalc.SetSaturation(HACOLOR_PURPLE, 0.6f),
		ColorCalc.SetSaturation(HACOLOR_BLUE, 0.45f),
		ColorCalc.SetSaturation(HACOLOR_BLUE, 0.4f),
		ColorCalc.SetSaturation(HACOLOR_GREEN, 0.5f),
		Color.gray
	};

	// Icons
	public static int HELP_ICON = 0xF128;
	/// <summary>
	/// Depends on HELP_ICON being declared above it; a static initialiser that reads a field
	/// declared later sees its default 0 and would produce a NUL character. The same holds for
	/// every code/string pair below.
	/// </summary>
	public static string S_HELP_ICON = IconAsString(HELP_ICON);
	public static int BACK_ICON = 0xF100;
	public static string S_BACK_ICON = IconAsString(BACK_ICON);
	public static int FORWARD_ICON = 0xF101;
	public static string S_FORWARD_ICON = IconAsString(FORWARD_ICON);
	public static int QUIT_ICON = 0xF011;
	public static string S_QUIT_ICON = IconAsString(QUIT_ICON);
	public static int CONTINUE_ICON = 0xF0A9;
	public static string S_CONTINUE_ICON = IconAsString(CONTINUE_ICON);
	public static int INSTRUCTION_ICON = 0xF51C;
	public static string S_INSTRUCTION_ICON = IconAsString(INSTRUCTION_ICON);
	public static int PAUSE_ICON = 0xF04C;
	public static string S_PAUSE_ICON = IconAsString(PAUSE_ICON);
	public static int VOLUME_MUTE_ICON = 0xF6A9;
	public static string S_VOLUME_MUTE_ICON = IconAsString(VOLUME_MUTE_ICON);
	public static int VOLUME_UP_ICON = 0xF028;
	public static string S_VOLUME_UP_ICON = IconAsString(VOLUME_UP_ICON);
	public static int VOLUME_DOWN_ICON = 0xF027;
	public static string S_VOLUME_DOWN_ICON = IconAsString(VOLUME_DOWN_ICON);
	public static int VOLUME_OFF_ICON = 0xF026;
	public static string S_VOLUME_OFF_ICON = IconAsString(VOLUME_OFF_ICON);
	public static int ADD_ICON = 0xF067;
	public static string S_ADD_ICON = IconAsString(ADD_ICON);
	public static int SUB_ICON = 0xF068;
	public static string S_SUB_ICON = IconAsString(SUB_ICON);
	public static int LEFT_ICON = 0xF104;
	public static string S_LEFT_ICON = IconAsString(LEFT_ICON);
	public static int RIGHT_ICON = 0xF105;
	public static string S_RIGHT_ICON = IconAsString(RIGHT_ICON);
	public static int CAMERA_ICON = 0xF030;
	public static string S_CAMERA_ICON = IconAsString(CAMERA_ICON);
	public static int IMAGEFILE_ICON = 0xf1c5;
	public static string S_IMAGEFILE_ICON = IconAsString(IMAGEFILE_ICON);
	public static int CROP_ICON = 0xF565;
	public static string S_CROP_ICON = IconAsString(CROP_ICON);
	public static int SYNC_ICON = 0xF2F1;
	public static string S_SYNC_ICON = IconAsString(SYNC_ICON);
	public static int CHECK_ICON = 0xF00C;
	public static string S_CHECK_ICON = IconAsString(CHECK_ICON);
	public static int INFORMATION_ICON = 0xF05A;
	public static string S_INFORMATION_ICON = IconAsString(INFORMATION_ICON);
	public static int FEEDBACK_ICON = 0xF075;
	public static string S_FEEDBACK_ICON = IconAsString(FEEDBACK_ICON);
	public static int GRADING_ICON = 0xF164;
	public static string S_GRADING_ICON = IconAsString(GRADING_ICON);
	public static int CLOCK_ICON = 0xF017;
	public static string S_CLOCK_ICON = IconAsString(CLOCK_ICON);
	public static int EXPAND_ICON = 0xF31E;
	public static string S_EXPAND_ICON = IconAsString(EXPAND_ICON);
	public static int COMPRESS_ICON = 0xf78c;
	public static string S_COMPRESS_ICON = IconAsString(COMPRESS_ICON);
	public static int LIGHTBULB_ICON = 0xF0EB;
	public static string S_LIGHTBULB_ICON = IconAsString(LIGHTBULB_ICON);
	public static int HAND_POINT_UP_ICON = 0xf0a6;
	public static string S_HAND_POINT_UP_ICON = IconAsString(HAND_POINT_UP_ICON);
	public static int BACKSPACE_ICON = 0xF55A;
	public static string S_BACKSPACE_ICON = IconAsString(BACKSPACE_ICON);
	public static int CLOSE_ICON = 0xF410;
	public static string S_CLOSE_ICON = IconAsString(CLOSE_ICON);
	public static int PROHIBIT_ICON = 0xF05E;
	public static string S_PROHIBIT_ICON = IconAsString(PROHIBIT_ICON);
	public static int EMPTY_FILE_ICON = 0xF15B;
	public static string S_EMPTY_FILE_ICON = IconAsString(EMPTY_FILE_ICON);
	public static int COPY_ICON = 0xF0C5;
	public static string S_COPY_ICON = IconAsString(COPY_ICON);
	public static int TRASH_ICON = 0xF2ED;
	public static string S_TRASH_ICON = IconAsString(TRASH_ICON);
	public static int EDIT_ICON = 0xF044;
	public static string S_EDIT_ICON = IconAsString(EDIT_ICON);
	public static int EYE_ICON = 0xF06E;
	public static string S_EYE_ICON = IconAsString(EYE_ICON);
	public static int EYE_SLASH_ICON = 0xF070;
	public static string S_EYE_SLASH_ICON = IconAsString(EYE_SLASH_ICON);
	public static int USER_ICON = 0xF007;
	public static string S_USER_ICON = IconAsString(USER_ICON);
	public static int USERS_ICON = 0xF0C0;
	public static string S_USERS_ICON = IconAsString(USERS_ICON);
	public static int SHOPPING_BASKET_ICON = 0xF291;
	/// <summary>
	/// The string field drops the S of SHOPPING; search for this exact name when looking for its
	/// uses.
	/// </summary>
	public static string S_HOPPING_BASKET_ICON = IconAsString(SHOPPING_BASKET_ICON);

	// Preferences
	public static readonly string PREF_USE_ONLY_BEAUTIFUL_PICTURES = "PREF_USE_ONLY_BEAUTIFUL_PICTURES";
	/// <summary>
	/// Each get and set goes straight through HaPlayerPrefs under the key above; the getter and
	/// setter must use the same key string, or stored values are lost.
	/// </summary>
	public static bool UseOnlyBeautifulPictures {
		get {
			return HaPlayerPrefs.GetBoolDefaultToFalse(GlobalConst.PREF_USE_ONLY_BEAUTIFUL_PICTURES);
		}
		set {
			HaPlayerPrefs.SetBool(GlobalConst.PREF_USE_ONLY_BEAUTIFUL_PICTURES, value);
		}
	}
	/// <summary>
	/// Renaming any of these key strings makes earlier stored values unreachable, and reads fall
	/// back to the getter's default.
	/// </summary>
	private const string PREF_RETURN_WITH_PASSWORD = "Pref_ReturnWithPassword";
	/// <summary>
	/// Uses the default-to-true reader, unlike UseOnlyBeautifulPictures, so an unset preference
	/// behaves differently between the two.
	/// </summary>
	public static bool ReturnWithPassword {
		get {
			return HaPlayerPrefs.GetBoolDefaultToTrue(GlobalConst.PREF_RETURN_WITH_PASSWORD);
		}
		set {
			HaPlayerPrefs.SetBool(GlobalConst.PREF_RETURN_WITH_PASSWORD, value);
		}
	}

	private const string PREF_NEW_PAT_LARGE_MOUSECURSOR = "PREF_NEW_PAT_LARGE_MOUSECURSOR";
	/// <summary>
	/// Reads with the default-to-false helper, while the two new-patient preferences below use the
	/// default-to-true helper.
	/// </summary>
	public static bool Pref_New_Pat_Large_Mousecursor {
		get {
			return HaPlayerPrefs.GetBoolDefaultToFalse(GlobalConst.PREF_NEW_PAT_LARGE_MOUSECURSOR);
		}
		set {
			HaPlayerPrefs.SetBool(GlobalConst.PREF_NEW_PAT_LARGE_MOUSECURSOR, value);
		}
	}
	private const string PREF_NEW_PAT_SHOW_LEADERBOARD = "PREF_NEW_PAT_SHOW_LEADERBOARD";
	/// <summary>
	/// Shares the pattern above: same key for read and write, read through the default-to-true
	/// helper.
	/// </summary>
	public static bool Pref_New_Pat_Show_Leaderboard {
		get {
			return HaPlayerPrefs.GetBoolDefaultToTrue(GlobalConst.PREF_NEW_PAT_SHOW_LEADERBOARD);
		}
		set {
			HaPlayerPrefs.SetBool(GlobalConst.PREF_NEW_PAT_SHOW_LEADERBOARD, value);
		}
	}
	private const string PREF_NEW_PAT_SHOW_MOTIVATION = "PREF_NEW_PAT_SHOW_MOTIVATION";
	/// <summary>
	/// Same key handling as the two properties above, also read through the default-to-true helper.
	/// </summary>
	public static bool Pref_New_Pat_Show_Motivation {
		get {
			return HaPlayerPrefs.GetBoolDefaultToTrue(GlobalConst.PREF_NEW_PAT_SHOW_MOTIVATION);
		}
		set {
			HaPlayerPrefs.SetBool(GlobalConst.PREF_NEW_PAT_SHOW_MOTIVATION, value);
		}
	}

	// Main menu
	// Scene names
	public const string SCENENAME_LOGINSCENE = "LoginScene";
	/// <summary>
	/// Scene values are matched by exact string, so a renamed scene must be changed here as well.
	/// </summary>
	public const string SCENENAME_MODULECHOICESCENE = "ModuleChoiceScene";
	public const string SCENENAME_SUBSCRIPTIONSMANAGERSCENE = "SubscriptionsManagerScene";
	public const string SCENENAME_PATIENTEDITSCENE = "PatientEditScene";
	public const string SCENENAME_PATIENTLISTSCENE = "PatientListScene";
	public const string SCENENAME_USEREDITSCENE = "UserEditScene";
	public const string SCENENAME_THEMECHOICESCENE = "ThemeChoiceScene";
	public const string SCENENAME_MUSICCHOICESCENE = "MusicChoiceScene";
	public const string SCENENAME_SHOWRESULTSSCENE = "ShowResultsScene";
	public const string SCENENAME_HIGHSCORESCENE = "HighScoreScene";
	public const string SCENENAME_IADLSCENE = "IADLScene";

	// Module scene names
	public const string SCENENAME_SMEM_STARTUPSCENE = "SMEMStartupScene";
	public const string SCENENAME_SMEM_SELECTLEVELSCENE = "SMEMSelectLevelScene";
	public const string SCENENAME_SMEM_TRAININGSCENE = "SMEMTrainingScene";
	public const string SCENENAME_ATFO_STARTUPSCENE = "ATFOStartupScene";
	public const string SCENENAME_ATFO_SELECTLEVELSCENE = "ATFOSelectLevelScene";
	public const string SCENENAME_ATFO_TRAININGSCENE = "ATFOTrainingScene";
	public const string SCENENAME_EYEW_STARTUPSCENE = "EYEWStartupScene";
	/// <summary>
	/// Several values differ from their constant names, such as this one, the LERN startup scene
	/// ("StrategyScene") and the MEMO image list ("MEMOEditorScene"); search by value when tracing
	/// a scene.
	/// </summary>
	public const string SCENENAME_EYEWQANDASCENE = "QandAScene";
	public const string SCENENAME_LERN_STARTUPSCENE = "StrategyScene";
	public const string SCENENAME_VISE_STARTUPSCENE = "VISEStartupScene";
	public const string SCENENAME_VISE_SELECTLEVELSCENE = "VISESelectLevelScene";
	public const string SCENENAME_VISE_TRAININGSCENE = "VISETrainingScene";
	public const string SCENENAME_ALER_STARTUPSCENE = "ALERStartupScene";
	public const string SCENENAME_ALER_SELECTLEVELSCENE = "ALERSelectLevelScene";
	public const string SCENENAME_ALER_TRAININGSCENE = "ALERTrainingScene";
	public const string SCENENAME_MEMO_STARTUPSCENE = "MEMOStartupScene";
	public const string SCENENAME_MEMO_EDITCONTAINERDESCRIPTION = "MEMOEditContainerDescription";
	public const string SCENENAME_MEMO_IMAGELISTSCENE = "MEMOEditorScene";
	public const string SCENENAME_MEMO_EDITIMAGEDATA = "MEMOEditImageData";
	public const string SCENENAME_MEMO_QUESTIONLISTSCENE = "MEMOQuestionListScene";
	public const string SCENENAME_MEMO_EDITQUESTION = "MEMOEditQuestion";
	public const string SCENENAME_MEMO_STARTTRAINING = "MEMOStartTraining";
	public const string SCENENAME_MEMO_SLIDESHOW = "MEMOSlideShow";
	public const string SCENENAME_MEMO_FINDIMAGEBYTITLE = "MEMOFindImageByTitle";
	public const string SCENENAME_MEMO_FINDTITLEBYIMAGE = "MEMOFindTitleByImage";
	public const string SCENENAME_MEMO_SORTIMAGES = "MEMOSortImages";
	public const string SCENENAME_MEMO_ASKQUESTIONS = "MEMOAskQuestions";
	public const string SCENENAME_APHA_STARTUPSCENE = "APHAStartupScene";
	public const string SCENENAME_APHA_SELECTLEVELSCENE = "APHASelectLevelScene";
	public const string SCENENAME_APHA_TRAININGSCENE = "APHATrainingScene";
	public const string SCENENAME_TIME_STARTUPSCENE = "TIMEStartupScene";
	public const string SCENENAME_TIME_SELECTLEVELSCENE = "TIMESelectLevelScene";
	public const string SCENENAME_TIME_TRAININGSCENE = "TIMETrainingScene";
	public const string SCENENAME_VIME_TRAININGSCENE = "VIMETrainingScene";
	public const string SCENENAME_VIME_SELECTLEVELSCENE = "VIMESelectLevelScene";
	public const string SCENENAME_VIPL_TRAININGSCENE = "VIPLTrainingScene";
	public const string SCENENAME_VIPL_SELECTLEVELSCENE = "VIPLSelectLevelScene";
	public const string SCENENAME_VIAT_TRAININGSCENE = "VIATTrainingScene";
	public const string SCENENAME_VIAT_SELECTLEVELSCENE = "VIATSelectLevelScene";
	public const string SCENENAME_VISP_TRAININGSCENE = "VISPTrainingScene";
	public const string SCENENAME_VISP_SELECTLEVELSCENE = "VISPSelectLevelScene";
	public const string SCENENAME_VISA_TRAININGSCENE = "VISATrainingScene";
	public const string SCENENAME_VISA_SELECTLEVELSCENE = "VISASelectLevelScene";
	public const string SCENENAME_VISC_SCREENINGSCENE = "VISCScreeningScene";
	public const string SCENENAME_VISC_SELECTSCREENINGSCENE = "VISCSelectScreeningScene";
	public const string SCENENAME_SHOW_SCREENINGRESULTSSCENE = "ShowScreeningResultsScene";

	// Maximum number of themes
	public const int NUM_THEMES = 15;
	/// <summary>
	/// Kept separate from NUM_THEMES; nothing here checks that it stays at or below 15.
	/// </summary>
	public const int MIN_THEMES_STAY_ON = 5;

	// Resources to be loaded
	public const string MESSAGE_PANEL_NAME = "Message Panel";
	/// <summary>
	/// Separate from MESSAGE_PANEL_NAME only by the " Button" suffix, so the two strings must stay
	/// distinct.
	/// </summary>
	public const string MESSAGE_PANEL_BUTTON_NAME = "Message Panel Button";

	/// <summary>
	/// The path and the file name are separate constants, which lets callers join them into one
	/// resource path.
	/// </summary>
	public const string RES_DIR_NAME = "Sprites/Main/Elements";
	public const string RES_FILE_BUTTON_ICONS = "15_Memory_Themes_icons";
	/// <summary>
	/// Builds the label at call time from Application.version, so it always reflects the running
	/// build.
	/// </summary>
	public static string GetGUIVersionString() {
		return "HeadApp Online Version " + Application.version;
	}

	/// <summary>
	/// Passes through the Crosstales OnlineCheck static flag on every read; no value is stored
	/// here.
	/// </summary>
	public static bool IsInternetAvailable {
		get {
			return Crosstales.OnlineCheck.OnlineCheck.isInternetAvailable;
		}
	}

	/// <summary>
	/// Hands the string unchanged to Application.OpenURL, with no check of its format.
	/// </summary>
	public static void OpenInNewTab(string url) {
		Application.OpenURL (url);
	}

	/// <summary>
	/// A string.Format pattern using Unity rich-text size tags: {0} at normal size, {1} in
	/// parentheses at size 20, then a line break and {2} at size 27. The variant below drops the
	/// break and the third argument.
	/// </summary>
	public const string MODULE_STARTUP_HEADLINE = "{0} <size=20>({1})</size>\n<size=27>{2}</size>";
	public const string MODULE_STARTUP_HEADLINE_WITHOUT_PATNAME = "{0} <size=20>({1})</size>";
	/// <summary>
	/// Each marker starts with a space, so appending it to a module code gives, for example, "ATFO
	/// Module Long".
	/// </summary>
	public const string LONGNAME_MARKER = " Module Long";
	public const string SHORTNAME_MARKER = " Module Short";
	public const string GROUPNAME_MARKER = " Group Name";

	// Settings
	public static bool IsValidEmail(string emailAddress){
		// Only a shape check built from character positions, not a full address parser; null or
		// empty returns false right away.
		if (string.IsNullOrEmpty (emailAddress))
			return false;

		// Five is the shortest length that can pass the later checks, since the domain part alone
		// needs at least four characters.
		if (emailAddress.Length < 5)
			return false;

		char chFirst = emailAddress [0];
		char chLast = emailAddress [emailAddress.Length - 1];
		// Rejects a first or last character of '@' or '.', before any index lookup.
		if(chFirst == '@' || chFirst == '.' || chLast == '@' || chLast == '.')
			return false;

		var nIndexAt = emailAddress.IndexOf ('@');
		// Both lookups find only the first occurrence, so later '@' signs or dots are not examined
		// here.
		var nIndexPoint = emailAddress.IndexOf ('.');
		if (nIndexAt == -1 || nIndexPoint == -1)
			return false;

		if (nIndexAt == (nIndexPoint + 1) || nIndexAt == (nIndexPoint - 1))
			return false;

		string strAfterAtSymbol = emailAddress.Substring (nIndexAt + 1);
		var nIndexAfterAtPoint = strAfterAtSymbol.IndexOf ('.');
		if (strAfterAtSymbol.Length < 4 || nIndexAfterAtPoint < 1 || nIndexAfterAtPoint >= (strAfterAtSymbol.Length - 2))
			return false;

		return true;
	}

	/// <summary>
	/// Trims both entries before comparing, so "abcd " and "abcd" match. A null argument throws on
	/// Trim instead of returning false.
	/// </summary>
	public static bool IsValidPassword(string password1, string password2){
		password1 = password1.Trim ();
		password2 = password2.Trim ();
		// The minimum of four characters is checked on the trimmed first entry only; the equality
		// test below extends it to the second.
		if (password1.Length < 4)
			return false;

		if (password1 != password2)
			return false;

		return true;
	}
}
