using System;
using System.IO;
using Host;
using HostView = Host.HostView;
using UnityEngine;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Every test starts from an empty engine (no objects, no queued work, time 0) with its own
    /// data folder, and captures what the stand-ins write.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly StringWriter output = new StringWriter();
        protected readonly string dataPath;

        protected GameTest()
        {
            dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
            // no game server listens here: its calls fail at once
            Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:9/api/tunespiano/");
            Engine.Reset();
            BasePopup.listBasePopup.Clear();
            Engine.Output = TextWriter.Synchronized(output);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            Engine.Output = Console.Out;
            try { Directory.Delete(dataPath, true); } catch (IOException) { }
        }

        protected string Output { get { return output.ToString(); } }

        /// <summary>Starts the game: scene 0 (intro) or straight scene 1, until the lobby shows.</summary>
        protected void StartGame(bool intro = false)
        {
            Scenes.Register();
            Engine.LoadScene(intro ? 0 : 1);
            Assert.True(Engine.RunUntil(() => LobbyController.Instance != null && GameObject.Find("PanelSplash") == null
                && LobbyController.Instance.albumWidget.GetCurrentAlbum() != AlbumType.Unknown, 15f), Screen());
            Wait(0.2f);
        }

        /// <summary>Quits as the app does (OnApplicationQuit saves) and starts again on the same data.</summary>
        protected void Restart()
        {
            Engine.Quit();
            Engine.Reset();
            BasePopup.listBasePopup.Clear();
            StartGame();
        }

        protected static string Screen() { return HostView.Screen(); }
        protected static bool Shows(string path) { return HostView.Find(path) != null; }
        protected static void Wait(float seconds) { Engine.Run(seconds); }
        protected static bool WaitFor(Func<bool> condition, float seconds = 10f) { return Engine.RunUntil(condition, seconds); }

        protected static void Click(string path)
        {
            string error = HostView.Click(path);
            Assert.True(error == null, error + "\n" + Screen());
        }

        protected static UILabel Label(string path)
        {
            GameObject go = HostView.Find(path);
            Assert.True(go != null, "no " + path + "\n" + Screen());
            return go.GetComponent<UILabel>();
        }

        protected static GameManager Game { get { return Singleton<GameManager>.Instance; } }
    }
}
