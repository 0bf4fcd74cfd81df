using System.Collections.Generic;

/// <summary>
/// 업적 저장 정보 (유저 데이터와 함께 저장된다)
/// </summary>
[System.Serializable]
public class AchieveData
{
    public List<AchieveSaveData> listAchieveSaveData = new List<AchieveSaveData>();
}
