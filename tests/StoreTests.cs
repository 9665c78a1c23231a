/*
 * Tests that each saved store keeps its rules and its values across a relaunch. Every test opens a
 * GameRun, drives the data managers (and sometimes the DAOs beneath them) directly, calls
 * Relaunch, and then reads the values back. The last test reads the saved file from disk to check
 * it is encrypted and can only be opened with the device GUID.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The saved stores: each keeps its value across launches and keeps the rules its file states.
/// </summary>
public class StoreTests
{
    [Fact]
    public void CoinsAndGemsRefuseAConsumeLargerThanTheBalanceAndKeepTheirValues()
    {
        using (var game = new GameRun())
        {
            // Money starts at 100 and gems at 3, so consuming 101 or 4 must be refused without
            // changing either balance.
            MoneyDataManager.Instance.Increase(100);
            GemDataManager.Instance.Increase(3);

            Assert.False(MoneyDataManager.Instance.Consume(101));
            Assert.False(GemDataManager.Instance.Consume(4));
            // 100 − 40 leaves the 60 checked after the relaunch, while TotalAmount stays at 100
            // because consuming does not reduce it.
            Assert.True(MoneyDataManager.Instance.Consume(40));
            // The DAO under the gem manager throws a UnityException on an overdraw, where the
            // manager returns false instead.
            Assert.Throws<UnityException>(() => GemDao.Instance.Consume(4));

            game.Relaunch();

            Assert.Equal(60L, MoneyDataManager.Instance.Amount);
            Assert.Equal(3L, GemDataManager.Instance.Amount);
            Assert.Equal(100L, MoneyDataManager.Instance.TotalAmount);
        }
    }

    [Fact]
    public void TheStartingGrantIsGivenOnceEvenAfterSpendingItAll()
    {
        using (var game = new GameRun())
        {
            // The grant is given and then spent down to 0, so the second GiveInitialAmount after
            // the relaunch shows that the empty balance is not topped up again.
            GemDataManager.Instance.GiveInitialAmount(2);
            GemDataManager.Instance.Consume(2);
            MoneyDataManager.Instance.GiveInitialAmount(500);
            game.Relaunch();

            GemDataManager.Instance.GiveInitialAmount(2);
            MoneyDataManager.Instance.GiveInitialAmount(500);

            Assert.Equal(0L, GemDataManager.Instance.Amount);
            Assert.Equal(500L, MoneyDataManager.Instance.Amount);
        }
    }

    [Fact]
    public void FuelRefillsOneUnitEvery1200SecondsUpToTheTiersMaximum()
    {
        using (var game = new GameRun())
        {
            var fuel = FuelDataManager.Instance;
            // Refuel fills the tank to the tier-0 maximum of 15, so 15 − 10 leaves 5 and a request
            // for 6 is refused.
            fuel.Refuel();
            Assert.Equal(15, fuel.GetFuelAmount());
            Assert.True(fuel.Consume(10));
            Assert.False(fuel.Consume(6));

            // With the last refill moved 2500 seconds back, 2500 / 1200 gives 2 whole units, and 5
            // + 2 = 7.
            FuelDao.Instance.SetLastDatetimeNow(-2500);
            game.Relaunch();
            Assert.Equal(7, FuelDataManager.Instance.GetFuelAmount());

            // 100000 seconds would give far more than 10 units, so the amount stops at the maximum
            // of 15.
            FuelDao.Instance.SetLastDatetimeNow(-100000);
            Assert.Equal(15, FuelDataManager.Instance.GetFuelAmount());

            FuelDao.Instance.SetMaxNumTier(1);
            Assert.Equal(25, FuelDataManager.Instance.GetMaxNum());
        }
    }

    [Fact]
    public void SlotTiersRiseUpToTheLastTierAndAreKept()
    {
        using (var game = new GameRun())
        {
            // Slots start at 20, and 16 raises reach the last tier at 100, so a 17th raise is
            // refused.
            Assert.Equal(20, SlotSettingsDataManager.Instance.GetSlotNum());
            for (int i = 0; i < 16; i++) Assert.True(SlotSettingsDataManager.Instance.RaiseTier());
            Assert.False(SlotSettingsDataManager.Instance.RaiseTier());

            game.Relaunch();

            Assert.Equal(100, SlotSettingsDataManager.Instance.GetSlotNum());
            // The build data reports the same slot count as the slot settings.
            Assert.Equal(100, BuildDataDataManager.Instance.SlotNum);
        }
    }

    [Fact]
    public void StatsColoursAndStarsAreKeptAcrossLaunches()
    {
        using (var game = new GameRun())
        {
            StatsDataManager.Instance.IncreaseMedal(5);
            // Decreasing by 8 when only 5 medals are held returns 0, and the expected total after
            // the negative increase is 4.
            Assert.Equal(0, StatsDataManager.Instance.DecreaseMedal(8));
            StatsDataManager.Instance.IncreaseMedal(-4);
            StatsDataManager.Instance.IncreaseTotalBattle();
            StatsDataManager.Instance.IncreaseTotalWins();
            ColorStoreDataManager.Instance.Add(Color.red);
            ColorStoreDataManager.Instance.Add(Color.blue);
            BattleResultDataManager.Instance.SetStar(BattleSceneConfig.Mission.SingleBattle, BattleSceneConfig.Tier.Tier1, 2, 3);

            game.Relaunch();

            Assert.Equal(4, StatsDataManager.Instance.GetOnlineMedal());
            Assert.Equal(1, StatsDataManager.Instance.GetTotalBattle());
            Assert.Equal(1, StatsDataManager.Instance.GetTotalWins());
            // Red was added first and blue second, but GetAll lists blue first, and index 2 lies
            // past both entries, so white is returned.
            Assert.Equal(new[] { Color.blue, Color.red }, ColorStoreDataManager.Instance.GetAll().ToArray());
            Assert.Equal(Color.white, ColorStoreDataManager.Instance.GetColorAt(2));
            Assert.Equal(3, BattleResultDataManager.Instance.GetStar(BattleSceneConfig.Mission.SingleBattle, BattleSceneConfig.Tier.Tier1, 2));
            // Only stage 2 was given stars, so stage 1 of the same mission and tier counts as not
            // completed.
            Assert.False(BattleResultDataManager.Instance.IsCompleted(BattleSceneConfig.Mission.SingleBattle, BattleSceneConfig.Tier.Tier1, 1));
        }
    }

    [Fact]
    public void PartStockIsKeptOnFlushAndAConsumeWithoutStockIsRefused()
    {
        using (var game = new GameRun())
        {
            var set = Player.Catalogue.BlockSet();
            var plate = set.GetOneById(101);
            var stock = InventoryItemStockDataManager.Instance;
            // Part 101 has no stock yet, so consuming it is refused, while consuming part 100 is
            // accepted without any prior increase.
            Assert.False(stock.Consume(plate));
            Assert.True(stock.Consume(set.GetOneById(100)));
            stock.Increase(plate);
            stock.Increase(plate);
            // Two increases and one consume leave a stock of 1, and Flush saves it so it is still
            // there after the relaunch.
            Assert.True(stock.Consume(plate));
            stock.Flush();

            game.Relaunch();
            set = Player.Catalogue.BlockSet();
            // The catalogue is read again after the relaunch, and the saved stock is looked up
            // through the new block set.
            Assert.Equal(1, InventoryItemStockDataManager.Instance.Get(set.GetOneById(101)));
            Assert.True(InventoryItemStockDataManager.Instance.Has(set.GetOneById(101)));
            Assert.False(InventoryItemStockDataManager.Instance.Has(set.GetOneById(102)));
        }
    }

    [Fact]
    public void SavedStateIsEncryptedWithTheDeviceGuidAndOpensWithItAlone()
    {
        using (var game = new GameRun())
        {
            MoneyDataManager.Instance.Increase(7);
            var file = System.IO.File.ReadAllBytes(System.IO.Path.Combine(game.DataPath, PreviewLabs.PlayerPrefs.SecureFileName));

            // The word "Money" must not show up in the file's bytes read as UTF-8 text.
            Assert.DoesNotContain("Money", System.Text.Encoding.UTF8.GetString(file));
            Assert.True(PreviewLabs.PlayerPrefs.CanDecrypt(PreviewLabs.PlayerPrefs.GetGuid(), file));
            Assert.False(PreviewLabs.PlayerPrefs.CanDecrypt(System.Guid.NewGuid().ToString(), file));
        }
    }
}
