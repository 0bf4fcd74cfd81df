/*
 * Describes one song: catalogue data (type, source, id, per-language titles, URLs, file path, lock
 * costs), the player's progress on it, and optional CustomMusicData holding a key, vote state and
 * file info. SetTitle cleans titles and stores them under en, ko and ja, and GetTitle reads them
 * back using the game's language setting. Favourites live in a shared list in MusicDataManager and
 * are matched by custom key or id. SetDefaultData merges another copy's catalogue fields into this
 * one, and SetUserData merges its progress fields.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

/// 
/// MusicData Data struct of TunesPiano.
/// 
[System.Serializable]
public class MusicData {
    public MusicDataType musicDataType;
    public SourceType sourceType = SourceType.Unknown;
    public string id = string.Empty;
    /// <summary>
    /// Holds one title per language code. GetTitle falls back to "en" and then to any entry.
    /// </summary>
    public Dictionary<string, string> titles = new Dictionary<string, string>();
    public List<string> urls = new List<string>();
    public long no;
    public string path;
    public int duration;
    public MidiFileInfo midiFileInfo;
    // Unlock condition.
    public int lockLevel;
    /// <summary>
    /// Any nonzero jewel or coin cost keeps the song locked in IsLock, whatever the user's level.
    /// </summary>
    public ulong lockJewel;
    public ulong lockCoin;
    public bool lockAds;
    // User data.
    public bool playedBonusTime;
    public long bestScore;
    public int bestStarCount;
    public int playCount;
    public bool verifyMidiDataURL;
    public int musicKey;
    public long lastPlayRank;
    public float singleNoteSecond;
    public CustomMusicData customMusicData;
    public float bestScoreGameSpeed = 1.0f;
    public float gameSpeed = 1.0f;

    public MusicData ()
    {
    }
    public MusicData (MusicDataType musicDataType, SourceType sourceType, string id, string path = null, int duration = 0)
    {
        this.musicDataType = musicDataType;
        this.sourceType = sourceType;
        this.id = id;
        this.path = path;
        this.duration = duration;
    }
    /// <summary>
    /// Builds a Custom-source song from a copy of the given data. skey must be numeric text,
    /// because it is also parsed into no and long.Parse throws otherwise.
    /// </summary>
    public MusicData (CustomMusicData customMusicData)
    {
        this.musicDataType = MusicDataType.Music;
        this.sourceType = SourceType.Custom;

        this.customMusicData = new CustomMusicData (customMusicData);
        this.singleNoteSecond = this.customMusicData.nsec;

        this.id = customMusicData.skey;
        this.no = long.Parse(customMusicData.skey);

        // sourceType is already Custom here, so SetTitle takes the split-word path and strips a
        // .mid or .midi extension from the file name.
        this.SetTitle (customMusicData.fname);
        this.duration = customMusicData.dur;

        // Replaces any URLs with the single URL from the custom data.
        this.urls.Clear ();
        this.urls.Add (customMusicData.url);
    }

    /// <summary>
    /// Returns the custom key when custom data exists and its key is not "0". Otherwise returns no
    /// as text.
    /// </summary>
    public string No
    {
        get
        {
            // fix null and 0 value.
            if (null != this.customMusicData && this.customMusicData.skey != "0")
            {
                return this.customMusicData.skey;
            }

            return this.no.ToString ();
        }
    }

    public static MusicData Empty()
    {
        MusicData data = new MusicData ();

        // Reset applies its defaults to the fresh instance, including a bestScoreGameSpeed of 0
        // rather than the field's initial 1.0.
        data.Reset ();

        return data;
    }

    public void Reset()
    {
        this.musicDataType = MusicDataType.Music;
        this.sourceType = SourceType.Unknown;
        this.id = string.Empty;
        this.titles = new Dictionary<string, string>();
        this.urls = new List<string>();
        this.path = null;
        this.duration = 0;
        this.midiFileInfo = null;

        this.lockLevel = 0;
        this.lockJewel = 0;
        this.lockCoin = 0;
        this.lockAds = false;

        this.playedBonusTime = false;
        this.bestScore = 0;
        this.bestStarCount = 0;
        this.bestScoreGameSpeed = 0f;
        this.playCount = 0;
        this.verifyMidiDataURL = false;
        this.gameSpeed = 1.0f;
        this.musicKey = 0;
        this.lastPlayRank = 0;
        this.singleNoteSecond = 0.0f;

        this.customMusicData = null;
    }

    public string GetTitle()
    {
        if (0 >= this.titles.Count)
        {
            return string.Empty;
        }

        // "auto" resolves from the system locale name: Korean becomes ko, Japanese becomes ja, and
        // anything else becomes en.
        string lang = Singleton<GameManager>.Instance.LanguageCode;
        if (lang == "auto")
        {
            string systemLang = Singleton<PlatformManager>.Instance.localeName;
            if (systemLang == "Korean")
            {
                lang = "ko";
            }
            else if (systemLang == "Japanese")
            {
                lang = "ja";
            }
            else
            {
                lang = "en";
            }
        }

        // Lookup order is the chosen language, then en, then the first key the dictionary
        // enumerates.
        if (this.titles.ContainsKey (lang))
        {
            return this.titles [lang];
        }
        else if (this.titles.ContainsKey("en"))
        {
            return this.titles["en"];
        }
        else
        {
            foreach (string key in this.titles.Keys)
            {
                return this.titles [key];
            }
        }

        return string.Empty;
    }

    public string GetTitleAlertColor()
    {
        // Wraps the title in colour markup for alert text. GetTitleToastColor does the same with a
        // different colour.
        return "[c][1F82AE]" + GetTitle() + "[-][/c]";
    }

    public string GetTitleToastColor()
    {
        return "[c][94D3FF]" + GetTitle() + "[-][/c]";
    }

    public void SetTitle(string value)
    {
        // Server와 Local에서 검색한 곡만 적용
        if (this.sourceType == SourceType.Search || this.sourceType == SourceType.Custom)
        {
            SetTitleSplitWord (value);
        }
        else
        {
            // Any other source keeps the text as one block with no word splitting.
            SetTitleDefault (value);
        }
    }
    
	private void SetTitleDefault(string value)
	{
		// Disable tab, newline and double quotation.
		string safeName = value;
		// Each listed character becomes a space, so cleaning does not change the length before the
		// cut below.
		safeName = safeName.Replace ('\t', ' ');
		safeName = safeName.Replace ('\n', ' ');
		safeName = safeName.Replace ('\r', ' ');
		safeName = safeName.Replace ('"', ' ');
		safeName = safeName.Replace ('\'', ' ');
		safeName = safeName.Replace ('\\', ' ');
        // Titles are cut to at most CONST_MAX_LENGTH_DOWNLOAD_MUSIC_TITLE characters. Shorter
        // titles stay whole.
        safeName = safeName.Substring(0, System.Math.Min(safeName.Length, GameConfig.CONST_MAX_LENGTH_DOWNLOAD_MUSIC_TITLE));

		// All three languages get the same text, so GetTitle returns it for any language setting.
		this.titles ["en"] = safeName;
		this.titles ["ko"] = safeName;
		this.titles ["ja"] = safeName;
	}

    private void SetTitleSplitWord(string value)
    {
        // Drops only a final .mid or .midi part, in any letter case. "a.b.MIDI" becomes "a.b", and
        // a name with no dot is kept as is.
        string[] words = value.Split (new char[]{ '.' });
        if (words.Length > 1)
        {
            string lastWord = words[words.Length - 1].ToLower();
            if (lastWord == "midi" || lastWord == "mid")
            {
                value = string.Join(".", words, 0, words.Length - 1);
            }
        }

        // Disable tab, newline and double quotation.
        string safeName = value;
        safeName = safeName.Replace ('\t', ' ');
        safeName = safeName.Replace ('\n', ' ');
        safeName = safeName.Replace ('\r', ' ');
        safeName = safeName.Replace ('"', ' ');
        safeName = safeName.Replace ('\'', ' ');
        safeName = safeName.Replace ('\\', ' ');
        // Unlike SetTitleDefault, underscores also become spaces here, and no length cut is
        // applied.
        safeName = safeName.Replace ('_', ' ');

        string splitSafeName = "";

        try {
            // Separate title string to word
            Regex regex = new Regex("(?=[A-Z][a-z0-9])|(?=[\\(\\)\\-])", RegexOptions.IgnorePatternWhitespace);
            // Splits without removing any characters, before each capital followed by a lower-case
            // letter or digit, and before each parenthesis or hyphen.
            string[] tempWords = regex.Split(safeName);

            string preWord = string.Empty;
            for (int i = 0; i < tempWords.Length; ++i)
            {
                string word = tempWords [i].Trim ();
                if (0 >= word.Length)
                {
                    continue;
                }

                // A space is added only between two words that are each longer than one character.
                // For "MySong(Live)" the pieces are My, Song, (, Live and ), and the result is "My
                // Song(Live)".
                if (1 < preWord.Length && 1 < word.Length)
                {
                    splitSafeName += " ";
                }

                splitSafeName += word;
                preWord = word;
            }
        }
        catch (System.Exception) {
            // If splitting throws, the cleaned name is used unsplit.
            splitSafeName = safeName;
        }

        this.titles ["en"] = splitSafeName;
        this.titles ["ko"] = splitSafeName;
        this.titles ["ja"] = splitSafeName;
    }

    public bool GetFavorite()
    {
        // Matches by custom key only for Custom or Search songs where this song's custom data has
        // a key and the other entry has custom data. Every other case compares id.
        int dataIndex = Singleton<MusicDataManager>.Instance.ListMusicDataFavorite.FindIndex (data => 
            {
                if (this.sourceType == SourceType.Custom || this.sourceType == SourceType.Search)
                {
                    if (null != data.customMusicData && null != this.customMusicData && this.customMusicData.HasKey())
                    {
                        return (data.customMusicData.skey == this.customMusicData.skey);
                    }
                }

                return (data.id == this.id);
            });
		return (0 <= dataIndex) ? true : false;
    }

    public void SetFavorite(bool value)
    {
        // Removing every match first leaves at most one entry for this song. A true value then
        // puts this instance at the front of the list.
        Singleton<MusicDataManager>.Instance.ListMusicDataFavorite.RemoveAll (data => 
            {
                if (this.sourceType == SourceType.Custom || this.sourceType == SourceType.Search)
                {
                    if (null != data.customMusicData && null != this.customMusicData && this.customMusicData.HasKey())
                    {
                        return (data.customMusicData.skey == this.customMusicData.skey);
                    }
                }

                return (data.id == this.id);
            });
        if (value)
        {
            Singleton<MusicDataManager>.Instance.ListMusicDataFavorite.Insert (0, this);
        }
    }

    public bool GetLike()
    {
        if (null == this.customMusicData)
        {
            return false;
        }

        // likeType 1 means liked, 2 means disliked and 0 means neither. Using one field keeps like
        // and dislike exclusive.
        return (1 == this.customMusicData.likeType) ? true : false;
    }

    public void SetLike(bool value)
    {
        if (null == this.customMusicData)
        {
            return;
        }

        // State changes only when the requested value differs. SetLike(false) on a disliked song
        // leaves it disliked, while SetLike(true) replaces the dislike.
        if (value != GetLike ())
        {
            this.customMusicData.likeType = (value) ? 1 : 0;
        }
    }

    public bool GetUnlike()
    {
        if (null == this.customMusicData)
        {
            return false;
        }

        return (2 == this.customMusicData.likeType) ? true : false;
    }

    public void SetUnlike(bool value)
    {
        if (null == this.customMusicData)
        {
            return;
        }

        if (value != GetUnlike ())
        {
            // Follows the same rule as SetLike: SetUnlike(false) clears only a dislike.
            this.customMusicData.likeType = (value) ? 2 : 0;
        }
    }

    public bool IsLock()
    {
        int userLevel = Singleton<GameManager>.Instance.UserData.level;
        // The song is locked if the user level is below lockLevel or any jewel, coin or ad
        // condition is set. For example, lockLevel 5 at user level 7 with no costs is unlocked.
        if (userLevel < this.lockLevel || 0 < this.lockJewel || 0 < this.lockCoin || this.lockAds)
        {
            return true;
        }

        return false;
    }

    public void SetUserData(MusicData other)
    {
        this.playedBonusTime = other.playedBonusTime;
        this.bestScore = other.bestScore;
        this.bestStarCount = other.bestStarCount;
        this.bestScoreGameSpeed = other.bestScoreGameSpeed;
        this.playCount = other.playCount;
        this.verifyMidiDataURL = other.verifyMidiDataURL;
        this.gameSpeed = other.gameSpeed;
        this.musicKey = other.musicKey;
        this.lastPlayRank = other.lastPlayRank;

        // The whole custom data is copied only when this song has none. Otherwise only the vote
        // state is taken, and this copy's other custom fields stay.
        if (null != other.customMusicData)
        {
            if (null == this.customMusicData)
            {
                this.customMusicData = new CustomMusicData (other.customMusicData);
            }
            else
            {
                this.customMusicData.likeType = other.customMusicData.likeType;
            }
        }

        // The path is taken from the other copy only for Custom and Search songs.
        if (this.sourceType == SourceType.Custom || this.sourceType == SourceType.Search)
        {
            this.path = other.path;
        }
    }

    public void SetDefaultData(MusicData other)
    {
        this.musicDataType = other.musicDataType;
        // sourceType is assigned before SetTitle, so the title is cleaned by the new source's
        // rule.
        this.sourceType = other.sourceType;
        this.id = other.id;
        this.SetTitle (other.GetTitle());
        // Assigns the same list object, so later changes to either copy's urls appear in both.
        this.urls = other.urls;
        // Only Local songs take the other copy's path. Other songs keep their own.
        if (this.sourceType == SourceType.Local)
        {
            this.path = other.path;
        }
        this.duration = other.duration;
        this.midiFileInfo = other.midiFileInfo;
        this.lockLevel = other.lockLevel;
        this.lockJewel = other.lockJewel;
        this.lockCoin = other.lockCoin;
        this.lockAds = other.lockAds;
        this.singleNoteSecond = other.singleNoteSecond;
    }

    public CustomMusicData GetCustomMusicData(bool createIfNull)
    {
        // With createIfNull set, an empty CustomMusicData is attached and kept on this song.
        if (null == this.customMusicData && createIfNull)
        {
            this.customMusicData = new CustomMusicData();
        }

        return this.customMusicData;
    }

    public string GetSafedPath()
    {
        // for dynamic container.
        if (false == File.Exists (path))
        {
            // When the stored path does not exist, tries the same file name under the documents
            // folder. The path is rewritten only if that file exists; otherwise the existing path
            // is returned unchanged.
            string safedPath = Util.GetDocumentsPath () + Path.GetFileName (this.path);
            if (safedPath != this.path && File.Exists (safedPath))
            {
                this.path = safedPath;
            }
        }

        return this.path;
    }
}
