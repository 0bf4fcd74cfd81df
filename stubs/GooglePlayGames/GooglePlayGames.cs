// Stand-in for the Google Play Games plugin's namespace, which the game imports but does not use.
namespace GooglePlayGames
{
    internal static class Namespace { }
}
