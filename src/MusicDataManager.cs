/*
 * Keeps the game's song catalogue: built-in songs parsed from a bundled JSON resource, and server,
 * custom and web-found songs stored per source in an encrypted JSON save. It also keeps the
 * display lists (basic, mania, custom, recent, favorite, search) that point at those entries. Init
 * loads the built-in list first, then LoadMusicData resets everything and rebuilds the display
 * lists from the save, and SaveMusicData writes them back as id lists on pause and quit. Downloads
 * try each URL of a song in turn with cookie retries, then write a .mid file and parse it off the
 * main thread; PlayPreview downloads first when the file is missing. The result callback, the
 * preview subscription and the cookie string are held in fields, so only the latest download or
 * preview request gets its result.
 */
using UnityEngine;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using LitJson;

using UniRx;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Music data manager.
/// </summary>
public class MusicDataManager : Singleton<MusicDataManager>{
    /// <summary>
    /// Persisted state: per-source song lists (server, custom, search, builtin) and the id lists
    /// for recent, favorite and search; LoadMusicData replaces the whole object from the save file
    /// and SaveMusicData serializes it.
    /// </summary>
    private MusicDataSet         musicDataSet = new MusicDataSet();                 // musicDataSet json save.
		
    /// <summary>
    /// Static, so every instance shares it; set in Awake from the documents path, and file names
    /// are appended to it with no separator, so that path has to end with one already.
    /// </summary>
    private static string              directoryPath;                               // midfile save directory path.
    private string              filePathMusicData;                           // musicdata save path.

    /// <summary>
    /// Basic and mania split songs by singleNoteSecond against
    /// GameConfig.CONST_MANIA_SINGLE_NOTE_SECOND. Entries are references to MusicData objects, so a
    /// change made through one list is seen in every list holding the same object.
    /// </summary>
    public List<MusicData> listMusicDataBasic = new List<MusicData>();
    public List<MusicData> listMusicDataMania = new List<MusicData>();
    public List<MusicData> listMusicDataCustom = new List<MusicData>();

    /// <summary>
    /// Recent, favorite and search are saved only as ids and rebuilt on load by looking each id up
    /// with GetMusicData; the search list is framed by a WebSearch entry at the front and an
    /// AddSlot entry at the end.
    /// </summary>
    public List<MusicData> listMusicDataRecent = new List<MusicData>();
    public List<MusicData> listMusicDataFavorite = new List<MusicData>();
    public List<MusicData> listMusicDataSearch = new List<MusicData>();

    /// <summary>
    /// Built-in songs parsed from the bundled resource; never saved, and it has to be filled before
    /// Reset or LoadMusicData run, since both read it.
    /// </summary>
    private List<MusicData> listMusicDataBuiltin = new List<MusicData>();

    public List<MusicData> ListMusicDataBasic{ get { return listMusicDataBasic; } }
    public List<MusicData> ListMusicDataMania{ get { return listMusicDataMania; } }

    public List<MusicData> ListMusicDataCustom{ get { return listMusicDataCustom; } }
    public List<MusicData> ListMusicDataRecent{ get { return listMusicDataRecent; } }
    public List<MusicData> ListMusicDataFavorite{ get { return listMusicDataFavorite; } }
    public List<MusicData> ListMusicDataSearch{ get { return listMusicDataSearch; } }

    public MusicDataManager(){}

    /// <summary>
    /// Builds the save file path; LoadMusicData and SaveMusicData both depend on it being set.
    /// </summary>
    private void Awake(){
        directoryPath = Util.GetDocumentsPath();
        filePathMusicData  = directoryPath + "musicData.dat";
    }
    
    private void Start(){
    }

    /// <summary>
    /// The built-in list is loaded before LoadMusicData because Reset and the rebuild both split
    /// and look up built-in songs. The recommendation request is sent only when the network is
    /// reachable; the last-receive date is updated only on success, and onInitRCMD receives false
    /// when offline or when the request fails.
    /// </summary>
    public void Init(OnInitRCMD onInitRCMD){
        this.onInitRCMD = onInitRCMD;

        LoadBuiltinMusicData();
        LoadMusicData();

        // Captured before the request, so the stored receive time is when the request was sent,
        // not when the reply came.
        DateTime nowDate = DateTime.Now;
        TimeSpan diffTime = nowDate - GameManager.Instance.UserData.dateTimeLastReceiveRCMD;
        int diffDays = diffTime.Days;
        if(NetworkReachability.IsNetworkAvailable()){
            GameObject go = GameObject.Find("PanelPopup");
            ServerApiManager.Instance.SendRCMD(go, (bool bSuccessed, int errorCode) => {
                if(bSuccessed){
                    GameManager.Instance.UserData.dateTimeLastReceiveRCMD = nowDate;
                }

                if(this.onInitRCMD != null){
                    this.onInitRCMD(bSuccessed);
                }
            });
        } else {
            if(this.onInitRCMD != null){
                this.onInitRCMD(false);
            }
        }

    }

    /// <summary>
    /// Parses the "DT" array of the BuiltinMusicList resource into MusicData entries; a missing
    /// resource or an unparsable root leaves the list empty. Ids are positional: entry k becomes
    /// "Builtin-" plus k padded to five digits, e.g. k = 3 gives "Builtin-00003", so reordering the
    /// resource array changes which saved user data matches which song.
    /// </summary>
    public void LoadBuiltinMusicData(){
		listMusicDataBuiltin.Clear();

		string strJsonFilePath = "BuiltinMusicList";
		TextAsset textAsset = Resources.Load(strJsonFilePath) as TextAsset;
		if(null == textAsset){
			return;
		}

        string strJsonContext = textAsset.ToString();
        JsonData jsonDataRoot = JsonMapper.ToObject(strJsonContext);

        if(null == jsonDataRoot){
            return;
        }

        JsonData jsonMusicDataList = jsonDataRoot["DT"];
        for(int k = 0; k < jsonMusicDataList.Count; ++k){
            JsonData jsonMusicData = jsonMusicDataList[k];

            MusicData musicData = new MusicData();
            musicData.sourceType = SourceType.Builtin;
            musicData.id = string.Format("Builtin-{0}", k.ToString("00000"));
            musicData.no = ServerApiManager.GetLongJsonData(jsonMusicData["no"]);

            JsonData jsonMusicTitles = jsonMusicData["titles"];
            musicData.titles["en"] = ServerApiManager.GetStringJsonData(jsonMusicTitles["en"]);
            musicData.titles["ja"] = ServerApiManager.GetStringJsonData(jsonMusicTitles["ja"]);
            musicData.titles["ko"] = ServerApiManager.GetStringJsonData(jsonMusicTitles["ko"]);

            musicData.duration = ServerApiManager.GetIntJsonData(jsonMusicData["dur"]);
            musicData.singleNoteSecond = (float)ServerApiManager.GetDoubleJsonData(jsonMusicData["nsec"]);

            JsonData jsonMusicDnURLList = jsonMusicData["dn_url"];
            for(int j = 0; j < jsonMusicDnURLList.Count; ++j){
                JsonData jsonDnURL = jsonMusicDnURLList[j];
				string strURL = ServerApiManager.GetStringJsonData(jsonDnURL);
				bool bLocalAsset = strURL.StartsWith("Asset://") || strURL.StartsWith("asset://");
				if(bLocalAsset){
					musicData.path = strURL;
				} else {
					musicData.urls.Add(ServerApiManager.GetStringJsonData(jsonDnURL));
				}
            }

            musicData.lockLevel = ServerApiManager.GetIntJsonData(jsonMusicData["lv"]);

            // price_t selects the lock currency: 1 puts price_v in lockJewel, 2 in lockCoin, 3
            // marks the song as unlocked by ads and ignores price_v; any other value leaves the
            // song with no price.
            int priceType = ServerApiManager.GetIntJsonData(jsonMusicData["price_t"]);

            if(1 == priceType){
                musicData.lockJewel = ServerApiManager.GetULongJsonData(jsonMusicData["price_v"]);
            } else if(2 == priceType){
                musicData.lockCoin = ServerApiManager.GetULongJsonData(jsonMusicData["price_v"]);
            } else if(3 == priceType){
                musicData.lockAds = true;
            }

			listMusicDataBuiltin.Add(musicData);
        }
	}

    /// <summary>
    /// Fills the display lists from built-in songs only: singleNoteSecond above the mania constant
    /// goes to basic, equal or below to mania. The search list then gets its WebSearch and AddSlot
    /// markers, which is its whole content when no save file exists.
    /// </summary>
    private void InitDefaultMusicData(){
		for(int i = 0; i < listMusicDataBuiltin.Count; ++i){
			MusicData builtinMusicData = listMusicDataBuiltin[i];

			if(GameConfig.CONST_MANIA_SINGLE_NOTE_SECOND < builtinMusicData.singleNoteSecond){
				listMusicDataBasic.Add(builtinMusicData);
			} else {
				listMusicDataMania.Add(builtinMusicData);
			}
		}
		SortMusic();

        listMusicDataSearch.Add(MakeMusicData(MusicDataType.WebSearch, "WebSearch"));
        listMusicDataSearch.Add(MakeMusicData(MusicDataType.AddSlot, "AddSlot"));
    }

    /// <summary>
    /// Copies titles, path and duration from the built-in entry with the same id onto musicData;
    /// when no id matches, musicData is left unchanged.
    /// </summary>
    private void FillBuiltinMusicData(MusicData musicData){
		for(int i = 0; i < listMusicDataBuiltin.Count; ++i){
			if(listMusicDataBuiltin[i].id == musicData.id){
				musicData.titles		= listMusicDataBuiltin[i].titles;
				musicData.path			= listMusicDataBuiltin[i].path;
				musicData.duration		= listMusicDataBuiltin[i].duration;

				break;
			}
		}
	}

    /// <summary>
    /// Reset first puts the defaults in place, so a missing file leaves the built-in songs and the
    /// bare search markers. Otherwise the file is read, decrypted with the same key SaveMusicData
    /// uses, and mapped onto MusicDataSet.
    /// </summary>
    public void LoadMusicData(){
        Reset();

        if(!File.Exists(filePathMusicData)){
			return;
		}

        try {
			// The whole file is read into one buffer sized from the stream length.
			FileStream fileStream = File.Open(filePathMusicData, FileMode.Open);
			byte[] bytes = new byte[fileStream.Length];
			fileStream.Read(bytes, 0, (int)fileStream.Length);
			fileStream.Close();

			bytes = Encryptor.Decrypt(bytes, "MUSIC-DATA-KEY-PLACEHOLDER-0000");

			string jsonString = Encoding.UTF8.GetString(bytes);

			// Importers turn the JSON number and string forms written by SaveMusicData's exporters
			// back into the field types, e.g. a double read into a float or ObscuredFloat field,
			// and a decimal stored as text parsed back; they are unregistered once the lists are
			// rebuilt.
			JsonMapper.RegisterImporter<Int32, long>(delegate(int obj){ return (long)obj; });
			JsonMapper.RegisterImporter<Double, float>(delegate(double obj){ return (float)obj; });
			JsonMapper.RegisterImporter<String, decimal>(delegate(string obj){ return decimal.Parse(obj); });

			JsonMapper.RegisterImporter<Double, ObscuredFloat>(delegate(double obj){ return (ObscuredFloat)(float)obj; });
			JsonMapper.RegisterImporter<String, ObscuredDecimal>(delegate(string obj){ return (ObscuredDecimal)decimal.Parse(obj); });

			musicDataSet = JsonMapper.ToObject<MusicDataSet>(jsonString);

			// Basic and mania are rebuilt from scratch; each built-in song is merged into
			// musicDataSet first, so data saved under the same id is carried onto the fresh
			// built-in object through AddMusicDataSet and SetUserData.
			listMusicDataBasic.Clear();
			listMusicDataMania.Clear();

			for(int i = 0; i < listMusicDataBuiltin.Count; ++i){
                MusicData builtinMusicData = listMusicDataBuiltin[i];
				AddMusicDataSet(builtinMusicData);

				if(GameConfig.CONST_MANIA_SINGLE_NOTE_SECOND < builtinMusicData.singleNoteSecond){
					listMusicDataBasic.Add(builtinMusicData);
				} else {
					listMusicDataMania.Add(builtinMusicData);
				}
			}
			SortMusic();

			// Ids that no longer resolve are dropped, so a song removed from the store just
			// vanishes from recent and favorite.
			for(int i = 0; i < musicDataSet.listRecent.Count; ++i){
				MusicData recentMusic = GetMusicData(musicDataSet.listRecent[i]);
				if(null != recentMusic){
					listMusicDataRecent.Add(recentMusic);
				}
			}

			for(int i = 0; i < musicDataSet.listFavorite.Count; ++i){
				MusicData favoriteMusic = GetMusicData(musicDataSet.listFavorite[i]);
				if(null != favoriteMusic){
					listMusicDataFavorite.Add(favoriteMusic);
				}
			}

			// The stored marker entries are skipped and re-added after the loop, so the list ends
			// up as WebSearch, the songs, then AddSlot; songs without an md5 get one computed from
			// their file before being merged into the store.
			listMusicDataSearch.Clear();
			for(int i = 0; i < musicDataSet.listSearch.Count; ++i){
				MusicData searchMusicData = GetMusicData(musicDataSet.listSearch[i]);
				if(null == searchMusicData){
					continue;
				}

				if(MusicDataType.WebSearch == searchMusicData.musicDataType ||
				   MusicDataType.AddSlot == searchMusicData.musicDataType ||
				   MusicDataType.EmptySlot == searchMusicData.musicDataType){
					continue;
                }

                if(null == searchMusicData.customMusicData || 0 >= searchMusicData.customMusicData.md5.Length){
                    FillMusicFileMd5Hash(searchMusicData);
                }

				AddMusicDataSet(searchMusicData);
				listMusicDataSearch.Add(searchMusicData);

            }
            listMusicDataSearch.Insert(0, MakeMusicData(MusicDataType.WebSearch, "WebSearch"));
            listMusicDataSearch.Add(MakeMusicData(MusicDataType.AddSlot, "AddSlot"));

			JsonMapper.UnregisterImporters();

			// Runs after all display lists are rebuilt because it counts over basic, mania and
			// search.
			UpdatePerfectStarCount();

		} 
        // an unreadable file is kept beside the new one, which the next save writes
        catch(Exception e){
			File.Copy(filePathMusicData, filePathMusicData + ".bak", true);
		}
    }

    /// <summary>
    /// Save musicdata.
    /// </summary>
    public void SaveMusicData(){
        // Exporters flatten the anti-cheat wrapper types into plain JSON values and write floats
        // as doubles and decimals as strings, matching the importers in LoadMusicData; they are
        // unregistered right after ToJson.
        JsonMapper.RegisterExporter<float>(delegate(float obj, JsonWriter writer){
            writer.Write((double)obj);
        });
        JsonMapper.RegisterExporter<int>(delegate(int obj, JsonWriter writer){
            writer.Write((long)obj);
        });
        JsonMapper.RegisterExporter<decimal>(delegate(decimal obj, JsonWriter writer){
            writer.Write(obj.ToString());
        });

		JsonMapper.RegisterExporter<ObscuredFloat>(delegate(ObscuredFloat obj, JsonWriter writer){
			writer.Write((float)obj);
		});
        JsonMapper.RegisterExporter<ObscuredInt>(delegate(ObscuredInt obj, JsonWriter writer){
            writer.Write((int)obj);
        });
        JsonMapper.RegisterExporter<ObscuredUInt>(delegate(ObscuredUInt obj, JsonWriter writer){
            writer.Write((uint)obj);
        });
        JsonMapper.RegisterExporter<ObscuredLong>(delegate(ObscuredLong obj, JsonWriter writer){
            writer.Write((long)obj);
        });
        JsonMapper.RegisterExporter<ObscuredULong>(delegate(ObscuredULong obj, JsonWriter writer){
            writer.Write((ulong)obj);
        });
        JsonMapper.RegisterExporter<ObscuredString>(delegate(ObscuredString obj, JsonWriter writer){
            writer.Write((string)obj);
        });
        JsonMapper.RegisterExporter<ObscuredBool>(delegate(ObscuredBool obj, JsonWriter writer){
            writer.Write((bool)obj);
        });
        JsonMapper.RegisterExporter<ObscuredDouble>(delegate(ObscuredDouble obj, JsonWriter writer){
            writer.Write((double)obj);
        });
        JsonMapper.RegisterExporter<ObscuredDecimal>(delegate(ObscuredDecimal obj, JsonWriter writer){
            writer.Write(obj.ToString());
        });

        // Only ids are persisted for recent, favorite and search; entries with an empty id are
        // skipped, and the WebSearch and AddSlot markers are saved under their ids and filtered
        // out again on load.
        musicDataSet.listRecent.Clear();
        musicDataSet.listFavorite.Clear();
        musicDataSet.listSearch.Clear();

        musicDataSet.listRecent.Clear();
        for(int i = 0; i < listMusicDataRecent.Count; ++i){
            MusicData music = listMusicDataRecent[i];
            if(0 >= music.id.Length){
                continue;
            }
            musicDataSet.listRecent.Add(music.id);
        }

        musicDataSet.listFavorite.Clear();
        for(int i = 0; i < listMusicDataFavorite.Count; ++i){
            MusicData music = listMusicDataFavorite[i];
            if(0 >= music.id.Length){
                continue;
            }
            musicDataSet.listFavorite.Add(music.id);
        }

        musicDataSet.listSearch.Clear();
        for(int i = 0; i < listMusicDataSearch.Count; ++i){
            MusicData music = listMusicDataSearch[i];
            if(0 >= music.id.Length){
                continue;
            }
            musicDataSet.listSearch.Add(music.id);
        }

        // The JSON is UTF-8 encoded and encrypted, then File.Create truncates and rewrites the
        // save in place.
        string jsonString = JsonMapper.ToJson(musicDataSet);
        JsonMapper.UnregisterExporters();

        byte[] bytes = Encoding.UTF8.GetBytes(jsonString);
		bytes = Encryptor.Encrypt(bytes, "MUSIC-DATA-KEY-PLACEHOLDER-0000");

        FileStream fileStream = File.Create(filePathMusicData);
		fileStream.Write(bytes, 0, bytes.Length);
		fileStream.Close();
    }

	/// <summary>
	/// Reset this instance.
	/// </summary>
	private void Reset(){
        // Empties every stored and displayed list, then refills the defaults; saved data is absent
        // from memory until LoadMusicData repopulates it.
        musicDataSet.listMusicDataServer.Clear();
        musicDataSet.listMusicDataCustom.Clear();
        musicDataSet.listMusicDataSearch.Clear();

        musicDataSet.listRecent.Clear();
        musicDataSet.listFavorite.Clear();
        musicDataSet.listSearch.Clear();

        listMusicDataBasic.Clear();
        listMusicDataMania.Clear();

        listMusicDataRecent.Clear();
        listMusicDataFavorite.Clear();
        listMusicDataSearch.Clear();

        InitDefaultMusicData();
    }

    /// <summary>
    /// Saves on quit, and on pause below, so data survives the app being closed while in the
    /// background.
    /// </summary>
    private void OnApplicationQuit(){
        SaveMusicData();
    }

    /// <summary>
    /// Only the pausing transition (pauseStatus true) saves; resuming does nothing.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus){
        if(pauseStatus){
            SaveMusicData();
        } else {
        }
    }

    /// <summary>
    /// Makes the music data. (Web, Search, Dummy)
    /// </summary>
    private MusicData MakeMusicData(MusicDataType type, string id, string path = null, string title = null){
        // Reuses an entry with this id if GetMusicData finds one, otherwise a new object; either
        // way the type and id are overwritten, and path and title only when given. For "WebSearch"
        // or "AddSlot" not stored in any list, GetMusicData already returns a fresh object.
        MusicData musicData = GetMusicData(id);
        if(null == musicData){
            musicData = new MusicData();
        }

        musicData.musicDataType = type;
        musicData.id            = id;

        if(null != path){
            musicData.path = path;
        }

        if(null != title){
            musicData.SetTitle(title);
        }

        return musicData;
    }

    /// <summary>
    /// Gets the music data.
    /// </summary>
    public MusicData GetMusicData(string id){
        // Searches in a fixed order: stored server, custom, search and built-in lists, then the
        // resource-loaded built-in list, so a stored entry shadows a resource entry with the same
        // id. Marker ids get a new object on each call: "WebSearch" or "Search" gives a WebSearch
        // entry, "EmptySlot" and "AddSlot" their own types; any other id returns null.
        int index = -1;

        // Server data list.
        if(0 <= (index = musicDataSet.listMusicDataServer.FindIndex(data => data.id == id))){
            return musicDataSet.listMusicDataServer[index];
        }

        // Custom data list.
        if(0 <= (index = musicDataSet.listMusicDataCustom.FindIndex(data => data.id == id))){
            return musicDataSet.listMusicDataCustom[index];
        }

        // Search data list.
        if(0 <= (index = musicDataSet.listMusicDataSearch.FindIndex(data => data.id == id))){
            return musicDataSet.listMusicDataSearch[index];
        }

        // Builtin data list.
        if(0 <= (index = musicDataSet.listMusicDataBuiltin.FindIndex(data => data.id == id))){
            return musicDataSet.listMusicDataBuiltin[index];
        }

		// Builtin MuiscData List.
        if(0 <= (index = listMusicDataBuiltin.FindIndex(data => data.id == id))){
            return listMusicDataBuiltin[index];
        }
        
        if("WebSearch" == id || "Search" == id){
            return new MusicData(MusicDataType.WebSearch, SourceType.Unknown, "WebSearch");
        }
        
        if("EmptySlot" == id){
            return new MusicData(MusicDataType.EmptySlot, SourceType.Unknown, "EmptySlot");
        }

        if("AddSlot" == id){
            return new MusicData(MusicDataType.AddSlot, SourceType.Unknown, "AddSlot");
        }

        return null;
    }

    /// <summary>
    /// Adds the music data set.
    /// </summary>
    public MusicData AddMusicDataSet(MusicData musicData){
		// 이전 데이터에서 복원된 MuiscData가 있으면 Spurce Type에 따른 List에 있는 지 확인한다.
		// 없다면 List에 추가.
		// 있다면 필요한 부분만 갱신하기 위해 기존 MusicData를 얻어서 User Data 함수를 통해 User Data 정보를 넘겨준다.
		// 기존 MuiscData를 잠시 삭제 했다가 다시 추가해서 모든 정보를 갱신해 준다.

		List<MusicData> listMusicData = null;

		// Sources other than Builtin, Server, Custom and Search are not stored and return null.
		if(SourceType.Builtin == musicData.sourceType){
			listMusicData = musicDataSet.listMusicDataBuiltin;
		} else if(SourceType.Server == musicData.sourceType){
			listMusicData = musicDataSet.listMusicDataServer;
		} else if(SourceType.Custom == musicData.sourceType){
			listMusicData = musicDataSet.listMusicDataCustom;
		} else if(SourceType.Search == musicData.sourceType){
			listMusicData = musicDataSet.listMusicDataSearch;
		} else {
			return null;
		}

		// When the id already exists, the old entry's user data is moved onto the incoming object,
		// which is inserted at the old index; the old object shifts one place and is then removed,
		// so the replacement keeps the position. Example: old at 2, Insert puts new at 2 and old
		// at 3, then Remove drops the old one.
		int index = listMusicData.FindIndex(data => data.id == musicData.id);
		if(0 > index){
			listMusicData.Add(musicData);
		} else {
			MusicData originMusicData = listMusicData[index];
			musicData.SetUserData(originMusicData);
			listMusicData.Insert(index, musicData);
			listMusicData.Remove(originMusicData);
		}

		return musicData;
    }

    /// <summary>
    /// Adds to the list for the song's source only when the id is absent, never replacing or
    /// merging; the argument is returned as is.
    /// </summary>
    public MusicData AddMusicDataSet_Unused(MusicData musicData){
        if(SourceType.Builtin == musicData.sourceType){
            if(0 > musicDataSet.listMusicDataBuiltin.FindIndex(data => data.id == musicData.id)){
                musicDataSet.listMusicDataBuiltin.Add(musicData);
            }
        } else if(SourceType.Server == musicData.sourceType){
            if(0 > musicDataSet.listMusicDataServer.FindIndex(data => data.id == musicData.id)){
                musicDataSet.listMusicDataServer.Add(musicData);
            }
        } else if(SourceType.Custom == musicData.sourceType){
            if(0 > musicDataSet.listMusicDataCustom.FindIndex(data => data.id == musicData.id)){
                musicDataSet.listMusicDataCustom.Add(musicData);
            }
        } else if(SourceType.Search == musicData.sourceType){
            if(0 > musicDataSet.listMusicDataSearch.FindIndex(data => data.id == musicData.id)){
                musicDataSet.listMusicDataSearch.Add(musicData);
            }
        }

        return musicData;
    }

    /// <summary>
    /// Deletes a song's stored search entry and its file only when nothing else refers to it: its
    /// id in the stored built-in or server lists, or in the favorite, recent, custom or search
    /// display lists, keeps it. Callers remove it from their own list first. Errors from deleting
    /// the file are ignored.
    /// </summary>
    public void RemoveUnuseMusicData(MusicData musicData){
        int index = -1;
        index = musicDataSet.listMusicDataBuiltin.FindIndex(data => data.id == musicData.id);
        if(0 <= index){
            return;
        }

        index = musicDataSet.listMusicDataServer.FindIndex(data => data.id == musicData.id);
        if(0 <= index){
            return;
        }

        index = listMusicDataFavorite.FindIndex(data => data.id == musicData.id);
        if(0 <= index){
            return;
        }

        index = listMusicDataRecent.FindIndex(data => data.id == musicData.id);
        if(0 <= index){
            return;
        }

        index = listMusicDataCustom.FindIndex(data => data.id == musicData.id);
        if(0 <= index){
            return;
        }

        index = listMusicDataSearch.FindIndex(data => data.id == musicData.id);
        if(0 <= index){
            return;
        }

        musicDataSet.listMusicDataSearch.RemoveAll(data => data.id == musicData.id);
        try{
            if(null != musicData.path && 0 < musicData.path.Length){
                File.Delete(musicData.path);
            }
        } catch(Exception e){
        }
    }

    /// <summary>
    /// Drops server songs from the basic and mania display lists only; the stored server list in
    /// musicDataSet is left as is.
    /// </summary>
    public void ClearServerMusic(){
        listMusicDataBasic.RemoveAll(data => data.sourceType == SourceType.Server);
        listMusicDataMania.RemoveAll(data => data.sourceType == SourceType.Server);
    }

    /// <summary>
    /// Merges the song into the store, then replaces any entry with the same id in basic or mania,
    /// chosen by the same singleNoteSecond rule; the song is appended and the list is not re-sorted
    /// here.
    /// </summary>
    public void AddMusic(MusicData musicData){
        AddMusicDataSet(musicData);

        if(GameConfig.CONST_MANIA_SINGLE_NOTE_SECOND < musicData.singleNoteSecond){
            listMusicDataBasic.RemoveAll(data => data.id == musicData.id);
            listMusicDataBasic.Add(musicData);
        } else {
            listMusicDataMania.RemoveAll(data => data.id == musicData.id);
            listMusicDataMania.Add(musicData);
        }
    }

    /// <summary>
    /// Merges into the store and moves the song to the end of the custom display list, replacing
    /// any entry with the same id.
    /// </summary>
    public void AddCustomMusic(MusicData musicData){
        AddMusicDataSet(musicData);

        listMusicDataCustom.RemoveAll(data => data.id == musicData.id);
        listMusicDataCustom.Add(musicData);
    }

    /// <summary>
    /// Removes from the custom list before RemoveUnuseMusicData, which would otherwise find the
    /// song still referenced there and keep its file.
    /// </summary>
    public void RemoveCustom(MusicData musicData){
        listMusicDataCustom.RemoveAll(data => data.id == musicData.id);
        RemoveUnuseMusicData(musicData);
    }
        
    /// <summary>
    /// Sorts the music.
    /// </summary>
    public void SortMusic(){
        // Order: lock level ascending, then source type, then id, and title only when ids are
        // equal. Example: two songs at lock level 0 from the same source sort by id, so
        // "Builtin-00002" comes before "Builtin-00010".
        listMusicDataBasic.Sort((m1, m2) => {
            if(m1.lockLevel != m2.lockLevel){
                return m1.lockLevel.CompareTo(m2.lockLevel);
            } else if(m1.sourceType != m2.sourceType){
                return m1.sourceType.CompareTo(m2.sourceType);
            } else if(m1.id != m2.id){
                return m1.id.CompareTo(m2.id);
            }
            return m1.GetTitle().CompareTo(m2.GetTitle());
        });

        listMusicDataMania.Sort((m1, m2) => {
            if(m1.lockLevel != m2.lockLevel){
                return m1.lockLevel.CompareTo(m2.lockLevel);
            } else if(m1.sourceType != m2.sourceType){
                return m1.sourceType.CompareTo(m2.sourceType);
            } else if(m1.id != m2.id){
                return m1.id.CompareTo(m2.id);
            }
            return m1.GetTitle().CompareTo(m2.GetTitle());
        });

    }

    /// <summary>
    /// Removes the favorite.
    /// </summary>
    public void RemoveFavorite(MusicData musicData, OnCallback onCallback){
        // Unlike RemoveRecent this removes at once without asking; the callback runs after
        // cleanup.
        listMusicDataFavorite.RemoveAll(data => data.id == musicData.id);
        RemoveUnuseMusicData(musicData);

        if(null != onCallback){
            onCallback();
        }
    }

    /// <summary>
    /// Removes the recent.
    /// </summary>
    public void RemoveRecent(MusicData musicData, OnCallback onCallback){
        // Nothing changes until the user picks Yes; onCallback runs for both answers, so callers
        // can refresh either way.
        PopupManager.Instance.ShowAlertPopup(null, string.Format(Localization.Get("message_removemusic_recent"), musicData.GetTitleAlertColor()), new PopupManager.ButtonData[]{
            new PopupManager.ButtonData(Localization.Get("No"), delegate(AlertPopup alertBox){
                if(null != onCallback){
                    onCallback();
                }
            }),
            new PopupManager.ButtonData(Localization.Get("Yes"), delegate(AlertPopup alertBox){
                listMusicDataRecent.RemoveAll(data => data.id == musicData.id);
                RemoveUnuseMusicData(musicData);

                if(null != onCallback){
                    onCallback();
                }
            }, "btn_notice-bg03"),
        });
    }

    /// <summary>
    /// Adds the recent.
    /// </summary>
    public void AddRecent(MusicData musicData){
        // Custom and web-found songs that have a key are matched on skey, so a copy re-added under
        // a new id still replaces its old recent entry; others match by id. The song goes to the
        // front and the oldest entries are cut until the count is at most
        // CONST_MAX_COUNT_RECENT_LIST, e.g. with a limit of 20 and 21 entries the last one is
        // removed.
        AddMusicDataSet(musicData);
        listMusicDataRecent.RemoveAll(
			data =>{
				if(SourceType.Custom == musicData.sourceType || SourceType.Search == musicData.sourceType){
					if(null != data.customMusicData && null != musicData.customMusicData && musicData.customMusicData.HasKey()){
						return musicData.customMusicData.skey == data.customMusicData.skey;
					}
				}
				return data.id == musicData.id;
			});
        listMusicDataRecent.Insert(0, musicData);
		while(GameConfig.CONST_MAX_COUNT_RECENT_LIST < listMusicDataRecent.Count){
			listMusicDataRecent.RemoveAt(listMusicDataRecent.Count - 1);
		}
    }

    /// <summary>
    /// Removes the search.
    /// </summary>
    public void RemoveSearch(MusicData musicData, OnCallback onCallback){
        // On Yes the song leaves the search, favorite and recent lists before
        // RemoveUnuseMusicData, so its file is deleted unless the custom list or a stored built-in
        // or server entry still refers to it.
        PopupManager.Instance.ShowAlertPopup(null, string.Format(Localization.Get("message_removemusic_search"), musicData.GetTitleAlertColor()), new PopupManager.ButtonData[]{
            new PopupManager.ButtonData(Localization.Get("No"), delegate(AlertPopup alertBox){
                if(null != onCallback){
                    onCallback();
                }
            }),
            new PopupManager.ButtonData(Localization.Get("Yes"), delegate(AlertPopup alertBox){
                listMusicDataSearch.RemoveAll(data => data.id == musicData.id);
                listMusicDataFavorite.RemoveAll(data => data.id == musicData.id);
                listMusicDataRecent.RemoveAll(data => data.id == musicData.id);
                RemoveUnuseMusicData(musicData);

                if(null != onCallback){
                    onCallback();
                }
            }, "btn_notice-bg03"),
        });
    }

	/// <summary>
	/// Raises the purchased download-slot count held in user data by one.
	/// </summary>
	public void AddSearchSlot(){
		++GameManager.Instance.UserDataRP.rpSlotDownload.Value;
	}

    /// <summary>
    /// Only real songs (MusicDataType.Music) use slots, not the markers. When used slots reach the
    /// purchased count, e.g. 3 songs with 3 slots, the user is asked to pay
    /// CONST_PRICE_DOWNLOAD_SLOT jewels; a successful payment adds a slot and reports true, No or a
    /// failed payment reports false. With a free slot it reports true at once.
    /// </summary>
    public void CheckSearchSlot(OnCallbackBool callbackBool){
		List<MusicData> listSearchMusicData = listMusicDataSearch.FindAll(data => MusicDataType.Music == data.musicDataType);
		ulong purchasedSlotCount = GameManager.Instance.UserDataRP.rpSlotDownload.Value;

		if(purchasedSlotCount <= (ulong)listSearchMusicData.Count){
			PopupManager.Instance.ShowAlertPopup(null, string.Format(Localization.Get("alert_msg_not_enough_slots"), GameConfig.CONST_PRICE_DOWNLOAD_SLOT), new PopupManager.ButtonData[]{
				new PopupManager.ButtonData(Localization.Get("No"), delegate(AlertPopup alertBox){
					if(null != callbackBool){
						callbackBool(false);
					}
				}),
				new PopupManager.ButtonData(Localization.Get("Yes"), delegate(AlertPopup alertBox){
					GameManager.Instance.PayJewel(GameConfig.CONST_PRICE_DOWNLOAD_SLOT, delegate(bool success){
						if(success){
							MusicDataManager.Instance.AddSearchSlot();

							if(null != callbackBool){
								callbackBool(true);
							}
						} else {
							if(null != callbackBool){
								callbackBool(false);
							}
						}
					});
				}, "btn_notice-bg03"),
			});

			return;
		}

		if(null != callbackBool){
			callbackBool(true);
		}
    }

    /// <summary>
    /// Writes the downloaded bytes to a new file named by a fresh GUID in the documents folder and
    /// builds a Search-source song for it without adding it to any list. When no title is given,
    /// the last segment of the URL path is used. The callback fires after the bytes are parsed,
    /// which sets midiFileInfo and duration when parsing succeeds.
    /// </summary>
    public void AddSearchInTemprary(string url, string title, byte[] bytes, OnCallbackMusicData onCallbackMusicData){
        Uri uri = new Uri(url);
        string serverName = uri.Authority;
        if(null == title || 0 >= title.Length){
			title = Path.GetFileName(uri.LocalPath);
        }

        string id = System.Guid.NewGuid().ToString();
        string rootPath = Util.GetDocumentsPath() + id + ".mid";
        FileStream fs = File.Open(rootPath, FileMode.Create);
        if(null == fs){
            return;
        }
        fs.Write(bytes, 0, bytes.Length);
        fs.Close();

        MusicData musicData = new MusicData(MusicDataType.Music, SourceType.Search, System.Guid.NewGuid().ToString(), rootPath);
        musicData.SetTitle(title);
        musicData.urls.Add(url);

        GetMusicDataFileInfo(musicData, bytes, delegate{
            if(null != onCallbackMusicData){
                onCallbackMusicData(musicData);
            }
        });
    }

    /// <summary>
    /// Returns at once when an md5 is already set. Otherwise the song's stream is read in 4 KB
    /// chunks into memory and hashed; a missing stream or a read error leaves md5 empty.
    /// </summary>
    public void FillMusicFileMd5Hash(MusicData musicData){
        CustomMusicData customMusicData = musicData.GetCustomMusicData(true);
        if(0 < customMusicData.md5.Length){
            return;
        }

        try {
            Stream inputMidiStream = GetMusicDataStream(musicData);
            if(null == inputMidiStream){
                return;
            }

            byte[] buffer = new byte[1024*4];
            MemoryStream stream = new MemoryStream();
            int nReadBytes = 0;
            do {
                nReadBytes = inputMidiStream.Read(buffer, 0, buffer.Length);
                stream.Write(buffer, 0, nReadBytes);
            } while(nReadBytes != 0);
            byte[] bytes = stream.ToArray();

            customMusicData.md5 = Util.GetHashString(Util.HashType.MD5, bytes);
            stream.Close();
            inputMidiStream.Close();
        } catch(Exception e){
        }
    }

    /// <summary>
    /// Adds the search.
    /// </summary>
    public void AddSearch(MusicData musicData, MidiAnalysisInfo midiAnalysisInfo){
        // The hash is computed first, so duplicates are found by file content when both songs
        // carry custom data, and by id otherwise.
        FillMusicFileMd5Hash(musicData);

        int index = listMusicDataSearch.FindIndex(data => {
            if(null != data.customMusicData && null != musicData.customMusicData){
                return musicData.customMusicData.md5 == data.customMusicData.md5;
            }
            return data.id == musicData.id;
        });
        // A new song goes right after the WebSearch marker, so the newest download is listed
        // first; if the marker is missing FindIndex gives -1 and it goes to index 0. It is also
        // stored, counted in the download total and registered with the server.
        if(0 > index){
            // Search List의 Add Search 밑의 위치에 insert한다.
            int indexOfAddSearch = listMusicDataSearch.FindIndex(data => MusicDataType.WebSearch == data.musicDataType);
            listMusicDataSearch.Insert(indexOfAddSearch + 1, musicData);
            AddMusicDataSet(musicData);

            ToastMessage.ShowToastMessage(string.Format(Localization.Get("message_addmusic_search"), musicData.GetTitleToastColor()), 2.0f);

            // RP에 저장된 한번 다운 받은 MIDI 카운팅.
            ++GameManager.Instance.UserDataRP.rpDownloadMidiCount.Value;

            RegistMidiURL(musicData, midiAnalysisInfo, null);
        } else {
            // A duplicate is not added again; the existing entry is moved up to just below the
            // WebSearch marker instead.
            MusicData originMusicData = listMusicDataSearch[index];

            listMusicDataSearch.Remove(originMusicData);

            // Search List의 Add Search 밑의 위치에 insert한다.
            int indexOfAddSearch = listMusicDataSearch.FindIndex(data => MusicDataType.WebSearch == data.musicDataType);
            listMusicDataSearch.Insert(indexOfAddSearch + 1, originMusicData);
        }
	}

	/// <summary>
	/// Registers a song's first URL with the server to obtain its key; with no URL it reports
	/// false. The URL is first checked to still serve a MIDI file, and only when that sets
	/// verifyMidiDataURL is the request sent with the title, md5, duration and single-note seconds;
	/// on reply the key and flag code are stored, or the key is cleared on failure.
	/// </summary>
	public void RegistMidiURL(MusicData musicData, MidiAnalysisInfo midiAnalysisInfo, OnCallbackBool onCallbackBool){
		if(null == musicData.urls || 0 >= musicData.urls.Count){
			if(null != onCallbackBool){
				onCallbackBool(false);
			}
			return;
		}

		// skey를 받아오기 전에 서버 DB에 없는 곡일 수 있기 때문에 우선 해당 URL에 존재하는 파일이 남아 있는 지 확인한다.
		VerifyMidiDataURL(musicData, musicData.urls[0], null, delegate{
			if(musicData.verifyMidiDataURL && 0 < musicData.urls.Count){
				// Duration comes from the parsed file when available, else from the stored
				// duration; single-note seconds default to 0 without analysis info.
				float songDuration = (null == musicData.midiFileInfo) ? musicData.duration : musicData.midiFileInfo.fTotalSecs;

				GameObject loadingObject = GameObject.Find("PanelPopup");
				string url = string.Empty;
				string serverName = string.Empty;
				try {
					Uri uri = new Uri(musicData.urls[0]);
					url = uri.AbsoluteUri;
					// The server name keeps only scheme and host, dropping port and path.
					serverName = uri.Scheme + "://" + uri.Host;
				} catch(UriFormatException urie){
					if(null != onCallbackBool){
						onCallbackBool(false);
					}
				}
				CustomMusicData customMusicData = musicData.GetCustomMusicData(true);
				FillMusicFileMd5Hash(musicData);
				double singleNoteSecs = (null == midiAnalysisInfo) ? 0 : midiAnalysisInfo.fSingleNoteSecs;

				ServerApiManager.Instance.SendDownloadMidi(loadingObject, serverName, url, musicData.GetTitle(), customMusicData.md5, songDuration, GameManager.Instance.UserData.flagCode, singleNoteSecs,
					delegate(bool bSuccessed, HttpStatusCode httpStatusCode, string key, string flagCode){
						if(bSuccessed){
							GameManager.Instance.UserData.flagCode = flagCode;
							customMusicData.skey = key;
						} else {
							customMusicData.skey = string.Empty;
						}

						if(null != onCallbackBool){
							onCallbackBool(bSuccessed);
						}
					});
			} else {
				if(null != onCallbackBool){
					onCallbackBool(false);
				}
			}
		});
	}

	/// <summary>
	/// Replaces any file at documents path + id + ".mid" with the bytes and points the song's path
	/// at it.
	/// </summary>
	public bool AttachMidiFile(MusicData musicData, byte[] bytes){
		string defaultPath = Util.GetDocumentsPath() + musicData.id + ".mid";

		if(File.Exists(defaultPath)){
			File.Delete(defaultPath);
		}

		FileStream fs = File.Open(defaultPath, FileMode.Create);
		if(null == fs){
			return false;
		}
		fs.Write(bytes, 0, bytes.Length);
		fs.Close();

		musicData.path = defaultPath;
		return true;
	}

	public Stream GetMusicDataStream(MusicData musicData){
		if(null == musicData || null == musicData.path || 0 >= musicData.path.Length){
			return null;
		}

		bool bLocalAsset = musicData.path.StartsWith("Asset://") || musicData.path.StartsWith("asset://");
        Stream stream = null;
		if(!bLocalAsset){
			try{
                if(File.Exists(musicData.GetSafedPath())){
                    // FileShare.ReadWrite lets other handles read or write the same file while
                    // this stream is open.
                    stream = new FileStream(musicData.path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                } else {
                }
            } catch(Exception e){
                stream = null;
            }
		} else {
			string strJsonFilePath = musicData.path.Substring("Asset://".Length);
            try {
                TextAsset textAsset = Resources.Load(strJsonFilePath) as TextAsset;
                if(null == textAsset){
                    return null;
                }

                stream = new MemoryStream(textAsset.bytes);
            } catch(Exception e){
                stream = null;
            }
        }

        return stream;
    }

    /// <summary>
    /// Failure is reported to the stored onResultPreload only when the user dismisses the alert, so
    /// the caller waits on the popup.
    /// </summary>
    private void ShowErrorAlertAndClose(MusicData musicData, string message){
        PopupManager.Instance.ShowAlertPopup(null, message, new PopupManager.ButtonData[]{
            new PopupManager.ButtonData(Localization.Get("Ok"), delegate(AlertPopup alertBox){
                if(null != onResultPreload){
                    onResultPreload(musicData, false);
                }
            }),
        });
    }

    /// <summary>
    /// Looks for a song with the same md5 in the search list, then the custom list; when that
    /// song's file exists, its path is borrowed and the download can be skipped. Without an md5
    /// nothing matches.
    /// </summary>
    private bool CheckExistMatchMusic(MusicData musicData){
        if(null == musicData.customMusicData || 0 >= musicData.customMusicData.md5.Length){
            return false;
        }

        string md5 = musicData.customMusicData.md5;
        MusicData existMusicData = listMusicDataSearch.Find(data => null != data.customMusicData && md5 == data.customMusicData.md5 ? true : false);
        if(null == existMusicData){
            existMusicData = listMusicDataCustom.Find(data => null != data.customMusicData && md5 == data.customMusicData.md5 ? true : false);
        }

        if(null != existMusicData && File.Exists(existMusicData.path)){
            musicData.path = existMusicData.path;
            return true;
        }
        return false;
    }

    /// <summary>
    /// A local copy found by md5 answers success immediately without storing the callback.
    /// Otherwise the callback goes into onResultPreload, shared by every download, so a later call
    /// replaces an earlier caller's callback. Failures before the request show an alert first; the
    /// download starts at the first URL with no cookie.
    /// </summary>
    public void DoDownload(MusicData musicData, OnResultPreload onResultPreload){
		if(CheckExistMatchMusic(musicData)){
			if(null != onResultPreload){
				onResultPreload(musicData, true);
			}
			return;
		}

        this.onResultPreload = onResultPreload;

        if(!NetworkReachability.IsNetworkAvailable()){
            ShowErrorAlertAndClose(musicData, Localization.Get("alert_msg_network_not_available_for_music_download"));
            return;
        }

        if(null == musicData || 0 >= musicData.urls.Count){
            ShowErrorAlertAndClose(musicData, Localization.Get("alert_msg_not_enough_music_info"));
            return;
        }

        if(null != disposableDownload){
            disposableDownload.Dispose();
            disposableDownload = null;
        }

        cookieDataTemp = null;
        DoDownloadFile(musicData, 0, cookieDataTemp);
    }

    /// <summary>
    /// Sends Referer and Host headers, plus the cookie when one was captured, with a 10-second
    /// timeout. Transport errors move to the next URL, or show an alert after the last one; a
    /// response that is not a MIDI file follows the retry rules below, and a MIDI body goes to
    /// CompleteDownload.
    /// </summary>
    private bool DoDownloadFile(MusicData musicData, int index, string cookieData, int tryCount = 0){
		ScheduledNotifier<float> notifier = new ScheduledNotifier<float>();
		notifier.Subscribe(x => { 
		});

		string url = musicData.urls[index];
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Referer", url);
		try {
			Uri uri = new Uri(url);
			string hostString = uri.AbsoluteUri;
			// Searching from scheme length + 3 skips the "://", so the first match of the path is
			// the real path and not text inside the host; for https the search starts at index 8.
			// Cutting there leaves scheme and authority, and the scheme is then stripped to get
			// the Host value.
			int indexOfPath = hostString.IndexOf(uri.AbsolutePath, uri.Scheme.Length + 3);
			if(0 <= indexOfPath){
				hostString = hostString.Substring(0, indexOfPath);
			}
			string hostName = hostString.Replace("https://", string.Empty);
			hostName = hostName.Replace("http://", string.Empty);
			headers.Add("Host", hostName);
			if(null != cookieData && 0 < cookieData.Length){
				headers.Add("Cookie", cookieData);
			}
		} catch(Exception e){
			// A URL the Uri class cannot parse ends the download with an alert, without trying
			// later URLs.
			ShowErrorAlertAndClose(musicData, Localization.Get("alert_msg_cant_download_music"));
			return false;
		}

		ObservableWWW.GetWWW(url, headers, notifier).Timeout(TimeSpan.FromSeconds(10))
            .CatchIgnore((WWWErrorException ex) => {
                if(ex.HasResponse){
                }

                foreach(KeyValuePair<string, string> entry in ex.ResponseHeaders){
                }

                if(index + 1 >= musicData.urls.Count){
                    ShowErrorAlertAndClose(musicData, Localization.Get("alert_msg_cant_download_music"));
                } else {
                    DoDownloadFile(musicData, index + 1, cookieData, tryCount + 1);
                }
            })
			.Subscribe((WWW www) => {
				// With no cookie yet and a Set-Cookie header, the same URL is retried after 200 ms
				// with that cookie. On the last URL the same URL is retried while tryCount is 2 or
				// less; before that the next URL is tried. tryCount grows across URLs: with two
				// URLs and the first failing at 0, the last starts at 1 and gets two retries
				// before the alert.
				if(!UtilPrivate.VerifyMidiFileType(www.bytes)){
					if(null == cookieData || 0 >= cookieData.Length){
						if(www.responseHeaders.ContainsKey("SET-COOKIE")){
							cookieDataTemp = www.responseHeaders["SET-COOKIE"];
							// AddTo(this) ties the retry timer to this component, so it is
							// disposed together with it.
							Observable.Timer(TimeSpan.FromMilliseconds(200)).Subscribe(_ => {
								DoDownloadFile(musicData, index, cookieDataTemp, tryCount + 1);
							}).AddTo(this);
							return;
						}
					}

					if(index + 1 >= musicData.urls.Count){
						if(2 >= tryCount){
							Observable.Timer(TimeSpan.FromMilliseconds(200)).Subscribe(_ => {
								DoDownloadFile(musicData, index, cookieData, tryCount + 1);
							}).AddTo(this);
						} else {
							ShowErrorAlertAndClose(musicData, Localization.Get("alert_msg_cant_download_music"));
						}
					} else {
        				DoDownloadFile(musicData, index + 1, cookieData, tryCount + 1);
					}
					return;
				}

				CompleteDownload(musicData, www.bytes);
			}).AddTo(this);

		// Every path returns false; the outcome is delivered through onResultPreload.
		return false;
	}

    /// <summary>
    /// Saves the bytes as the song's file, then parses them on a background thread; back on the
    /// main thread it copies the file info when parsing worked, closes the stream and reports
    /// success whether or not file info was produced.
    /// </summary>
    private void CompleteDownload(MusicData musicData, byte[] bytes){
        Singleton<MusicDataManager>.Instance.AttachMidiFile(musicData, bytes);

        Stream stream = new MemoryStream(bytes);
        MidiController midiController = Singleton<MidiController>.Instance;

        MidiFileInfo midiFileInfo = null;
        IObservable<Unit> task1 = Observable.Start(() => {
            if(!midiController.open(stream)){
                return;
            }

            midiFileInfo = midiController.getFileInfo();
        });

        Observable.WhenAll(task1)
            .ObserveOnMainThread()
            .Subscribe(_ => {
                if(null != midiFileInfo){ 
                    musicData.midiFileInfo = new MidiFileInfo(midiFileInfo);
                }
                stream.Close();

                if(null != onResultPreload){
                    onResultPreload(musicData, true);
                }
        });
    }

    /// <summary>
    /// Verify midi data URL.
    /// </summary>
	private void VerifyMidiDataURL(MusicData musicData, string url, string cookieData, OnCallback onCallback, int tryCount = 0){
		// Same header building and cookie handling as DoDownloadFile but for a single URL, with
		// 100 ms pauses. Only a valid MIDI body sets verifyMidiDataURL; errors, a non-MIDI page
		// with no cookie offered, or running out of retries just call onCallback, so callers check
		// the flag.
		Uri uri = new Uri(url);
		string hostString = uri.AbsoluteUri;
		int indexOfPath = hostString.IndexOf(uri.AbsolutePath, uri.Scheme.Length + 3);
		if(0 <= indexOfPath){
			hostString = hostString.Substring(0, indexOfPath);
		}

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Referer", url);

		string hostName = hostString.Replace("https://", string.Empty);
		hostName = hostName.Replace("http://", string.Empty);
		headers.Add("Host", hostName);

		if(null != cookieData && 0 < cookieData.Length){
			headers.Add("Cookie", cookieData);
		}

		ObservableWWW.GetWWW(url, headers).Timeout(TimeSpan.FromSeconds(10))
			.CatchIgnore((WWWErrorException ex) => {
				if(ex.HasResponse){
				}
				foreach(KeyValuePair<string, string> entry in ex.ResponseHeaders){
				}

				if(null != onCallback){
					onCallback();
				}
			})
			.Subscribe((WWW www) => {
				if(!UtilPrivate.VerifyMidiFileType(www.bytes)){
					if(null == cookieData || 0 >= cookieData.Length){
						if(www.responseHeaders.ContainsKey("SET-COOKIE")){
							cookieDataTemp = www.responseHeaders["SET-COOKIE"];
							Observable.Timer(TimeSpan.FromMilliseconds(100)).Subscribe(_ => {
								VerifyMidiDataURL(musicData, url, cookieDataTemp, onCallback, tryCount + 1);
							}).AddTo(this);
							return; // Try Again~~~~~~~~~~~
						} else {
							if(null != onCallback){
								onCallback();
							}
							return;
						}
					}

					// With a cookie already in use, the URL is retried while tryCount is 2 or
					// less, i.e. up to three more requests.
					if(2 >= tryCount){
						Observable.Timer(TimeSpan.FromMilliseconds(100)).Subscribe(_ => {
							VerifyMidiDataURL(musicData, url, cookieDataTemp, onCallback, tryCount + 1);
						}).AddTo(this);
					} else {
						if(null != onCallback){
							onCallback();
						}
					}
				} else {
					if(www.responseHeaders.ContainsKey("CONTENT-DISPOSITION")){
						string headerContentDisposition = www.responseHeaders["CONTENT-DISPOSITION"];
					}

					musicData.verifyMidiDataURL = true;

					if(null != onCallback){
						onCallback();
					}
				}
			}).AddTo(this);
	}   

	/// <summary>
	/// Parses the bytes on a background thread, then on the main thread stores the file info and
	/// rounds the total seconds up to a whole-second duration, e.g. 125.2 becomes 126; the callback
	/// runs whether or not parsing succeeded.
	/// </summary>
	public void GetMusicDataFileInfo(MusicData musicData, byte[] bytes, OnCallback onCallback){
        Stream stream = new MemoryStream(bytes);
        MidiController midiController = Singleton<MidiController>.Instance;

        MidiFileInfo midiFileInfo = null;
        IObservable<Unit> task1 = Observable.Start(() => {
            if(!midiController.open(stream)){
                return;
            }

            midiFileInfo = midiController.getFileInfo();
        });

        Observable.WhenAll(task1)
            .ObserveOnMainThread()
            .Subscribe(_ => {
                if(null != midiFileInfo){ 
				    musicData.midiFileInfo = new MidiFileInfo(midiFileInfo);
				    musicData.duration = (int)Mathf.Ceil(midiFileInfo.fTotalSecs);
                }
				stream.Close();

                if(null != onCallback){
                    onCallback();
                }
        });
				
	}

    /// <summary>
    /// Plays the preview.
    /// </summary>
    public void PlayPreview(MusicData musicData, float delay, bool onlyAnalysis, OnCallbackAnalysisInfo onCallback){
        // Acts as a toggle: calling it for the song already previewing stops it and reports null
        // results, while a different song stops the current one and continues.
        string strPath = musicData.path;
        if(null == strPath){
            strPath = string.Empty;
        }

        if(Singleton<MidiController>.Instance.isPlaying()){
            bool samePreview = (musicDataPlayPreview == musicData);

            Singleton<MidiController>.Instance.stop();
            musicDataPlayPreview = null;

            if(samePreview){
                if(null != onCallback){
                    onCallback(null, null);
                }
                return;
            }
        }

        // A remote song without a local file is downloaded first and the preview retried; if that
        // fails for a song with custom data while online, the link is reported invalid, the song
        // is removed from the custom list and the lobby list refreshed.
        bool bLocalAsset = strPath.StartsWith("Asset://") || strPath.StartsWith("asset://");
        if(!bLocalAsset && !File.Exists(strPath)){
            DoDownload(musicData, (_musicData, success) => {
                if(success){
                    PlayPreview(_musicData, delay, onlyAnalysis, onCallback);
                } else {
					if(!success && null != _musicData.customMusicData && NetworkReachability.IsNetworkAvailable()){
						ServerApiManager.Instance.SendLinkInvalidate(gameObject, _musicData.customMusicData.dikey, null);
						RemoveCustom(_musicData);
						LobbyController.Instance.UpdateCustomList();
					}

                    if(null != onCallback){
                        onCallback(null, null);
                    }
                }
            });
            return;
        }

        // A pending preview is cancelled so its delayed callback cannot start playback after this
        // one.
        if(null != disposablePlayPreview){
            disposablePlayPreview.Dispose();
            disposablePlayPreview = null;
        }

        Stream stream = GetMusicDataStream(musicData);
        if(null == stream){
            if(null != onCallback){
                onCallback(null, null);
            }
            return;
        }
		
        MidiController midiController = Singleton<MidiController>.Instance;

        MidiAnalysisInfo analysisInfoFullOption = null;
        MidiAnalysisInfo analysisInfo = null;

        // On a background thread the file is opened, its info copied, and analysed twice: once
        // with every note option on and once with the user's enabled options.
        IObservable<Unit> task1 = Observable.Start(() => {
            if(!midiController.open(stream)){
                stream.Close();
                return;
            }

            stream.Close();

            musicData.midiFileInfo = new MidiFileInfo(midiController.getFileInfo());

            // Anaysis all option true.
            if(midiController.analysis(true, true, true, true, true)){
                analysisInfoFullOption = new MidiAnalysisInfo(midiController.getAnalysisInfo());
            }

            // Anaysis apply option.
            if(midiController.analysis(Singleton<GameManager>.Instance.UserDataRP.rpEnableDouble.Value,
                                        Singleton<GameManager>.Instance.UserDataRP.rpEnableLong.Value,
                                        Singleton<GameManager>.Instance.UserDataRP.rpEnableSlide.Value,
                                        Singleton<GameManager>.Instance.UserDataRP.rpEnableRepeat.Value,
                                        Singleton<GameManager>.Instance.UserDataRP.rpEnableSpin.Value)){

                analysisInfo = new MidiAnalysisInfo(midiController.getAnalysisInfo());
            }
        });

        // After the delay, on the main thread, playback starts only when the user-option analysis
        // gives at least 0.1 single-note seconds and onlyAnalysis is false; the value is stored on
        // the song whenever that analysis succeeded, and the callback gets both results, null
        // where analysis failed.
        disposablePlayPreview = Observable.WhenAll(task1)
            .ObserveOnMainThread()
            .Delay(TimeSpan.FromSeconds(delay))
            .Subscribe(_ => {
            stream.Close();

            if(null != analysisInfo){
                if(0.1f <= analysisInfo.fSingleNoteSecs){
                    Singleton<MidiController>.Instance.setPlaySpeed(musicData.gameSpeed);

                    if(!onlyAnalysis){
                        Singleton<MidiController>.Instance.playAllRepeat();
                    }
                    musicDataPlayPreview = musicData;
                }
                musicData.singleNoteSecond = (float)analysisInfo.fSingleNoteSecs;
            }
            if(null != onCallback){
                onCallback(analysisInfoFullOption, analysisInfo);
            }
        });
    }

    /// <summary>
    /// Stops the preview.
    /// </summary>
    public void StopPreview(MusicData musicData){
        // Stops whatever is playing, regardless of which song is passed, and clears the current
        // preview.
        if(Singleton<MidiController>.Instance.isPlaying()){
            Singleton<MidiController>.Instance.stop();
        }

        musicDataPlayPreview = null;
    }

    /// <summary>
    /// Counts songs with five or more best stars over basic, mania and search and stores the total
    /// in user data; an object held in more than one of these lists is counted once per list.
    /// </summary>
    public void UpdatePerfectStarCount(){
        long count = 0;

        for (int i = 0; i < listMusicDataBasic.Count; ++i) {
            MusicData musicData = listMusicDataBasic [i];
            if (musicData.bestStarCount >= 5) {
                count++;
            }
        }

        for (int i = 0; i < listMusicDataMania.Count; ++i) {
            MusicData musicData = listMusicDataMania [i];
            if (musicData.bestStarCount >= 5) {
                count++;
            }
        }

        for (int i = 0; i < listMusicDataSearch.Count; ++i) {
            MusicData musicData = listMusicDataSearch [i];
            if (musicData.bestStarCount >= 5) {
                count++;
            }
        }            

        GameManager.Instance.UserDataRP.rpPerfectStarCount.Value = count;
    }

    /// <summary>
    /// Set by Init and called once the recommendation request finishes or is skipped.
    /// </summary>
    private OnInitRCMD onInitRCMD;
    public delegate void OnInitRCMD(bool updateRCMD);

    /// <summary>
    /// Shared result callback for the current download: set in DoDownload and read by
    /// ShowErrorAlertAndClose and CompleteDownload.
    /// </summary>
    private OnResultPreload onResultPreload;
    public delegate void OnResultPreload(MusicData musicData, bool success);

    public delegate void OnCallbackAnalysisInfo(MidiAnalysisInfo analysisInfoFullOption, MidiAnalysisInfo analysisInfo);

    private delegate void InnerFunc();

    public delegate void OnCallback();
    public delegate void OnCallbackBool(bool success);
    public delegate void OnCallbackMusicData(MusicData musicData);

    /// <summary>
    /// Subscription of the running preview analysis; PlayPreview disposes it before starting
    /// another.
    /// </summary>
    private IDisposable disposableDownload = null;
    private IDisposable disposablePlayPreview = null;

    /// <summary>
    /// The song whose preview is playing, used by PlayPreview to tell a repeat call for the same
    /// song from a new song.
    /// </summary>
    private MusicData musicDataPlayPreview = null; // ----------------- AutoPlay
    /// <summary>
    /// Last Set-Cookie value captured by DoDownloadFile or VerifyMidiDataURL, shared between them
    /// and cleared when a download starts.
    /// </summary>
    private string cookieDataTemp;
}
