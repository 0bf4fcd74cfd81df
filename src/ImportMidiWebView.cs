/*
 * Shows an embedded web view under a top margin scaled to the NGUI root, loads the configured URL
 * with a default save path in the documents folder, and on each finished download reads the whole
 * file into memory and checks its leading bytes against a fixed header before passing it on.
 */
using UnityEngine;
using System;
using System.IO;

public class ImportMidiWebView : MonoBehaviour {
	public WebViewObject webViewObject;

	public string Url = "http://www.google.com";

	// Use this for initialization
	void Start () {
		webViewObject.Init((msg) => {
		}, false, "Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53", (msg) => {
		}, (msg) => {
		}, (url) => {	// finished
		}, (url, path, title) => {
			// Download Result
			FileStream fs = File.Open (path, FileMode.Open);
			// A zero-length download is not processed; the stream is closed on both branches.
			if (0 < fs.Length) {
				byte[] bytes = new byte[fs.Length];
				fs.Read(bytes, 0, (int)fs.Length);
				fs.Close();

				ProcDownloadMidiData (url, bytes);
			}
			else {
				fs.Close();
			}

		}, null, true);

		UIRoot root = GameObject.FindObjectOfType<UIRoot>();
		// Converts the 100-unit top margin from NGUI virtual height to screen pixels, e.g.
		// Screen.height 1920 / manualHeight 1280 = 1.5 gives a 150-pixel margin.
		float rate = (float)Screen.height * 1.0f / (float)(root.manualHeight);

		webViewObject.SetMargins (0, (int)(100 * rate), 0, 0);
		webViewObject.SetVisibility (true);

		Url = Url.Replace (" ", "%20");

		string defaultPath = Util.GetDocumentsPath () + "download.mid";

		webViewObject.LoadURL (Url, defaultPath);
	}

	#region 테스트 코드
	static readonly byte[] FileHeaderID = new byte[]{ 0x4D, 0x54, 0x68, 0x64, 0x00, 0x00, 0x00, 0x06 };

	 bool VerifyMidiFileType(byte[] bytes) {
		// Input shorter than the header fails at once, so the loop below never indexes past the
		// array; otherwise every header byte must match in order.
		if (bytes.Length < FileHeaderID.Length) {
			return false;
		}
		for (int i = 0; i < FileHeaderID.Length; i++) {
			if (bytes [i] != FileHeaderID [i]) {
				return false;
			}
		}
		return true;
	}
	void ProcDownloadMidiData(string url, byte[] bytes) {

		if (!VerifyMidiFileType (bytes)) {
			return;
		}
	}
	#endregion
}
