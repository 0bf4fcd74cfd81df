/// 
/// CustomMusicData Data struct of TunesPiano.
/// 

[System.Serializable]
public class CustomMusicData {
	public string skey = "0";
	public string md5 = string.Empty;
	public int dur = 0;
	public float nsec = 0;
	public int like_cnt = 0;
	public int unlike_cnt = 0;
	public int likeType = 0;

	// V2.

	/// 노래 키(MD5)
	public string dikey = string.Empty;
	/// 노래 제목 = MIDI 파일 Title
	public string sname = string.Empty;
	/// 자동으로 가져온 URL
	public string url = string.Empty;
	/// 파일명
	public string fname = string.Empty;

    public CustomMusicData()
    {
    }

    /// <summary>A key the server gave: the default "0" and the empty key of a failed registration are none.</summary>
    public bool HasKey()
    {
        return 0 < skey.Length && "0" != skey;
    }

    public CustomMusicData(CustomMusicData other)
    {
        if (null != other)
        {
            this.skey = other.skey;
            this.md5 = other.md5;
            this.dur = other.dur;
            this.nsec = other.nsec;
            this.like_cnt = other.like_cnt;
            this.unlike_cnt = other.unlike_cnt;
            this.likeType = other.likeType;
            this.dikey = other.dikey;
            this.sname = other.sname;
            this.url = other.url;
            this.fname = other.fname;
        }
    }
}
