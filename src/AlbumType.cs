/// <summary>
/// Kinds of album list, with Unknown as the default zero value.
/// </summary>
public enum AlbumType
{
    Unknown,
    Music,
    Mania,
    Custom,
    Recent,
    Favorite,
    Search,
}
