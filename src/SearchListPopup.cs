using UnityEngine;
using System;
using System.Collections.Generic;
using SA.Common.Pattern;

#if RENEWAL_10_1
using DG.Tweening;
#endif

public class SearchListPopup : TunesPianoBasePopup, TableView.IDataDelegate
{
	public UIWidget widgetBox;
	public UIScrollView scrollView;
	public TableView tableView;
	public Indicator indicator;

	private List<SearchSiteData> listSearchSiteData = new List<SearchSiteData>();

	private SearchWebPopup searchWebPopup = null;

	private SearchSiteData selectedSearchSiteData = null;

	public override void Start()
	{
		base.Start();

		GameObject objPanelPopup = GameObject.Find("PanelPopup");

		if(null != objPanelPopup)
		{
			UIPanel panel = objPanelPopup.GetComponent<UIPanel>();
			if(null != panel)
			{
				widgetBox.height = (int)(panel.height - 100.0f);
			}
		}

		listSearchSiteData.AddRange(Singleton<GameManager>.Instance.UserData.listSearchSiteData);
		listSearchSiteData.RemoveAll(delegate(SearchSiteData data)
		{
			return data == null;
		});

		foreach(SearchSiteData data in listSearchSiteData)
		{
			data.isSeverRecommendURL = false;
			data.serverDownloadCount = 0;
		}

		int findGoogle = listSearchSiteData.FindIndex(delegate(SearchSiteData data)
		{
			return (data.typeSearchSite == TypeSearchSite.Google);
		});
		if(0 > findGoogle)
		{
			SearchSiteData google = new SearchSiteData(TypeSearchSite.Google, "Google", "http://www.google.com/search?&q=free+midi+download", 0);
			listSearchSiteData.Insert(0, google);
		}

		tableView.dataDelegate = this;
		tableView.ReloadData();

		PermissionsManager.ActionPermissionsRequestCompleted += HandleActionPermissionsRequestCompleted;

		IndicatorPopup indicatorPopup = Singleton<PopupManager>.Instance.ShowIndicatorPopup(gameObject);
		Singleton<ServerApiManager>.Instance.SendDownUrlList(gameObject, Singleton<GameManager>.Instance.UserData.flagCode, delegate(bool bSuccessed, System.Net.HttpStatusCode httpStatusCode, List<SearchSiteData> listServerSearchSiteData)
		{
			if (null != indicatorPopup)
			{
				indicatorPopup.ClosePopup();
			}

			if (bSuccessed)
			{
				foreach (SearchSiteData serverSearchSiteData in listServerSearchSiteData)
				{
					SearchSiteData liveSearchSiteData = listSearchSiteData.Find(delegate (SearchSiteData data)
					{
						return data.domain == serverSearchSiteData.domain;
					});

					if (liveSearchSiteData != null)
					{
						liveSearchSiteData.isSeverRecommendURL = true;
						liveSearchSiteData.serverDownloadCount = serverSearchSiteData.serverDownloadCount;
					}
					else
					{
						listSearchSiteData.Add(serverSearchSiteData);
					}
				}

				findGoogle = listSearchSiteData.FindIndex(delegate (SearchSiteData data)
				{
					return (data.typeSearchSite == TypeSearchSite.Google);
				});
				if (0 > findGoogle)
				{
					SearchSiteData google = new SearchSiteData(TypeSearchSite.Google, "Google", "http://www.google.com/search?&q=free+midi+download", 0);
					listSearchSiteData.Insert(0, google);
				}

				tableView.ReloadData();
			}

			Invoke("CheckTutorial", this.appearDuration);
		});
	}

	public void OnClose()
	{
		PermissionsManager.ActionPermissionsRequestCompleted -= HandleActionPermissionsRequestCompleted;

		ClosePopup();
	}

	private void CheckTutorial()
	{
		if(!Singleton<GameManager>.Instance.UserData.openTutorialSearch)
		{
			if(null != TutorialController.Instance)
			{
				GameObject objectBalloon = GameObject.Find ("SpriteGoogle");
				TutorialController.Instance.ShowTutorialPage(null, TutorialController.Page.PageSearch03, objectBalloon, false);
			}
		}
	}

	public void OnSelectedItem(int index, SearchSiteData searchSiteData)
	{
		if (!NetworkReachability.IsNetworkAvailable())
		{
			Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_network_not_available"), null, true);
			return;
		}

		selectedSearchSiteData = searchSiteData;

		bool isPermission = PermissionsManager.IsPermissionGranted(AN_Permission.WRITE_EXTERNAL_STORAGE);

		if (!isPermission)
		{
			SA.Common.Pattern.Singleton<PermissionsManager>.Instance.RequestPermissions(new AN_Permission[] { AN_Permission.WRITE_EXTERNAL_STORAGE });

			return;
		}

		if (null != searchWebPopup)
		{
			searchWebPopup.OnClose();
			searchWebPopup = null;
		}

		searchWebPopup = Singleton<PopupManager>.Instance.ShowSearchWebPopup(gameObject, selectedSearchSiteData);
		searchWebPopup.onMidiDownloadCompleted = OnMidiDownloadCompleted;
	}

	private void HandleActionPermissionsRequestCompleted(AN_GrantPermissionsResult res)
	{
		foreach (KeyValuePair<AN_Permission, AN_PermissionState> element in res.RequestedPermissionsState)
		{

		}

		bool isPermission = PermissionsManager.IsPermissionGranted(AN_Permission.WRITE_EXTERNAL_STORAGE);

		if (!isPermission)
		{
			ToastMessage.ShowToastMessage(Localization.Get("message_need_permission_storage"), 2.0f);
			return;
		}

		if (null != searchWebPopup)
		{
			searchWebPopup.OnClose();
			searchWebPopup = null;
		}

		searchWebPopup = Singleton<PopupManager>.Instance.ShowSearchWebPopup(gameObject, selectedSearchSiteData);
		searchWebPopup.onMidiDownloadCompleted = OnMidiDownloadCompleted;
	}

	public void OnRemoveItem(int index, SearchSiteData searchSiteData)
	{
		Singleton<PopupManager>.Instance.ShowAlertPopup(
			null,
			string.Format(Localization.Get("alert_msg_remove_search_site"), searchSiteData.title),
			new PopupManager.ButtonData[]
			{
				new PopupManager.ButtonData(
					Localization.Get("No"),
					delegate(AlertPopup alertBox)
					{
					},
					null
				),
				new PopupManager.ButtonData(
					Localization.Get("Yes"),
					delegate(AlertPopup alertBox)
					{
						Singleton<GameManager>.Instance.UserData.listSearchSiteData.RemoveAll(
							delegate(SearchSiteData data)
							{
								return (data.domain == searchSiteData.domain);
							}
						);

						listSearchSiteData.RemoveAll(
							delegate(SearchSiteData data)
							{
								return (data.domain == searchSiteData.domain);
							}
						);

						tableView.ReloadData();
					},
					"btn_notice-bg03"
				)
			},
			true
		);
	}

	public void OnMidiDownloadCompleted(string url, string title, byte[] bytes)
	{
		if (null != searchWebPopup)
		{
			searchWebPopup.SetVisibility(false);
		}

		gameObject.SetActive(false);

		IndicatorPopup indicatorPopup = Singleton<PopupManager>.Instance.ShowIndicatorPopup(null);

		Singleton<MusicDataManager>.Instance.AddSearchInTemprary(url, title, bytes, delegate (MusicData musicData)
		{
			indicatorPopup.ClosePopup();

			GameReadyPopup readyPopup = Singleton<PopupManager>.Instance.ShowGameReadyPopup(musicData, null);
			if (null != readyPopup)
			{
				readyPopup.onStartGame = delegate (bool startGame, MidiAnalysisInfo midiAnalysisInfo)
				{
					if (startGame)
					{
						url = ServerApiManager.ReplaceDownloadSiteURL(url);

						// 게임시작을 누르면 목록에 사이트 추가
						while (url != null)
						{
							string host = string.Empty;
							string authority = string.Empty;

							try
							{
								Uri uri = new Uri(url);

								host = uri.AbsoluteUri;

								int indexAbsolutePath = host.IndexOf(uri.AbsolutePath, uri.Scheme.Length + 3);
								if (0 <= indexAbsolutePath)
								{
									host = host.Substring(0, indexAbsolutePath);
								}

								authority = uri.Authority;
							}
							catch(UriFormatException)
							{
								break;
							}

							int index = Singleton<GameManager>.Instance.ListSearchSiteData.FindIndex(delegate (SearchSiteData data)
							{
								return data.domain == host;
							});

							if (0 > index)
							{
								SearchSiteData searchSiteData = new SearchSiteData(TypeSearchSite.Domain, authority, host, 1);
								Singleton<GameManager>.Instance.ListSearchSiteData.Insert(Math.Min(1, Singleton<GameManager>.Instance.ListSearchSiteData.Count), searchSiteData);
							}
							else
							{
								SearchSiteData searchSiteData = Singleton<GameManager>.Instance.ListSearchSiteData[index];
								searchSiteData.downloadCount++;
								searchSiteData.title = authority;

								Singleton<GameManager>.Instance.ListSearchSiteData.Remove(searchSiteData);
								Singleton<GameManager>.Instance.ListSearchSiteData.Insert(Math.Min(1, Singleton<GameManager>.Instance.ListSearchSiteData.Count), searchSiteData);
							}

							break;
						}

						if (null != searchWebPopup)
						{
							searchWebPopup.OnClose();
						}

						OnClose();

						Singleton<MusicDataManager>.Instance.AddSearch(musicData, midiAnalysisInfo);

						// 라이브러리 목록 갱신
						LobbyController.Instance.UpdateSearchList();
					}
					else
					{
						Singleton<MusicDataManager>.Instance.RemoveUnuseMusicData(musicData);

						gameObject.SetActive(true);

						if (null != searchWebPopup)
						{
							searchWebPopup.SetVisibility(true);
						}
					}
				};
			}
		});
	}

	#region -------------------- TableView.IDataDelegate --------------------
	public int TableCellHeightForIndex(TableView tableView, int index)
	{
		return 120;
	}
	
	public GameObject GetTableCellPrefab(TableView tableView, int index)
	{
		GameObject prefab = Resources.Load("Prefabs_Cell/CellSearchSite") as GameObject;
		return prefab;
	}

	public void TableCellAtIndex (TableView tableView, GameObject recycleObject, int index, bool selected)
	{
		CellSearchSite cell = recycleObject.GetComponent<CellSearchSite>();
		if(null == cell)
		{
			return;
		}

		cell.onSelectedItem = OnSelectedItem;
		cell.onRemoveItem = OnRemoveItem;
		cell.Set(index, listSearchSiteData[index]);
	}

	public int NumberOfCellsInTableView (TableView tableView)
	{
		return listSearchSiteData.Count;
	}
	#endregion -------------------- TableView.IDataDelegate --------------------
}
