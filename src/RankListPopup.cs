/*
 * Shows one song's leaderboard in a paged TableView, together with the player's own rank, rank
 * change and best score. Start schedules the first RequestRankListNext. Each successful response
 * appends a page, requested with size 50, to listRankScore and reloads the table. Binding the last
 * row asks for the next page while the previous page was non-empty and the loaded count has kept
 * up with requestStartNo. A busy flag keeps one request in flight, and onReceiveUserRankInfo
 * passes each response's rank data to the opener.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RankListPopup : TunesPianoBasePopup, TableView.IDataDelegate {
	public delegate void OnReceiveUserRankInfo(bool existRankInfo, System.Net.HttpStatusCode httpStatusCode, long myRankNo, long allRankCount, RankScore myRankScore);

	public UIWidget widgetBox;
	public UIScrollView scrollView;
	public TableView tableView;

	public UILabel labelTitle;
	public UILabel labelMyRank;
	public UILabel labelRankVariance;
	public UISprite spriteRankVariance;
	public UILabel labelBestScore;
	public UILabel labelStarCount;
	public UILabel labelGameSpeed;

	public GameObject objectEmptyMessage;
	public GameObject objectErrorMessage;

	public MusicData musicData;

	public Indicator indicator;

	/// <summary>
	/// True while a request is in flight. It is cleared at the very end of the response callback,
	/// so retries and row bindings send at most one request at a time.
	/// </summary>
	private bool doingRequestRankListNext = false;
	/// <summary>
	/// Offset of the next page. A value of 0 makes the next request a first load that clears
	/// listRankScore; each success adds requestPageCount.
	/// </summary>
	private int requestStartNo = 0;
	private const int requestPageCount = 50;
	/// <summary>
	/// Entry count of the latest successful page; 0 stops further paging from TableCellAtIndex.
	/// </summary>
	private int lastLoadRankCount = 0;

	private List<RankScore> listRankScore = new List<RankScore>();

	public OnReceiveUserRankInfo onReceiveUserRankInfo;

	public RankListPopup() {
	}

	public override void Start() {
		base.Start();

		this.objectEmptyMessage.SetActive(false);
		this.objectErrorMessage.SetActive(false);

		GameObject goPanelPopup = GameObject.Find("PanelPopup");
		if (null != goPanelPopup) {
			var uiPanelPopup = goPanelPopup.GetComponent<UIPanel>();
			if (null != uiPanelPopup) {
				// The box takes the PanelPopup panel height minus 100; if that panel is missing,
				// the prefab's own height stays.
				this.widgetBox.height = (int)(uiPanelPopup.height - 100);
			}
		}

		if (null != this.musicData) {
			this.labelTitle.text = musicData.GetTitle();

			// indicator 표시
			this.indicator.gameObject.SetActive(true);
			// Invoke looks the method up by name, so renaming RequestRankListNext breaks this call
			// without a compile error.
			this.Invoke("RequestRankListNext", 0.2f);
		}
	}

	public void OnClose() {
		this.ClosePopup();
	}

	public void OnClickRetry() {
		this.RequestRankListNext();
	}

	private void RequestRankListNext() {
		bool isNetworkAvailable = NetworkReachability.IsNetworkAvailable();
		if (false == isNetworkAvailable) {
			// The network check runs before the busy check. The alert's handler replaces the queue
			// handler, so closing the alert also closes this popup.
			AlertPopup alertPopup = Singleton<PopupManager>.Instance.ShowAlertPopup(this.gameObject, Localization.Get("alert_msg_network_not_available"));
			alertPopup.onClosedPopup = (BasePopup basePopup) => {
				this.OnClose();
			};
			return;
		}
		if (this.doingRequestRankListNext) {
			return;
		}
		this.doingRequestRankListNext = true;

		// A first load starts from an empty list, which keeps a retry from appending duplicate
		// rows.
		if (0 >= requestStartNo) {
			this.listRankScore.Clear();
			this.lastLoadRankCount = 0;
			// indicator 표시
			if (false == this.indicator.gameObject.activeSelf) {
				this.indicator.gameObject.SetActive(true);
			}
		}

		Singleton<ServerApiManager>.Instance.SendGetRankingList(this.gameObject, this.musicData, Singleton<GameManager>.Instance.GameCenterID, requestStartNo, requestPageCount, (bool bSuccessed, System.Net.HttpStatusCode httpStatusCode, long myRankNo, long allRankCount, RankScore myRankScore, List<RankScore> listRankScore) => {
			// indicator 숨김
			if (true == this.indicator.gameObject.activeSelf) {
				this.indicator.gameObject.SetActive(false);
			}

			if (bSuccessed) {
				this.requestStartNo += requestPageCount;
				this.lastLoadRankCount = (null != listRankScore) ? listRankScore.Count : 0;

				// My Best Score & Rank
				this.labelMyRank.text = string.Format("{0} / {1}", (0 < myRankNo) ? myRankNo.ToString("N0") : "-", allRankCount.ToString("N0"));
				this.labelRankVariance.gameObject.SetActive(true);
				long rankVariance = 0;
				// lastPlayRank is clamped to the total and written back to musicData. The change
				// is the previous rank minus the current one: moving from 12 to 9 gives +3 with
				// the up icon, 9 to 12 gives -3 with the down icon, and 0 or an unknown rank hides
				// the label.
				this.musicData.lastPlayRank = Math.Min(this.musicData.lastPlayRank, allRankCount);
				if (0 < this.musicData.lastPlayRank && 0 < myRankNo) {
					rankVariance = this.musicData.lastPlayRank - myRankNo;
				}
				if (0 == rankVariance) {
					this.labelRankVariance.gameObject.SetActive(false);
				} else {
					this.labelRankVariance.gameObject.SetActive(true);
					if (0 > rankVariance) {
						this.labelRankVariance.text = rankVariance.ToString();
						this.labelRankVariance.color = new Color32(242, 125, 127, 255);
						this.spriteRankVariance.spriteName = "icon_down_imag";
					} else {
						this.labelRankVariance.text = "+" + rankVariance.ToString();
						this.labelRankVariance.color = new Color32(86, 209, 116, 255);
						this.spriteRankVariance.spriteName = "icon_up_imag";
					}
				}
				
				if (0 < myRankScore.score) {
					this.labelBestScore.text = myRankScore.score.ToString("N0");
					this.labelStarCount.gameObject.SetActive(true);
					this.labelGameSpeed.gameObject.SetActive(true);
					this.labelStarCount.text = string.Format("x{0}", myRankScore.starCount.ToString());
					// speedPercent is a percentage, so 125 prints as "SPEEDx1.25".
					this.labelGameSpeed.text = string.Format("SPEEDx{0}", (myRankScore.speedPercent / 100f).ToString("N2"));
				} else {
					this.labelBestScore.text = Localization.Get("No Record");
					this.labelStarCount.gameObject.SetActive(false);
					this.labelGameSpeed.gameObject.SetActive(false);
				}

				// The lambda parameter listRankScore is the new page, and this.listRankScore is
				// the accumulated list it joins.
				foreach (RankScore rankScore in listRankScore) {
					this.listRankScore.Add(rankScore);
				}

				this.objectEmptyMessage.SetActive((0 >= this.listRankScore.Count) ? true : false);
				this.objectErrorMessage.SetActive(false);
				this.tableView.dataDelegate = this;
				this.tableView.ReloadData();
			} else if ((System.Net.HttpStatusCode)0 != httpStatusCode) {
				this.objectEmptyMessage.SetActive(false);
				this.objectErrorMessage.SetActive(true);
			} else {
				this.objectEmptyMessage.SetActive(true);
				this.objectErrorMessage.SetActive(false);

				// My Best Score & Rank
				this.labelMyRank.text = Localization.Get("No Record");
				this.labelRankVariance.gameObject.SetActive(false);
				if (0 < this.musicData.bestScore) {
					this.labelBestScore.text = this.musicData.bestScore.ToString("N0");
					this.labelStarCount.gameObject.SetActive(true);
					this.labelGameSpeed.gameObject.SetActive(true);
					this.labelStarCount.text = string.Format("x {0}", this.musicData.bestStarCount.ToString());
					this.labelGameSpeed.text = string.Format("SPEED x {0}", this.musicData.bestScoreGameSpeed.ToString("N2"));
				} else {
					this.labelBestScore.text = "-";
					this.labelStarCount.gameObject.SetActive(false);
					this.labelGameSpeed.gameObject.SetActive(false);
				}
			}

			// The busy flag is still set while this handler runs, so a RequestRankListNext started
			// from inside it returns without sending.
			if (null != this.onReceiveUserRankInfo) {
				this.onReceiveUserRankInfo(bSuccessed, httpStatusCode, myRankNo, allRankCount, myRankScore);
			}

			this.doingRequestRankListNext = false;
		});
	}

	public int TableCellHeightForIndex(TableView tableView, int index) {
		return 128;
	}

	public GameObject GetTableCellPrefab(TableView tableView, int index) {
		GameObject goPrefab = Resources.Load("Prefabs_Cell/CellMusicRank") as GameObject;
		return goPrefab;
	}

	public void TableCellAtIndex(TableView tableView, GameObject recycleObject, int index, bool selected) {
		CellMusicRank cell = recycleObject.GetComponent<CellMusicRank>();
		if (null == cell) {
			return;
		}

		// A row is highlighted as the player's own when its gameCenterID equals the current
		// player's.
		var isMyRankScore = (this.listRankScore[index].gameCenterID == Singleton<GameManager>.Instance.GameCenterID) ? true : false;
		cell.Set(index, this.listRankScore[index], isMyRankScore);

		// Pages only while each page comes back full. For example, after a first page of 50,
		// requestStartNo is 50 and binding index 49 requests more; if the next page brings 30,
		// requestStartNo becomes 100, which is above 80, so paging stops.
		if (index >= this.listRankScore.Count - 1
			&& 0 < this.lastLoadRankCount
			&& this.requestStartNo <= this.listRankScore.Count) {
			this.RequestRankListNext();
		}
	}

	public int NumberOfCellsInTableView(TableView tableView) {
		// Reports zero rows until listRankScore exists, so the table can be queried at any time.
		if (null == this.listRankScore) {
			return 0;
		}
		return this.listRankScore.Count;
	}
}
