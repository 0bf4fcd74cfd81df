/*
 * A plain record of one ranking entry: player id, nickname, score, stars, level, speed percent and
 * flag code.
 */
using UnityEngine;

/// 
/// RankScore Data struct of TunesPiano.
/// 
public class RankScore
{
    public string gameCenterID;
    public string nickName;
    public ulong score;
    public int starCount;
    public int level;
    public int speedPercent;
    public string flagCode;
}
