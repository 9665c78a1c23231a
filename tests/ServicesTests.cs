/*
 * Checks the menu's service hooks through the GameRun harness: the options panel's web view and
 * external links, Game Center, Google Play sign-in, iCloud backup and restore, video recording,
 * the battle camera and light, audio and ads. Each test starts a fresh game, clicks named buttons
 * and reads either on-screen text through Look and Text or the lines the game writes to Log. The
 * iCloud tests point ICLOUD_PATH at a new temporary folder per test and clear it in finally, so
 * one test never sees another's backup.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ServicesTests
{
    [Fact]
    public void TheOptionsPanelOpensPagesInTheWebviewAndLinksThroughOpenUrl()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click OptionButton");
            Assert.Contains("HelpButton", game.Look());
            // Help opens its page in the web view, which is logged as a Web view line, and the
            // options panel goes away.
            game.Do("click HelpButton");
            Assert.Contains("Web view: http://m.studio.example/help/battlecarcraft", game.Log);
            Assert.DoesNotContain("HelpButton", game.Look());
            Assert.True(UIWebviewPanel.Instance.IsOpened);
            game.Do("click OptionButton");
            // Opening the info page and then going Back must log the help page last, and Forward
            // must log the info page last, so the web view keeps a history.
            game.Do("click InfoPageButton");
            game.Do("click BackPageButton");
            Assert.Equal("Web view: http://m.studio.example/help/battlecarcraft", game.Log[game.Log.Count - 1]);
            game.Do("click ForwardPageButton");
            Assert.Equal("Web view: http://m.studio.example/battlecarcraft/info", game.Log[game.Log.Count - 1]);
            game.Do("click ClosePageButton");
            Assert.False(UIWebviewPanel.Instance.IsOpened);

            game.Do("click OptionButton");
            // The social and review buttons hand their targets to OpenURL. After the review click,
            // RateUsHelper must no longer offer its prompt.
            game.Do("click TwitterButton");
            game.Do("click FacebookButton");
            game.Do("click ReviewButton");
            Assert.Contains("OpenURL: twitter://user?screen_name=example_user", game.Log);
            Assert.Contains("OpenURL: fb://profile/000000000000000", game.Log);
            Assert.Contains(game.Log, l => l.StartsWith("OpenURL: ") && l.EndsWith("/review"));
            Assert.False(RateUsHelper.CanShow());

            // The Game Center button signs in, with a player id starting G:, and shows the
            // leaderboards.
            game.Do("click GameCenterButton");
            Assert.True(GameCentersManager.Instance.IsAuthenticated);
            Assert.StartsWith("G:", GameCentersManager.Instance.LocalPlayerInfo.PlayerId);
            Assert.Contains("Game Center: leaderboards shown", game.Log);
            game.Do("click EveryplayButton");
            Assert.Contains("Everyplay: shown", game.Log);
            // CloseButton closes the options panel.
            game.Do("click CloseButton");
            Assert.DoesNotContain("HelpButton", game.Look());
        }
    }

    [Fact]
    public void GooglePlayConnectsAndDisconnectsAfterConfirming()
    {
        using (var game = new GameRun().ToMenu())
        {
            // The first click connects. The second asks "Sign out?", and yes disconnects.
            game.Do("click GooglePlayButton");
            Assert.True(SA_Singleton<GooglePlayConnection>.Instance.IsConnected);
            game.Do("click GooglePlayButton");
            Assert.Contains("Sign out?", game.Look());
            game.Do("click yesButton");
            Assert.False(SA_Singleton<GooglePlayConnection>.Instance.IsConnected);
        }
    }

    /// <summary>
    /// Opens options, then the cloud panel, then the given button; the caller answers the prompt
    /// that follows.
    /// </summary>
    static void Cloud(GameRun game, string button)
    {
        game.Do("click OptionButton");
        game.Do("click CloudButton");
        game.Do("click " + button);
    }

    [Fact]
    public void BackedUpSaveFilesRestoreIntoAFreshDataFolderAndAnArchiveForAnotherGuidIsRefused()
    {
        var cloud = Path.Combine(Path.GetTempPath(), "icloud-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("ICLOUD_PATH", cloud);
        try
        {
            using (var first = new GameRun().ToMenu())
            {
                // Changes the save through the new-car and buy screens before backing it up.
                first.Do("click NewButton");
                first.Do("click rightButton");
                first.Do("click BuyButton");
                first.Do("click yesButton");
                first.Do("click yesButton");
                first.Do("click BackButton");
                first.Do("click noButton");
                Cloud(first, "SaveButton");
                first.Do("click yesButton");
                Assert.Contains("Your data was backed up.", first.Look());
            }
            using (var second = new GameRun().ToMenu())
            {
                // Overwrites the backup's kv_guid.txt with a new GUID, so the archive belongs to
                // another install and is refused. The car count stays at the fresh save's 1.
                File.WriteAllText(Path.Combine(cloud, "kv_guid.txt"), Guid.NewGuid().ToString());
                Cloud(second, "LoadButton");
                second.Do("click yesButton");
                Assert.Contains("Your data could not be restored.", second.Look());
                Assert.Equal(1, BuildDataDataManager.Instance.GetAllCount());
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("ICLOUD_PATH", null);
        }
    }

    [Fact]
    public void ARestoreBringsBackTheCarsAndBalances()
    {
        var cloud = Path.Combine(Path.GetTempPath(), "icloud-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("ICLOUD_PATH", cloud);
        try
        {
            using (var first = new GameRun().ToMenu())
            {
                // A fresh game holds 9363636 coins and 2 gems (the ShopTests balances imply
                // these), so after Consume(636) and Increase(5) the backup holds 9363000 and 7,
                // the values checked after restore.
                MoneyDataManager.Instance.Consume(636);
                GemDataManager.Instance.Increase(5);
                int id;
                // The added Tank makes two cars, so the list reads 1 / 2 after restore.
                BuildDataDataManager.Instance.Add(Player.Catalogue.Template("Tank").ToEntity(), out id);
                Cloud(first, "SaveButton");
                // The panel is closed in the same frame, before the backup ends.
                first.Player.Click("yesButton");
                // Closing the panel must not stop the backup: once Settle returns, the success
                // message is still expected.
                UIiCloudPanel.Instance.Close();
                first.Player.Settle();
                Assert.Contains("Your data was backed up.", first.Look());
                first.Do("click yesButton");
                // A second Save shows the backup prompt again, so the panel still works after
                // being closed mid-backup.
                Cloud(first, "SaveButton");
                Assert.Contains("Back up your data to iCloud?", first.Look());
            }
            using (var second = new GameRun().ToMenu())
            {
                Cloud(second, "LoadButton");
                second.Do("click yesButton");
                Assert.Contains("Your data was restored.", second.Look());
                second.Do("click yesButton");

                Assert.Equal("Menu", Application.loadedLevelName);
                Assert.Equal("1 / 2", second.Text("listIndexText"));
                Assert.Equal(9363000L, MoneyDataManager.Instance.Amount);
                Assert.Equal(7L, GemDataManager.Instance.Amount);
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("ICLOUD_PATH", null);
        }
    }

    [Fact]
    public void WithoutICloudOrABackupTheRestoreSaysSo()
    {
        var cloud = Path.Combine(Path.GetTempPath(), "icloud-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("ICLOUD_PATH", cloud);
        try
        {
            using (var game = new GameRun().ToMenu())
            {
                // With an empty cloud folder, restore reports that there is nothing to restore.
                Cloud(game, "LoadButton");
                Assert.Contains("There is no data to restore.", game.Look());
                game.Do("click yesButton");
                // ICLOUD=off then makes Save report that iCloud is unavailable. Both variables are
                // cleared in finally.
                Environment.SetEnvironmentVariable("ICLOUD", "off");
                game.Do("click SaveButton");
                Assert.Contains("iCloud is not available.", game.Look());
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("ICLOUD", null);
            Environment.SetEnvironmentVariable("ICLOUD_PATH", null);
        }
    }

    [Fact]
    public void TheVideoButtonRecordsAndStopsAndPlaysTheRecording()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click EditButton");
            // The first click starts recording and relabels the button Stop. The second stops
            // recording and plays back the last recording.
            game.Do("click VideoButton");
            Assert.True(EveryplayManager.Instance.IsRecording());
            Assert.Equal("Stop", game.Text("recText"));
            game.Do("click VideoButton");
            Assert.False(EveryplayManager.Instance.IsRecording());
            Assert.Contains("Everyplay: playing the last recording", game.Log);
        }
    }

    [Fact]
    public void TheBattleCameraSwitchesAndTheLightTurnsOverTime()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click EditButton");
            game.Do("click TryRunButton");
            var follow = Camera.main.GetComponent<CarSmoothFollow>();
            var orbit = Camera.main.GetComponent<FollowOrbit>();
            // Each switch toggles between orbit and follow, with exactly one of them enabled.
            game.Do("click CameraSwitchButton");
            Assert.True(orbit.enabled && !follow.enabled);
            game.Do("click CameraSwitchButton");
            Assert.True(follow.enabled && !orbit.enabled);

            var light = UnityEngine.Object.FindObjectOfType<Light>();
            game.Do("click LightButton");
            // Night sets the night skybox and an intensity of 1.4 at once, but the rotation turns
            // toward nightRotation over time: more than 1 degree off at first, within 0.5 after 2
            // seconds.
            game.Do("click NightButton");
            Assert.Equal("Materials/SkyboxNight".Replace("Materials/", ""), RenderSettings.skybox.name);
            Assert.Equal(1.4f, light.intensity);
            Assert.True(Quaternion.Angle(light.transform.rotation, Quaternion.Euler(BattleSceneLightManager.nightRotation)) > 1f);
            game.Do("wait 2");
            Assert.True(Quaternion.Angle(light.transform.rotation, Quaternion.Euler(BattleSceneLightManager.nightRotation)) < 0.5f);
        }
    }

    [Fact]
    public void TheMenuMusicStopsWhenTheMenuClosesAndDrivingThroughAZoneFadesTheAmbienceInAndOut()
    {
        using (var game = new GameRun().ToMenu())
        {
            Assert.True(AudioManager.Instance.IsPlaying("BGM1"));
            game.Do("click EditButton");
            // Opening the editor stops the menu music BGM1.
            Assert.False(AudioManager.Instance.IsPlaying("BGM1"));

            game.Do("click TryRunButton");
            var ambience = UnityEngine.Object.FindObjectOfType<SoundController>().source;
            var car = BattleSceneController.Instance.PlayerCar.transform;
            Assert.False(ambience.isPlaying);
            // Full throttle; frames run until z passes 15, where the ambience must be playing,
            // then until 40. After stopping and waiting a second, it must have stopped.
            game.Do("axis Vertical 1");
            while (car.position.z < 15f) Engine.Frame();
            Assert.True(ambience.isPlaying);
            while (car.position.z < 40f) Engine.Frame();
            game.Do("axis Vertical 0");
            game.Do("wait 1");
            Assert.False(ambience.isPlaying);
        }
    }

    [Fact]
    public void AnAdIsNeverReadySoNeitherCallbackRuns()
    {
        using (var game = new GameRun().ToMenu())
        {
            bool called = false;
            // Both callbacks set the same flag, so after a second called must still be false, and
            // CanShow is false.
            UnityAdsManager.Show(() => called = true, () => called = true);
            game.Do("wait 1");
            Assert.False(UnityAdsManager.CanShow());
            Assert.False(called);
        }
    }
}
