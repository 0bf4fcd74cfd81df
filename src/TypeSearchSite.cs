/// <summary>
/// Search site choice, with Google as the default zero value.
/// </summary>
public enum TypeSearchSite
{
    Google,
    Domain,
}
