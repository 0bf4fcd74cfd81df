// Stand-in for UnityEngine.SceneManagement (scenes registered by index by the Host), the
// UnityEngine.UI and UnityEngine.Assertions namespaces the game imports. Not Unity.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = Engine.activeSceneName, buildIndex = Engine.activeSceneIndex }; }
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Engine.LoadSceneAsync(sceneBuildIndex); }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition) { if (!condition) Debug.LogError("Assertion failed"); }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Unity's uGUI is not used by the game; the namespace is only imported.</summary>
    internal static class Namespace { }
}
