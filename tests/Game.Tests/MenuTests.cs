/*
 * Drives the game through its lobby UI to check settings, the user info popup with its
 * leaderboards, achievements and result sharing. Each test reaches the lobby through StartLobby,
 * then acts with Click and polls with WaitFor on screen paths. It checks either the game's data
 * objects or lines that host stubs write to Output, such as billing, URL and share calls. Restart
 * is used to prove that settings, language and claimed achievements survive a relaunch.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Every test needs the lobby buttons, which only appear once the tutorial's first page is
        /// skipped.
        /// </summary>
        void StartLobby()
        {
            StartGame();
            Click("TutorialPage01/ButtonSkip");
        }

        [Fact]
        public void SettingsSwitchSoundAndLanguageAreSavedAndSendPurchasesAndLinksOut()
        {
            StartLobby();
            Click("ButtonSetting");
            // The version label is filled only once the settings popup is open; a null Text makes
            // the lifted comparison false, so WaitFor keeps polling.
            Assert.True(WaitFor(() => Text("SettingPopup/labelVersion")?.Length > 0), Screen());
            Click("toggleBGM");
            Click("toggleSound");
            // Each toggle was clicked once from its default, so both must now read off.
            Assert.False(Game.EnableMusic);
            Assert.False(Game.EnableSound);

            // Chinese re-localizes the labels on the screen
            Click("buttonLanguage");
            // The language list is a sub-popup, so its button has to show before it can be
            // clicked.
            Assert.True(WaitFor(() => Shows("languageSubPopup/ButtonChinese")), Screen());
            Click("ButtonChinese");
            // The title text changing is the sign that relocalisation has run; the lobby's
            // bottom-menu label is checked too, so labels outside the popup change as well.
            Assert.True(WaitFor(() => Text("SettingPopup/LabelTitle") == "设置"), Screen());
            Assert.Equal("音乐", Label("BottomMenuWidget/LabelMusic").text);
            Assert.Equal("中文", Label("labelLanguage").text);

            // remove-ads goes to the store, which does not sell: nothing changes, the indicator closes
            Click("buttonRemoveAds");
            // Both conditions are needed: the billing stub's log line proves the purchase was
            // asked for, and the closed indicator proves the failed purchase was handled.
            Assert.True(WaitFor(() => !Shows("IndicatorPopup") && Output.Contains("[billing] Purchase iap.tunespiano.rmads")), Screen());
            Assert.False(Game.UserDataRP.rpRemoveAds.Value);
            Assert.True(Shows("buttonRemoveAds"));

            Click("ButtonRate");
            Click("ButtonPrivacy");
            // There is no WaitFor here, so this short wait gives both URL calls time to reach
            // Output.
            Wait(0.1f);
            Assert.Contains("[app] OpenURL market://details?id=com.veldaza.tunespiano", Output);
            Assert.Contains("[app] OpenURL https://www.veldaza.com/private_policy", Output);

            // After the relaunch the music, sound and language choices must still be in effect
            // without opening settings again.
            Restart();
            Assert.False(Game.EnableMusic);
            Assert.False(Game.EnableSound);
            Assert.Equal("音乐", Label("BottomMenuWidget/LabelMusic").text);
            Click("ButtonSetting");
            Assert.True(WaitFor(() => Text("SettingPopup/labelVersion")?.Length > 0), Screen());
            Assert.Equal("中文", Label("labelLanguage").text);
        }

        [Fact]
        public void UserInfoShowsThePlayerAndTheLeaderboardsGetTheFiveScores()
        {
            StartLobby();
            // The values are set before the popup opens; with 30 exp the popup is expected to show
            // level 2, 10 of 24 into it, and a 2% bonus.
            Game.UserDataRP.rpExp.Value = 30;
            Game.UserDataRP.rpJewel.Value = 12;
            Game.UserDataRP.rpCoin.Value = 3400;
            Game.UserDataRP.rpBestScore.Value = 900;
            Game.UserDataRP.rpPlayGameCount.Value = 7;
            Game.UserData.totalStarCount = 4;
            Click("ButtonUserInfo");
            Assert.True(WaitFor(() => Text("UserInfoPopup/labelLevel")?.Length > 0), Screen());
            Assert.Equal("Lv.2", Label("labelLevel").text);
            Assert.Equal("(Bonus Score 2%)", Label("labelBonusScore").text);
            Assert.Equal("10 / 24", Label("labelExp").text);
            Assert.Equal("12", Label("UserInfoPopup/labelJewel").text);
            Assert.Equal("3,400", Label("UserInfoPopup/labelCoin").text);
            // The disc count is not set here, so 5 is the value a fresh player starts with.
            Assert.Equal("5", Label("UserInfoPopup/labelDisc").text);
            Assert.Equal("Download Slot  0 / 10", Label("labelDownloadSlot").text);
            Assert.False(Shows("labelSubscriptInfo"));

            Click("UserInfoPopup/ButtonLeaderboard");
            Assert.True(WaitFor(() => Output.Contains("[games] ShowLeaderBoardsUI")), Output);
            // Each of the five boards must carry the value set above; LEVEL 2 matches the level
            // the popup showed.
            foreach (string board in new[] { "BESTSCORE 900", "EXP 30", "STAR_COUNT 4", "LEVEL 2", "PLAY_COUNT 7" })
                Assert.Contains("[games] SubmitScore LEADERBOARD_" + board, Output);
        }

        [Fact]
        public void ACompletedAchievementShowsTheBadgeIsClaimedPaysAndMovesToItsNextStep()
        {
            StartLobby();
            Assert.False(Shows("SpriteNewAchievement"));
            // Raising the play count to 5 completes the first play-count step, which should light
            // the lobby badge without a click.
            Game.UserDataRP.rpPlayGameCount.Value = 5;
            Assert.True(WaitFor(() => Shows("SpriteNewAchievement")), Screen());

            Click("ButtonAchievement");
            Assert.True(WaitFor(() => Shows("AchievementPopup/tableView/CellAchievement")), Screen());
            // Single fails the test if no cell, or more than one cell, has this title.
            CellAchievement games = Object.FindObjectsOfType<CellAchievement>().Single(c => c.labelTitle.text == "Play 5 games");
            Assert.Equal("5 / 5", games.labelProgress.text);
            Assert.Equal("x 300", games.labelTakeAmount.text);
            // Only the completed achievement may be claimable; every other cell's take button must
            // be disabled.
            Assert.True(Object.FindObjectsOfType<CellAchievement>().Where(c => c != games).All(c => !c.buttonTake.isEnabled));
            ulong coins = (ulong)Game.UserDataRP.rpCoin.Value;
            Click(games.buttonTake);
            // The same cell object moves on to the next step, keeping progress 5 toward the new
            // goal of 10, and the reward of 300 is added to the coins read just before.
            Assert.True(WaitFor(() => games.labelTitle.text == "Play 10 games"), Screen());
            Assert.Equal(coins + 300, (ulong)Game.UserDataRP.rpCoin.Value);
            Assert.Equal("5 / 10", games.labelProgress.text);
            Assert.False(games.buttonTake.isEnabled);
            Assert.False(Shows("AchievementPopup/spriteNewAchievement"));
            Assert.False(Shows("SpriteNewAchievement"));

            // After the relaunch the cell must still show the next step, so the claim was saved.
            Restart();
            Click("ButtonAchievement");
            Assert.True(WaitFor(() => Shows("AchievementPopup/tableView/CellAchievement")), Screen());
            Assert.Contains(Object.FindObjectsOfType<CellAchievement>(), c => c.labelTitle.text == "Play 10 games");
        }

        [Fact]
        public void TheResultIsSharedAsAScreenshotAfterTheStoragePermission()
        {
            StartLobby();
            ShortGame("Beethoven-Ode to Joy");
            Assert.True(WaitFor(() => Shows("GameResultPopup/buttonShare")), Screen());
            Click("buttonShare");
            Assert.True(WaitFor(() => Output.Contains("[share] ")), Screen());
            // The share flow asks for the storage permission before it writes its output, so the
            // permission must be granted by now.
            Assert.True(PermissionsManager.IsPermissionGranted(AN_Permission.WRITE_EXTERNAL_STORAGE));
            Assert.Contains("| image 720x1280", Output);
        }
    }
}
