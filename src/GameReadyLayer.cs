/*
 * Fills the ready screen's reward, title and best-score labels from one music entry.
 */
using UnityEngine;

public class GameReadyLayer : MonoBehaviour {
	public UILabel labelReward;
	public UILabel labelMusicTitle;
	public UILabel labelBestScore;

	private MusicData musicData;

	void Start () {
	}
	
	/// <summary>
	/// Unassigned labels are skipped, but musicData must be non-null if any label is set. The best
	/// score uses N0 grouping, so 12345 shows as 12,345 in an English culture.
	/// </summary>
	public void SetMusicData(MusicData musicData) {
		this.musicData = musicData;

		if (null != labelReward) {
			labelReward.text = !this.musicData.playedBonusTime ? Localization.Get("Bonus time and gift box available") : Localization.Get("Gift box available");
		}
		if (null != labelMusicTitle) {
			labelMusicTitle.text = string.Format ("{0} : {1}", Localization.Get ("Music"), this.musicData.GetTitle ());	
		}
		if (null != labelBestScore) {
			labelBestScore.text = string.Format ("{0} : {1}", Localization.Get("Best Score"), this.musicData.bestScore.ToString ("N0"));
		}
	}
}
