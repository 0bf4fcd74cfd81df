/*
 * Drives the search tab through its UI, mostly against a local test server. The tab is opened past
 * both tutorials and the second listed site is picked. The tests then type file addresses into the
 * web view's address box and check the game-ready popup, the MIDI files saved under dataPath, the
 * user's site list and the download-slot purchases. Most steps click and then wait on a UI state
 * rather than a fixed delay. Each wait passes Screen() or the server's request log as its failure
 * message, so a timeout shows what was there at that moment.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using HostView = Host.HostView;
using Xunit;

namespace Game.Tests
{
    public class SearchTests : GameTest
    {
        /// <summary>
        /// Gets from a fresh start to the search list and starts the game itself. The main tutorial
        /// must be skipped before the search toggle can be clicked, and the search tutorial must be
        /// skipped before the web-search cell appears.
        /// </summary>
        void OpenSearchTab()
        {
            StartGame();
            Click("TutorialPage01/ButtonSkip");
            Click("ToggleSearch");
            Assert.True(WaitFor(() => Shows("TutorialSearchPage01")), Screen());
            Click("TutorialSearchPage01/ButtonSkip");
            Assert.True(WaitFor(() => Shows("CellWebSearch/spriteSearch")), Screen());
        }

        /// <summary>The site list, then the server's recommended site in the web view.</summary>
        void OpenSite()
        {
            // Waits for the second site cell (#1) to show the server's download count of 3 before
            // opening it. The wait on the web view's link count holds the test until the page has
            // loaded, so an address typed next is not lost.
            Click("CellWebSearch/spriteSearch");
            Assert.True(WaitFor(() => Text("CellSearchSite#1/labelDownloadCount") == "Downloads : 3"), Screen());
            Click("CellSearchSite#1/BG");
            Assert.True(WaitFor(() => Shows("SearchWebPopup") && HostView.Find("webViewObject").GetComponent<WebViewObject>().links.Count > 0), Screen());
        }

        /// <summary>
        /// The half-second pause gives the game a moment to react to the typed address before the
        /// caller starts its own wait.
        /// </summary>
        static void Browse(string file)
        {
            HostView.Type("inputWebURL", ServerUrl("files/" + file));
            Wait(0.5f);
        }

        [Fact]
        public void AMidiFileFromASiteIsImportedWhenItsGameStartsAndOtherwiseDropped()
        {
            // The server is started before anything else so that the site list OpenSite waits on
            // can load from it.
            GameServer server = StartServer();
            OpenSearchTab();
            OpenSite();
            // Cell #0 stays the fixed search-engine entry, so the site under test is always cell
            // #1.
            Assert.Equal("Search on Google", Label("CellSearchSite#0/LabelGoogle").text);

            // a file that is not MIDI is refused; a song under 10 seconds cannot be used
            Browse("notes.txt");
            // The wait is on the log line that names the text file. The extra second gives a
            // wrongly opened ready popup time to appear before the check that none did.
            Assert.True(WaitFor(() => Output.Contains("notes.txt -> notes.txt")), Output);
            Wait(1f);
            Assert.False(Shows("GameReadyPopup"));
            Browse("short.mid");
            Assert.True(WaitFor(() => Text("GameReadyPopup/labelLoadFailed") == "Songs shorter than 10 seconds cannot be played."), Screen());
            Click("GameReadyPopup/ButtonOk");
            // After OK the web popup must still be open, so the user can keep browsing after a
            // refused song.
            Assert.True(WaitFor(() => Shows("SearchWebPopup") && !Shows("GameReadyPopup")), Screen());

            // not starting drops the song
            string[] before = Directory.GetFiles(dataPath, "*.mid");
            Browse("found2.mid");
            Assert.True(WaitFor(() => Text("GameReadyPopup/labelMusicTitle") == "found2"), Screen());
            string dropped = Directory.GetFiles(dataPath, "*.mid").Except(before).Single();
            // Closing the ready popup without starting must delete the downloaded file.
            Click("GameReadyPopup/ButtonClose");
            Assert.True(WaitFor(() => !File.Exists(dropped)), Screen());

            // starting keeps it, registers it with the server and puts its site at the top of the user's sites;
            // spaces typed round the address are dropped
            HostView.Type("inputWebURL", " " + ServerUrl("files/found1.mid") + " ");
            Wait(0.5f);
            Assert.True(WaitFor(() => Text("GameReadyPopup/labelMusicTitle") == "found1"), Screen());
            StartSong();
            // The registration is seen as a request containing /dn_midi/ in the server's log. The
            // whole log is printed if it never comes.
            Assert.True(WaitFor(() => server.Requests.Any(r => r.Contains("/dn_midi/"))), string.Join("\n", server.Requests));
            Assert.Equal("http://127.0.0.1:" + ServerUrl("").Split(':')[2].TrimEnd('/'), Game.UserData.listSearchSiteData[1].domain);
            MusicData found = Singleton<MusicDataManager>.Instance.ListMusicDataSearch.Single(m => m.GetTitle() == "found1");
            // The user's download counter counts this one song.
            Assert.Equal(1, Game.UserDataRP.rpDownloadMidiCount.Value);

            // the user's site can be deleted after a confirm
            Play(2f, () => false);
            TouchAnEmptyLane();
            Assert.True(WaitFor(() => Shows("GameResultPopup/buttonGotoLobby")), Screen());
            Click("buttonGotoLobby");
            Assert.True(WaitFor(() => Shows("TableViewSearch/CellMusicWide")), Screen());
            Click("CellWebSearch/spriteSearch");
            // Cell #1 is now the user's own site with its single download, not the server's site
            // with 3.
            Assert.True(WaitFor(() => Text("CellSearchSite#1/labelDownloadCount") == "Downloads : 1"), Screen());
            Click("CellSearchSite#1/buttonDelete");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            // Once the user's site is deleted, cell #1 falls back to the server's site, and only
            // the search-engine entry is left in the saved list.
            Assert.True(WaitFor(() => Text("CellSearchSite#1/labelDownloadCount") == "Downloads : 3"), Screen());
            Assert.Single(Game.UserData.listSearchSiteData);
            Click("SearchListPopup/ButtonClose");

            // the song is kept; once removed it leaves the saved data
            Restart();
            Click("ToggleSearch");
            Assert.True(WaitFor(() => Text("TableViewSearch/CellMusicWide/labelTitle") == "found1"), Screen());
            Click("TableViewSearch/CellMusicWide/buttonDelete");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => !Shows("TableViewSearch/CellMusicWide")), Screen());
            // A second restart proves the deletion was saved too. found.id was captured earlier
            // for this check.
            Restart();
            Assert.Null(Singleton<MusicDataManager>.Instance.GetMusicData(found.id));
        }

        [Fact]
        public void SongsWhoseRegistrationFailedAreEachKeptInRecentAndFavorites()
        {
            StartGame();
            MusicDataManager songs = Singleton<MusicDataManager>.Instance;
            MusicData[] found = { new MusicData(MusicDataType.Music, SourceType.Search, "f1"), new MusicData(MusicDataType.Music, SourceType.Search, "f2") };
            foreach (MusicData song in found)
            {
                // Both songs get the same empty skey, the state the test name calls failed
                // registration. Each must still stay a separate entry.
                song.GetCustomMusicData(true).skey = string.Empty;
                songs.AddRecent(song);
            }
            // The recent list puts the newest first, so f2, which was added last, leads.
            Assert.Equal(new[] { "f2", "f1" }, songs.ListMusicDataRecent.Select(m => m.id));
            found[0].SetFavorite(true);
            found[1].SetFavorite(true);
            Assert.True(found[0].GetFavorite() && found[1].GetFavorite());
            found[0].SetFavorite(false);
            // Unfavoriting f1 must not take f2 with it, even though their skeys are equal.
            Assert.Equal("f2", songs.ListMusicDataFavorite.Single().id);
        }

        [Fact]
        public void AFullSearchListSellsASlotForTenDiamondsUpToAHundredAndASubscriberHasNoAddSlotCell()
        {
            OpenSearchTab();
            // With no download slots the full list offers a slot for sale. At zero diamonds the
            // confirm leads to a second alert, which opens the diamond shop.
            Game.UserDataRP.rpSlotDownload.Value = 0;
            Click("CellWebSearch/spriteSearch");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            // too few diamonds: the diamond shop
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Shows("JewelPopup")), Screen());
            Click("JewelPopup/ButtonClose");
            Assert.True(WaitFor(() => !Shows("JewelPopup")), Screen());

            // Twenty diamonds covers one 10-diamond slot, so the confirm opens the list and the
            // slot count becomes 1.
            Game.UserDataRP.rpJewel.Value = 20;
            Click("CellWebSearch/spriteSearch");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Shows("SearchListPopup")), Screen());
            Assert.Equal(1UL, (ulong)Game.UserDataRP.rpSlotDownload.Value);
            Click("SearchListPopup/ButtonClose");
            Assert.True(WaitFor(() => !Shows("SearchListPopup")), Screen());

            // the add-slot cell and the user-info popup buy one each
            Click("CellAddSlot/spriteAddSlot");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            // The second slot spends the other 10 diamonds: 20 − 10 − 10 = 0.
            Assert.True(WaitFor(() => Text("labelSlotCount") == "0 / 2 SLOTS"), Screen());
            Assert.Equal(0UL, (ulong)Game.UserDataRP.rpJewel.Value);
            Game.UserDataRP.rpJewel.Value = 10;
            Click("ButtonUserInfo");
            Assert.True(WaitFor(() => Text("labelDownloadSlot")?.Length > 0), Screen());
            Click("ButtonAddDownloadSlot");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            // The user-info popup sells the third slot for another 10, which makes 0 / 3.
            Assert.True(WaitFor(() => Text("labelDownloadSlot") == "Download Slot  0 / 3"), Screen());
            Click("UserInfoPopup/ButtonClose");

            Game.UserDataRP.rpSlotDownload.Value = 100;
            Click("CellAddSlot/spriteAddSlot");
            Assert.True(WaitFor(() => Text("AlertPopup/labelMessage")?.Length > 0), Screen());
            // At 100 slots the alert only informs and carries a single button, with no buy choice.
            Assert.Single(HostView.Find("AlertPopup").GetComponentsInChildren<UIButton>().Where(b => b.name.StartsWith("button[")));

            // Switching away and back rebuilds the list after subscribing, and the add-slot cell
            // must stay hidden for the full 3 seconds.
            Game.UserDataRP.rpSubscription.Value = true;
            Click("AlertPopup/button[0]");
            Click("ToggleRecent");
            Click("ToggleSearch");
            Assert.True(WaitFor(() => Shows("TableViewSearch/CellWebSearch")), Screen());
            Assert.True(WaitFor(() => !Shows("CellAddSlot"), 3f), Screen());
        }
    }
}
