/// <summary>
/// 업적 하나의 저장 정보 (몇 단계까지 받았는지, 현재값, 다음 목표값)
/// </summary>
[System.Serializable]
public class AchieveSaveData
{
    public int type;
    public int step;
    public long valueCurrent;
    public long valueNext;
}
