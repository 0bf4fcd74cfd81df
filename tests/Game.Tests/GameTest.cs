using System;
using System.IO;
using System.Linq;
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
        GameServer server;

        /// <summary>One loopback port for the whole run: the game's server URL is read once.</summary>
        static readonly int serverPort = FreePort();
        static int FreePort()
        {
            System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        protected GameTest()
        {
            dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
            // the game server stand-in listens here only while a test starts it
            Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + serverPort + "/api/tunespiano/");
            Engine.Reset();
            BasePopup.listBasePopup.Clear();
            Engine.Output = TextWriter.Synchronized(output);
            // the player loop runs four times faster than the real clock
            Engine.Pace = 4;
        }

        /// <summary>Starts the game server stand-in on the run's port.</summary>
        protected GameServer StartServer()
        {
            server = new GameServer("http://127.0.0.1:" + serverPort + "/", Path.Combine(AppContext.BaseDirectory, "GameServerFiles"));
            server.Start();
            return server;
        }

        protected void StopServer()
        {
            server?.Stop();
            server = null;
        }

        protected static string ServerUrl(string path) { return "http://127.0.0.1:" + serverPort + "/" + path; }

        public virtual void Dispose()
        {
            StopServer();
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

        /// <summary>The cell of a list that shows a song.</summary>
        protected static CellMusic Cell(string table, string title)
        {
            CellMusic cell = HostView.Find(table).GetComponentsInChildren<CellMusic>()
                .FirstOrDefault(c => NGUIText.StripSymbols((c.labelTitle.enabled ? c.labelTitle : c.labelTitleCustom).text) == title);
            Assert.True(cell != null, "no " + title + " in " + table + "\n" + Screen());
            return cell;
        }

        protected static void Click(Component control)
        {
            Engine.Do(() => control.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver));
        }

        protected static UILabel Label(string path)
        {
            GameObject go = HostView.Find(path);
            Assert.True(go != null, "no " + path + "\n" + Screen());
            return go.GetComponent<UILabel>();
        }

        /// <summary>The text of a label on the screen, or null while it does not show.</summary>
        protected static string Text(string path)
        {
            GameObject go = HostView.Find(path);
            return go == null ? null : go.GetComponent<UILabel>().text;
        }

        protected static GameManager Game { get { return Singleton<GameManager>.Instance; } }

        /// <summary>
        /// Plays as a user does until the condition holds or the seconds of play run out: touches
        /// the lowest tile on the screen, turning a spin tile round its centre.
        /// </summary>
        protected static bool Play(float seconds, Func<bool> until)
        {
            float end = Time.time + seconds;
            while (!until())
            {
                if (Time.time > end) return false;
                Tile tile = LowestTile();
                if (tile == null) { Wait(0.05f); continue; }
                Rect r = HostView.ScreenRect(tile.spriteTile);
                TileRotatingBoard spin = tile as TileRotatingBoard;
                if (spin == null)
                {
                    Input.Tap(0, new Vector2(r.center.x, Mathf.Clamp(r.yMin + 40, 10, 1270)));
                    // after the start tile, a moment for the song to start
                    Wait(tile is TileStart ? 0.3f : 0.05f);
                    continue;
                }
                Vector3 c = Camera.main.WorldToScreenPoint(spin.anchorObject.transform.position);
                Input.Press(0, new Vector2(c.x + 150, c.y));
                for (int i = 1; i <= 100; i++)
                    Input.Move(0, new Vector2(c.x + 150 * Mathf.Cos(i * 30 * Mathf.Deg2Rad), c.y + 150 * Mathf.Sin(i * 30 * Mathf.Deg2Rad)));
                Input.Release(0);
                Engine.RunUntil(() => !Input.Pending, 3f);
            }
            return true;
        }

        /// <summary>Starts the song from its game-ready screen, until its start tile shows.</summary>
        protected static void StartSong()
        {
            Click("GameReadyPopup/ButtonGameStart");
            Assert.True(WaitFor(() => LowestTile() is TileStart), Screen());
        }

        /// <summary>From the lobby: a short game of a song, ended by a touch on an empty lane.</summary>
        protected static void ShortGame(string title)
        {
            Click(Cell("TableViewBasic", title).buttonReady);
            Assert.True(WaitFor(() => Shows("GameReadyPopup/ButtonGameStart") && !Shows("IndicatorPopup")), Screen());
            StartSong();
            Play(2f, () => false);
            TouchAnEmptyLane();
        }

        /// <summary>Touches an empty lane beside the lowest tile, at its height.</summary>
        protected static void TouchAnEmptyLane()
        {
            Assert.True(WaitFor(() => LowestTile() != null && HostView.ScreenRect(LowestTile().spriteTile).yMin < 1000), Screen());
            Rect r = HostView.ScreenRect(LowestTile().spriteTile);
            Input.Tap(0, new Vector2((r.center.x + 360) % 720, r.yMin + 40));
        }

        /// <summary>The lowest tile on the screen still to be played.</summary>
        protected static Tile LowestTile()
        {
            return UnityEngine.Object.FindObjectsOfType<Tile>()
                .Where(t => !(t is TileMiss) && t.spriteTile.enabled && (!(t is TileRotatingBoard spin) || spin.slider.value < 1f))
                .Select(t => new { tile = t, rect = HostView.ScreenRect(t.spriteTile) })
                .Where(x => x.rect.yMax > 5 && x.rect.yMin < 1280)
                .OrderBy(x => x.rect.yMin).Select(x => x.tile).FirstOrDefault();
        }
    }
}
