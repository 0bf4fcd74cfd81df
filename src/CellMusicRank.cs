/*
 * Shows one entry of a score ranking. Set stores the entry and its position, then picks the medal,
 * decoration sprites and rank number outline color from the position. It highlights the row when
 * the entry is the player's own, and writes the level, nickname, score, star count and speed.
 */
using UnityEngine;

public class CellMusicRank : MonoBehaviour
{
	public UISprite		spriteBG;
	public UISprite		spriteDecoLeft;
	public UISprite		spriteDecoRight;
	public UISprite		spriteMetal;
	public UISprite		spriteFlag;
    public UILabel		labelRankNo;
	public UILabel		labelUserInfo;
	public UILabel		labelScore;
	public UILabel		labelStarCount;
	public UILabel		labelGameSpeed;
	private RankScore	rankScore;
	private int			index = -1;

	// Use this for initialization
	protected void Start ()
	{
	}

	public void Set(int index, RankScore rankScore, bool isMe)
	{
		this.index = index;
		this.rankScore = rankScore;

		// Entries without a flag code use the "xx" flag sprite.
		string	regionFlagName = "xx";
		if(null != rankScore.flagCode && 0 < rankScore.flagCode.Length)
		{
			regionFlagName = rankScore.flagCode;
		}

		// Positions 0, 1 and 2 each get their own medal and decoration; every later position
		// shares the fourth set.
		if(0 == index)
		{
			spriteMetal.spriteName = "rank_medal-image_01";
			labelRankNo.effectColor = new Color32(245, 167, 0, 255);
			spriteDecoLeft.spriteName = "rank-list_image-bg_01";
			spriteDecoRight.spriteName = "rank-list_image-bg_01";
		}
		else if(1 == index)
		{
			spriteMetal.spriteName = "rank_medal-image_02";
			labelRankNo.effectColor = new Color32(165, 177, 181, 255);
			spriteDecoLeft.spriteName = "rank-list_image-bg_02";
			spriteDecoRight.spriteName = "rank-list_image-bg_02";
		}
		else if(2 == index)
		{
			spriteMetal.spriteName = "rank_medal-image_03";
			labelRankNo.effectColor = new Color32(168, 124, 95, 255);
			spriteDecoLeft.spriteName = "rank-list_image-bg_03";
			spriteDecoRight.spriteName = "rank-list_image-bg_03";
		}
		else
		{
			spriteMetal.spriteName = "rank_medal-image_04";
			labelRankNo.effectColor = new Color32(165, 165, 165, 255);
			spriteDecoLeft.spriteName = "rank-list_image-bg_04";
			spriteDecoRight.spriteName = "rank-list_image-bg_04";
		}
		spriteBG.color = (isMe) ? new Color32(255, 240, 208, 255) : new Color32(250, 250, 250, 255);
		
		// Positions are zero-based, so index 0 shows rank 1.
		labelRankNo.text = (index + 1).ToString();
		spriteFlag.spriteName = regionFlagName;
		labelUserInfo.text = string.Format("Lv.{0} {1}", this.rankScore.level.ToString(), this.rankScore.nickName);
		labelScore.text = this.rankScore.score.ToString("N0");
		labelStarCount.text = string.Format("x {0}", this.rankScore.starCount.ToString());
		// speedPercent is shown as a multiplier with two decimals, so 150 becomes "1.50". The
		// score uses thousands separators.
		labelGameSpeed.text = string.Format("SPEED x {0}", (this.rankScore.speedPercent / 100f).ToString("N2"));
	}
}
