/// <summary>
/// 광고 SDK 아이디와 테스트 모드
/// </summary>
public class AdvertisingDefine
{
    /// <summary>
    /// Test-mode flags are compile-time constants: switching to live ads means editing them here
    /// and rebuilding.
    /// </summary>
    public const string CHARTBOOST_APP_ID = "CHARTBOOST_APP_ID_PLACEHOLDER";
    public const string CHARTBOOST_APP_SIGNATURE = "CHARTBOOST_APP_SIGNATURE_PLACEHOLDER";

    public const string TAPJOY_SDK_ID = "TAPJOY_SDK_ID_PLACEHOLDER";
    public const bool TAPJOY_SDK_TEST_MODE = true;
    public const string TAPJOY_PLACEMENT_NAME = "RewardVideo";

    public const string UNITY_REWARD_ADS_ID = "UNITY_REWARD_ADS_ID_PLACEHOLDER";
    /// <summary>
    /// Names the rewarded zone, kept separate from the app ID above.
    /// </summary>
    public const string UNITY_REWARD_ADS_ZONEID = "rewardedVideo";
    public const bool UNITY_REWARD_TEST_MODE = true;
}
