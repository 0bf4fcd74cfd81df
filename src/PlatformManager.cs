/*
 * Detects the running platform and system language once, in Awake, and stores them in public
 * fields for other code to read. osName becomes a one-letter code: "a" for Android, "i" for iOS,
 * "e" for the Windows editor or player, "p" for the macOS editor or player, and "unknown" anywhere
 * else. One switch maps the language to a two-letter localeCode and an English localeName. Nothing
 * refreshes these values later, so a language change while the game is running is not picked up.
 */
using UnityEngine;

public class PlatformManager : Singleton<PlatformManager> 
{
	/// <summary>
	/// Filled by Awake, so read it only after this object has run Awake.
	/// </summary>
	public string osName;

	/// <summary>
	/// Two-letter code, or "xx" when the language is Unknown or is not listed in the switch.
	/// </summary>
	public string localeCode;
	public string localeName;
	/// <summary>
	/// This class never assigns it, so it keeps its initial "unknown" or whatever value the
	/// Inspector gives it.
	/// </summary>
	public string appVersion = "unknown";
	public string deviceID = "unknown";

	void Awake () {
		
		// Reset first so that a platform outside the four branches below ends up as "unknown". A
		// Linux player, for example, matches none of them.
		osName = "unknown";
		
		if(Application.platform == RuntimePlatform.Android) {
			osName = "a";	// Android
		}else if(Application.platform == RuntimePlatform.IPhonePlayer) {
			osName = "i";	// iOS
		}else if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer) {
			osName = "e";	// PC
		}else if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer) {
			osName = "p";	// Mac
		}

		// Default for any language the switch does not list. localeName is not reset here, so for
		// such a language it keeps whatever value it already had.
		localeCode = "xx";
		switch(Application.systemLanguage) {
		    case SystemLanguage.Afrikaans: localeCode = "af";  localeName ="Afrikaans"; break;
		    case SystemLanguage.Arabic: localeCode = "ar";     localeName ="Arabic"; break;
		    case SystemLanguage.Basque: localeCode = "eu";     localeName ="Basque"; break;
		    case SystemLanguage.Belarusian: localeCode = "be"; localeName ="Belarusian"; break;
		    case SystemLanguage.Bulgarian: localeCode = "bg";  localeName ="Bulgarian"; break;
		    case SystemLanguage.Catalan: localeCode = "ca";    localeName ="Catalan"; break;
		    // All three Chinese variants collapse to "zh" and "Chinese", so these fields cannot
		    // tell simplified from traditional.
		    case SystemLanguage.Chinese: localeCode = "zh";     localeName ="Chinese"; break;
		    case SystemLanguage.ChineseSimplified: localeCode = "zh";   localeName ="Chinese"; break;
		    case SystemLanguage.ChineseTraditional: localeCode = "zh";  localeName ="Chinese"; break;
		    case SystemLanguage.Czech: localeCode = "cs";      localeName ="Czech"; break;
		    case SystemLanguage.Danish: localeCode = "da";     localeName ="Danish"; break;
		    case SystemLanguage.Dutch: localeCode = "nl";      localeName ="Dutch"; break;
		    case SystemLanguage.English: localeCode = "en";    localeName ="English"; break;
		    case SystemLanguage.Estonian: localeCode = "et";   localeName ="Estonian"; break;
		    case SystemLanguage.Faroese: localeCode = "fo";    localeName ="Faroese"; break;
		    case SystemLanguage.Finnish: localeCode = "fi";    localeName ="Finnish"; break;
		    case SystemLanguage.French: localeCode = "fr";     localeName ="French"; break;
		    case SystemLanguage.German: localeCode = "de";     localeName ="German"; break;
		    case SystemLanguage.Greek: localeCode = "el";      localeName ="Greek"; break;
		    case SystemLanguage.Hebrew: localeCode = "iw";     localeName ="Hebrew"; break;
		    case SystemLanguage.Hungarian: localeCode = "hu";  localeName ="Hungarian"; break;
		    case SystemLanguage.Icelandic: localeCode = "is";  localeName ="Icelandic"; break;
		    case SystemLanguage.Indonesian: localeCode = "in"; localeName ="Indonesian"; break;
		    case SystemLanguage.Italian: localeCode = "it";    localeName ="Italian"; break;
		    case SystemLanguage.Japanese: localeCode = "ja";   localeName ="Japanese"; break;
		    case SystemLanguage.Korean: localeCode = "ko";     localeName ="Korean"; break;
		    case SystemLanguage.Latvian: localeCode = "lv";    localeName ="Latvian"; break;
		    case SystemLanguage.Lithuanian: localeCode = "lt"; localeName ="Lithuanian"; break;
		    case SystemLanguage.Norwegian: localeCode = "no";  localeName ="Norwegian"; break;
		    case SystemLanguage.Polish: localeCode = "pl";     localeName ="Polish"; break;
		    case SystemLanguage.Portuguese: localeCode = "pt"; localeName ="Portuguese"; break;
		    case SystemLanguage.Romanian: localeCode = "ro";   localeName ="Romanian"; break;
		    case SystemLanguage.Russian: localeCode = "ru";    localeName ="Russian"; break;
		    case SystemLanguage.SerboCroatian: localeCode = "sh";  localeName ="SerboCroatian"; break;
		    case SystemLanguage.Slovak: localeCode = "sk";     localeName ="Slovak"; break;
		    case SystemLanguage.Slovenian: localeCode = "sl";  localeName ="Slovenian"; break;
		    case SystemLanguage.Spanish: localeCode = "es";    localeName ="Spanish"; break;
		    case SystemLanguage.Swedish: localeCode = "sv";    localeName ="Swedish"; break;
		    case SystemLanguage.Thai: localeCode = "th";       localeName ="Thai"; break;
		    case SystemLanguage.Turkish: localeCode = "tr";    localeName ="Turkish"; break;
		    case SystemLanguage.Ukrainian: localeCode = "uk";  localeName ="Ukrainian"; break;
		    case SystemLanguage.Vietnamese: localeCode = "vi"; localeName ="Vietnamese"; break;
		    // Gives the same "xx" as the default, but unlike the default it also sets localeName.
		    case SystemLanguage.Unknown: localeCode = "xx";    localeName ="Unknown"; break;
		}
	}

	/// <summary>
	/// Empty because all detection happens in Awake, so the values exist before this object's
	/// Start.
	/// </summary>
	void Start() 
	{
	}

}
