/*
 * Wraps the game's HTTP API. Each public Send method checks its arguments, builds a query URL
 * under baseURL and passes it to GetHttpWebRequest, which runs a GET on a worker thread with
 * retries and hands a WebRequestData back to a callback on the main thread. That callback parses
 * the LitJson reply, which carries an RT status string, an error code and a DT payload, and
 * reports to the caller's typed delegate. Score and ranking calls branch on the song's source
 * type: Normal and Server songs are addressed by song number, Custom and Search songs by skey. A
 * separate POST path, LoadJsonDataFromServer, runs on Loom, shows an indicator popup and routes
 * replies through OnProcResponse into ParseRcmd or ParseStats.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;

using LitJson;
using UniRx;


/// <summary>
/// Single shared instance through Singleton. Awake installs the process-wide certificate check, so
/// it has to run before any request goes out. The listSearchSiteData cache and the request
/// dictionary are only touched from main-thread callbacks.
/// </summary>
public class ServerApiManager : Singleton<ServerApiManager> {

	#region Callback.

	public delegate void OnCallback();
	/// <summary>
	/// errorCode carries a nonzero HTTP status when the server answered with an error status. It is
	/// -1 when there was no response or no network, and otherwise it is the "code" value of a JSON
	/// reply whose RT was not OK.
	/// </summary>
	public delegate void OnLoadFinish(bool bSuccessed, int errorCode);
	/// <summary>
	/// Receives the filled WebRequestData, normally on the main thread. When the network is
	/// unavailable it is called synchronously from inside GetHttpWebRequest instead.
	/// </summary>
	public delegate void OnCallbackWebRequest(WebRequestData webRequestData);

	#region Server API delegate.

	// GetRankingByScore
	public delegate void OnResult_GetRankingByScore(bool bSuccessed, HttpStatusCode httpStatusCode, long myRankNo, long allRankCount);
	// SendScore
	public delegate void OnResult_SendScore(bool bSuccessed, HttpStatusCode httpStatusCode, string flagCode, long myRankNo, long allRankCount, long myBestRankNo);
	// GetMyRanking
	public delegate void OnResult_GetMyRanking(bool bSuccessed, HttpStatusCode httpStatusCode, string skey, long myRankNo, long allRankCount, RankScore myRankScore);
	// GetRankingList
	public delegate void OnResult_GetRankingList(bool bSuccessed, HttpStatusCode httpStatusCode, long myRankNo, long allRankCount, RankScore myRankScore, List<RankScore> listRankScore);
	// DownloadMidi
	public delegate void OnResult_DownloadMidi(bool bSuccessed, HttpStatusCode httpStatusCode, string key, string flagCode);
	// CustomMidiList
	public delegate void OnResult_CustomMidiList(bool bSuccessed, HttpStatusCode httpStatusCode, List<CustomMusicData> listCustomMusicData);
	// CustomMidiVote
	public delegate void OnResult_CustomMidiVote(bool bSuccessed, HttpStatusCode httpStatusCode);
	// LinkInvalidate
	public delegate void OnResult_LinkInvalidate(bool bSuccessed, HttpStatusCode httpStatusCode);
	// DownUrlList
	public delegate void OnResult_DownUrlList(bool bSuccessed, HttpStatusCode httpStatusCode, List<SearchSiteData> listSearchSiteData);

	#endregion Server API delegate.

	#endregion Callback.


	#region Variable declaration.

	// 다운로드 사이트 리스트.
	private List<SearchSiteData> listSearchSiteData;


	// Connector HTTP Web Request List.
	private Dictionary<string, WebRequestData> dictionaryHttpWebRequest = new Dictionary<string, WebRequestData>();
	/// <summary>
	/// Outcome of one GET from GetHttpWebRequest. A non-null webException means every attempt
	/// failed. Otherwise responseString holds the UTF-8 body.
	/// </summary>
	public class WebRequestData {
		public string url;
		public WebException webException;
		/// <summary>
		/// Set only on the failure path, and then always to BadRequest whatever status the server
		/// sent. On success it keeps its default value.
		/// </summary>
		public HttpStatusCode httpStatusCode;
		public string responseString;

		public OnCallbackWebRequest onCallbackWebRequest;
	}

	#endregion Variable declaration.

	
	public enum DATA_TYPE { JSON = 0, BINARY, }

	/// <summary>
	/// Carries one POST from LoadJsonDataFromServer through the Loom worker into OnProcResponse.
	/// The worker fills responseString or responseData, or webException. The main thread then fills
	/// webErrorCode and clears indicatorPopup.
	/// </summary>
	public class ServerLoaderData : UnityEngine.Object {
		public GameObject sender;				// Sender.
		public HttpWebRequest request;			// Request.
		public DATA_TYPE dataType;				// Response Data Type. JSON or BINARY.
		public API_ID apiID;					// API ID.
		public string requestURL;				// Request URL.
		public OnLoadFinish onLoadFinish;		// Callback.

		public Hashtable tableParam;			// Parameter for callback.

		public string responseString;			// Response string.
		public byte[] responseData;				// Response byte data.
		public WebException webException;		// WebException.
		/// <summary>
		/// Left for OnProcResponse to fill: the HTTP status of a failed response, -1 for a failure
		/// with no response, and 0 when there was no exception.
		/// </summary>
		public int webErrorCode;				// WebException Code.

		public IndicatorPopup indicatorPopup;	// Indicator Popup.
	}
	/// <summary>
	/// Chooses the DT parser in OnProcResponse. UNKNOWN and any other value skip parsing, so result
	/// stays false.
	/// </summary>
	public enum API_ID { UNKNOWN = -1, RCMD, STATS }


	/// <summary>
	/// Read once when the type is initialised. The environment variable GAME_API_URL replaces the
	/// default. Every endpoint name is appended directly, so the value must end with a slash.
	/// </summary>
	private static readonly string baseURL = Environment.GetEnvironmentVariable("GAME_API_URL") ?? "https://www.game-api.example/api/tunespiano/";


	/// <summary>
	/// Raises the remote certificate validation callback event.
	/// Server Certificate Validation.
	/// </summary>
	/// <returns><c>true</c>, if the certificate is valid, <c>false</c> otherwise.</returns>
	/// <param name="sender">Sender.</param>
	/// <param name="certificate">Certificate.</param>
	/// <param name="chain">Chain.</param>
	/// <param name="sslPolicyErrors">Ssl policy errors.</param>
	private bool OnRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
		// Accepts a server certificate only when the platform found no name, chain or availability
		// problem. Because Awake sets this on ServicePointManager, it applies to every
		// HttpWebRequest in the process.
		return sslPolicyErrors == SslPolicyErrors.None;
	}


	/// <summary>
	/// Awake this instance.
	/// Initialize data.
	/// </summary>
	private void Awake() {
		// Server Certificate Validation.
		ServicePointManager.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;
	}


	/// <summary>
	/// Intentionally empty. All setup happens in Awake.
	/// </summary>
	private void Start() {
	}


	/// <summary>
	/// Process the server response.
	/// </summary>
	/// <param name="serverLoaderData">Server loader data.</param>
	private void OnProcResponse(ServerApiManager.ServerLoaderData serverLoaderData) {

		// result turns true only when a parser ran on an OK reply and returned true. Every error
		// path leaves it false.
		bool result = false;
		int errorCode = 0;
		bool bCallCallback = true;

		// A transport failure skips JSON parsing entirely and only records a numeric code.
		if (serverLoaderData.webException != null) {

			// Set the WebException Code.
			serverLoaderData.webErrorCode = 0;
			if (serverLoaderData.webException.Response != null) {
				// The failed response's status is stored as its number, so an internal server
				// error gives 500.
				serverLoaderData.webErrorCode = (int)((System.Net.HttpWebResponse)serverLoaderData.webException.Response).StatusCode;
			} else {
				// No response object at all, as with a timeout or a name lookup failure, is
				// reported as -1.
				serverLoaderData.webErrorCode = -1;
			}

		} else {

			// BINARY replies are stored in responseData and not parsed here, so they report result
			// false with code 0.
			if (serverLoaderData.dataType == DATA_TYPE.JSON) {

				JsonData response = null;
				string json = serverLoaderData.responseString;

				// An empty or null body is neither parsed nor treated as an error, so the callback
				// gets false and 0.
				if (json != null && 0 < json.Length) {

					try {

						response = JsonMapper.ToObject(json);
						if (null != response) {

							// 리턴 코드.
							string RT = (string)response["RT"];
							// Any RT other than OK is an application error. Its numeric "code" is
							// kept and DT is not read.
							if (RT.CompareTo("OK") != 0) {
								// Error code.
								errorCode = (int)response["code"];
							} else {

								// DT is the payload handed to the parser chosen by apiID. The
								// parser's return value becomes result.
								JsonData DT = response["DT"];
								if (null != DT) {

									// 추천곡.
									if (API_ID.RCMD == serverLoaderData.apiID) {
										result = ParseRcmd(serverLoaderData, DT);
									}
									// 통계.
									else if (API_ID.STATS == serverLoaderData.apiID) {
										result = ParseStats(serverLoaderData, DT);
									}
								}
							}
						}

					} catch (JsonException e) {
					}
				}

			}
		}

		// The indicator opened by LoadJsonDataFromServer is closed on every path before the
		// callback runs. The field is then cleared so this record no longer holds the popup.
		if (null != serverLoaderData.indicatorPopup) {
			serverLoaderData.indicatorPopup.ClosePopup();
			serverLoaderData.indicatorPopup = null;
		}

		// Call your callback.
		if (serverLoaderData.onLoadFinish != null) {
			if (bCallCallback) {
				// Select values.
				int errorCodeResult = serverLoaderData.webErrorCode;
				// A transport code wins over a JSON code. A 404 gives onLoadFinish(false, 404). A
				// reply with RT not OK and code 12 gives (false, 12). A successful RCMD parse
				// gives (true, 0).
				if (0 == serverLoaderData.webErrorCode) {
					errorCodeResult = errorCode;
				}
				// Runs on the main thread, because this method is only reached through
				// Loom.QueueOnMainThread.
				serverLoaderData.onLoadFinish(result, errorCodeResult);
			}
		}
	}


	/// <summary>
	/// Loads the data from the server for JSON.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="apiID">API ID.</param>
	/// <param name="dataType">Data type.</param>
	/// <param name="sURL">SURL.</param>
	/// <param name="form">Form.</param>
	/// <param name="onLoadFinish">On load finish.</param>
	/// <param name="tableParam">Table parameter.</param>
	public void LoadJsonDataFromServer(GameObject sender, API_ID apiID, DATA_TYPE dataType, string sURL, WWWForm form, OnLoadFinish onLoadFinish, Hashtable tableParam = null) {

		// When offline, the callback fires synchronously with -1. No popup is shown and no request
		// is built. onLoadFinish is invoked here without a null check.
		if (!NetworkReachability.IsNetworkAvailable()) {
			onLoadFinish(false, -1);
			return;
		}

		// Create Request.
		HttpWebRequest HWRequest = (HttpWebRequest)HttpWebRequest.Create(sURL);

		// POST with a 3-second timeout, much shorter than the 20 seconds used by the GET path
		// below.
		HWRequest.Method = "POST";
		HWRequest.Accept = "*/*";
		HWRequest.UserAgent = "veldaza/1.0";
		HWRequest.Timeout = 3000;
		HWRequest.KeepAlive = true;
		HWRequest.Credentials = CredentialCache.DefaultCredentials;
		// Check multipart/form-data and then setup header.
		if (4 < form.data.Length && form.data[0] == 13 && form.data[1] == 10 && form.data[2] == 45 && form.data[3] == 45) {
			// WWWForm produces a multipart body that starts with the bytes CR, LF, '-', '-'. In
			// that case the boundary is read from byte 4 up to, but not including, the first LF
			// and declared in the Content-Type. Any other body, including an empty form, is sent
			// as URL-encoded.
			int boundIndex = 4;
			for(; boundIndex<form.data.Length ; ++boundIndex) {
				if (form.data[boundIndex] == 10) {
					break;
				}
			}
			// If no LF follows, boundIndex equals the data length and all bytes after the leading
			// four become the boundary text.
			string sBounder = UTF8Encoding.UTF8.GetString(form.data, 4, boundIndex-4);
			HWRequest.ContentType = "multipart/form-data; boundary=" + sBounder;
		} else {
			HWRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
		}

		// Make a Server Loader Data.
		ServerLoaderData serverLoaderData = new ServerLoaderData();
		serverLoaderData.sender = sender;
		serverLoaderData.dataType = dataType;
		serverLoaderData.apiID = apiID;
		serverLoaderData.requestURL = sURL;
		serverLoaderData.onLoadFinish = onLoadFinish;
		serverLoaderData.tableParam = tableParam;
		serverLoaderData.request = HWRequest;

		// The popup is opened before the async work starts and is closed only in OnProcResponse.
		serverLoaderData.indicatorPopup = Singleton<PopupManager>.Instance.ShowIndicatorPopup(sender);

		// Async with Loom
		Singleton<Loom>.Instance.RunAsync(() => {
			// Runs on a Loom worker thread. Unity objects must not be touched until
			// QueueOnMainThread hands control back.
			try {
				// Data.
				var requestStream = HWRequest.GetRequestStream();
				// The body is written and the request stream closed before GetResponse, which is
				// the order HttpWebRequest requires for a POST.
				requestStream.Write(form.data, 0, form.data.Length);
				requestStream.Close();

				// Send to request.
				var response = (HttpWebResponse)HWRequest.GetResponse();
				var responseStream = response.GetResponseStream();

				// Binary replies are copied in 4096-byte chunks into memory. Read returning 0
				// marks the end of the stream, and the final zero-length Write is harmless.
				if (DATA_TYPE.BINARY == dataType) {
					byte[] buffer = new byte[4096];
					MemoryStream mem = new MemoryStream();
					int len = 0;
					do {
						len = responseStream.Read(buffer, 0, buffer.Length);
						mem.Write(buffer, 0, len);
					} while(0 != len);
					serverLoaderData.responseData = mem.ToArray();
				} else {
					StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding("UTF-8"));
					// JSON replies are decoded as UTF-8 text.
					serverLoaderData.responseString = reader.ReadToEnd();
					reader.Close();
				}

				response.Close();

			} catch (WebException e) {
				// Only WebException is captured into the record. Other exceptions leave the try,
				// but the finally block below still queues OnProcResponse.
				serverLoaderData.webException = e;

			} finally {

				// Callback to the main thread.
				Singleton<Loom>.Instance.QueueOnMainThread(() => {
					// Queued from the finally block, so OnProcResponse is scheduled whether the
					// request completed or threw.
					this.OnProcResponse(serverLoaderData);
				} );
			}
		} );
	}


	/// <summary>
	/// Gets the U long json data.
	/// </summary>
	/// <returns>The U long json data.</returns>
	/// <param name="dt">Dt.</param>
	/// <param name="defaultValue">Default value.</param>
	public static ulong GetULongJsonData(JsonData dt, ulong defaultValue = 0) {
		// Converts any scalar JSON node to ulong. Null and non-scalar nodes, such as booleans,
		// objects and arrays, return defaultValue. String nodes go through UInt64.Parse, which
		// throws FormatException or OverflowException for text that is not a non-negative integer
		// in range.
		if (null == dt) {
			return defaultValue;
		}
		if (dt.IsString) {
			return System.UInt64.Parse((string)dt);
		}
		if (dt.IsInt) {
			// An int node is read as int first and then reinterpreted, so positive values pass
			// through unchanged.
			return (ulong)(int)dt;
		}
		if (dt.IsLong) {
			return (ulong)(long)dt;
		}
		if (dt.IsDouble) {
			// Doubles are truncated toward zero, so 12.9 becomes 12.
			return (ulong)(double)dt;
		}
		return defaultValue;
	}


	/// <summary>
	/// Gets the long json data.
	/// </summary>
	/// <returns>The json data.</returns>
	/// <param name="dt">Dt.</param>
	public static long GetLongJsonData(JsonData dt, long defaultValue = 0) {
		// Same order of checks as GetULongJsonData, with signed results. Int64.Parse throws on
		// non-numeric or out-of-range text.
		if (null == dt) {
			return defaultValue;
		}
		if (dt.IsString) {
			return System.Int64.Parse((string)dt);
		}
		if (dt.IsInt) {
			return (long)dt;
		}
		if (dt.IsLong) {
			return (long)dt;
		}
		if (dt.IsDouble) {
			// Doubles truncate toward zero, so -3.7 becomes -3.
			return (long)(double)dt;
		}
		return defaultValue;
	}


	/// <summary>
	/// Gets the int json data.
	/// </summary>
	/// <returns>The int json data.</returns>
	/// <param name="dt">Dt.</param>
	/// <param name="defaultValue">Default value.</param>
	public static int GetIntJsonData(JsonData dt, int defaultValue = 0) {
		// Same pattern narrowed to int. Int32.Parse throws for text outside the int range.
		if (null == dt) {
			return defaultValue;
		}
		if (dt.IsString) {
			return System.Int32.Parse((string)dt);
		}
		if (dt.IsInt) {
			return (int)dt;
		}
		if (dt.IsLong) {
			// A long node is narrowed with an unchecked cast, which keeps only the low 32 bits for
			// values beyond the int range.
			return (int)(long)dt;
		}
		if (dt.IsDouble) {
			// Doubles truncate toward zero, so 7.99 becomes 7.
			return (int)(double)dt;
		}
		return defaultValue;
	}

	/// <summary>
	/// Gets the double json data.
	/// </summary>
	/// <returns>The double json data.</returns>
	/// <param name="dt">Dt.</param>
	/// <param name="defaultValue">Default value.</param>
	public static double GetDoubleJsonData(JsonData dt, double defaultValue = 0) {
		// Int and long nodes widen to double without loss for the values JSON integers normally
		// carry.
		if (null == dt) {
			return defaultValue;
		}
		if (dt.IsString) {
			// double.Parse uses the current culture, so the decimal separator it expects depends
			// on the device locale.
			return double.Parse((string)dt);
		}
		if (dt.IsInt) {
			return (int)dt;
		}
		if (dt.IsLong) {
			return (long)dt;
		}
		if (dt.IsDouble) {
			return (double)dt;
		}
		return defaultValue;
	}

	/// <summary>
	/// Gets the string json data.
	/// </summary>
	/// <returns>The string json data.</returns>
	/// <param name="dt">Dt.</param>
	/// <param name="defaultValue">Default value.</param>
	public static string GetStringJsonData(JsonData dt, string defaultValue = "") {
		// Returns string nodes as they are and formats numeric nodes with ToString. Callers use
		// the default "" in most places and "xx" for country codes.
		if (null == dt) {
			return defaultValue;
		}
		if (dt.IsString) {
			return (string)dt;
		}
		if (dt.IsInt) {
			return ((int)dt).ToString();
		}
		if (dt.IsLong) {
			return ((long)dt).ToString();
		}
		if (dt.IsDouble) {
			// Double formatting also follows the current culture.
			return ((double)dt).ToString();
		}
		return defaultValue;
	}


	/// <summary>
	/// Sends the R cmd. 추천곡.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="onLoadFinish">On load finish.</param>
	public void SendRCMD(GameObject sender, OnLoadFinish onLoadFinish){
		// The recommended-songs request sends an empty form, so LoadJsonDataFromServer chooses the
		// URL-encoded content type. The reply is handled by ParseRcmd through OnProcResponse.
		string url = baseURL + "rcmd/";

		WWWForm form = new WWWForm();

		this.LoadJsonDataFromServer(sender, API_ID.RCMD, DATA_TYPE.JSON, url, form, onLoadFinish);
	}



	/// <summary>
	/// Sends the stat.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="downloadURL">Download url.</param>
	/// <param name="duration">Duration.</param>
	/// <param name="onLoadFinish">On load finish.</param>
	protected void SendStat(GameObject sender, string downloadURL, float duration, OnLoadFinish onLoadFinish){
		// Posts a play statistic. The STATS reply goes to ParseStats, which does not read DT.
		string url = baseURL + "stats/";

		WWWForm form = new WWWForm();

		// The URL is unescaped first, so a percent-escaped input reaches the form as plain text
		// before the form encodes it.
		form.AddField("URL", WWW.UnEscapeURL(downloadURL));
		// Duration is rounded up to whole seconds, so 12.2 becomes 13.
		form.AddField("DUR", (int)Mathf.Ceil(duration));

		this.LoadJsonDataFromServer(sender, API_ID.STATS, DATA_TYPE.JSON, url, form, onLoadFinish);
	}



	/// <summary>
	/// 추천곡 All 1 today 2.
	/// </summary>
	/// <returns><c>true</c>, if parse rcmd was ocn, <c>false</c> otherwise.</returns>
	/// <param name="serverLoaderData">Server loader data.</param>
	/// <param name="dt">Dt.</param>
	private bool ParseRcmd(ServerLoaderData serverLoaderData, JsonData dt) {

		// Existing server songs are cleared first, so the reply replaces the whole server list. DT
		// is expected to be a JSON array with one object per song.
		Singleton<MusicDataManager>.Instance.ClearServerMusic();

		// Each element supplies no, titles, dur, nsec, dn_url, lv, price_t and price_v.
		for (int idx = 0; idx < dt.Count; ++idx) {

			JsonData listData = dt[idx];
			JsonData titles = listData["titles"];
			string No = ServerApiManager.GetStringJsonData(listData["no"]);

			// Get Music from previous data.
			MusicData musicData = Singleton<MusicDataManager>.Instance.GetMusicData(No);
			// Make a new music data.
			if (null == musicData) {
				// A song not yet known by its id gets a fresh record. A known one is updated in
				// place, and fields this loop does not assign keep their earlier values.
				musicData = new MusicData();
			}

			// 서버 노래.
			musicData.sourceType = SourceType.Server;

			// No.
			musicData.id = No;
			// Title.
			musicData.titles["en"] = ServerApiManager.GetStringJsonData(titles["en"]);
			// Each language title goes through GetStringJsonData, so a null node becomes an empty
			// string.
			musicData.titles["ja"] = ServerApiManager.GetStringJsonData(titles["ja"]);
			musicData.titles["ko"] = ServerApiManager.GetStringJsonData(titles["ko"]);

			// 길이.
			musicData.duration = ServerApiManager.GetIntJsonData(listData["dur"]);
			// nsec arrives as any numeric JSON form and is stored as float.
			musicData.singleNoteSecond = (float)ServerApiManager.GetDoubleJsonData(listData["nsec"]);

			// URL.
			JsonData js_urls = listData["dn_url"];
			// The URL list is cleared before refilling, so a reused record holds only the URLs
			// from this reply, in server order.
			musicData.urls.Clear();
			for (int j = 0; j < js_urls.Count; ++j) {
				var js_url = js_urls[j];
				musicData.urls.Add(ServerApiManager.GetStringJsonData(js_url));
			}

			// Lock : Level.
			musicData.lockLevel = ServerApiManager.GetIntJsonData(listData["lv"]);

			// price_t values other than 1, 2 or 3 leave the jewel, coin and ad fields as they
			// were. price_v is read as ulong only for jewel and coin.
			int lockOpt = ServerApiManager.GetIntJsonData(listData["price_t"]);
			// 0 : 레벨, 1 : 보석, 2 : 코인, 3 : 광고
			if (1 == lockOpt) {
				// 보석 해금.
				musicData.lockJewel = ServerApiManager.GetULongJsonData(listData["price_v"]);

			} else if (2 == lockOpt) {
				// 코인 해금.
				musicData.lockCoin = ServerApiManager.GetULongJsonData(listData["price_v"]);

			} else if (3 == lockOpt) {
				// 광고 해금.
				musicData.lockAds = true;
			}

			// AddMusic is called for both new and reused records.
			Singleton<MusicDataManager>.Instance.AddMusic(musicData);
		}

		// Sorting runs once, after every song has been added.
		Singleton<MusicDataManager>.Instance.SortMusic();

		// Reports success whenever the loop finishes. Problems in the data surface only as
		// JsonException, which OnProcResponse catches.
		return true;
	}



	private bool ParseStats(ServerLoaderData serverLoaderData, JsonData dt) {
		// The stats reply's DT is accepted without being read.
		return true;
	}



	/// <summary>
	/// 게임 센터 없이 점수로 순위를 가져온다.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="resultData">Result data.</param>
	/// <param name="onResult">On result.</param>
	public void SendScoreNotUseGamecenter(GameObject sender, ResultData resultData, OnResult_GetRankingByScore onResult) {
		// With no result data, the call fails as BadRequest with zero ranks and sends nothing.
		if (resultData == null) {
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, 0, 0);
			}
			return;
		}
		// Normal and Server songs are ranked by song number, and Custom and Search songs by skey.
		// Any other source type returns without invoking onResult.
		if (resultData.musicData.sourceType == SourceType.Normal || resultData.musicData.sourceType == SourceType.Server) {
			SendScoreNotUseGamecenter1(sender, resultData.musicData.No, resultData.Score, onResult);
		} else if (resultData.musicData.sourceType == SourceType.Custom || resultData.musicData.sourceType == SourceType.Search) {
			SendScoreNotUseGamecenter2(sender, resultData.musicData.No, resultData.Score, onResult);
		}
	}
	/// <summary>
	/// Asks for the rank a score would get on a song addressed by number, without submitting it.
	/// </summary>
	private void SendScoreNotUseGamecenter1(GameObject sender, string songUniqueID, long score, OnResult_GetRankingByScore onResult) {

		// Check.
		if (null == songUniqueID || 0 >= songUniqueID.Length || 0 >= score) {
			// An empty song number or a score of zero or less is rejected before any network use.
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, 0, 0);
			}
			return;
		}

		string url = baseURL + "get_rk_from_score/";
		// The song number and score go into the query unescaped.
		url += "?" + "sno" + "=" + songUniqueID;
		url += "&" + "score" + "=" + score.ToString();

		// This delegate runs on the main thread, or synchronously when offline.
		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {
			// Guard for a null record, answered as BadRequest.
			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest, 0, 0);
				}
				return;
			}

			// Every retry failed. The status passed on is the BadRequest set by GetHttpWebRequest.
			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode, 0, 0);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;

			// An empty body skips parsing and reaches the final callback below.
			if (json != null && 0 < json.Length) {
				JsonData response = null;

				long rankNo = 0;
				long allRankCount = 0;

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 리턴 코드.
						string RT = (string)response["RT"];
						// A non-OK RT only records errorCode and falls out of the try. It then
						// reaches the final callback, which reports false with status OK.
						if (RT.CompareTo("OK") != 0) {
							// Error code.
							errorCode = (int)response["code"];
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {

								// 순위.
								JsonData rank = responseData["my_rk"];
								// my_rk is optional. Without it, rankNo stays 0 and the call
								// reports failure.
								if (null != rank) {
									rankNo = ServerApiManager.GetLongJsonData(rank["rk"]);
									allRankCount = ServerApiManager.GetLongJsonData(rank["rka"]);
								}

								if (onResult != null) {
									// Success means a positive rank. For example, rk 57 and rka
									// 1200 give (true, OK, 57, 1200), while rk 0 gives false.
									onResult(0 < rankNo ? true : false,
										errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
										rankNo, allRankCount);
								}
								return;
							}
						}
					}

				} catch (JsonException e) {
					// A malformed reply or a missing key that LitJson reports as JsonException
					// ends as BadRequest with whatever ranks were read.
					if (onResult != null) {
						onResult(false, HttpStatusCode.BadRequest, rankNo, allRankCount);
					}
					return;
				}
			}

			// Reached for an empty body, a non-OK RT or a null DT.
			if (onResult != null) {
				onResult(false, HttpStatusCode.OK, 0, 0);
			}
		});
	}
	/// <summary>
	/// Same request for Custom and Search songs, keyed by skey. The text "0" counts as no key.
	/// </summary>
	private void SendScoreNotUseGamecenter2(GameObject sender, string skey, long score, OnResult_GetRankingByScore onResult) {

		// Check.
		if (null == skey || 0 >= skey.Length || "0" == skey || 0 >= score) {
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, 0, 0);
			}
			return;
		}

		// The "2" prefix selects the skey-based variant of each ranking endpoint.
		string url = baseURL + "2get_rk_from_score/";
		url += "?" + "skey" + "=" + skey;
		url += "&" + "score" + "=" + score.ToString();

		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {
			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest, 0, 0);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode, 0, 0);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;

			if (json != null && 0 < json.Length) {
				JsonData response = null;

				long rankNo = 0;
				long allRankCount = 0;

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 리턴 코드.
						string RT = (string)response["RT"];
						if (RT.CompareTo("OK") != 0) {
							// Error code.
							errorCode = (int)response["code"];
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {

								// 순위.
								JsonData rank = responseData["my_rk"];
								if (null != rank) {
									rankNo = ServerApiManager.GetLongJsonData(rank["rk"]);
									allRankCount = ServerApiManager.GetLongJsonData(rank["rka"]);
								}

								if (onResult != null) {
									onResult(0 < rankNo ? true : false,
										errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
										rankNo, allRankCount);
								}
								return;
							}
						}
					}

				} catch (JsonException e) {
					if (onResult != null) {
						onResult(false, HttpStatusCode.BadRequest, rankNo, allRankCount);
					}
					return;
				}
			}

			if (onResult != null) {
				onResult(false, HttpStatusCode.OK, 0, 0);
			}
		});
	}



	/// <summary>
	/// 백그라운드에 곡 점수를 보낸다.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="resultData">Result data.</param>
	/// <param name="gameCenterID">Game center I.</param>
	/// <param name="nickName">Nick name.</param>
	/// <param name="speedPercent">Speed percent.</param>
	/// <param name="isFirstGameCenterLogin">If set to <c>true</c> is first game center login.</param>
	/// <param name="flagCode">Flag code.</param>
	public void SendScore(GameObject sender, ResultData resultData, string gameCenterID, string nickName, int speedPercent, bool isFirstGameCenterLogin, string flagCode, OnResult_SendScore onResult) {
		// Submits a finished play. A null result fails immediately with no country code and zero
		// ranks.
		if (resultData == null) {
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, null, 0, 0, 0);
			}
			return;
		}
		// Same source-type split as SendScoreNotUseGamecenter. Other source types get no callback.
		if (resultData.musicData.sourceType == SourceType.Normal || resultData.musicData.sourceType == SourceType.Server) {
			// The user level comes from GameManager at call time, not from resultData.
			SendScore1(sender,
					resultData.musicData.No,
					gameCenterID,
					nickName,
					resultData.Score,
					resultData.UnlockStar,
					(int)Singleton<GameManager>.Instance.UserData.level,
					speedPercent,
					isFirstGameCenterLogin,
					flagCode,
					onResult);
		}
		// 커스텀, 검색 모드 일 때.
		else if (resultData.musicData.sourceType == SourceType.Custom || resultData.musicData.sourceType == SourceType.Search) {
			SendScore2(sender,
					resultData.musicData.No,
					gameCenterID,
					nickName,
					resultData.Score,
					resultData.UnlockStar,
					(int)Singleton<GameManager>.Instance.UserData.level,
					speedPercent,
					isFirstGameCenterLogin,
					flagCode,
					onResult);
		}
	}
	/// <summary>
	/// Submits a score for a song addressed by number. The reply gives the country code, current
	/// rank, total ranked players and best rank.
	/// </summary>
	private void SendScore1(GameObject sender, string songUniqueID, string gameCenterID, string nickName, long score, int starCount, int userLevel, int speedPercent, bool isFirstGameCenterLogin, string flagCode, OnResult_SendScore onResult) {

		// Check.
		if (null == songUniqueID || 0 >= songUniqueID.Length || 0 >= score) {
			// An empty song number or a non-positive score is rejected as BadRequest with a null
			// country code.
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, null, 0, 0, 0);
			}
			return;
		}
		// 국가 코드가 없으면 기본값.
		if(null == flagCode || 0 >= flagCode.Length) {
			// A missing country code is sent as "xx", the same placeholder used for replies.
			flagCode = "xx";
		}

		string url = baseURL + "send_score/";
		url += "?" + "sno" + "=" + songUniqueID;
		url += "&" + "score" + "=" + score.ToString();
		url += "&" + "star" + "=" + starCount.ToString();
		url += "&" + "u_id" + "=" + gameCenterID;
		// Only the nickname is URL-escaped. The game center id and country code are inserted as
		// they are.
		url += "&" + "u_nick" + "=" + WWW.EscapeURL(nickName);
		url += "&" + "u_lv" + "=" + userLevel.ToString();
		url += "&" + "spd" + "=" + speedPercent.ToString();
		// The first-login flag is sent as "1" or "0".
		url += "&" + "f_gc" + "=" + (isFirstGameCenterLogin ? "1" : "0");
		url += "&" + "cc" + "=" + flagCode;

		this.GetHttpWebRequest (sender, url, delegate(WebRequestData webRequestData) {
			if (null == webRequestData) {
				if (null != onResult) {
					onResult (false, HttpStatusCode.BadRequest, null, 0, 0, 0);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult (false, webRequestData.httpStatusCode, null, 0, 0, 0);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;

			if (json != null && 0 < json.Length) {
				JsonData response = null;

				long rankNo = 0;
				long allRankCount = 0;
				long myBestRankNo = 0;
				string flagCode_Res = "xx";

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 리턴 코드.
						string RT = (string)response["RT"];
						// A non-OK RT records errorCode and ends at the final callback below with
						// false and OK.
						if (RT.CompareTo("OK") != 0) {
							// Error code.
							errorCode = (int)response["code"];
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {

								// Country code.
								if (responseData.Keys.Contains("cc")) {
									// The country code the server returns replaces the "xx"
									// placeholder.
									flagCode_Res = ServerApiManager.GetStringJsonData(responseData["cc"]);
								}

								// 순위.
								if (responseData.Keys.Contains("my_rk")) {
									JsonData rank = responseData["my_rk"];
									// my_rk must be an object. rk_bt is read as the best rank.
									if (null != rank && rank.IsObject) {
										rankNo = ServerApiManager.GetLongJsonData(rank["rk"]);
										allRankCount = ServerApiManager.GetLongJsonData(rank["rka"]);
										myBestRankNo = ServerApiManager.GetLongJsonData(rank["rk_bt"]);
									}
								}

								if (onResult != null) {
									// RT is OK on this path, so the first argument is true even
									// when every rank is 0.
									onResult(RT.CompareTo("OK") == 0 ? true : false,
										errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
										flagCode_Res,
										rankNo, allRankCount, myBestRankNo);
								}
								return;
							}
						}
					}

				} catch (JsonException e) {
					if (onResult != null) {
						// A parse failure still passes along whatever country code and ranks were
						// read before it.
						onResult(false, HttpStatusCode.BadRequest, flagCode_Res, rankNo, allRankCount, myBestRankNo);
					}
					return;
				}
			}

			if (onResult != null) {
				// An empty body, a non-OK RT or a null DT ends here with a null country code.
				onResult(false, HttpStatusCode.OK, null, 0, 0, 0);
			}
		});
	}
	/// <summary>
	/// skey-based copy of SendScore1 that calls the 2send_score endpoint. It rejects "0" as a key.
	/// </summary>
	private void SendScore2(GameObject sender, string skey, string gameCenterID, string nickName, long score, int starCount, int userLevel, int speedPercent, bool isFirstGameCenterLogin, string flagCode, OnResult_SendScore onResult) {

		// Check.
		if (null == skey || 0 >= skey.Length || "0" == skey || 0 >= score) {
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, null, 0, 0, 0);
			}
			return;
		}
		// 국가 코드가 없으면 기본값.
		if(null == flagCode || 0 >= flagCode.Length) {
			flagCode = "xx";
		}

		// The query fields match SendScore1 except that skey replaces sno.
		string url = baseURL + "2send_score/";
		url += "?" + "skey" + "=" + skey;
		url += "&" + "score" + "=" + score.ToString();
		url += "&" + "star" + "=" + starCount.ToString();
		url += "&" + "u_id" + "=" + gameCenterID;
		url += "&" + "u_nick" + "=" + WWW.EscapeURL(nickName);
		url += "&" + "u_lv" + "=" + userLevel.ToString();
		url += "&" + "spd" + "=" + speedPercent.ToString();
		url += "&" + "f_gc" + "=" + (isFirstGameCenterLogin ? "1" : "0");
		url += "&" + "cc" + "=" + flagCode;

		this.GetHttpWebRequest (sender, url, delegate(WebRequestData webRequestData) {
			if (null == webRequestData) {
				if (null != onResult) {
					onResult (false, HttpStatusCode.BadRequest, null, 0, 0, 0);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult (false, webRequestData.httpStatusCode, null, 0, 0, 0);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;

			if (json != null && 0 < json.Length) {
				JsonData response = null;

				long rankNo = 0;
				long allRankCount = 0;
				long myBestRankNo = 0;
				string flagCode_Res = "xx";

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 리턴 코드.
						string RT = (string)response["RT"];
						if (RT.CompareTo("OK") != 0) {
							// Error code.
							errorCode = (int)response["code"];
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {

								// Country code.
								if (responseData.Keys.Contains("cc")) {
									flagCode_Res = ServerApiManager.GetStringJsonData(responseData["cc"]);
								}

								// 순위.
								if (responseData.Keys.Contains("my_rk")) {
									JsonData rank = responseData["my_rk"];
									if (null != rank && rank.IsObject) {
										rankNo = ServerApiManager.GetLongJsonData(rank["rk"]);
										allRankCount = ServerApiManager.GetLongJsonData(rank["rka"]);
										myBestRankNo = ServerApiManager.GetLongJsonData(rank["rk_bt"]);
									}
								}

								if (onResult != null) {
									onResult(RT.CompareTo("OK") == 0 ? true : false,
										errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
										flagCode_Res,
										rankNo, allRankCount, myBestRankNo);
								}
								return;
							}
						}
					}

				} catch (JsonException e) {
					if (onResult != null) {
						onResult(false, HttpStatusCode.BadRequest, flagCode_Res, rankNo, allRankCount, myBestRankNo);
					}
					return;
				}
			}

			if (onResult != null) {
				onResult(false, HttpStatusCode.OK, null, 0, 0, 0);
			}
		});
	}



	/// <summary>
	/// 백그라운드에서 내 순위를 긁어온다.
	/// </summary>
	/// <param name="sender">Target.</param>
	/// <param name="musicData">Music data.</param>
	/// <param name="gameCenterID">Ranking No.</param>
	/// <param name="onResult">On result.</param>
	public void SendGetMyRanking(GameObject sender, MusicData musicData, string gameCenterID, OnResult_GetMyRanking onResult) {

		// A null song fails immediately. Other source types return without a callback.
		if (musicData == null) {
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, null, 0, 0, null);
			}
			return;
		}
		if (musicData.sourceType == SourceType.Normal || musicData.sourceType == SourceType.Server) {
			SendGetMyRanking1(sender, musicData.No, gameCenterID, onResult);

		// 커스텀, 검색 모드 일 때.
		} else if (musicData.sourceType == SourceType.Custom || musicData.sourceType == SourceType.Search) {
			// Custom and Search songs pass the whole record, because the lookup can fall back to
			// md5 and duration.
			SendGetMyRanking2(sender, musicData, gameCenterID, onResult);
		}
	}
	/// <summary>
	/// Reads the player's stored score and rank for a numbered song. Both ids must be non-empty.
	/// </summary>
	private void SendGetMyRanking1(GameObject sender, string songUniqueID, string gameCenterID, OnResult_GetMyRanking onResult){

		// Check.
		if (null == songUniqueID || 0 >= songUniqueID.Length || null == gameCenterID || 0 >= gameCenterID.Length) {
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, null, 0, 0, null);
			}
			return;
		}

		string url = baseURL + "get_my_rk_info/";
		url += "?" + "sno" + "=" + songUniqueID;
		url += "&" + "u_id" + "=" + gameCenterID;

		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {

			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest, null, 0, 0, null);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode, null, 0, 0, null);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;
			if (json != null && 0 < json.Length) {
				JsonData response = null;

				long rankNo = 0;
				long allRankCount = 0;
				// Created up front, so fields stay at their defaults when my_info is absent or not
				// an object.
				RankScore rankScore = new RankScore();

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 정상 여부.
						string RT = (string)response["RT"];
						if (RT.CompareTo("OK") != 0) {
							// Error.
							errorCode = (int)response["code"];
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {

								// 내 기록 가져오기.
								if (responseData.Keys.Contains("my_info")) {
									JsonData my_info = responseData["my_info"];
									if (null != my_info && my_info.IsObject) {
										rankScore.score = ServerApiManager.GetULongJsonData(my_info["score"]);
										rankScore.starCount = ServerApiManager.GetIntJsonData(my_info["star"]);
										rankScore.level = ServerApiManager.GetIntJsonData(my_info["u_lv"]);
										rankScore.speedPercent = ServerApiManager.GetIntJsonData(my_info["spd"]);
									}
								}
								// 순위.
								if (responseData.Keys.Contains("my_rk")) {
									JsonData my_rk = responseData["my_rk"];
									if (null != my_rk && my_rk.IsObject) {
										rankNo = ServerApiManager.GetLongJsonData(my_rk["rk"]);
										allRankCount = ServerApiManager.GetLongJsonData(my_rk["rka"]);
									}
								}

								if (onResult != null) {
									// Numbered songs have no skey, so that argument is null.
									onResult(RT.CompareTo("OK") == 0 ? true : false,
										errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
										null,
										rankNo, allRankCount, rankScore);
								}
								return;
							}
						}
					}

				} catch (JsonException e) {
					// A parse failure returns whatever score fields and ranks were read before it.
					if (onResult != null) {
						onResult(false, HttpStatusCode.BadRequest, null, rankNo, allRankCount, rankScore);
					}
					return;
				}
			}

			// An empty body, a non-OK RT or a null DT ends here with a null score record.
			if (onResult != null) {
				onResult(false, HttpStatusCode.OK, null, 0, 0, null);
			}
		});
	}
	/// <summary>
	/// Looks up the player's record for a Custom or Search song, by skey when one is known and
	/// otherwise by md5 and duration.
	/// </summary>
	private void SendGetMyRanking2(GameObject sender, MusicData musicData, string gameCenterID, OnResult_GetMyRanking onResult){

		string skey = musicData.No;
		int duration = musicData.duration;
		// md5 is taken only when the song has custom data.
		string md5 = musicData.customMusicData != null ? musicData.customMusicData.md5 : null;

		// Check.
		if (null == gameCenterID || 0 >= gameCenterID.Length) {
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, null, 0, 0, null);
			}
			return;
		}
		// Without a usable skey, an md5 is required. With neither, the call fails as BadRequest.
		if (null == skey || 0 >= skey.Length || "0" == skey) {
			if (null == md5 || 0 >= md5.Length) {
				if (onResult != null) {
					onResult(false, HttpStatusCode.BadRequest, null, 0, 0, null);
				}
				return;
			}
		}

		string url = baseURL + "2get_my_rk_info/";
		// Without an skey, the server is sent skey=0 together with md5 and the duration in
		// seconds, so it can identify the file.
		if (null == skey || 0 >= skey.Length || "0" == skey) {
			// skey 가 없으면 md5, 길이로 조회.
			url += "?" + "skey" + "=" + "0";
			url += "&" + "u_id" + "=" + gameCenterID;
			url += "&" + "md5" + "=" + md5;
			url += "&" + "dur" + "=" + duration.ToString();
		} else {
			url += "?" + "skey" + "=" + skey;
			url += "&" + "u_id" + "=" + gameCenterID;
		}

		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {

			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest, null, 0, 0, null);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode, null, 0, 0, null);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;
			if (json != null && 0 < json.Length) {
				JsonData response = null;

				// skey_R echoes the caller's key, or "0" when there was none, until the server
				// supplies one.
				string skey_R = skey != null ? skey : "0";

				long rankNo = 0;
				long allRankCount = 0;
				RankScore rankScore = new RankScore();

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 정상 여부.
						string RT = (string)response["RT"];
						if (RT.CompareTo("OK") != 0) {
							// Error.
							if (response.Keys.Contains("code")) {
								// This endpoint may omit "code". Its absence is reported as -1.
								errorCode = (int)response["code"];
							} else {
								errorCode = -1;
							}
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {

								// 서버에서 받은 skey 저장.
								if (responseData.Keys.Contains("skey")) {
									// The skey found by the server is written back to the custom
									// data. Later calls on this song can then take the skey branch
									// and the skey-based endpoints.
									skey_R = ServerApiManager.GetStringJsonData(responseData["skey"]);
									if (null != musicData.customMusicData) {
										musicData.customMusicData.skey = skey_R;
									}
								}

								// 내 기록 가져오기.
								if (responseData.Keys.Contains("my_info")) {
									JsonData my_info = responseData["my_info"];
									if (null != my_info && my_info.IsObject) {
										rankScore.score = ServerApiManager.GetULongJsonData(my_info["score"]);
										rankScore.starCount = ServerApiManager.GetIntJsonData(my_info["star"]);
										rankScore.level = ServerApiManager.GetIntJsonData(my_info["u_lv"]);
										rankScore.speedPercent = ServerApiManager.GetIntJsonData(my_info["spd"]);
									}
								}
								// 순위.
								if (responseData.Keys.Contains("my_rk")) {
									JsonData my_rk = responseData["my_rk"];
									if (null != my_rk && my_rk.IsObject) {
										rankNo = ServerApiManager.GetLongJsonData(my_rk["rk"]);
										allRankCount = ServerApiManager.GetLongJsonData(my_rk["rka"]);
									}
								}

								if (onResult != null) {
									// The callback receives the resolved skey alongside the ranks.
									onResult(RT.CompareTo("OK") == 0 ? true : false,
										errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
										skey_R,
										rankNo, allRankCount, rankScore);
								}
								return;
							}
						}
					}

				} catch (JsonException e) {
					if (onResult != null) {
						// A parse failure still returns the skey resolved so far.
						onResult(false, HttpStatusCode.BadRequest, skey_R, rankNo, allRankCount, rankScore);
					}
					return;
				}
			}

			if (onResult != null) {
				onResult(false, HttpStatusCode.OK, null, 0, 0, null);
			}
		});
	}



	/// <summary>
	/// 백그라운드에서 RankList를 긁어온다.
	/// </summary>
	/// <param name="sender">Target.</param>
	/// <param name="musicData">Music data.</param>
	/// <param name="gameCenterID">Ranking No.</param>
	/// <param name="pageCount">Page count.</param>
	/// <param name="onResult">On result.</param>
	public void SendGetRankingList(GameObject sender, MusicData musicData, string gameCenterID, int startNo, int pageCount, OnResult_GetRankingList onResult) {

		// Both a song and a game center id are required before dispatching by source type.
		if (musicData == null || null == gameCenterID || 0 >= gameCenterID.Length) {
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, 0, 0, null, null);
			}
			return;
		}
		if (musicData.sourceType == SourceType.Normal || musicData.sourceType == SourceType.Server) {
			SendGetRankingList1(sender, musicData.No, gameCenterID, startNo, pageCount, onResult);

		// 커스텀, 검색 모드 일 때.
		} else if (musicData.sourceType == SourceType.Custom || musicData.sourceType == SourceType.Search) {
			SendGetRankingList2(sender, musicData.No, gameCenterID, startNo, pageCount, onResult);
		}
	}
	/// <summary>
	/// Fetches one page of a numbered song's leaderboard, plus the player's own record and rank.
	/// </summary>
	private void SendGetRankingList1(GameObject sender, string songUniqueID, string gameCenterID, int startNo, int pageCount, OnResult_GetRankingList onResult){

		// Check.
		if (null == songUniqueID || 0 >= songUniqueID.Length || gameCenterID == null || 0 >= gameCenterID.Length) {
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, 0, 0, null, null);
			}
			return;
		}

		string url = baseURL + "get_rk_list/";
		url += "?" + "sno" + "=" + songUniqueID;
		url += "&" + "u_id" + "=" + gameCenterID;
		// st is the start position and cnt the page size, both passed through unchanged.
		url += "&" + "st" + "=" + startNo.ToString();
		url += "&" + "cnt" + "=" + pageCount.ToString();

		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {

			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest, 0, 0, null, null);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode, 0, 0, null, null);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;
			if (json != null && 0 < json.Length) {
				JsonData response = null;

				long rankNo = 0;
				long allRankCount = 0;
				RankScore rankScore = new RankScore();
				List<RankScore> listRankScore = new List<RankScore>();

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 정상 여부.
						string RT = (string)response["RT"];
						if (RT.CompareTo("OK") != 0) {
							// Error.
							errorCode = (int)response["code"];
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {

								// 내 기록 가져오기.
								if (responseData.Keys.Contains("my_info")) {
									JsonData my_info = responseData["my_info"];
									if (null != my_info && my_info.IsObject) {
										rankScore.score = ServerApiManager.GetULongJsonData(my_info["score"]);
										rankScore.starCount = ServerApiManager.GetIntJsonData(my_info["star"]);
										rankScore.level = ServerApiManager.GetIntJsonData(my_info["u_lv"]);
										rankScore.speedPercent = ServerApiManager.GetIntJsonData(my_info["spd"]);
									}
								}
								// 순위.
								if (responseData.Keys.Contains("my_rk")) {
									JsonData my_rk = responseData["my_rk"];
									if (null != my_rk && my_rk.IsObject) {
										rankNo = ServerApiManager.GetLongJsonData(my_rk["rk"]);
										allRankCount = ServerApiManager.GetLongJsonData(my_rk["rka"]);
									}
								}
								// 리스트.
								JsonData responseDataList = responseData ["list"];
								// A missing list leaves the page empty but still reports success.
								if (null != responseDataList) {
									for (int idx = 0; idx < responseDataList.Count; ++idx) {
										JsonData responseDataListElement = responseDataList [idx];
										RankScore listElement = new RankScore ();
										listElement.gameCenterID = ServerApiManager.GetStringJsonData(responseDataListElement ["u_id"]);
										// Nicknames are unescaped, which reverses the EscapeURL
										// applied when SendScore1 and SendScore2 submitted them.
										listElement.nickName = WWW.UnEscapeURL(ServerApiManager.GetStringJsonData(responseDataListElement ["u_nick"]));
										// Entries without a country code show "xx".
										listElement.flagCode = ServerApiManager.GetStringJsonData(responseDataListElement ["cc"], "xx");

										listElement.score = ServerApiManager.GetULongJsonData(responseDataListElement["score"]);
										listElement.starCount = ServerApiManager.GetIntJsonData(responseDataListElement["star"]);
										listElement.level = ServerApiManager.GetIntJsonData(responseDataListElement["u_lv"]);
										listElement.speedPercent = ServerApiManager.GetIntJsonData(responseDataListElement["spd"]);

										// The player's own row shows the local game center
										// nickname instead of the stored one.
										if(listElement.gameCenterID == Singleton<GameManager>.Instance.GameCenterID) {
											listElement.nickName = Singleton<GameManager>.Instance.GameCenterNickName;
										}

										listRankScore.Add (listElement);
									}
								}

								// listRankScore is non-null on this path even when it is empty.
								if (onResult != null) {
									onResult(RT.CompareTo("OK") == 0 ? true : false,
										errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
										rankNo, allRankCount, rankScore, listRankScore);
								}
								return;
							}
						}
					}

				} catch (JsonException e) {
					if (onResult != null) {
						// A parse failure returns the rows collected before it.
						onResult(false, HttpStatusCode.BadRequest, rankNo, allRankCount, rankScore, listRankScore);
					}
					return;
				}
			}

			if (onResult != null) {
				// The error and empty-body path gives null for both the record and the list.
				onResult(false, HttpStatusCode.OK, 0, 0, null, null);
			}
		});
	}
	/// <summary>
	/// skey-based copy of SendGetRankingList1. It rejects an empty or "0" skey and a missing game
	/// center id.
	/// </summary>
	private void SendGetRankingList2(GameObject sender, string skey, string gameCenterID, int startNo, int pageCount, OnResult_GetRankingList onResult){

		// Check.
		if (null == skey || 0 >= skey.Length || "0" == skey || (null == gameCenterID || 0 >= gameCenterID.Length)) {
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest, 0, 0, null, null);
			}
			return;
		}

		// Uses the 2get_rk_list endpoint with the same paging fields.
		string url = baseURL + "2get_rk_list/";
		url += "?" + "skey" + "=" + skey;
		url += "&" + "u_id" + "=" + gameCenterID;
		url += "&" + "st" + "=" + startNo.ToString();
		url += "&" + "cnt" + "=" + pageCount.ToString();

		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {

			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest, 0, 0, null, null);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode, 0, 0, null, null);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;
			if (json != null && 0 < json.Length) {
				JsonData response = null;

				long rankNo = 0;
				long allRankCount = 0;
				RankScore rankScore = new RankScore();
				List<RankScore> listRankScore = new List<RankScore>();

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 정상 여부.
						string RT = (string)response["RT"];
						if (RT.CompareTo("OK") != 0) {
							// Error.
							errorCode = (int)response["code"];
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {

								// 내 기록 가져오기.
								if (responseData.Keys.Contains("my_info")) {
									JsonData my_info = responseData["my_info"];
									if (null != my_info && my_info.IsObject) {
										rankScore.score = ServerApiManager.GetULongJsonData(my_info["score"]);
										rankScore.starCount = ServerApiManager.GetIntJsonData(my_info["star"]);
										rankScore.level = ServerApiManager.GetIntJsonData(my_info["u_lv"]);
										rankScore.speedPercent = ServerApiManager.GetIntJsonData(my_info["spd"]);
									}
								}
								// 순위.
								if (responseData.Keys.Contains("my_rk")) {
									JsonData my_rk = responseData["my_rk"];
									if (null != my_rk && my_rk.IsObject) {
										rankNo = ServerApiManager.GetLongJsonData(my_rk["rk"]);
										allRankCount = ServerApiManager.GetLongJsonData(my_rk["rka"]);
									}
								}
								// 리스트.
								JsonData responseDataList = responseData ["list"];
								if (null != responseDataList) {
									for (int idx = 0; idx < responseDataList.Count; ++idx) {
										JsonData responseDataListElement = responseDataList [idx];
										RankScore listElement = new RankScore ();
										listElement.gameCenterID = ServerApiManager.GetStringJsonData(responseDataListElement ["u_id"]);
										// Same unescaping and self-name replacement as the
										// numbered variant.
										listElement.nickName = WWW.UnEscapeURL(ServerApiManager.GetStringJsonData(responseDataListElement ["u_nick"]));
										listElement.flagCode = ServerApiManager.GetStringJsonData(responseDataListElement ["cc"], "xx");

										listElement.score = ServerApiManager.GetULongJsonData(responseDataListElement["score"]);
										listElement.starCount = ServerApiManager.GetIntJsonData(responseDataListElement["star"]);
										listElement.level = ServerApiManager.GetIntJsonData(responseDataListElement["u_lv"]);
										listElement.speedPercent = ServerApiManager.GetIntJsonData(responseDataListElement["spd"]);

										if(listElement.gameCenterID == Singleton<GameManager>.Instance.GameCenterID) {
											listElement.nickName = Singleton<GameManager>.Instance.GameCenterNickName;
										}

										listRankScore.Add (listElement);
									}
								}

								if (onResult != null) {
									onResult(RT.CompareTo("OK") == 0 ? true : false,
										errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
										rankNo, allRankCount, rankScore, listRankScore);
								}
								return;
							}
						}
					}

				} catch (JsonException e) {
					if (onResult != null) {
						onResult(false, HttpStatusCode.BadRequest, rankNo, allRankCount, rankScore, listRankScore);
					}
					return;
				}
			}

			if (onResult != null) {
				onResult(false, HttpStatusCode.OK, 0, 0, null, null);
			}
		});
	}



	/// <summary>
	/// 업데이트 주소 치환.
	/// </summary>
	/// <returns>The down load site URL.</returns>
	/// <param name="input">Input.</param>
	public static string ReplaceDownloadSiteURL(string input) {
		// Rewrites a download host to the site's public address, or returns null for hosts whose
		// direct links are refused. Only the first matching rule applies, in order.
		if (null == input) {
			return null;
		}

		// Surrounding whitespace is removed before matching, and trimmed text is what gets
		// returned.
		input = input.Trim();

		Regex regex1 = new Regex(@"(https://|http://)?static.musescore.com", RegexOptions.IgnoreCase);
		if (regex1.IsMatch(input)) {
			input = regex1.Replace(input, "https://musescore.com");
		} else {
			Regex regex2 = new Regex(@"(https://|http://)?([\w-])+.mediafireuserdownload.com", RegexOptions.IgnoreCase);
			if (regex2.IsMatch(input)) {
				input = regex2.Replace(input, "https://www.mediafire.com");
			} else {
				// 직접 다운로드 주소는 사용하지 않음.
				Regex regex3 = new Regex(@"(https://|http://)?([\w-])+.googleusercontent.com", RegexOptions.IgnoreCase);
				if (regex3.IsMatch(input)) {
					// A null result makes SendDownloadMidi reject the request.
					return null;
				} else {
					Regex regex4 = new Regex(@"(https://|http://)?([\w-])+.livefilestore.com", RegexOptions.IgnoreCase);
					if (regex4.IsMatch(input)) {
						return null;
					}
				}
			}
		}

		// Hosts that match no rule pass through unchanged apart from trimming.
		return input;
	}



	/// <summary>
	/// 노래 다운로드.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="siteDomain">Site domain.</param>
	/// <param name="downloadURL">Download UR.</param>
	/// <param name="filename">Filename.</param>
	/// <param name="md5Hash">Md5 hash.</param>
	/// <param name="duration">초 단위 정수형 여야함.</param>
	/// <param name="flagCode">Nation I.</param>
	/// <param name="onResult">On result.</param>
	public void SendDownloadMidi(GameObject sender, string siteDomain, string downloadURL, string filename, string md5Hash, float duration, string flagCode, double singleNoteSecond, OnResult_DownloadMidi onResult) {

		// The site domain is normalised first. A refused host becomes null and fails the check
		// below.
		siteDomain = ReplaceDownloadSiteURL(siteDomain);

		// Only a duration of exactly zero is rejected here, so 0.3 passes and is sent as 1. An
		// empty URL or filename is still accepted.
		if (null == siteDomain || null == downloadURL || null == filename || null == md5Hash || 0 >= md5Hash.Length || 0 == duration) {
			if (null != onResult) {
				onResult(false, HttpStatusCode.BadRequest, null, null);
			}
			return;
		}

		// Rounded up to whole seconds, for example 95.2 becomes 96.
		int durationRes = (int)Mathf.Ceil(duration);

		string url = baseURL + "dn_midi/";
		// Domain, URL and filename are escaped. The md5, country code and nsec are not.
		url += "?" + "SNAME" + "=" + WWW.EscapeURL(siteDomain);
		url += "&" + "URL" + "=" + WWW.EscapeURL(downloadURL);
		url += "&" + "FNAME" + "=" + WWW.EscapeURL(filename);
		url += "&" + "MD5" + "=" + md5Hash;
		url += "&" + "DUR" + "=" + durationRes.ToString();
		url += "&" + "CC" + "=" + flagCode;
		// The double is formatted with the current culture, so the decimal separator depends on
		// the device locale.
		url += "&" + "nsec" + "=" + singleNoteSecond.ToString();

		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {

			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest, null, null);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode, null, null);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;
			if (json != null && 0 < json.Length) {
				JsonData response = null;

				string RT = string.Empty;
				string skey_Res = string.Empty;
				string flagCode_Res = "xx";

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 리턴 코드.
						RT = (string)response["RT"];
						if (RT.CompareTo("OK") != 0) {
							// Error code.
							errorCode = (int)response["code"];
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {

								// Both skey and cc are optional in DT. A missing skey is reported
								// as an empty string.
								if (responseData.Keys.Contains("skey")) {
									skey_Res = ServerApiManager.GetStringJsonData(responseData["skey"]);
								}

								if (responseData.Keys.Contains("cc")) {
									flagCode_Res = ServerApiManager.GetStringJsonData(responseData["cc"]);
								}

								if (onResult != null) {
									onResult(RT.CompareTo("OK") == 0 ? true : false,
										errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
										skey_Res, flagCode_Res);
								}
								return;
							}
						}
					}

				} catch (JsonException e) {
					// A parse failure passes along any skey and country code read so far.
					if (onResult != null) {
						onResult(false, HttpStatusCode.BadRequest, skey_Res, flagCode_Res);
					}
					return;
				}
			}

			if (onResult != null) {
				// An empty body, a non-OK RT or a null DT ends here with null skey and country
				// code.
				onResult(false, HttpStatusCode.OK, null, null);
			}
		});
	}



	/// <summary>
	/// 커스텀 곡 리스트 보기.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="startNo">Start no.</param>
	/// <param name="pageCount">Page count.</param>
	/// <param name="flagCode">Nation I.</param>
	/// <param name="onResult">On result.</param>
	public void SendCustomMidiList(GameObject sender, int startNo, int pageCount, string flagCode, OnResult_CustomMidiList onResult) {

		// Paging values and the country code are not checked before the request.
		string url = baseURL + "custom_midi_list/";
		url += "?" + "st" + "=" + startNo.ToString();
		url += "&" + "cnt" + "=" + pageCount.ToString();
		url += "&" + "CC" + "=" + flagCode;

		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {

			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest, null);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode, null);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;
			if (json != null && 0 < json.Length) {
				JsonData response = null;

				List<CustomMusicData> listCustomMusicData = new List<CustomMusicData>();

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 정상 여부.
						string RT = (string)response["RT"];
						if (RT.CompareTo("OK") != 0) {
							// Error.
							errorCode = (int)response["code"];
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {
								// DT is an array with one object per shared custom song.
								for (int idx = 0; idx < responseData.Count; ++idx) {
									JsonData responseDataListElement = responseData [idx];

									CustomMusicData customMusicData = new CustomMusicData();
									// Every field goes through the Get helpers, so missing scalars
									// become empty strings or zero.
									customMusicData.skey = ServerApiManager.GetStringJsonData(responseDataListElement["skey"]);
									customMusicData.md5 = ServerApiManager.GetStringJsonData(responseDataListElement["md5"]);
									customMusicData.dur = ServerApiManager.GetIntJsonData(responseDataListElement["dur"]);
									// nsec is narrowed from double to float.
									customMusicData.nsec = (float)ServerApiManager.GetDoubleJsonData(responseDataListElement["nsec"]);
									customMusicData.like_cnt = ServerApiManager.GetIntJsonData(responseDataListElement["like_cnt"]);
									customMusicData.unlike_cnt = ServerApiManager.GetIntJsonData(responseDataListElement["unlike_cnt"]);
									customMusicData.dikey = ServerApiManager.GetStringJsonData(responseDataListElement["dikey"]);
									customMusicData.sname = ServerApiManager.GetStringJsonData(responseDataListElement["sname"]);
									customMusicData.url = ServerApiManager.GetStringJsonData(responseDataListElement["url"]);
									customMusicData.fname = ServerApiManager.GetStringJsonData(responseDataListElement["fname"]);
									listCustomMusicData.Add(customMusicData);
								}

								if (onResult != null) {
									onResult(RT.CompareTo("OK") == 0 ? true : false,
											errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
											listCustomMusicData);
								}
								return;
							}
						}
					}

				} catch (JsonException e) {
					if (onResult != null) {
						// A parse failure returns the entries built before it.
						onResult(false, HttpStatusCode.BadRequest, listCustomMusicData);
					}
					return;
				}
			}

			if (onResult != null) {
				onResult(false, HttpStatusCode.OK, null);
			}
		});
	}



	/// <summary>
	/// 좋아요, 싫어요.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="skey">Skey.</param>
	/// <param name="likeCount">Like count.</param>
	/// <param name="unlikeCount">Unlike count.</param>
	/// <param name="flagCode">Nation I.</param>
	/// <param name="onResult">On result.</param>
	public void SendCustomMidiVote(GameObject sender, string skey, int likeCount, int unlikeCount, string flagCode, OnResult_CustomMidiVote onResult) {

		// Check.
		if (null == skey || (0 == likeCount && 0 == unlikeCount)) {
			// A null skey, or a vote where both counts are zero, is rejected. An empty skey string
			// is still sent.
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest);
			}
			return;
		}

		string url = baseURL + "custom_midi_vote/";
		url += "?" + "SKEY" + "=" + skey;
		url += "&" + "LIKE" + "=" + likeCount;
		url += "&" + "UNLIKE" + "=" + unlikeCount;
		url += "&" + "CC" + "=" + flagCode;

		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {

			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode);
				}
				return;
			}

			// The body is not read. Any request that did not throw counts as success.
			if (null != onResult) {
				onResult(true, HttpStatusCode.OK);
			}
		});
	}


	/// <summary>
	/// 다운로드 링크가 유효하지 않음을 서버에 알린다.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="diKey">DI Key.</param>
	/// <param name="onResult">On result.</param>
	public void SendLinkInvalidate(GameObject sender, string diKey, OnResult_LinkInvalidate onResult = null) {

		// Check.
		if (null == diKey || 0 >= diKey.Length) {
			// A null or empty key is rejected before any request.
			if (onResult != null) {
				onResult(false, HttpStatusCode.BadRequest);
			}
			return;
		}

		string url = baseURL + "link_invalidate/";
		url += "?" + "DIKEY" + "=" + diKey;

		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {

			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode);
				}
				return;
			}

			// As with votes, any response without an exception counts as success.
			if (null != onResult) {
				onResult(true, HttpStatusCode.OK);
			}
		});
	}







	/// <summary>
	/// Fetches the list of download sites with their download counts, keeping it in
	/// listSearchSiteData for the rest of this instance's life.
	/// </summary>
	public void SendDownUrlList(GameObject sender, string flagCode, OnResult_DownUrlList onResult) {

		// Once cached, the list is returned synchronously, and flagCode on later calls has no
		// effect.
		if (null != listSearchSiteData) {
			if (null != onResult) {
				onResult(true, HttpStatusCode.OK, listSearchSiteData);
			}

			return;
		}

		string url = baseURL + "dn_url_list/";
		url += "?" + "CC" + "=" + flagCode;

		this.GetHttpWebRequest(sender, url, delegate(WebRequestData webRequestData) {

			if (null == webRequestData) {
				if (null != onResult) {
					onResult(false, HttpStatusCode.BadRequest, null);
				}
				return;
			}

			if (null != webRequestData.webException) {
				if (null != onResult) {
					onResult(false, webRequestData.httpStatusCode, null);
				}
				return;
			}

			string json = webRequestData.responseString;
			int errorCode = 0;

			if (json != null && 0 < json.Length) {
				JsonData response = null;

				try {

					response = JsonMapper.ToObject(json);
					if (null != response) {

						// 리턴 코드.
						string RT = (string)response["RT"];
						if (RT.CompareTo("OK") != 0) {
							// Error code.
							errorCode = (int)response["code"];
						} else {

							JsonData responseData = response["DT"];
							if (null != responseData) {

								// The cache field is replaced before any element is added. Sites
								// are appended in server order.
								listSearchSiteData = new List<SearchSiteData>();


								for (int i = 0; i < responseData.Count; i++) {
									var j = responseData[i];
									// Each site is built as a Domain entry from sname and its
									// dn_cnt count.
									SearchSiteData searchSiteData = new SearchSiteData(TypeSearchSite.Domain
										, GetStringJsonData(j["sname"])
										, GetIntJsonData(j["dn_cnt"]));
									listSearchSiteData.Add(searchSiteData);
								}


								if (onResult != null) {
									onResult(RT.CompareTo("OK") == 0 ? true : false,
										errorCode == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
										listSearchSiteData);
								}
								return;
							}
						}

					}

				} catch (JsonException e) {
					if (onResult != null) {
						// On a parse failure the callback gets whatever the cache field holds at
						// that moment.
						onResult(false, HttpStatusCode.BadRequest, listSearchSiteData);
					}
					return;
				}
			}

			if (onResult != null) {
				onResult(false, HttpStatusCode.OK, null);
			}
		});
	}







	#region Connection Asynchronous HTTP Web Request API.

	/// <summary>
	/// Gets the http web request.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="url">URL.</param>
	/// <param name="onCallbackWebRequest">On callback web request.</param>
	private void GetHttpWebRequest(GameObject sender, string url, OnCallbackWebRequest onCallbackWebRequest) {

		// Shared GET helper for every Send method. The record it fills is what each callback
		// inspects.
		WebRequestData webRequestData = new WebRequestData();
		webRequestData.url = url;
		webRequestData.onCallbackWebRequest = onCallbackWebRequest;

		// Network check.
		if (!NetworkReachability.IsNetworkAvailable()) {
			// When offline, the callback runs synchronously on the caller's thread before this
			// method returns, and nothing is added to the dictionary.
			webRequestData.webException = new WebException("Network unavailable");

			if (null != webRequestData.onCallbackWebRequest) {
				webRequestData.onCallbackWebRequest(webRequestData);
			}
			return;
		}


		// Observable.Start runs the body on a background scheduler, so only webRequestData is
		// written from here, never Unity objects.
		IObservable<Unit> observable = Observable.Start(() => {

			int retryCount = 0;

			HttpWebRequest request = null;
			HttpWebResponse response = null;
			// Each pass is one attempt. The loop leaves through the break after a success or after
			// the final failure.
			while(true) {
				try {
					// Retry connection.
					if (null != response) {
						response.Close();
						response = null;
					}
					if (null != request) {
						request.Abort();
						request = null;
					}

					// Create Request.
					request = (HttpWebRequest)HttpWebRequest.Create(url);
					request.Method = "GET";
					request.Accept = "*/*";
					request.UserAgent = "veldaza/1.0";
					// 20-second timeout for each attempt.
					request.Timeout = 20000;
					request.KeepAlive = true;
					// Credentials check.
					request.Credentials = CredentialCache.DefaultCredentials;
					
					// Setup Content type.
					request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";

					// Send to request.
					response = (HttpWebResponse)request.GetResponse();
					var responseStream = response.GetResponseStream();

					StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding("UTF-8"));
					webRequestData.responseString = reader.ReadToEnd();
					reader.Close();

					response.Close();

					// A successful read leaves webException null and stops retrying.
					break;

				} catch (WebException e) {
					// Up to three retries 200 ms apart, so four attempts in all. A host that never
					// answers can hold the worker for about 80.6 seconds.
					if (3 > retryCount) {
						retryCount++;

						// Retry delay.
						Thread.Sleep(200);

						// Retry.
						continue;
					}

					// After the last retry the exception is kept and the status is fixed to
					// BadRequest, whatever the server actually returned.
					webRequestData.webException = e;

					// 400 Bad Request
					webRequestData.httpStatusCode = HttpStatusCode.BadRequest;
				}
				break;
			}

		});

		// Keyed by URL. A later request for the same URL replaces this entry while both are in
		// flight.
		dictionaryHttpWebRequest[url] = webRequestData;

		// WhenAll completes once the worker finishes, and the callback is moved to the main
		// thread. AddTo ties the subscription to sender, so destroying that GameObject first
		// disposes it and the callback never runs.
		Observable.WhenAll(observable)
			.ObserveOnMainThread()
			.Subscribe(_ => {

				// Callback.
				if (null != webRequestData.onCallbackWebRequest) {
					webRequestData.onCallbackWebRequest(webRequestData);
				}

				// Remove, unless a later request of the same URL holds the entry.
				if (dictionaryHttpWebRequest.ContainsKey(url) && webRequestData == dictionaryHttpWebRequest[url]) {
					// The entry is removed only if it still belongs to this request, so a newer
					// request for the same URL keeps its own entry.
					dictionaryHttpWebRequest.Remove(url);
				}
			})
			// set gameObject for auto dispose on scene change
			.AddTo(sender);
	}
	/// <summary>
	/// WebClient version of the same flow, with a single attempt and the same main-thread delivery.
	/// Any exception only sets httpStatusCode to BadRequest and leaves webException null and
	/// responseString unset.
	/// </summary>
	private void GetHttpWebRequest_UsingWebClient(GameObject sender, string url, OnCallbackWebRequest onCallbackWebRequest) {

		WebClient webClient = new WebClient();
		webClient.Encoding = Encoding.UTF8;
		// A JSON content-type header is set on the client before the download.
		webClient.Headers.Add("Content-Type", "text/json");

		WebRequestData webRequestData = new WebRequestData();
		webRequestData.url = url;
		webRequestData.onCallbackWebRequest = onCallbackWebRequest;


		// Network check.
		if (!NetworkReachability.IsNetworkAvailable()) {
			webRequestData.webException = new WebException("Network unavailable");

			if (null != webRequestData.onCallbackWebRequest) {
				webRequestData.onCallbackWebRequest(webRequestData);
			}
			return;
		}


		IObservable<Unit> observable = Observable.Start(() => {

			try {
				webRequestData.responseString = webClient.DownloadString(url);

			} catch (Exception e) {
				// 400 Bad Request
				webRequestData.httpStatusCode = HttpStatusCode.BadRequest;
			}

		});

		// Same per-URL bookkeeping and same-instance removal rule as GetHttpWebRequest.
		dictionaryHttpWebRequest[url] = webRequestData;

		Observable.WhenAll(observable)
			.ObserveOnMainThread()
			.Subscribe(_ => {

				// Callback.
				if (null != webRequestData.onCallbackWebRequest) {
					webRequestData.onCallbackWebRequest(webRequestData);
				}

				// Remove, unless a later request of the same URL holds the entry.
				if (dictionaryHttpWebRequest.ContainsKey(url) && webRequestData == dictionaryHttpWebRequest[url]) {
					dictionaryHttpWebRequest.Remove(url);
				}
			})
			// set gameObject for auto dispose on scene change
			.AddTo(sender);
	}

	#endregion Connection Asynchronous HTTP Web Request API.
}
