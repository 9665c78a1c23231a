/*
 * Tests the title flow: the welcome and gem grant on a first launch, a plain launch that goes
 * straight to the menu, the gem grant after a version update, and a four-part version that is not
 * treated as an update.
 */
using UnityEngine;
using Xunit;

public class TitleTests
{
    [Fact]
    public void FirstLaunchWelcomesWithTwoGemsThenShowsTheMenuWithTheStarterCar()
    {
        using (var game = new GameRun().Launch())
        {
            // On a first launch the Title scene shows the welcome alert, and yesButton dismisses
            // it.
            Assert.Contains("you were given 2 gems", game.Look());
            Assert.Equal("Title", Application.loadedLevelName);

            game.Do("click yesButton");

            Assert.Equal("Menu", Application.loadedLevelName);
            var car = BuildDataDataManager.Instance.Get(0);
            Assert.Equal("Starter", car.name);
            // The starter car is stored compressed and holds 7 blocks once it is unpacked.
            Assert.Equal(7, BlockStore.DeserializeWithDecomporessionFromByteArray(car.data).Count);
            Assert.Equal(1, BuildDataDataManager.Instance.GetAllCount());
            Assert.Equal(9363636L, MoneyDataManager.Instance.Amount);
            Assert.Equal(2L, GemDataManager.Instance.Amount);
            Assert.Equal(1, AppStatusDataManager.Instance.GetLaunchNumber());
        }
    }

    [Fact]
    public void NextLaunchGoesStraightToTheMenuWithTheSameBalancesAndCountsTheLaunch()
    {
        using (var game = new GameRun().Launch())
        {
            game.Do("click yesButton");
            // 9363636 − 36 gives the 9363600 checked after the second launch.
            MoneyDataManager.Instance.Consume(36L);

            game.Launch();

            Assert.Equal("Menu", Application.loadedLevelName);
            Assert.False(UIAlertManager.Instance.IsShown);
            Assert.Equal(9363600L, MoneyDataManager.Instance.Amount);
            Assert.Equal(2L, GemDataManager.Instance.Amount);
            Assert.Equal(1, BuildDataDataManager.Instance.GetAllCount());
            Assert.Equal(2, AppStatusDataManager.Instance.GetLaunchNumber());
        }
    }

    [Fact]
    public void UpdateLaunchGivesTwoMoreGemsAndThanks()
    {
        using (var game = new GameRun().Launch())
        {
            game.Do("click yesButton");
            // Setting the stored version to 1.0.9 makes the next launch count as an update, which
            // adds 2 gems (2 → 4) and stores the current version.
            AppStatusDao.Instance.SetVersion("1.0.9");

            game.Launch();

            Assert.Contains("Thank you for updating! You were given 2 gems.", game.Look());
            Assert.Equal(4L, GemDataManager.Instance.Amount);
            game.Do("click yesButton");
            Assert.Equal("Menu", Application.loadedLevelName);
            Assert.Equal(CurrentBundleVersion.version, AppStatusDataManager.Instance.GetVersion());
        }
    }

    [Fact]
    public void AMaintenanceVersionIsNotAnUpdate()
    {
        var version = CurrentBundleVersion.version;
        try
        {
            using (var game = new GameRun().Launch())
            {
                game.Do("click yesButton");
                // The version is a shared static, so the finally block puts it back for the other
                // tests.
                CurrentBundleVersion.version = "1.1.1.1";

                game.Launch();

                Assert.Equal("Menu", Application.loadedLevelName);
                Assert.Equal(2L, GemDataManager.Instance.Amount);
            }
        }
        finally
        {
            CurrentBundleVersion.version = version;
        }
    }
}
