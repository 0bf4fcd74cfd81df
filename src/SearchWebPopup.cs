using UnityEngine;
using System;

#if RENEWAL_10_1
using DG.Tweening;
#endif

public class SearchWebPopup : TunesPianoBasePopup
{
	public WebViewObject	webViewObject;

	public UIButton			buttonPrev;
	public UIButton			buttonNext;
	public UIButton			buttonRefresh;

	public UIInput			inputWebURL;

	public UISlider			sliderWebProgress;

	private SearchSiteData	searchSiteData		= null;
	private string			downloadFileName	= null;

	public delegate void OnMidiDownloadCompleted(string url, string title, byte[] bytes);
	public OnMidiDownloadCompleted onMidiDownloadCompleted = null;

	private GameObject objectPanelUI_Under	= null;
	private GameObject objectPanelUI	= null;

	public void Awake()
	{
		objectPanelUI_Under = GameObject.Find("PanelUI_Under");
		objectPanelUI = GameObject.Find("PanelUI");
	}

	public override void Start()
	{
		base.Start();

		downloadFileName = Util.GetDocumentsPath() + "download.mid";

		Resources.UnloadUnusedAssets();

		InitWebView();
	}

	private void OnEnable()
	{
		PanelUIVisibility(false);
	}

	private void OnDisable()
	{
		PanelUIVisibility(true);
	}

	public void SetVisibility(bool visibility)
	{
		webViewObject.SetVisibility(visibility);
		gameObject.SetActive(visibility);
	}

	public void OnClose()
	{
		webViewObject.SetVisibility(false);
		ClosePopup();
	}

	public void OnClickPrev()
	{
		webViewObject.GoBack();
	}

	public void OnClickNext()
	{
		webViewObject.GoForward();
	}

	public void OnClickRefresh()
	{
		if (null == searchSiteData)
		{
			return;
		}

		webViewObject.Reload();
	}

	public void OnSumitInputUrl(UIInput input)
	{
		string finalUrl = input.value;

		finalUrl = finalUrl.Trim();
		finalUrl = finalUrl.Replace(" ", "%20");

		if (false == finalUrl.StartsWith("http://") && false == finalUrl.StartsWith("https://"))
		{
			int indexSlash = finalUrl.IndexOf("://");
			if (0 <= indexSlash)
			{
				finalUrl = finalUrl.Substring(indexSlash + 3);
			}

			int indexColon = finalUrl.LastIndexOf(":");
			if (0 <= indexColon)
			{
				finalUrl = finalUrl.Substring(indexColon + 1);
			}

			try
			{
				Uri uri = new Uri(finalUrl);
				finalUrl = uri.Host + uri.PathAndQuery;
			}
			catch (UriFormatException)
			{
				
			}

			int indexDomain = finalUrl.IndexOf(".");

			if (0 <= indexDomain)
			{
				finalUrl = "http://" + finalUrl;
			}
			else
			{
				finalUrl = "https://www.google.co.kr/search?q=" + finalUrl;
			}
		}

		Uri uriConvert = null;
		try
		{
			uriConvert = new Uri(finalUrl);
		}
		catch (UriFormatException)
		{
			return;
		}

		if (null == uriConvert)
		{
			return;
		}

		webViewObject.LoadURL(uriConvert.AbsoluteUri, downloadFileName);
	}

	public void SetSearchSiteData(SearchSiteData searchSiteData)
	{
		if (null == searchSiteData)
		{
			return;
		}

		this.searchSiteData = searchSiteData;
	}

	private void UpdateNavigateButton()
	{
		if (null == webViewObject)
		{
			return;
		}

		buttonPrev.isEnabled = webViewObject.CanGoBack() ? true : false;
		buttonNext.isEnabled = webViewObject.CanGoForward() ? true : false;
	}

	private void UpdateNavigateProgress(int progress)
	{
		if (0 >= progress || 100 <= progress)
		{
			sliderWebProgress.value = 0.0f;
			sliderWebProgress.gameObject.SetActive(false);
		}
		else
		{
			sliderWebProgress.value = (float)progress / 100.0f;
			sliderWebProgress.gameObject.SetActive(true);
		}
	}

	private void InitWebView()
	{
		webViewObject.Init(
			delegate(string msg)
			{

			},
			false,
			"Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53",
			delegate(string msg)
			{

			},
			delegate (string url)
			{
				if (url == "about:blank")
				{
					url = string.Empty;
				}

				inputWebURL.value = url;

				webViewObject.EvaluateJS("$('a').attr('target', '_top');");

				UpdateNavigateButton();
			},
			delegate(string url)
			{

			},
			delegate (string url, string path, string title)
			{
				System.IO.FileStream stream = System.IO.File.Open(path, System.IO.FileMode.Open);

				if (0 < stream.Length)
				{
					byte[] downloadData = new byte[stream.Length];
					stream.Read(downloadData, 0, (int)stream.Length);
					stream.Close();

					ProcDownloadMidiData(url, title, downloadData);
				}
				else
				{
					stream.Close();
				}

				UpdateNavigateButton();
			},
			delegate (int progress)
			{
				UpdateNavigateProgress(progress);
			},
			true
		);

		UIRoot root = GameObject.FindObjectOfType<UIRoot>();
		float widthWeb = Screen.width;
		float fRatio = root.manualWidth / widthWeb;

		webViewObject.SetMargins(0, (int)(100.0f / fRatio), 0, 0);
		webViewObject.SetVisibility(true);

		if (null != searchSiteData)
		{
			string url = searchSiteData.domain;
			url = url.Replace(" ", "%20");
			webViewObject.LoadURL(url, downloadFileName);
			inputWebURL.value = searchSiteData.domain;
		}

		UpdateNavigateButton();
	}

	private void ProcDownloadMidiData(string url, string title, byte[] bytes)
	{
		if (false == UtilPrivate.VerifyMidiFileType(bytes))
		{
			return;
		}

		if (null != onMidiDownloadCompleted)
		{
			onMidiDownloadCompleted(url, title, bytes);
		}
	}

	private void PanelUIVisibility(bool visible)
	{
		if (null != objectPanelUI_Under)
		{
			objectPanelUI_Under.SetActive(visible);
		}

		if (null != objectPanelUI)
		{
			objectPanelUI.SetActive(visible);
		}
	}
}
