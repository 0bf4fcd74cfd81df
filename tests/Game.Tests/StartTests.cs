/*
 * Covers start-up and the game's lifecycle: the intro scene leading to the lobby, saving the user
 * and music data and reading it back, falling back from damaged save files, disc recharging over
 * time, and the Escape key. The first test registers and loads the scenes itself through
 * Host.Scenes and Engine. The others use StartGame, Restart, Engine.Quit and Engine.Reset to cycle
 * the game in-process and inspect what it wrote under dataPath.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void StartShowsTheIntroThenTheLobby()
        {
            Scenes();
            // Scene 0 must be the intro, and the main scene must follow within five seconds.
            Assert.True(WaitFor(() => SceneName() == "Main", 5f));
            // the server's recommended-songs call fails (nothing listens) and start-up still ends
            StartGameAfterIntro();
            string screen = Screen();
            // The screen dump lists each widget as its name, two spaces and its state in brackets.
            Assert.Contains("LabelLevel  [\"1\"]", screen);
            Assert.Contains("LabelDisc  [\"5\"]", screen);
            Assert.Contains("SliderExp  [slider 0.00]", screen);
            Assert.Contains("ToggleMusic  [toggle on]", screen);
            Assert.Contains("LabelMusic  [\"Music\"]", screen);
            Assert.Contains("\"Mozart-Twinkle Twinkle Little Star\"", screen);
            Assert.Contains("labelCoinAmount  [\"x500\"]", screen);
            Assert.Contains("[audio] AudioSource.PlayOneShot intro", Output);
            // Exactly one analytics screen hit may be logged during start-up.
            Assert.Single(Output.Split('\n'), l => l.StartsWith("[analytics] ScreenHit"));
        }

        void Scenes()
        {
            Host.Scenes.Register();
            Engine.LoadScene(0);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<IntroScene>());
        }

        void StartGameAfterIntro()
        {
            // The lobby counts as reached once the splash panel is gone and the basic song cells
            // show, within fifteen seconds.
            Assert.True(WaitFor(() => GameObject.Find("PanelSplash") == null && Shows("TableViewBasic/CellMusic"), 15f), Screen());
        }

        static string SceneName() { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }

        [Fact]
        public void QuitSavesEncryptedDataThatTheNextStartReadsAndADamagedFileFallsBack()
        {
            StartGame();
            Game.UserDataRP.rpCoin.Value = 1234;
            Game.UserDataRP.rpJewel.Value = 56;
            Game.UserDataRP.rpExp.Value = 500;
            Game.EnableMusic = false;
            // Favoriting cell #1 marks the song checked later by title.
            Click("TableViewBasic/CellMusic#1/toggleFavorite");
            Restart();

            Assert.Equal(1234ul, Game.UserDataRP.rpCoin.Value);
            Assert.Equal(56ul, Game.UserDataRP.rpJewel.Value);
            Assert.Equal(500ul, Game.UserDataRP.rpExp.Value);
            Assert.True(Game.UserData.level > 1);
            Assert.False(Game.EnableMusic);
            Assert.Equal("Beethoven-Ode to Joy", Singleton<MusicDataManager>.Instance.ListMusicDataFavorite.Single().GetTitle());
            byte[] saved = File.ReadAllBytes(Path.Combine(dataPath, "userData.dat"));
            // The saved file must not hold the coin count as plain text.
            Assert.DoesNotContain("1234", System.Text.Encoding.UTF8.GetString(saved));

            // The game is stopped first so that no later save overwrites the truncated files.
            Engine.Quit();
            // Each file is damaged by cutting its last five bytes.
            byte[] damaged = saved.Take(saved.Length - 5).ToArray();
            File.WriteAllBytes(Path.Combine(dataPath, "userData.dat"), damaged);
            byte[] music = File.ReadAllBytes(Path.Combine(dataPath, "musicData.dat"));
            byte[] damagedMusic = music.Take(music.Length - 5).ToArray();
            File.WriteAllBytes(Path.Combine(dataPath, "musicData.dat"), damagedMusic);
            // no collection closes a stream the load left open, as none does in a short run
            Assert.True(GC.TryStartNoGCRegion(200_000_000));
            Engine.Reset();
            StartGame();
            // After the fallback, coins, the music setting and favorites are all back to their
            // start values.
            Assert.Equal(0ul, Game.UserDataRP.rpCoin.Value);
            Assert.True(Game.EnableMusic);
            Assert.Empty(Singleton<MusicDataManager>.Instance.ListMusicDataFavorite);

            // the quit after the fallback start writes both files again
            Game.UserDataRP.rpCoin.Value = 77;
            Click("TableViewBasic/CellMusic#1/toggleFavorite");
            Engine.Quit();
            // The region still being active shows that no collection ran during the reset, the
            // start and the quit. EndNoGCRegion needs that active region.
            Assert.Equal(System.Runtime.GCLatencyMode.NoGCRegion, System.Runtime.GCSettings.LatencyMode);
            GC.EndNoGCRegion();
            Restart();
            Assert.Equal(77ul, Game.UserDataRP.rpCoin.Value);
            Assert.Single(Singleton<MusicDataManager>.Instance.ListMusicDataFavorite);
            // the damaged files are kept beside them
            Assert.Equal(damaged, File.ReadAllBytes(Path.Combine(dataPath, "userData.dat.bak")));
            Assert.Equal(damagedMusic, File.ReadAllBytes(Path.Combine(dataPath, "musicData.dat.bak")));
        }

        [Fact]
        public void DiscsRechargeOneEveryTwentyMinutesKeepingTheRest()
        {
            StartGame();
            Game.UserDataRP.rpDisc.Value = 2;
            long now = (long)Util.ConvertToUnixTimestamp(DateTime.Now);
            // The timestamp lies 2 × 1200 + 300 = 2700 seconds back. That is two full 20-minute
            // periods, so 2 + 2 = 4 discs, and 300 seconds into the third period, which leaves 900
            // seconds, or "15:00".
            Game.UserDataRP.rpDiscChargeTimeStamp.Value = now - (2 * 1200 + 300);
            Wait(0.5f);

            Assert.Equal(4ul, Game.UserDataRP.rpDisc.Value);
            string timer = Label("TopWidget/LabelDiscChargeTime").text;
            // "14:59" is accepted in case a second ticks over before the label is read.
            Assert.True(timer == "15:00" || timer == "14:59", timer);

            // Three full periods would cover more than the one missing disc, yet the count ends at
            // 5 and the timer is hidden.
            Game.UserDataRP.rpDiscChargeTimeStamp.Value = now - 3 * 1200;
            Wait(0.5f);
            Assert.Equal(5ul, Game.UserDataRP.rpDisc.Value);
            Assert.False(Shows("TopWidget/LabelDiscChargeTime"));
        }

        [Fact]
        public void BackKeyClosesTheTopPopupAndInTheLobbyAsksToQuit()
        {
            StartGame();
            Click("TableViewBasic/CellMusic#2/buttonCoin");
            Assert.True(WaitFor(() => Shows("AlertPopup") && !Shows("IndicatorPopup")));
            // Escape closes the alert that the coin button opened on cell #2.
            Input.KeyDown(KeyCode.Escape);
            Assert.True(WaitFor(() => !Shows("AlertPopup")), Screen());

            // a popup with a close button: the press closes it and asks nothing more
            Click("ButtonJewel");
            Assert.True(WaitFor(() => Shows("JewelPopup")));
            Input.KeyDown(KeyCode.Escape);
            Assert.True(WaitFor(() => !Shows("JewelPopup")), Screen());
            Wait(0.5f);
            // The half-second wait gives a wrongly opened quit prompt time to appear.
            Assert.False(Shows("AlertPopup"), Screen());

            Input.KeyDown(KeyCode.Escape);
            Assert.True(WaitFor(() => Shows("AlertPopup") && Label("AlertPopup/labelMessage").text.Length > 0));
            Assert.Equal("Quit the game?", Label("AlertPopup/labelMessage").text);
            Click("AlertPopup/button[1]");
            // Confirming the quit prompt only flags a quit request in the engine.
            Assert.True(Engine.QuitRequested);
        }
    }
}
