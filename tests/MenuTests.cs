/*
 * Checks the Menu through player commands: paging cars and templates, buying, copying, renaming,
 * deleting, editing, slot purchase, quitting, store prompts, mail, the orbit camera and covering
 * alerts. AddCar writes a car straight into BuildDataDataManager. The tests that use it call
 * Launch afterwards so the Menu rebuilds its list from the saved data. Money checks are relative
 * to 9363636, the coins a fresh run holds at the Menu. Each run starts on its own data folder and,
 * after the welcome alert, holds one Starter car.
 */
using System;
using UnityEngine;
using Xunit;

public class MenuTests
{
    static void AddCar(string template, string name)
    {
        // Builds the entity from a catalogue template and renames it. The assertion fails the test
        // if the add is refused, for example when every slot is full.
        var entity = Player.Catalogue.Template(template).ToEntity();
        entity.name = name;
        int id;
        Assert.True(BuildDataDataManager.Instance.Add(entity, out id));
    }

    [Fact]
    public void ShowsMyCarsWithTheirStatsAndPagesThroughThemBothWays()
    {
        using (var game = new GameRun().ToMenu())
        {
            AddCar("Buggy", "Racer");
            game.Launch();

            // The garage has two cars out of 20 slots, and the name field shows the current car's
            // name.
            Assert.Equal("1 / 2", game.Text("listIndexText"));
            Assert.Equal("(20)", game.Text("maxSlotText"));
            var first = MenuController.Instance.CurrentCarEntity().name;
            Assert.Equal(first, Player.Commands.Find<UnityEngine.UI.InputField>("nameInputField").text);

            // Paging wraps both ways: right from 2 / 2 returns to 1 / 2, and left from 1 / 2 goes
            // to 2 / 2.
            game.Do("click rightButton");
            Assert.Equal("2 / 2", game.Text("listIndexText"));
            Assert.NotEqual(first, MenuController.Instance.CurrentCarEntity().name);
            game.Do("click rightButton");
            Assert.Equal("1 / 2", game.Text("listIndexText"));
            game.Do("click leftButton");
            Assert.Equal("2 / 2", game.Text("listIndexText"));

            // The order of the two cars is not fixed, so one left step is taken only when Racer is
            // not already current. With two cars, either direction reaches the other one.
            if (MenuController.Instance.CurrentCarEntity().name != "Racer") game.Do("click leftButton");
            var buggy = MenuController.Instance.CurrentCarParameter;
            Assert.Equal("Racer", MenuController.Instance.CurrentCarEntity().name);
            // The Buggy counts 8 blocks and 80 offense. The weight label shows Weight divided by
            // 1000 to three decimals with a t, so 1250 reads 1.250t.
            Assert.Equal(8, buggy.NumOfBlock);
            Assert.Equal(80f, buggy.Offense);
            Assert.Equal((buggy.Weight / 1000f).ToString("0.000") + "t", game.Text("weightLabel"));

            // CarInfoButton toggles the stats panel off and back on.
            game.Do("click CarInfoButton");
            Assert.DoesNotContain("weightLabel", game.Look());
            game.Do("click CarInfoButton");
            Assert.Contains("weightLabel", game.Look());
        }
    }

    [Fact]
    public void NewShowsTheTemplatesAndBackShowsMyCars()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click NewButton");
            // New switches the list to the three templates and offers Buy instead of Edit. The
            // second template is Buggy at 3000 coins, and Back returns to the single Starter car.
            Assert.Equal("1 / 3", game.Text("listIndexText"));
            Assert.Contains("BuyButton", game.Look());
            Assert.DoesNotContain("EditButton", game.Look());
            game.Do("click rightButton");
            Assert.Equal("Buggy", Player.Commands.Find<UnityEngine.UI.InputField>("nameInputField").text);
            Assert.Equal("3000", game.Text("costMoneyText"));

            game.Do("click BackButton");
            Assert.Equal("1 / 1", game.Text("listIndexText"));
            Assert.Contains("EditButton", game.Look());
            Assert.Equal("Starter", Player.Commands.Find<UnityEngine.UI.InputField>("nameInputField").text);
        }
        // With no car saved yet, back from the templates shows an empty list.
        using (var game = new GameRun().Launch("Menu"))
        {
            game.Do("click NewButton");
            game.Do("click BackButton");
            Assert.Equal("0 / 0", game.Text("listIndexText"));
        }
    }

    [Fact]
    public void BuyingATemplateSavesItInANewSlotTakesTheCoinsAndOpensItInBuild()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click NewButton");
            game.Do("click rightButton");
            // The first yes confirms the purchase and opens a name dialog prefilled with the
            // template name. The second yes saves the car under the typed name in a new slot and
            // opens Build with isNew false.
            game.Do("click BuyButton");
            game.Do("click yesButton");
            Assert.Equal("Buggy", Player.Commands.Find<UnityEngine.UI.InputField>("inputField").text);
            game.Do("type inputField My Buggy");
            game.Do("click yesButton");

            Assert.Equal("Build", Application.loadedLevelName);
            Assert.Equal("My Buggy", BuildSettings.Instance.playerCarEntity.name);
            Assert.False(BuildSettings.Instance.isNew);
            Assert.Equal(2, BuildDataDataManager.Instance.GetAllCount());
            Assert.Equal(9363636L - 3000L, MoneyDataManager.Instance.Amount);
        }
    }

    [Fact]
    public void BuyingWithTooLittleMoneyOffersTheShopAndBuysNothing()
    {
        using (var game = new GameRun().ToMenu())
        {
            // Leaves exactly 100 coins, short of the Buggy's 3000, so the confirmation leads to
            // the shop offer and neither the garage nor the coins change.
            MoneyDataManager.Instance.Consume(MoneyDataManager.Instance.Amount - 100);
            game.Do("click NewButton");
            game.Do("click rightButton");
            game.Do("click BuyButton");
            game.Do("click yesButton");

            Assert.Contains("You don't have enough coins or gems. Open the shop?", game.Look());
            Assert.Equal(1, BuildDataDataManager.Instance.GetAllCount());
            Assert.Equal(100L, MoneyDataManager.Instance.Amount);
        }
    }

    [Fact]
    public void BuyingIsRefusedWhenEverySlotIsFull()
    {
        using (var game = new GameRun().ToMenu())
        {
            // Nineteen added cars plus the Starter fill the 20 slots. Buy is then refused on the
            // click itself, and Copy from the own list is refused the same way.
            for (int i = 1; i < 20; i++) AddCar("Starter", "Car " + i);
            game.Launch();
            game.Do("click NewButton");
            game.Do("click BuyButton");

            Assert.Contains("All your garage slots are full.", game.Look());
            game.Do("click yesButton");
            game.Do("click BackButton");
            game.Do("click CopyButton");
            Assert.Contains("All your garage slots are full.", game.Look());
        }
    }

    [Fact]
    public void CopyingChargesThePriceOfItsPartsAndOpensTheCopyInBuild()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click CopyButton");
            // The copy price comes from the Starter's parts, 1800 coins. The name dialog proposes
            // the original name with Copy appended.
            Assert.Contains("Copy this car for 1800 coins and 0 gems?", game.Look());
            game.Do("click yesButton");
            Assert.Equal("Starter Copy", Player.Commands.Find<UnityEngine.UI.InputField>("inputField").text);
            game.Do("click yesButton");

            Assert.Equal("Build", Application.loadedLevelName);
            Assert.Equal("Starter Copy", BuildSettings.Instance.playerCarEntity.name);
            Assert.Equal(9363636L - 1800L, MoneyDataManager.Instance.Amount);
            Assert.Equal(2, BuildDataDataManager.Instance.GetAllCount());
        }
    }

    [Fact]
    public void RenamingKeepsTheName()
    {
        using (var game = new GameRun().ToMenu())
        {
            // Typing into the name field saves the name, so it survives a new launch both on
            // screen and in slot 0.
            game.Do("type nameInputField Thunder");
            game.Launch();

            Assert.Equal("Thunder", Player.Commands.Find<UnityEngine.UI.InputField>("nameInputField").text);
            Assert.Equal("Thunder", BuildDataDataManager.Instance.Get(0).name);
        }
    }

    [Fact]
    public void DeletingReturnsTheNonFreePartsToStockAndTheLastCarIsRefused()
    {
        using (var game = new GameRun().ToMenu())
        {
            AddCar("Buggy", "Racer");
            game.Launch();
            // Moves to Racer only when the relaunched Menu does not already show it.
            if (MenuController.Instance.CurrentCarEntity().name != "Racer") game.Do("click rightButton");

            game.Do("click deleteButton");
            game.Do("click yesButton");
            Assert.Contains("The car was deleted.", game.Look());
            game.Do("click yesButton");

            Assert.Equal(1, BuildDataDataManager.Instance.GetAllCount());
            Assert.Equal("1 / 1", game.Text("listIndexText"));
            var set = BlockSet.Instance;
            // After the deletion, stock holds 2, 1 and 1 of three block ids and 0 of the fourth,
            // the part that is not returned.
            Assert.Equal(2, InventoryItemStockDao.Instance.Get(set.GetOneById(101)));
            Assert.Equal(1, InventoryItemStockDao.Instance.Get(set.GetOneById(400)));
            Assert.Equal(1, InventoryItemStockDao.Instance.Get(set.GetOneById(200)));
            Assert.Equal(0, InventoryItemStockDao.Instance.Get(set.GetOneById(300)));

            // With one car left, the same delete is refused and the count stays at 1.
            game.Do("click deleteButton");
            game.Do("click yesButton");
            Assert.Contains("You can't delete your last car.", game.Look());
            Assert.Equal(1, BuildDataDataManager.Instance.GetAllCount());
        }
    }

    [Fact]
    public void EditOpensTheCarInBuild()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click EditButton");

            Assert.Equal("Build", Application.loadedLevelName);
            // Edit opens the Starter, id 0, as a saved car rather than a new one.
            Assert.Equal(0, BuildSettings.Instance.playerCarEntity.id);
            Assert.False(BuildSettings.Instance.isNew);
        }
    }

    [Fact]
    public void SlotsCostFiveGemsUpToTheLastTier()
    {
        using (var game = new GameRun().ToMenu())
        {
            // A fresh run holds fewer than the 5 gems a slot costs, so the first try is refused.
            // After adding 8 gems, the purchase raises the slots from 20 to 25 and leaves 5 gems,
            // so the run started with 2.
            game.Do("click purchaseSlotButton");
            game.Do("click yesButton");
            Assert.Contains("You don't have enough gems.", game.Look());
            game.Do("click yesButton");

            GemDataManager.Instance.Increase(8);
            game.Do("click purchaseSlotButton");
            game.Do("click yesButton");
            Assert.Contains("You have more garage slots now.", game.Look());
            Assert.Equal("(25)", game.Text("maxSlotText"));
            Assert.Equal(5L, GemDataManager.Instance.Amount);
            game.Do("click yesButton");

            // Seventeen more tier raises reach the last tier, where the purchase is refused
            // without taking gems.
            for (int i = 0; i < 17; i++) SlotSettingsDataManager.Instance.RaiseTier();
            game.Do("click purchaseSlotButton");
            game.Do("click yesButton");
            Assert.Contains("Your garage can't hold any more slots.", game.Look());
            Assert.Equal(5L, GemDataManager.Instance.Amount);
        }
    }

    [Fact]
    public void EscapeAsksAndQuitsOnYes()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("key Escape");
            Assert.Contains("Quit the game?", game.Look());
            game.Do("click noButton");
            // No closes the quit prompt without quitting; yes sets Application.isQuitting.
            Assert.False(Application.isQuitting);

            game.Do("key Escape");
            game.Do("click yesButton");
            Assert.True(Application.isQuitting);
        }
    }

    [Fact]
    public void TheNewVersionPromptComesOnceASessionAndTheRatingPromptEveryTenthLaunch()
    {
        // A store version of 9.0 makes the update prompt show at the first Menu. Yes logs an
        // OpenURL naming the bundle identifier.
        Environment.SetEnvironmentVariable("STORE_VERSION", "9.0");
        try
        {
            using (var game = new GameRun().ToMenu())
            {
                Assert.Contains("A new version is available. Update now?", game.Look());
                game.Do("click yesButton");
                Assert.Contains(game.Log, l => l.StartsWith("OpenURL: ") && l.Contains(CurrentBundleVersion.bundleIdentifier));

                // Going to Build and back with BackButton is not a new launch, and no rating
                // dialog appears on the way.
                game.Do("click EditButton");
                game.Do("key Escape");
                game.Do("click noButton");
                game.Do("click BackButton");
                Assert.DoesNotContain(game.Log, l => l.Contains("rating dialog"));

                AppStatusDao.Instance.SetLaunchNumber(9);
                // Launch clears AppUpdateChecker's already-checked flag, so this launch shows the
                // update prompt again. With the launch number then set to 10, reloading the Menu
                // brings the rating dialog.
                game.Launch();
                Assert.Contains("A new version is available. Update now?", game.Look());
                AppStatusDao.Instance.SetLaunchNumber(10);
                Application.LoadLevel("Menu");
                game.Do("wait 0.5");
                Assert.Contains(game.Log, l => l.Contains("rating dialog"));
            }
        }
        finally
        {
            // Clearing the setting in finally keeps the store version out of later tests even when
            // an assertion fails.
            Environment.SetEnvironmentVariable("STORE_VERSION", null);
        }
    }

    [Fact]
    public void MailSendsTheCarsBuildData()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click MailButton");

            // The logged mail line must carry slot 0's build data encoded as Base64.
            var mail = game.Log.Find(l => l.StartsWith("Mail to builddata@mail.example"));
            Assert.NotNull(mail);
            Assert.Contains(Convert.ToBase64String(BuildDataDataManager.Instance.Get(0).data), mail);
        }
    }

    [Fact]
    public void TheOrbitCameraTurnsByDragAndStopsWhileAPanelIsOpenEvenWhenAnAlertReplacesAnother()
    {
        using (var game = new GameRun().ToMenu())
        {
            var orbit = Camera.main.GetComponent<MouseOrbitImproved>();
            var yaw = Camera.main.transform.eulerAngles.y;
            // Dragging 200 pixels right must turn the yaw by more than 10 degrees. The delete
            // alert stops the orbit, Escape replaces it with the quit alert, and closing that
            // alert with No turns the orbit back on.
            game.Do("drag 500 300 700 300");
            Assert.True(Camera.main.transform.eulerAngles.y > yaw + 10f);

            game.Do("click deleteButton");
            Assert.False(orbit.IsActivated);
            game.Do("key Escape");
            game.Do("click noButton");
            Assert.True(orbit.IsActivated);
        }
    }

    [Fact]
    public void AnOpenAlertCoversTheButtonsBehindIt()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("key Escape");
            // While an alert is open, commands on controls behind it return a covered message
            // instead of acting, so the scene stays on Menu. The same holds for the copy name
            // field and the colour picker's slider.
            Assert.Equal("EditButton is covered by the open alert", game.Do("click EditButton"));
            Assert.Equal("Menu", Application.loadedLevelName);
            game.Do("click noButton");

            game.Do("click CopyButton");
            game.Do("click yesButton");
            game.Do("key Escape");
            Assert.Equal("inputField is covered by the open alert", game.Do("type inputField Racer"));
            game.Do("click noButton");
            game.Do("type inputField Racer");
            game.Do("click yesButton");
            Assert.Equal("Racer", BuildSettings.Instance.playerCarEntity.name);

            game.Do("click ColorButton");
            game.Do("click PickerButton");
            game.Do("key Escape");
            Assert.Equal("RSlider is covered by the open alert", game.Do("slide RSlider 0.5"));
        }
    }

    [Fact]
    public void TheTemplateListHidesDeleteAndThePricesLeaveWithIt()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click NewButton");
            game.Do("click rightButton");
            // On the template list, delete is absent and the name field is read-only, so the typed
            // Hacked changes nothing. Back then hides both price texts and the Starter keeps its
            // name.
            Assert.Equal("No Button named deleteButton on screen", game.Do("click deleteButton"));
            Assert.Equal("nameInputField is not interactable", game.Do("type nameInputField Hacked"));
            Assert.Equal("3000", game.Text("costMoneyText"));

            game.Do("click BackButton");
            Assert.DoesNotContain("costMoneyText", game.Look());
            Assert.DoesNotContain("costGemText", game.Look());
            Assert.Equal("Starter", BuildDataDataManager.Instance.Get(0).name);
        }
    }

    [Fact]
    public void SavedTimesKeepTheirMillisecondsSoTheNewestCarComesFirst()
    {
        // Calls the private DateTimeFormat through reflection and parses its text back. A time
        // with 50 milliseconds must come back equal, so saved times keep sub-second precision for
        // ordering the newest car first.
        var format = typeof(BuildDataTableDao).GetMethod("DateTimeFormat", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var time = new DateTime(2026, 12, 13, 9, 5, 7, 50);
        Assert.Equal(time, DateTime.Parse((string)format.Invoke(BuildDataTableDao.Instance, new object[] { time })));
    }
}
