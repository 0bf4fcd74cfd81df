/*
 * A serializable bundle of song lists by source (built-in, server, custom, search), plus string
 * lists for recent, favourite and search entries.
 */
using UnityEngine;
using System.Collections.Generic;

/// 
/// MusicDataSet Data struct of TunesPiano.
/// 
[System.Serializable]
public class MusicDataSet
{
    public List<MusicData> listMusicDataBuiltin = new List<MusicData>();
    public List<MusicData> listMusicDataServer = new List<MusicData>();
    public List<MusicData> listMusicDataCustom = new List<MusicData>();
    public List<MusicData> listMusicDataSearch = new List<MusicData>();

    public List<string> listRecent = new List<string>();
    public List<string> listFavorite = new List<string>();

    public List<string> listSearch = new List<string>();
}
