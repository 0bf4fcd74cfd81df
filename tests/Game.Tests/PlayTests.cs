using System.Linq;
using UnityEngine;
using Xunit;
using HostView = Host.HostView;

namespace Game.Tests
{
    public class PlayTests : GameTest
    {
        const string Ode = "Beethoven-Ode to Joy";

        /// <summary>The lobby past its tutorial, then a song's game-ready screen once the song is analysed.</summary>
        void OpenGameReady(string title)
        {
            StartGame();
            Click("TutorialPage01/ButtonSkip");
            Click(Cell("TableViewBasic", title).buttonReady);
            Assert.True(WaitFor(() => Text("GameReadyPopup/labelTotalTiles")?.Length > 0), Screen());
        }

        static long Score { get { return long.Parse(Label("GameWidget/labelScore").text.Replace(",", "")); } }

        int AudioLines(string sample) { return Output.Split('\n').Count(l => l.StartsWith("[audio] ") && l.Contains(sample)); }

        [Fact]
        public void GameReadyShowsTheSongAndItsTileOptionsSpeedAndKeyChangeIt()
        {
            OpenGameReady(Ode);
            Assert.Equal(Ode, Label("labelMusicTitle").text);
            Assert.Equal("(0:19)", Label("labelMusicDuration").text);
            Assert.Equal("100", Label("labelBPM").text);
            Assert.Equal("4/4", Label("labelBeats").text);
            Assert.Equal("No Record", Label("labelBestScoreValue").text);
            Assert.Equal("REPEAT\n1", Label("labelRepeatCount").text);
            Assert.Equal("SPIN\n0", Label("labelSpinCount").text);

            // an option off re-analyses the song: the trill becomes a spin tile; the option is kept
            Click("toggleRepeat");
            Assert.True(WaitFor(() => Text("labelSpinCount") == "SPIN\n1" && Text("labelRepeatCount") == "REPEAT\n0"), Screen());
            Assert.False(Game.UserData.enableRepeat);

            // faster is worth more
            string scale = Label("labelScoreScale2").text;
            HostView.Slide("sliderGameSpeed", 0.75f);
            Wait(0.1f);
            Assert.Equal("1.50", Label("labelGameSpeed").text);
            Assert.NotEqual(scale, Label("labelScoreScale2").text);

            // six semitones up: the preview plays only shifted notes
            HostView.Slide("sliderMusicKey", 0.75f);
            Wait(0.1f);
            Assert.Equal("6", Label("labelSliderMusicKey").text);
            int from = Output.Length;
            Wait(2f);
            int[] song = { 55, 60, 62, 64, 65, 67, 69, 72, 74, 76, 77, 79 };
            int[] played = Output.Substring(from).Split('\n').Where(l => l.StartsWith("[audio] NativeAudio.Play piano/p_"))
                .Select(l => int.Parse(l.Substring("[audio] NativeAudio.Play piano/p_".Length, 3))).ToArray();
            Assert.NotEmpty(played);
            Assert.All(played, p => Assert.Contains(p - 6, song));
        }

        [Fact]
        public void WithoutADiscStartOffersTheDiscShopAndASubscriberStartsFree()
        {
            OpenGameReady(Ode);
            Game.UserDataRP.rpDisc.Value = 0;
            Click("GameReadyPopup/ButtonGameStart");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Shows("DiscPopup")), Screen());
            Assert.False(Shows("GameWidget"));
            Click("DiscPopup/ButtonClose");
            Assert.True(WaitFor(() => !Shows("DiscPopup")), Screen());

            // a subscriber's game-ready screen starts without a disc
            Game.UserDataRP.rpSubscription.Value = true;
            Click("GameReadyPopup/ButtonClose");
            Assert.True(WaitFor(() => !Shows("GameReadyPopup")), Screen());
            Click(Cell("TableViewBasic", Ode).buttonReady);
            Assert.True(WaitFor(() => Shows("buttonGameStartSubscription") && !Shows("ButtonGameStart")), Screen());
            ulong discs = (ulong)Game.UserDataRP.rpDisc.Value;
            Click("buttonGameStartSubscription");
            Assert.True(WaitFor(() => LowestTile() is TileStart), Screen());
            Assert.Equal(discs, (ulong)Game.UserDataRP.rpDisc.Value);
        }

        [Fact]
        public void TouchedTilesPlayAndScoreStarsAndBonusCoinsComeAndAPassedTileEndsTheGame()
        {
            OpenGameReady(Ode);
            // with repeat tiles off the trill becomes a spin tile
            Click("toggleRepeat");
            Assert.True(WaitFor(() => Text("labelSpinCount") == "SPIN\n1"), Screen());
            StartSong();

            // nothing scrolls before the start tile is touched
            Tile start = LowestTile();
            Tile first = Object.FindObjectsOfType<TileSingle>().OrderBy(t => t.transform.position.y).First();
            float y = first.transform.position.y;
            Wait(0.5f);
            Assert.Equal(y, first.transform.position.y);
            Assert.True(Play(1f, () => start.IsCompleted()));
            Wait(0.3f);
            Assert.True(first.transform.position.y < y);

            // touched tiles play their notes and score; the spin tile is turned round
            int notes = AudioLines("NativeAudio.Play");
            Assert.True(Play(3f, () => Score > 0), Screen());
            Assert.True(AudioLines("NativeAudio.Play") > notes);
            // a held long tile whose touch the system cancels is let go
            Assert.True(Play(20f, () => LowestTile() is TileLong), Screen());
            TileLong held = (TileLong)LowestTile();
            Rect r = HostView.ScreenRect(held.spriteTile);
            Input.Press(0, new Vector2(r.center.x, Mathf.Clamp(r.yMin + 40, 10, 1270)));
            Input.Cancel(0);
            Assert.True(WaitFor(() => !held.spriteTile.enabled, 0.2f), Screen());
            Assert.True(Play(15f, () => Object.FindObjectsOfType<TileRotatingBoard>().Any(t => t.slider.value >= 1f)), Screen());

            // a star after the song's length of play, then bonus time's coin tiles
            Assert.True(Play(12f, () => AudioLines("PlayOneShot star") > 0), Screen());
            Assert.True(Play(10f, () => (Text("widgetCoinAnchor/labelCoin") ?? "0") != "0"), Screen());

            // a tile that passes unplayed is a miss: with a star the continue popup offers 2 diamonds
            Assert.True(WaitFor(() => Shows("ContinueGame1Popup") || Shows("ContinueGame2Popup")), Screen());
            Assert.Equal("x 2", Label("labelJewelAmount").text);
            Assert.True(Shows("objectStars/spritesStarOn[0]") && !Shows("objectStars/spritesStarOn[1]"));
            // its countdown runs out: the result
            Assert.True(WaitFor(() => Shows("GameResultPopup"), 8f), Screen());
        }

        [Fact]
        public void AnEmptyLaneIsAMissAndTheResultAddsTheLevelBonusExpAndANewBestThatIsSaved()
        {
            OpenGameReady(Ode);
            StartSong();
            Assert.Equal(4UL, (ulong)Game.UserDataRP.rpDisc.Value);
            Play(6f, () => false);
            TouchAnEmptyLane();
            Assert.True(WaitFor(() => Object.FindObjectsOfType<TileMiss>().Any()), Screen());
            Wait(0.6f);
            long score = Score;

            // no star: the result at once, the score with the level-1 bonus of 1%
            Assert.True(WaitFor(() => Shows("GameResultPopup")), Screen());
            Assert.False(Shows("ContinueGame1Popup") || Shows("ContinueGame2Popup"));
            string recorded = (score * 101 / 100).ToString("N0");
            Assert.True(WaitFor(() => Label("GameResultPopup/labelScore").text == recorded && Shows("buttonGotoLobby")), score + "\n" + Screen());
            Assert.True(Shows("widgetNewBestBadge"));
            Assert.DoesNotContain("spriteStarOn", Screen());
            Assert.Equal(1UL, (ulong)Game.UserData.exp);
            Assert.Equal("0.05", Screen().Split('\n').First(l => l.Contains("SliderExp")).Split(' ').Last().TrimEnd(']'));

            // back to the lobby: the song is in Recent
            Click("buttonGotoLobby");
            Assert.True(WaitFor(() => !Shows("GameResultPopup")), Screen());
            Click("ToggleRecent");
            Assert.True(WaitFor(() => Shows("TableViewRecent/CellMusicWide")), Screen());
            Cell("TableViewRecent", Ode);

            // saved: after a restart the song's game-ready screen shows the best score
            Restart();
            Click("ToggleMusic");
            Assert.True(WaitFor(() => Shows("TableViewBasic/CellMusic")), Screen());
            Click(Cell("TableViewBasic", Ode).buttonReady);
            Assert.True(WaitFor(() => Text("GameReadyPopup/labelBestScoreValue") == recorded), Screen());
        }

        [Fact]
        public void AfterAMissWithAStarTwoDiamondsContinueFromAStartTileOnce()
        {
            OpenGameReady(Ode);
            Game.UserDataRP.rpJewel.Value = 2;
            StartSong();
            Assert.True(Play(25f, () => AudioLines("PlayOneShot star") > 0), Screen());

            // bonus time's coin tiles pass, then a tile passes unplayed: continue for 2 diamonds
            Assert.True(WaitFor(() => Shows("buttonContinue"), 20f), Screen());
            Click("buttonContinue");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => LowestTile() is TileStart), Screen());
            Wait(0.5f);
            Assert.Equal(0UL, (ulong)Game.UserDataRP.rpJewel.Value);

            // the start tile resumes the song; the next miss ends the game without a second offer
            long score = Score;
            Assert.True(Play(5f, () => Score > score), Screen());
            Assert.True(WaitFor(() => Shows("GameResultPopup"), 20f), Screen());
            Assert.False(Shows("ContinueGame1Popup") || Shows("ContinueGame2Popup"));
        }

        [Fact]
        public void AtThreeStarsAGiftBoxIsTakenThenTheResultPaysItTheLevelUpAndNamesTheUnlockedSong()
        {
            OpenGameReady(Ode);
            // one point of exp short of level 3, which unlocks the Turkish March
            Game.UserDataRP.rpExp.Value = 43;
            ulong coins = (ulong)Game.UserDataRP.rpCoin.Value;
            StartSong();
            Assert.True(Play(90f, () => AudioLines("take_giftbox") > 0), Screen());
            Assert.True(WaitFor(() => Shows("buttonContinue"), 30f), Screen());
            Assert.True(WaitFor(() => Shows("GiftBoxPopup"), 10f), Screen());

            // the gift box opens on a touch and pays on the next
            Assert.Equal("x 1", Label("labelGiftboxAmount").text);
            Click("GiftBoxPopup/buttonGiftbox");
            Assert.True(WaitFor(() => Shows("objectJewel") || Shows("objectCoin") || Shows("objectDisc")), Screen());
            bool coin = Shows("objectCoin");
            ulong jewels = (ulong)Game.UserDataRP.rpJewel.Value, discs = (ulong)Game.UserDataRP.rpDisc.Value;
            coins = (ulong)Game.UserDataRP.rpCoin.Value;
            Click("GiftBoxPopup/buttonGiftbox");
            Assert.True(WaitFor(() => !Shows("GiftBoxPopup")), Screen());
            if (coin) Assert.Equal(coins + 50, (ulong)Game.UserDataRP.rpCoin.Value);
            else Assert.Equal(jewels + discs + 1, (ulong)Game.UserDataRP.rpJewel.Value + (ulong)Game.UserDataRP.rpDisc.Value);

            // level 3: 160 coins and a new song
            Assert.True(WaitFor(() => Shows("LevelupPopup")), Screen());
            Assert.Equal("3", Label("LevelupPopup/lebelLevel").text);
            Assert.Equal("x 160", Label("LevelupPopup/lebelRewardCoin").text);
            Assert.True(Shows("LevelupPopup/labelRewardUnlockSong"));
            coins = (ulong)Game.UserDataRP.rpCoin.Value;
            Click("LevelupPopup/ButtonTakeReward");
            Assert.True(WaitFor(() => Shows("UnlockMusicPopup")), Screen());
            Assert.Equal(coins + 160, (ulong)Game.UserDataRP.rpCoin.Value);
            Assert.True(WaitFor(() => Screen().Contains("\"Mozart-Turkish March\"")), Screen());
        }
    }
}
