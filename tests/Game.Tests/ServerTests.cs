/*
 * Exercises the game's server calls against the local GameServer. It covers recommended songs and
 * their first-play download, song rankings with paging and retry, custom-song votes, dead-link
 * reports and paid downloads, score sending with the rank shown afterwards, and two direct
 * ServerApiManager calls. Scores are seeded over plain HTTP before the game starts, so the server
 * already holds known data when the UI asks for it. StopServer and StartServer mid-test check how
 * each screen behaves when the server stops answering and comes back. Failed waits print the
 * screen or the server's request log.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;
using HostView = Host.HostView;

namespace Game.Tests
{
    public class ServerTests : GameTest
    {
        /// <summary>
        /// A single client shared by every seeding call in this class.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        [Fact]
        public void RecommendedSongsJoinTheListsAndDownloadOnFirstPlay()
        {
            GameServer server = StartServer();
            StartGame();
            Click("TutorialPage01/ButtonSkip");
            // Skipping the tutorial is enough for the lobby to have asked the server for
            // recommended songs.
            Assert.Contains(server.Requests, r => r.EndsWith("/rcmd/"));
            // StripSymbols removes NGUI's inline markup from the label, so only the visible title
            // is compared.
            Assert.Equal("Traditional-London Bridge", NGUIText.StripSymbols(Label("TableViewBasic/CellMusic#5/labelTitle").text));
            Assert.Equal("x300", Label("TableViewBasic/CellMusic#6/labelCoinAmount").text);
            // The listed duration is read before any download so it can later be compared with the
            // real file's length.
            string listed = Label("TableViewBasic/CellMusic#5/labelDuration").text;

            Click("TableViewBasic/CellMusic#5/buttonReady");
            Assert.True(WaitFor(() => Shows("GameReadyPopup") && Label("GameReadyPopup/labelBPM").text.Length > 0), Screen());
            // Pressing Ready fetches server101.mid, which is saved as 101.mid under dataPath. The
            // song is not downloaded before that.
            Assert.Contains(server.Requests, r => r == "/files/server101.mid");
            Assert.True(File.Exists(Path.Combine(dataPath, "101.mid")));
            Assert.Equal("Traditional-London Bridge", Label("GameReadyPopup/labelMusicTitle").text);
            Assert.Equal("110", Label("GameReadyPopup/labelBPM").text);
            // the list gave the length of the file, rounded up as the game rounds it
            Assert.Equal(Util.SecondToTimeString((int)Math.Ceiling(Singleton<MusicDataManager>.Instance.GetMusicData("101").midiFileInfo.fTotalSecs)), listed);
        }

        [Fact]
        public void GameReadyShowsMyRankAndTheRankingPagesFiftyAtATimeWithRetry()
        {
            // SeedScores gives 61 scores for song 1: sixty other players plus the player's own
            // 1205.
            StartServer();
            SeedScores();
            StartGame();
            Click("TutorialPage01/ButtonSkip");
            Click("TableViewBasic/CellMusic#0/buttonReady");
            Assert.True(WaitFor(() => Shows("GameReadyPopup") && !Shows("IndicatorPopup")));
            // Before the ranking signs the player in, no own rank is known, so only the total is
            // shown.
            Assert.Equal("- / 61", Label("GameReadyPopup/labelRankValue").text);

            // the ranking signs the player in, then lists the first 50
            Click("GameReadyPopup/buttonRankPopup");
            Assert.True(WaitFor(() => Shows("RankListPopup/CellMusicRank")), Screen());
            // The other scores run 1000, 1010, … 1590. The ones above 1205 are 1210 to 1590, which
            // is (1590 − 1210) / 10 + 1 = 39 scores, so the player is 40th.
            Assert.Equal("40 / 61", Label("RankListPopup/labelMyRank").text);
            Assert.Equal("1,205", Label("RankListPopup/labelBestScore").text);
            // The top row holds the highest seeded score, 1000 + 59 × 10 = 1590.
            Assert.Equal("1,590", Label("RankListPopup/CellMusicRank#0/labelScore").text);
            // Opening the ranking also updates the rank shown on the ready popup behind it.
            Assert.Equal("40 / 61", Label("GameReadyPopup/labelRankValue").text);
            TableView table = HostView.Find("RankListPopup/tableView").GetComponent<TableView>();
            // a finger drags the list to its end, which loads the next page
            Assert.Null(HostView.Drag("RankListPopup/tableView", 6000));
            // Row 50 appearing shows the second page arrived. 61 cells means both pages were
            // joined: the first 50 plus the remaining 11.
            Assert.True(WaitFor(() => table.GetComponentsInChildren<CellMusicRank>().Any(c => c.labelRankNo.text == "50")));
            Assert.True(WaitFor(() => 61 == table.dataDelegate.NumberOfCellsInTableView(table)), Screen());
            Click("RankListPopup/ButtonClose");

            // with the server stopped the ranking says so; Retry loads it once the server is back
            StopServer();
            Click("GameReadyPopup/buttonRankPopup");
            Assert.True(WaitFor(() => Shows("RankListPopup/objectErrorMessage")), Screen());
            StartServer();
            // The scores are seeded again on the restarted server before Retry.
            SeedScores();
            Click("RankListPopup/ButtonRetry");
            Assert.True(WaitFor(() => Shows("RankListPopup/CellMusicRank")), Screen());
            Assert.False(Shows("RankListPopup/objectErrorMessage"));
        }

        [Fact]
        public void CustomListVotesReportsDeadSongsAndDownloadsAListedSong()
        {
            GameServer server = StartServer();
            StartGame();
            // Marks the custom tutorial as seen and sets the experience of level 5 before the
            // custom tab is clicked.
            Game.UserData.openTutorialCustom = true;
            Game.UserDataRP.rpExp.Value = Game.UserData.GetExp(5);
            Click("ToggleCustom");
            // The request with st=50 is the sign that the custom list was asked for.
            Assert.True(WaitFor(() => server.Requests.Any(r => r.Contains("custom_midi_list/?st=50"))), Screen());
            Wait(0.5f);
            string[] titles = HostView.Find("TableViewCustom").GetComponentsInChildren<CellMusic>().Select(c => c.labelTitleCustom.text).ToArray();
            // The cells can sit in any order in the scene, so the titles are sorted by their place
            // in the expected array. Any unknown title has IndexOf −1 and sorts first, which fails
            // the comparison.
            Assert.Equal(new[] { "Jingle Bells", "Amazing Grace", "Lost Song" }, titles.OrderBy(t => Array.IndexOf(new[] { "Jingle Bells", "Amazing Grace", "Lost Song" }, t)));
            Assert.Equal(new[] { "Jingle Bells", "Amazing Grace", "Lost Song" }, Singleton<MusicDataManager>.Instance.ListMusicDataCustom.Select(m => m.GetTitle()));

            // each cell shows its own like and unlike counts from the first fill
            foreach (var (title, like, unlike) in new[] { ("Jingle Bells", "5", "1"), ("Amazing Grace", "3", "0"), ("Lost Song", "1", "2") })
            {
                CellMusic cell = Cell("TableViewCustom", title);
                // Each cell's like and unlike counts are read from the labels inside its two
                // toggles and joined as "like/unlike".
                Assert.Equal(like + "/" + unlike, cell.toggleLike.GetComponentInChildren<UILabel>().text + "/" + cell.toggleUnlike.GetComponentInChildren<UILabel>().text);
            }

            // a like is counted by the server
            CellMusic grace = Cell("TableViewCustom", "Amazing Grace");
            Click(grace.toggleLike);
            Assert.True(WaitFor(() => grace.toggleLike.GetComponentInChildren<UILabel>().text == "4"), string.Join("\n", server.Requests) + Screen());
            Assert.True(grace.toggleLike.value);
            // The like goes up from 3 to 4, and the vote request carries the song's SKEY with
            // LIKE=1 and UNLIKE=0.
            Assert.Contains(server.Requests, r => r.Contains("custom_midi_vote/?SKEY=1002&LIKE=1&UNLIKE=0"));

            // with the server stopped an unlike is undone
            StopServer();
            Click(grace.toggleUnlike);
            // When the vote cannot reach the server, the unlike toggle and flag are turned back
            // and the earlier like stays. The second check, a second later, confirms nothing
            // switched it afterwards.
            Assert.True(WaitFor(() => grace.GetMusicData().GetLike() && !grace.GetMusicData().GetUnlike() && !grace.toggleUnlike.value), Screen());
            Wait(1f);
            Assert.True(grace.GetMusicData().GetLike());
            // The new server is stored because later request checks read its log.
            server = StartServer();

            // offline, a song that cannot download stays listed
            Game.UserDataRP.rpCoin.Value = 1000;
            Application.internetReachability = UnityEngine.NetworkReachability.NotReachable;
            // The finally block restores reachability even when an assertion throws, so later
            // steps do not run offline.
            try
            {
                Click(Cell("TableViewCustom", "Lost Song").buttonCoin);
                Assert.True(WaitFor(() => Text("AlertPopup/labelMessage") == "Connect to the network to download this song."), Screen());
                Click("AlertPopup/button[0]");
                Assert.True(WaitFor(() => !Shows("AlertPopup")), Screen());
                Wait(1f);
            }
            finally { Application.internetReachability = UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork; }
            // A download refused while offline must not remove the song from the custom list.
            Assert.Equal(3, Singleton<MusicDataManager>.Instance.ListMusicDataCustom.Count);

            // a song whose file is gone is reported dead and leaves the list
            Click(Cell("TableViewCustom", "Lost Song").buttonCoin);
            Assert.True(WaitFor(() => Shows("AlertPopup") && Label("AlertPopup/labelMessage").text == "The song could not be downloaded."), Screen());
            Click("AlertPopup/button[0]");
            Assert.True(WaitFor(() => !Shows("AlertPopup")), Screen());
            // A failed download is reported to the server as an invalidated link, and the song
            // then leaves the list, which goes from 3 songs to 2.
            Assert.True(WaitFor(() => server.Requests.Any(r => r.StartsWith("/api/tunespiano/link_invalidate/"))), Screen());
            Assert.True(WaitFor(() => Singleton<MusicDataManager>.Instance.ListMusicDataCustom.Count == 2), Screen());

            // a listed song downloads and opens its game-ready screen
            Game.UserDataRP.rpJewel.Value = 1;
            Click(Cell("TableViewCustom", "Jingle Bells").buttonJewel);
            Assert.True(WaitFor(() => Shows("AlertPopup") && !Shows("IndicatorPopup")), Screen());
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Shows("GameReadyPopup") && Label("GameReadyPopup/labelMusicTitle").text.Length > 0), Screen());
            Assert.Equal("Jingle Bells", Label("GameReadyPopup/labelMusicTitle").text);
            Assert.Equal(0ul, Game.UserDataRP.rpJewel.Value);
        }

        [Fact]
        public void WithTheServerStoppedTheCustomTabShowsItsEmptyStateAndPlayGoesOn()
        {
            // No server is started here, so every server call in this test goes unanswered.
            StartGame();
            Game.UserData.openTutorialCustom = true;
            Game.UserDataRP.rpExp.Value = Game.UserData.GetExp(5);
            Click("ToggleCustom");
            Assert.True(WaitFor(() => Shows("LabelEmptyListCustom")), Screen());
            Assert.Equal("No custom songs yet.", Label("LabelEmptyListCustom").text);

            Click("ToggleMusic");
            Assert.True(WaitFor(() => Shows("TableViewBasic/CellMusic")));
            Click(Cell("TableViewBasic", "Mozart-Twinkle Twinkle Little Star").buttonReady);
            Assert.True(WaitFor(() => Shows("GameReadyPopup") && !Shows("IndicatorPopup")), Screen());
            // Without a server the ready popup shows "-" in place of a rank, and no total at all.
            Assert.Equal("-", Label("GameReadyPopup/labelRankValue").text);
        }

        /// <summary>Sixty other players' scores for the first song, and one of this player.</summary>
        [Fact]
        public void AfterAGameTheScoreIsSentAndTheResultShowsMyRankAndItsChange()
        {
            GameServer server = StartServer();
            // Three other players score 50, 100 and 5000 on song 2.
            foreach (int other in new[] { 50, 100, 5000 }) Send("send_score/?sno=2&score=" + other + "&star=1&u_id=P" + other + "&u_nick=P&u_lv=1&spd=100&f_gc=0&cc=kr");
            // the player's own best is higher than this game's score and does not count against it
            Send("send_score/?sno=2&score=4900&star=1&u_id=A0000000000000001&u_nick=Player&u_lv=1&spd=100&f_gc=0&cc=kr");
            StartGame();
            Click("TutorialPage01/ButtonSkip");
            Click(Cell("TableViewBasic", "Beethoven-Ode to Joy").buttonReady);
            Assert.True(WaitFor(() => Shows("GameReadyPopup") && !Shows("IndicatorPopup")), Screen());
            // the ranking signs the player in
            Click("GameReadyPopup/buttonRankPopup");
            Assert.True(WaitFor(() => Shows("RankListPopup/CellMusicRank")), Screen());
            Click("RankListPopup/ButtonClose");
            StartSong();
            // Six seconds of play with no early stop, then a miss on an empty lane ends the game.
            Play(6f, () => false);
            TouchAnEmptyLane();

            Assert.True(WaitFor(() => Shows("GameResultPopup/objectRank"), 15f), Screen());
            // The last score request sent with the player's own id is picked out of the server's
            // request log.
            string sent = server.Requests.Last(q => q.Contains("/send_score/?sno=2&") && q.Contains("&u_id=A0000000000000001&"));
            // The score value is cut from the query string: the text after "&score=" up to the
            // next '&'. For example, "…&score=1234&star=1…" gives 1234.
            long score = long.Parse(sent.Split("&score=")[1].Split('&')[0]);
            Assert.True(score > 100 && score < 4900, sent);
            // Only the 5000 score is above the player's kept best of 4900, so the rank is 2 of 4
            // and the lower game score does not replace it.
            Assert.Equal("2 / 4", NGUIText.StripSymbols(Label("GameResultPopup/labelRankValue").text));
            Assert.Equal("+2", Label("GameResultPopup/labelRankVariance").text);
        }

        [Fact]
        public void TwoCallsOfOneAddressAreBothAnsweredAndARankingWithNoPlayerIsRefused()
        {
            StartServer();
            StartGame();
            ServerApiManager api = Singleton<ServerApiManager>.Instance;
            int answered = 0;
            // Both calls go to the same address back to back inside one Engine.Do block. The
            // counter reaches 2 only if each callback reports success with a site list.
            Engine.Do(() =>
            {
                for (int i = 0; i < 2; i++)
                    api.SendDownUrlList(api.gameObject, "kr", (ok, code, sites) => { if (ok && sites != null) answered++; });
            });
            Assert.True(WaitFor(() => answered == 2), "answered " + answered);

            // The variable stays null if the callback never runs, and Assert.True then fails on
            // null. No wait follows the call, so the refusal must be reported before the call
            // returns.
            bool? refused = null;
            api.SendGetRankingList(api.gameObject, Singleton<MusicDataManager>.Instance.GetMusicData("1"), null, 0, 50,
                (ok, code, rank, all, mine, list) => refused = !ok && code == System.Net.HttpStatusCode.BadRequest);
            Assert.True(refused);
        }

        static void SeedScores()
        {
            // Creates sixty players P0 to P59 with scores 1000 + i × 10, then the player's own
            // 1205, on song 1.
            for (int i = 0; i < 60; i++) Send("send_score/?sno=1&score=" + (1000 + i * 10) + "&star=3&u_id=P" + i + "&u_nick=Player" + i + "&u_lv=4&spd=100&f_gc=0&cc=kr");
            Send("send_score/?sno=1&score=1205&star=4&u_id=A0000000000000001&u_nick=Player&u_lv=2&spd=125&f_gc=0&cc=xx");
        }

        static void Send(string api)
        {
            // Blocks until the server answers, so all seeding is done before the game starts. A
            // failed request throws out of Wait() and fails the test.
            http.GetStringAsync(ServerUrl("api/tunespiano/" + api)).Wait();
        }
    }
}
