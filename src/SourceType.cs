/// <summary>
/// Source kinds, with Unknown as zero and Builtin as 1.
/// </summary>
public enum SourceType
{
    Unknown = 0,
    Builtin,
    Server,
    Custom,
    Search,

    // 내장곡의 다른 이름들
    Normal = Builtin,
    Default = Builtin,
    Local = Builtin,
}
