/*
 * Drives the lobby as a user would, clicking controls by their HostView paths and running the
 * engine clock until the screen changes, then checks the labels and lists and the saved UserData
 * behind them. The facts cover the tabs with their first-visit tutorials, the last tab coming back
 * after a restart, the favorite toggle and deleting from Recent, and the coin, diamond, video and
 * level locks. Some facts write state straight into UserData, UserDataRP or the song manager to
 * reach a case quickly, then check that the screen follows.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using HostView = Host.HostView;

namespace Game.Tests
{
    public class LobbyTests : GameTest
    {
        static MusicDataManager Songs { get { return Singleton<MusicDataManager>.Instance; } }

        /// <summary>
        /// The tabs are visited in a fixed order because each first visit sets a tutorial flag; the
        /// second Favorite visit near the end must therefore show no tutorial.
        /// </summary>
        [Fact]
        public void TabsShowTheirListsEmptyLabelsLocksAndFirstVisitTutorials()
        {
            StartGame();
            // the first visit of the Music tab shows its tutorial; skipping sets the flag
            Assert.True(Shows("TutorialPage01"));
            Click("TutorialPage01/ButtonSkip");
            Assert.True(Game.UserData.openTutorialRecommand);
            // The Basic list must be in exactly this order, which the CellMusic#1 to #4 paths in
            // the other facts rely on: #1 is Ode to Joy, #2 Frere Jacques.
            Assert.Equal(new[] { "Mozart-Twinkle Twinkle Little Star", "Beethoven-Ode to Joy", "Traditional-Frere Jacques", "Traditional-Mary Had a Little Lamb", "Beethoven-Fur Elise" },
                Titles("TableViewBasic"));

            Click("ToggleMusicMania");
            Assert.True(WaitFor(() => Shows("TableViewMania/CellMusic")));
            // At the starting level the Mania song is still level-locked, so its cell shows the
            // lock label.
            Assert.Equal("Requires level 3", Label("TableViewMania/CellMusic/buttonLevel/labelLockLevel").text);

            Click("ToggleFavorite");
            Assert.True(WaitFor(() => Shows("TutorialFavoritePage")));
            Assert.Equal("Add songs with the heart.", Label("LabelEmptyListFavorite").text);
            Click("TutorialFavoritePage/ButtonClose");
            Assert.True(Game.UserData.openTutorialFavorite);

            Click("ToggleRecent");
            Assert.True(WaitFor(() => Shows("TutorialRecentPage")));
            Assert.True(Shows("LabelEmptyListRecent"));

            Click("ToggleSearch");
            Assert.True(WaitFor(() => Shows("TableViewSearch/CellAddSlot")));
            Assert.Equal("0 / 10 SLOTS", Label("CellWebSearch/labelSlotCount").text);

            Click("ToggleCustom");
            Assert.True(WaitFor(() => Shows("LabelLockListCustom")), Screen());
            Click("ToggleFavorite");
            Wait(0.3f);
            Assert.False(Shows("TutorialFavoritePage"));

            // level 5 opens Custom; without network it says so
            Game.UserDataRP.rpExp.Value = Game.UserData.GetExp(5);
            Application.internetReachability = UnityEngine.NetworkReachability.NotReachable;
            // The finally block puts LAN reachability back even when an assertion inside fails, so
            // the changed setting does not leak past this test.
            try
            {
                Click("ToggleCustom");
                Assert.True(WaitFor(() => Shows("LabelNeedNetworkConnect")), Screen());
                Assert.False(Shows("LabelLockListCustom"));
            }
            finally { Application.internetReachability = UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        /// <summary>
        /// Restart quits, which saves, and starts again on the same data folder. The selected tab
        /// must survive this, and a saved index of 7, which names no tab, must fall back to Music.
        /// </summary>
        [Fact]
        public void TheLastTabComesBackAndABadSavedTabFallsBackToMusic()
        {
            StartGame();
            Click("ToggleRecent");
            Restart();
            Assert.True(WaitFor(() => HostView.Find("ToggleRecent").GetComponent<UIToggle>().value));

            Game.UserData.lastSelectMainMenuIndex = 7;
            Restart();
            Assert.True(WaitFor(() => HostView.Find("ToggleMusic").GetComponent<UIToggle>().value), Screen());
        }

        [Fact]
        public void FavoriteToggleAddsAndRemovesAndDeleteRemovesFromRecentAndSearch()
        {
            StartGame();
            // Both tutorial flags are set up front so that the Favorite and Recent tutorials do
            // not show over the lists being checked.
            Game.UserData.openTutorialFavorite = Game.UserData.openTutorialRecent = true;
            Click("TableViewBasic/CellMusic#1/toggleFavorite");
            Assert.True(WaitFor(() => Shows("ToastMessage")));
            // StripSymbols removes NGUI markup so the toast compares as plain text.
            Assert.Equal("Beethoven-Ode to Joy was added to Favorite.", NGUIText.StripSymbols(Label("ToastMessage/labelMessage").text));

            Click("ToggleFavorite");
            Assert.True(WaitFor(() => Shows("TableViewFavorite/CellMusicWide")));
            Assert.Equal(new[] { "Beethoven-Ode to Joy" }, Titles("TableViewFavorite"));
            // The Favorite list has no delete button; removal there goes through the heart toggle,
            // while Recent uses a delete button and a confirmation.
            Assert.False(Shows("TableViewFavorite/CellMusicWide/buttonDelete"));
            Click("TableViewFavorite/CellMusicWide/toggleFavorite");
            Assert.True(WaitFor(() => Shows("LabelEmptyListFavorite")));
            Assert.Contains("was removed from Favorite", Label("ToastMessage/labelMessage").text);
            Assert.Empty(Songs.ListMusicDataFavorite);

            // Recent is filled through the song manager rather than by playing. Basic[0] is
            // Twinkle Twinkle, the song the alert then names.
            Songs.AddRecent(Songs.ListMusicDataBasic[0]);
            Click("ToggleRecent");
            Assert.True(WaitFor(() => Shows("TableViewRecent/CellMusicWide")));
            Click("TableViewRecent/CellMusicWide/buttonDelete");
            Assert.True(WaitFor(() => Label("AlertPopup/labelMessage").text.Length > 0));
            Assert.Equal("Remove Mozart-Twinkle Twinkle Little Star from Recent?", NGUIText.StripSymbols(Label("AlertPopup/labelMessage").text));
            // button[1] confirms in these alerts; button[0] closes one without acting, as with the
            // video alert further down.
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Shows("LabelEmptyListRecent")));
            Assert.Empty(Songs.ListMusicDataRecent);
        }

        /// <summary>
        /// The order matters: the song at #2 bought with coins stays unlocked for the rest of the
        /// fact, and the coins are set only after the shop path has been seen.
        /// </summary>
        [Fact]
        public void UnlockPaysOrSendsToTheShopThenOpensTheGameReadyScreen()
        {
            StartGame();
            Click("TutorialPage01/ButtonSkip");

            // a coin lock with too few coins goes to the coin shop
            Click("TableViewBasic/CellMusic#2/buttonCoin");
            // The wait also requires IndicatorPopup to be gone, so the next click is not made
            // while it still shows.
            Assert.True(WaitFor(() => Shows("AlertPopup") && !Shows("IndicatorPopup")));
            Assert.Equal("Unlock Traditional-Frere Jacques for 500 coins?", NGUIText.StripSymbols(Label("AlertPopup/labelMessage").text));
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Label("AlertPopup/labelMessage").text.StartsWith("Not enough coins")));
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Shows("CoinPopup")));
            Click("CoinPopup/ButtonClose");

            // with the coins it pays, unlocks and opens the game-ready screen
            Game.UserDataRP.rpCoin.Value = 600;
            Click("TableViewBasic/CellMusic#2/buttonCoin");
            Assert.True(WaitFor(() => Shows("AlertPopup") && !Shows("IndicatorPopup")));
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Shows("GameReadyPopup")));
            // With 600 coins, the 500 the alert asked for leaves 100; the coin value is unsigned,
            // hence 100ul.
            Assert.Equal(100ul, Game.UserDataRP.rpCoin.Value);
            Assert.Contains(Songs.ListMusicDataBasic[2].id, Game.UserData.listUnlockMusicDataID);
            Assert.True(WaitFor(() => Label("GameReadyPopup/labelMusicTitle").text == "Traditional-Frere Jacques"));
            Click("GameReadyPopup/ButtonClose");
            Assert.True(WaitFor(() => Shows("TableViewBasic/CellMusic#2/buttonReady")));

            // a diamond lock with too few diamonds goes to the diamond shop
            Click("TableViewBasic/CellMusic#3/buttonJewel");
            Assert.True(WaitFor(() => Shows("AlertPopup") && !Shows("IndicatorPopup")));
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Label("AlertPopup/labelMessage").text.StartsWith("Not enough diamonds")));
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Shows("JewelPopup")));
            Click("JewelPopup/ButtonClose");

            // a video lock with no ad ready says so; a level lock names the level
            Click("TableViewBasic/CellMusic#4/buttonAds");
            Assert.True(WaitFor(() => Shows("AlertPopup")));
            Assert.True(WaitFor(() => Label("AlertPopup/labelMessage").text == "The video is not ready yet."));
            Click("AlertPopup/button[0]");
            Click("ToggleMusicMania");
            Assert.True(WaitFor(() => Shows("TableViewMania/CellMusic/buttonLevel")));
            Click("TableViewMania/CellMusic/buttonLevel");
            Assert.True(WaitFor(() => Shows("AlertPopup") && Label("AlertPopup/labelMessage").text.Length > 0));
            // The alert names the same level, 3, that the Mania cell's lock label gave in the
            // first fact.
            Assert.Equal("This song opens at level 3.", Label("AlertPopup/labelMessage").text);
        }

        /// <summary>
        /// Reads each cell's visible title, labelTitle when enabled and labelTitleCustom otherwise,
        /// with NGUI symbols stripped, in the order GetComponentsInChildren returns the cells.
        /// </summary>
        static string[] Titles(string table)
        {
            GameObject t = HostView.Find(table);
            return t.GetComponentsInChildren<CellMusic>().Select(c => c.labelTitle.enabled ? c.labelTitle.text : c.labelTitleCustom.text)
                .Select(NGUIText.StripSymbols).ToArray();
        }
    }
}
