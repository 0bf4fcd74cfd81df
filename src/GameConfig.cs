/*
 * Collects game-wide settings as compile-time constants: leaderboard ids, the level cap, starting
 * currency, prices, disc charging, speed tuning, the touch timing window and ad pacing. The class
 * has no fields or methods. Because the values are const, they are copied into the code that uses
 * them at compile time, so changing one means rebuilding that code.
 */
using UnityEngine;

public class GameConfig : MonoBehaviour {
    public const bool USE_SCURED_SAVEDATA = true;

    /// <summary>
    /// Each leaderboard id string is the same as its constant's name.
    /// </summary>
    public const string LEADERBOARD_BESTSCORE = "LEADERBOARD_BESTSCORE";       // 베스트점수
    public const string LEADERBOARD_EXP = "LEADERBOARD_EXP";                  // 누적경험치
    public const string LEADERBOARD_STAR_COUNT = "LEADERBOARD_STAR_COUNT";     // 누적스타갯수
    public const string LEADERBOARD_LEVEL = "LEADERBOARD_LEVEL";             // 최대레벨
    public const string LEADERBOARD_PLAY_COUNT = "LEADERBOARD_PLAY_COUNT";    // 플레이횟수

    public const int MAX_LEVEL = 99;
    public const int CONST_MAX_COUNT_RECENT_LIST = 100;
    /// <summary>
    /// The default of 10 slots sits well below the ceiling of 100, and each extra slot costs 10.
    /// </summary>
    public const int CONST_PRICE_DOWNLOAD_SLOT = 10;                // 다운로드슬롯 1개가격
    public const int CONST_DEFAULT_COUNT_DOWNLOAD_SLOT = 10;        // 실제다운로드되는 곡수(T.O.D 에의해 감소될수 있다)
    public const int CONST_MAX_COUNT_DOWNLOAD_SLOT = 100;           // 다운로드되는 곡수
    public const int CONST_SECOND_BONUS_TIME = 8;
    public const int CONST_INIT_COUNT_JEWEL = 0;                    // 최초 다이아개수
    public const int CONST_INIT_COUNT_COIN = 0;                     // 최초 코인개수
    public const int CONST_MAX_COUNT_DISC_CHARGE = 5;               // 디스크충전 최대
    public const int CONST_INTERVAL_DISC_CHARGE = 1200;             // 디스크충전시간간격 20분
    public const int CONST_LEVELUP_REWARD_JEWEL = 1;                // 레벨업보상 다이아
    public const int CONST_LEVELUP_REWARD_DISC = 0;                // 레벨업보상 디스크
    public const int CONST_LEVEL_UNLOCK_CUSTOM_LIST = 5;            // 커스텀리스트 개방되는 레벨
    public const int CONST_PRICE_DIAMOND_CONTINUE_PLAY = 2;     // 게임 이어하기 가격
    public const int CONST_PRICE_DIAMOND_CUSTOM_UNLOCK = 1;     // 커스텀리스트 개방되는 잠금 1개 가격
    public const float CONST_LIMIT_MIN_MUSIC_SECONDS = 10f;     // 최소길이
    public const bool CONST_WILL_NOT_DIE = false;


    public const float CONST_STAR_STEP_SCROLL_PER_WEIGHT = 0.12f;
    public const string CONST_APPLE_SHARED_SECRET = "YOUR_APPLE_SHARED_SECRET";

    public const int CONST_MAX_LENGTH_DOWNLOAD_MUSIC_TITLE = 120;

    public const int CONST_SPEED_RATE_SAME_STAT_COUNT = 8;     // 스피드 레벨 변경주기. 8곡 연속 전곡 플레이 해야 레벨변화
    public const float CONST_SPEED_MAX_SPEED_WEIGHT_STEP = 0.03f;     // 최대 속도 변화폭
    /// <summary>
    /// The lowest speed value is marked as hard and the highest as easy, so a smaller value is
    /// harder. The span is 0.44 - 0.1282 = 0.3118, which takes about ten steps at the largest step
    /// of 0.03.
    /// </summary>
    public const float CONST_GAME_DIFFICULT_MIN_SPEED = 0.1282f;       // 최소 스피드 (难)
    public const float CONST_GAME_DIFFICULT_MAX_SPEED = 0.44f;            // 최대스피드 (易)
    /// <summary>
    /// The print speeds, 0.11 to 0.66, have their own range that is wider than the play speed
    /// range.
    /// </summary>
    public const float CONST_GAME_DIFFICULT_MIN_PRINT_SPEED = 0.11f;         // 하드상에서 감지 스피드
    public const float CONST_GAME_DIFFICULT_MAX_PRINT_SPEED = 0.66f;         // 이지상에서 감지 스피드
    public const float CONST_MANIA_SINGLE_NOTE_SECOND = 0.21f;     // 타이밍 타일 터치 허용범위
    public const bool IAP_TEST = false;

    /// <summary>
    /// The first interstitial delay and the gap between later interstitials are both 180, so the
    /// pacing stays even from the start.
    /// </summary>
    public const int ADS_PERCENTAGE_INTERSTITIAL = 30;
    public const float ADS_START_DELAY_INTERSTITIAL = 180.0f;
    public const float ADS_INTERVAL_INTERSTITIAL = 180.0f;
}
