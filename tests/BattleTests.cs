/*
 * These tests check the campaign flow and battles by driving a GameRun with text commands
 * ("click", "key", "axis", "press", "wait"). They then inspect the loaded level name, the
 * data-manager singletons, BattleSceneController and the cars' components. WithBuggy stores a
 * Buggy build, relaunches and makes it the current car. InBattle builds on WithBuggy and clicks
 * through Campaign, a level button and Select, so a test starts inside the fight. Every test wraps
 * its GameRun in using, so it is disposed when the test ends, even after a failed assert.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
    /// <summary>A first launch with the Buggy (a machine gun at its front) as the current car.</summary>
    static GameRun WithBuggy()
    {
        // The Buggy record is added after ToMenu, and Launch follows the Add, so the relaunched
        // menu can list it. When it is not already current, one click on rightButton is taken to
        // reach it.
        var game = new GameRun().ToMenu();
        var buggy = Player.Catalogue.Template("Buggy").ToEntity();
        int id;
        BuildDataDataManager.Instance.Add(buggy, out id);
        game.Launch();
        if (MenuController.Instance.CurrentCarEntity().name != "Buggy") game.Do("click rightButton");
        return game;
    }

    /// <summary>
    /// The level number is appended to the button name, so InBattle(3) clicks "LevelButton3".
    /// </summary>
    static GameRun InBattle(int level = 1)
    {
        var game = WithBuggy();
        game.Do("click CampaignButton");
        game.Do("click LevelButton" + level);
        game.Do("click SelectButton");
        return game;
    }

    /// <summary>
    /// Each call looks the component up again, so a test always reads the current HP.
    /// </summary>
    static DamageManager Damage(GameObject car) { return car.GetComponent<DamageManager>(); }

    [Fact]
    public void WithoutFuelTheCampaignOffersARefuelForAGem()
    {
        using (var game = new GameRun().ToMenu())
        {
            // This empties the fuel. Spending 2 gems leaves none, as the later Increase(1)
            // followed by a refuel ending at 0 gems confirms.
            FuelDataManager.Instance.Consume(FuelDataManager.Instance.GetFuelAmount());
            GemDataManager.Instance.Consume(2);
            game.Do("click CampaignButton");
            Assert.Contains("You are out of fuel. Refuel for 1 gem?", game.Look());
            game.Do("click yesButton");
            Assert.Contains("You don't have enough gems.", game.Look());
            Assert.Equal("Menu", Application.loadedLevelName);
            // This yes closes the not-enough-gems message before the second attempt.
            game.Do("click yesButton");

            GemDataManager.Instance.Increase(1);
            game.Do("click CampaignButton");
            game.Do("click yesButton");
            Assert.Equal("SelectBattle", Application.loadedLevelName);
            Assert.Equal(0L, GemDataManager.Instance.Amount);
            // A refuel for one gem fills the tank to 15 and goes straight on to SelectBattle.
            Assert.Equal(15, FuelDataManager.Instance.GetFuelAmount());
        }
    }

    [Fact]
    public void TheChosenLevelReachesTheBattleAndSelectSpendsAFuel()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click CampaignButton");
            game.Do("click LevelButton3");
            // Choosing a level already moves the main camera to that field's CameraPosition,
            // before Select is clicked.
            Assert.Equal(GameObject.Find("RockField").transform.Find("CameraPosition").position, Camera.main.transform.position);
            var settings = BattleSettings.Instance;
            Assert.Equal(BattleSceneConfig.Field.RockField, settings.battleField);
            // The level index is zero-based: LevelButton3 gives sceneLevel 2 and the single enemy
            // template Enemy2.
            Assert.Equal(2, settings.sceneLevel);
            Assert.Equal(new[] { "Enemy2" }, settings.enemyTemplates.Select(t => t.displayName));

            game.Do("click SelectButton");
            Assert.Equal("BattleRockField", Application.loadedLevelName);
            // Select spends one fuel, taking the tank from 15 to 14.
            Assert.Equal(14, FuelDataManager.Instance.GetFuelAmount());
        }
    }

    [Fact]
    public void BackOrEscapeLeavesTheLevelChoiceForTheMenu()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click CampaignButton");
            game.Do("click BackButton");
            Assert.Equal("Menu", Application.loadedLevelName);
            game.Do("click CampaignButton");
            game.Do("key Escape");
            Assert.Equal("Menu", Application.loadedLevelName);
        }
    }

    [Fact]
    public void TheCarsAreAssembledDriveAndShootAndTheHudFollowsThem()
    {
        using (var game = InBattle())
        {
            var battle = BattleSceneController.Instance;
            var player = battle.PlayerCar;
            var enemy = battle.EnemyCars.Single();
            Assert.Equal("Buggy", player.name);
            // The Buggy built in WithBuggy has 8 blocks.
            Assert.Equal(8, player.GetComponent<CarManager>().parameter.NumOfBlock);
            Assert.IsType<AICarController>(enemy.GetComponent<CarController>());
            Assert.Equal(player.transform, MapCameraManager.Instance.Target);

            var start = player.transform.position;
            game.Do("axis Vertical 1");
            game.Do("wait 1");
            game.Do("axis Vertical 0");
            // Holding Vertical at 1 for one second must carry the car more than one unit along +z.
            Assert.True(player.transform.position.z > start.z + 1f);

            game.Do("press FireGun");
            Assert.True(Damage(enemy).HP < Damage(enemy).MaxHP);
            // The HUD sliders hold HP as floats. Casting them to int must give exactly the
            // DamageManager values.
            Assert.Equal(Damage(enemy).HP, (int)Player.Commands.Find<UnityEngine.UI.Slider>("Enemy1 HP").value);
            Assert.Equal(Damage(player).HP, (int)Player.Commands.Find<UnityEngine.UI.Slider>("PlayerHealthBar").value);
            Assert.Equal("Enemy1", game.Text("Enemy1 Label"));
        }
    }

    [Fact]
    public void AnEnemyComesToFaceATargetThatDrovePastItAndHitsItAgain()
    {
        // This test uses the starter car, not the Buggy, so it clicks through the campaign itself.
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click CampaignButton");
            game.Do("click LevelButton1");
            game.Do("click SelectButton");
            // Six seconds let the enemy close in and stop. The next second proves it is standing
            // still and has already hit the player.
            game.Do("wait 6");
            var player = BattleSceneController.Instance.PlayerCar;
            var enemy = BattleSceneController.Instance.EnemyCars.Single().transform;
            var stop = enemy.position;
            game.Do("wait 1");
            Assert.Equal(stop, enemy.position);
            Assert.True(Damage(player).HP < Damage(player).MaxHP);

            // Each drive takes the Starter past the enemy and leaves it close beside or behind
            // it, where it may lie inside the enemy's turning circle.
            for (int drive = 0; drive < 3; drive++)
            {
                game.Do("axis Vertical 1");
                game.Do("wait 0.3");
                game.Do("axis Vertical 0");
                // After a 0.3 s push the car coasts for 0.4 s before its HP is sampled. Three more
                // seconds are then allowed for the enemy to turn and land a hit.
                game.Do("wait 0.4");
                int hp = Damage(player).HP;
                game.Do("wait 3");
                Assert.True(Damage(player).HP < hp, "no hit after drive " + (drive + 1));
            }
        }
    }

    [Fact]
    public void EveryCarsLowestPointStandsOnItsStartPosition()
    {
        using (var game = InBattle(3))
        {
            var battle = BattleSceneController.Instance;
            // On level 3 the two cars have different heightUnder values. The loop below shows that
            // each one is still grounded.
            Assert.NotEqual(battle.PlayerCar.GetComponent<CarManager>().heightUnder, battle.EnemyCars.Single().GetComponent<CarManager>().heightUnder);
            // Prepend puts the player first, so every car is checked. The lowest renderer bound of
            // its meshed parts must be 0, rounded to 3 decimals.
            foreach (var car in battle.EnemyCars.Prepend(battle.PlayerCar))
                Assert.Equal(0f, car.GetComponentsInChildren<MeshFilter>().Where(f => f.sharedMesh != null).Min(f => f.GetComponent<Renderer>().bounds.min.y), 3);
        }
    }

    [Fact]
    public void DestroyingTheEnemiesWinsStarsAndTheRewardThenTheMenu()
    {
        // Level 2 has two enemies. Destroying only the first must leave the battle running.
        using (var game = InBattle(2))
        {
            var money = MoneyDataManager.Instance.Amount;
            var battle = BattleSceneController.Instance;
            Damage(battle.EnemyCars[0]).ApplyDamage(10000);
            game.Do("wait 0.2");
            Assert.False(battle.IsFinished);
            Damage(battle.EnemyCars[1]).ApplyDamage(10000);
            game.Do("wait 0.2");

            Assert.True(battle.IsFinished);
            // Winning level 2 pays 2000 coins. Its stars are kept under index 1 and must be
            // between 1 and 3.
            Assert.Equal(money + 2000, MoneyDataManager.Instance.Amount);
            Assert.InRange(BattleResultDataManager.Instance.GetStar(BattleSceneConfig.Mission.SingleBattle, BattleSceneConfig.Tier.Tier1, 1), 1, 3);
            // Three seconds after the win the game returns to the Menu scene.
            game.Do("wait 3");
            Assert.Equal("Menu", Application.loadedLevelName);
        }
    }

    [Fact]
    public void ALostBattleGivesNoRewardAndNoStars()
    {
        using (var game = InBattle())
        {
            var money = MoneyDataManager.Instance.Amount;
            var battle = BattleSceneController.Instance;
            Damage(battle.PlayerCar).ApplyDamage(100000);
            game.Do("wait 0.2");

            Assert.True(battle.IsFinished);
            Assert.True(battle.PlayerCar.GetComponent<CarController>().Dead);
            Assert.Equal(money, MoneyDataManager.Instance.Amount);
            // A loss records no completion for level 1, which is stored under index 0.
            Assert.False(BattleResultDataManager.Instance.IsCompleted(BattleSceneConfig.Mission.SingleBattle, BattleSceneConfig.Tier.Tier1, 0));
        }
    }

    [Fact]
    public void AtTimeOutTheSideWithTheLargerShareOfItsHitPointsWins()
    {
        using (var game = InBattle())
        {
            var money = MoneyDataManager.Instance.Amount;
            var battle = BattleSceneController.Instance;
            var enemy = battle.EnemyCars.Single();
            // Disabling the enemy's controller keeps it from fighting. The 100 damage then leaves
            // it with the smaller share of its hit points.
            enemy.GetComponent<CarController>().enabled = false;
            Damage(enemy).ApplyDamage(100);
            game.Do("wait 179");
            Assert.False(battle.IsFinished);
            // The timeout lies between 179 s and 180.5 s of waiting. The finished battle shows 0
            // remaining time and pays 1000 coins for the timeout win.
            game.Do("wait 1.5");

            Assert.True(battle.IsFinished);
            Assert.Equal(0f, battle.RemainingTime);
            Assert.Equal(money + 1000, MoneyDataManager.Instance.Amount);
        }
    }

    [Fact]
    public void DefenseLowersAHitAndADeadCarStopsForGood()
    {
        using (var game = InBattle(3))
        {
            var enemy = BattleSceneController.Instance.EnemyCars.Single();
            var damage = Damage(enemy);
            var defense = enemy.GetComponent<CarManager>().parameter.Defense;
            int before = damage.HP;

            // Damage is scaled by 100 / (100 + defense) and rounded. For example, a defense of 25
            // turns a hit of 100 into 80, and that amount is both returned and taken from HP.
            Assert.Equal(Mathf.RoundToInt(100 * 100f / (100f + defense)), damage.ApplyDamageAtPoint(100, enemy.transform.position));
            Assert.Equal(before - Mathf.RoundToInt(100 * 100f / (100f + defense)), damage.HP);

            // Overkill stops HP at 0. Recover on a dead car leaves it at 0, and its controller
            // stays dead.
            damage.ApplyDamage(damage.HP + 50);
            Assert.Equal(0, damage.HP);
            Assert.True(damage.IsDead);
            damage.Recover(100);
            Assert.Equal(0, damage.HP);
            Assert.True(enemy.GetComponent<CarController>().Dead);
        }
    }

    [Fact]
    public void TryRunDrivesTheCarBeingBuiltAndComesBackToBuildWithIt()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click EditButton");
            game.Do("click TryRunButton");
            Assert.Equal("TryRun", Application.loadedLevelName);
            var car = BattleSceneController.Instance.PlayerCar;
            Assert.Equal(7, car.GetComponent<CarManager>().parameter.NumOfBlock);
            var start = car.transform.position;
            game.Do("axis Vertical 1");
            game.Do("wait 1");
            game.Do("axis Vertical 0");
            Assert.True(car.transform.position.z > start.z + 1f);
            // After 200 s the try run still has not finished, so no battle time limit ends it.
            game.Do("wait 200");
            Assert.False(BattleSceneController.Instance.IsFinished);

            game.Do("click BackButton");
            Assert.Equal("Build", Application.loadedLevelName);
            // Back in Build, both the Artifact children and BlockBuilder.blocks hold the same 7
            // blocks as the car that was driven.
            Assert.Equal(7, GameObject.Find("Artifact").transform.Cast<Transform>().Count(t => t.GetComponent<Block>() != null));
            Assert.Equal(7, BlockBuilder.Instance.blocks.Count);
        }
    }
}
