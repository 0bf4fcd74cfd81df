// Stand-in for Unity's Application, Time, Screen, Debug, attributes, assets (TextAsset, Texture2D,
// Material), ParticleSystem and the enums the game names. Not Unity.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public static class Application
    {
        /// <summary>
        /// Unity reports the platform the player actually runs on. This stub always gives Android,
        /// so any branch on platform takes its Android path.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Unity returns the version set in the project. This stub always gives the same fixed
        /// string.
        /// </summary>
        public static string version { get { return "1.0.0"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TilePianoGame");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static void Quit()
        {
            Engine.Output.WriteLine("[app] Application.Quit");
            Engine.RequestQuit();
        }
        /// <summary>
        /// Unity opens the address in the system browser. This stub only writes a line to the
        /// engine output.
        /// </summary>
        public static void OpenURL(string url) { Engine.Output.WriteLine("[app] OpenURL " + url); }
    }

    public static class Time
    {
        public static float time { get { return (float)Engine.time; } }
        public static float deltaTime { get; internal set; } = Engine.FrameTime;
        public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
        public static float unscaledTime { get { return (float)Engine.unscaledTime; } }
        public static float realtimeSinceStartup { get { return (float)Engine.RealTime; } }
        public static int frameCount { get { return Engine.frameCount; } }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static float dpi { get; set; } = 320f;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "host-device"; } }
        public static string deviceModel { get { return "Host"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static Logger logger { get; } = new Logger();
        public static void Log(object message) { if (logger.logEnabled) Engine.Output.WriteLine("[log] " + message); }
        public static void LogWarning(object message) { if (logger.logEnabled) Engine.Output.WriteLine("[warning] " + message); }
        /// <summary>
        /// Unity's logger.logEnabled switches off every log type, errors included. Here only Log
        /// and LogWarning check the flag, so errors and exceptions are still written.
        /// </summary>
        public static void LogError(object message) { Console.Error.WriteLine("[error] " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("[exception] " + e); }
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Tile" };
        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset(byte[] bytes) { m_bytes = bytes; }
        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>A texture keeps its size and bytes; nothing is decoded or drawn.</summary>
    public class Texture2D : Texture
    {
        byte[] data;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        /// <summary>
        /// Unity decodes the image and resizes the texture to it. This stub only keeps the bytes
        /// and takes width and height from a PNG header. Any other format leaves the size
        /// unchanged.
        /// </summary>
        public bool LoadImage(byte[] bytes)
        {
            data = bytes;
            if (bytes != null && bytes.Length > 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
                height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
            }
            return bytes != null && bytes.Length > 0;
        }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        /// <summary>A blank picture: a JPEG start and end marker around nothing.</summary>
        public byte[] EncodeToJPG() { return data ?? new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }; }
        public byte[] EncodeToPNG() { return data ?? new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }; }
    }

    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, float> floats = new System.Collections.Generic.Dictionary<string, float>();
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
    }

    /// <summary>Particles are not drawn: the system keeps its play state and emitted count.</summary>
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float simulationSpeed { get { return ps.m_speed; } set { ps.m_speed = value; } }
        }
        internal float m_speed = 1f;
        public int emitted { get; private set; }
        public bool isPlaying { get; private set; }
        public MainModule main { get { return new MainModule(this); } }
        public void Emit(int count) { emitted += count; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
