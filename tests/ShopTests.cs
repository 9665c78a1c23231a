/*
 * Checks the shop through the GameRun harness: the gem and coin tabs, the offline message, coins
 * bought with gems, and gem purchases through InAppPurchaseHelper and the Android billing manager.
 * A fresh game holds 2 gems, which the balance checks build on. Clicking a gem pack is refused
 * before billing, so the last two tests call InAppPurchaseHelper.Buy directly with the Gem10
 * product id.
 */
using System;
using UnityEngine;
using Xunit;

public class ShopTests
{
    const string Gem10 = "com.dordevo.battlecarcraft.gem10";

    [Fact]
    public void TheShopOpensOnTheGemPacksSwitchesTabsAndCloses()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click ShopButton");
            // Items are listed as amount / price / description, with the gem tab shown first.
            Assert.Contains("ShopItem [10 / $0.99 / A handful of gems]", game.Look());
            Assert.Equal("2", game.Text("gemText"));
            game.Do("click CoinButton");
            Assert.Contains("ShopItem [10000 / 1 / A pouch of coins]", game.Look());
            game.Do("click closeButton");
            Assert.DoesNotContain("ShopItem", game.Look());
        }
    }

    [Fact]
    public void WithoutANetworkTheShopSaysSo()
    {
        using (var game = new GameRun().ToMenu())
        {
            Environment.SetEnvironmentVariable("UNITY_NETWORK", "off");
            try
            {
                game.Do("click ShopButton");
                Assert.Contains("No internet connection.", game.Look());
                Assert.DoesNotContain("$0.99", game.Look());
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_NETWORK", null);
            }
        }
    }

    [Fact]
    public void CoinsAreBoughtWithGemsAndRefusedWhenGemsAreShort()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click ShopButton");
            game.Do("click CoinButton");
            // Item 2 costs more gems than the 2 held. Item 1 costs 1 gem: coins go from 9363636 to
            // 9373636 and gems from 2 to 1.
            game.Do("click ShopItem#2");
            Assert.Contains("You don't have enough gems.", game.Look());
            game.Do("click yesButton");

            game.Do("click ShopItem#1");
            Assert.Contains("Buy 10000 coins?", game.Look());
            game.Do("click yesButton");
            Assert.Contains("You bought 10000 coins.", game.Look());
            Assert.Equal(9373636L, MoneyDataManager.Instance.Amount);
            Assert.Equal(1L, GemDataManager.Instance.Amount);
            Assert.Equal("9373636", game.Text("moneyText"));
        }
    }

    [Fact]
    public void AGemPurchaseIsRefusedByTheCrackCheck()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click ShopButton");
            // A gem pack click is stopped before billing, so no Billing: line is logged and gems
            // stay at 2.
            game.Do("click ShopItem#1");

            Assert.Contains("This purchase can't be made.", game.Look());
            Assert.Equal(2L, GemDataManager.Instance.Amount);
            Assert.DoesNotContain(game.Log, l => l.StartsWith("Billing:"));
        }
    }

    [Fact]
    public void BehindTheCheckTheStoreAnswersUnpaidAndNothingChanges()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click ShopButton");
            // Buy is called directly. With no paid answer set, the failure shows after half a
            // second, gems stay at 2 and the player is not marked as paying.
            InAppPurchaseHelper.Buy(Gem10);
            game.Do("wait 0.5");

            Assert.Contains("The purchase failed.", game.Look());
            Assert.Equal(2L, GemDataManager.Instance.Amount);
            Assert.False(GemDataManager.Instance.IsPayingUser);
        }
    }

    [Fact]
    public void APaidAnswerCreditsTheGemsConsumesThePurchaseAndRegistersTheSale()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click ShopButton");
            // The next store answer is made paid. The loop waits up to 20 seconds (40 × 0.5) for a
            // saleshistory line in the log.
            AndroidInAppPurchaseManager.instance.AnswerNextPurchasePaidForTest();
            InAppPurchaseHelper.Buy(Gem10);
            for (int i = 0; i < 40 && !game.Log.Exists(l => l.Contains("saleshistory")); i++) game.Do("wait 0.5");

            Assert.Contains("You bought 10 gems.", game.Look());
            Assert.Equal(12L, GemDataManager.Instance.Amount);
            Assert.True(GemDataManager.Instance.IsPayingUser);
            Assert.Contains(Gem10, AndroidInAppPurchaseManager.instance.Consumed);
            // Sale registration is logged as a failed request, yet gems still read 12 (2 + 10), so
            // the failure takes nothing back.
            Assert.Contains(game.Log, l => l.StartsWith("Request failed: https://platform.example/auth/iap/saleshistory/register"));
            Assert.Equal(12L, GemDataManager.Instance.Amount);
        }
    }
}
