/*
 * Drives the game through the GameRun harness to check online play: the lobby's refusals, a match
 * against a fake opponent, battle sync, medal changes after a win, a draw and a loss, reassembly
 * of build data sent in fragments, and the rating arithmetic. InLobby and InMatch put the game
 * into a known state: one Buggy is saved, the Leaderboard button is clicked, then the lobby is
 * opened. Each test then clicks buttons, waits in game seconds and reads singleton managers.
 * Environment variables turn the network off or set the store version, and each one is cleared in
 * a finally block so later tests see the default again.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class OnlineTests
{
    /// <summary>Signed in, with the Buggy (armed) as the only car, in the lobby.</summary>
    static GameRun InLobby()
    {
        var game = new GameRun().ToMenu();
        // The Buggy template becomes a saved entity under id 0 and is stored before Launch, so the
        // launched game loads it; a later test compares the opponent's build data with
        // GetAll()[0], which is this car.
        var buggy = Player.Catalogue.Template("Buggy").ToEntity();
        buggy.id = 0;
        BuildDataDataManager.Instance.Set(buggy);
        game.Launch();
        // Leaderboard is clicked before Online. The first test opens the lobby without it, and
        // there Connect answers with the sign-in prompt.
        game.Do("click LeaderboardButton");
        game.Do("click OnlineButton");
        return game;
    }

    /// <summary>
    /// Clicks the given lobby button, then polls one game second at a time: up to 20 seconds for a
    /// scene whose name starts with Battle, then up to 10 more for the clock to start. The loops
    /// stop early but never fail, so a timeout shows up in the calling test's asserts. Passing
    /// NoRewardButton opens the room that a later test expects to cost no fuel.
    /// </summary>
    static GameRun InMatch(string button = "ConnectButton")
    {
        var game = InLobby();
        game.Do("click " + button);
        for (int i = 0; i < 20 && !Application.loadedLevelName.StartsWith("Battle"); i++) game.Do("wait 1");
        for (int i = 0; i < 10 && !Started(); i++) game.Do("wait 1");
        return game;
    }

    /// <summary>Whether the battle's clock runs.</summary>
    static bool Started() { return BattleSceneController.Instance.RemainingTime < BattleSceneController.Instance.battleTime; }

    [Fact]
    public void TheLobbyShowsTheCarAndRefusesWithoutNetworkSignInOrTheLatestVersion()
    {
        // This is a fresh menu rather than InLobby, so there is no sign-in and the lobby shows the
        // default car, Starter.
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click OnlineButton");
            Assert.Equal("Starter", game.Text("carNameText"));
            // Connect before signing in brings up the prompt, and yesButton dismisses it so the
            // next click reaches the lobby.
            game.Do("click ConnectButton");
            Assert.Contains("Please sign in to play online.", game.Look());
            game.Do("click yesButton");

            // UNITY_NETWORK=off makes the connection check fail. The finally block clears the
            // variable even if the assert throws, because the variable is process-wide.
            Environment.SetEnvironmentVariable("UNITY_NETWORK", "off");
            try
            {
                game.Do("click TestButton");
                Assert.Contains("No internet connection.", game.Look());
                game.Do("click yesButton");
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_NETWORK", null);
            }

            // Init signs in first, so the next refusal comes from the version check and not from
            // sign-in. STORE_VERSION 9.0 is a store version the test expects to be newer than the
            // game's.
            GameCentersManager.Instance.Init();
            Environment.SetEnvironmentVariable("STORE_VERSION", "9.0");
            try
            {
                game.Do("click OpenButton");
                Assert.Contains("A new version is available. Update now?", game.Look());
                // After 3 seconds the scene is still MultiplayLobby, so the update prompt keeps
                // matchmaking from starting.
                game.Do("wait 3");
                Assert.Equal("MultiplayLobby", Application.loadedLevelName);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STORE_VERSION", null);
            }
            game.Do("click yesButton");
            game.Do("click BackButton");
            Assert.Equal("Menu", Application.loadedLevelName);
        }
    }

    [Fact]
    public void AMatchAgainstTheFakeOpponentExchangesEverythingAndBuildsItsCar()
    {
        using (var game = InMatch())
        {
            Assert.StartsWith("Battle", Application.loadedLevelName);
            var battle = MultiplayBattleManager.Instance;
            // Single requires exactly one other participant, and fake opponents carry ids that
            // start with Fake:.
            var opponentId = battle.CurrentParticipants.Keys.Single();
            Assert.StartsWith("Fake:", opponentId);
            // The match owner must be whoever holds the biggest coin-toss number: the local id if
            // IfMatchOwnerIsLocalPlayer is true, otherwise the opponent's id.
            Assert.Equal(battle.BiggestCoinTossNumberPlayerId, battle.IfMatchOwnerIsLocalPlayer() ? battle.LocalPlayerInfo.PlayerId : opponentId);
            // The fake opponent mirrors the local car, so its name and build data equal the Buggy
            // that InLobby stored.
            Assert.Equal("Buggy", battle.AllCarNames[opponentId]);
            Assert.Equal(BuildDataDataManager.Instance.GetAll()[0].data, battle.AllBuildData[opponentId]);
            // The loaded scene name equals the terrain of the selected battlefield.
            Assert.Equal(BattleSettings.Instance.battleField.TerrainName(), Application.loadedLevelName);

            var opponent = BattleSceneController.Instance.EnemyCars.Single();
            // The enemy car is rebuilt from the received build data, with the 8 blocks the test
            // expects for the Buggy, and it is driven by MultiplayCarController.
            Assert.Equal(8, opponent.GetComponent<CarManager>().parameter.NumOfBlock);
            Assert.IsType<MultiplayCarController>(opponent.GetComponent<CarController>());
            // A rewarded match takes one fuel: 15 at the start (as the no-reward test shows) minus
            // 1 is 14.
            Assert.Equal(14, FuelDataManager.Instance.GetFuelAmount());
        }
    }

    [Fact]
    public void TheBattleIsSyncedAndAWinRaisesTheMedalsByTheRatingRules()
    {
        using (var game = InMatch())
        {
            var opponent = BattleSceneController.Instance.EnemyCars.Single();
            var player = BattleSceneController.Instance.PlayerCar;
            // After 2 seconds of battle the player's HP must be below MaxHP, so damage reaches the
            // local car.
            game.Do("wait 2");
            Assert.True(player.GetComponent<DamageManager>().HP < player.GetComponent<DamageManager>().MaxHP);

            // Firing the player's gun must damage the opponent within 2 seconds.
            game.Do("press FireGun");
            game.Do("wait 2");
            Assert.True(opponent.GetComponent<DamageManager>().HP < opponent.GetComponent<DamageManager>().MaxHP);

            // A 100000 hit at the opponent's own position kills it, and the loop then waits up to
            // 10 seconds for the battle to finish.
            opponent.GetComponent<MultiplayDamageManager>().ApplyDamageAtPoint(100000, opponent.transform.position);
            for (int i = 0; i < 10 && !BattleSceneController.Instance.IsFinished; i++) game.Do("wait 1");

            Assert.True(opponent.GetComponent<DamageManager>().IsDead);
            var stats = StatsDataManager.Instance;
            // Medals start at 0 here, so after the win they equal CalculateWinRating(0, r), where
            // r is the only rating held in AllRatings.
            Assert.Equal(stats.CalculateWinRating(0, MultiplayBattleManager.Instance.AllRatings.Values.Single()), stats.GetOnlineMedal());
            Assert.Equal(1, stats.GetTotalBattle());
            Assert.Equal(1, stats.GetTotalWins());
            // Four more seconds return the game to Menu, where medalText shows the new medal
            // count.
            game.Do("wait 4");
            Assert.Equal("Menu", Application.loadedLevelName);
            Assert.Equal(stats.GetOnlineMedal().ToString(), game.Text("medalText"));
        }
    }

    [Fact]
    public void ANoRewardRoomCostsNoFuelAndChangesNoMedalsAndASilentOpponentLoses()
    {
        using (var game = InMatch("NoRewardButton"))
        {
            // 15 fuel is the starting amount, so the no-reward room took none.
            Assert.Equal(15, FuelDataManager.Instance.GetFuelAmount());
            var fake = MultiplayManager.Instance.Opponent;
            // Destroying the fake opponent's object silences it. The battle must still finish
            // within 10 seconds and count as a win.
            UnityEngine.Object.Destroy(fake.gameObject);
            for (int i = 0; i < 10 && !BattleSceneController.Instance.IsFinished; i++) game.Do("wait 1");

            Assert.True(BattleSceneController.Instance.IsFinished);
            // Medals stay 0 in a no-reward room even though the win is counted.
            Assert.Equal(0, StatsDataManager.Instance.GetOnlineMedal());
            Assert.Equal(1, StatsDataManager.Instance.GetTotalWins());
        }
    }

    [Fact]
    public void ADoubleTapOnConnectStartsOneMatchForOneFuel()
    {
        using (var game = InLobby())
        {
            // Connect is clicked twice in a row; exactly one fake opponent may exist and only one
            // fuel may be taken (15 to 14).
            game.Do("click ConnectButton");
            game.Do("click ConnectButton");
            for (int i = 0; i < 20 && !Application.loadedLevelName.StartsWith("Battle"); i++) game.Do("wait 1");

            Assert.Single(UnityEngine.Object.FindObjectsOfType<MultiplayBattlePlayer_Fake>());
            Assert.Equal(14, FuelDataManager.Instance.GetFuelAmount());
        }
    }

    [Fact]
    public void TwoUntouchedCarsAtTimeOutDrawAndTheMedalsRiseByTheDrawRule()
    {
        // The match is built by hand instead of through InMatch, so no Buggy is stored and the
        // player keeps the default car.
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click LeaderboardButton");
            game.Do("click OnlineButton");
            game.Do("click ConnectButton");
            for (int i = 0; i < 20 && !Application.loadedLevelName.StartsWith("Battle"); i++) game.Do("wait 1");
            for (int i = 0; i < 10 && !Started(); i++) game.Do("wait 1");
            // Waits 181 game seconds with no input, so the battle runs to time-out with neither
            // car damaged.
            game.Do("wait 181");

            Assert.Contains("Battle drawn", game.Log);
            var stats = StatsDataManager.Instance;
            // A draw from 0 medals leaves the medals at CalculateDrawRating(0, r); the battle is
            // counted but no win is.
            Assert.Equal(stats.CalculateDrawRating(0, MultiplayBattleManager.Instance.AllRatings.Values.Single()), stats.GetOnlineMedal());
            Assert.Equal(1, stats.GetTotalBattle());
            Assert.Equal(0, stats.GetTotalWins());
        }
    }

    [Fact]
    public void AnOpponentsCoinTossAfterItsReadyStillSettlesTheOwnerWhoseFinishIsHeard()
    {
        using (var game = InLobby())
        {
            // The player starts with 100 medals, so the final check 100 - CalculateLoseRating(100,
            // 300) tests a loss against the rating of 300 sent below.
            StatsDataManager.Instance.IncreaseMedal(100);
            var battle = MultiplayBattleManager.Instance;
            var manager = MultiplayManager.Instance;
            game.Do("click ConnectButton");
            while (manager.Opponent == null) Engine.Frame();
            UnityEngine.Object.DestroyImmediate(manager.Opponent.gameObject);
            var opponentId = battle.CurrentParticipants.Keys.Single();
            // Stamps the event id and the shared clock's current ticks onto a message, serializes
            // it and feeds it in as if it came from the opponent.
            void Send(MultiplayMessageHeaderEvent e, MultiplayMessageProtocol.DataFormat data)
            {
                data.EventId = (int)e;
                data.Timestamp = battle.CommonDateTime.Ticks;
                manager.HandleSentDataReceived_Fake(opponentId, BinarySerializer.Serialize(data));
            }
            // The opponent's side of the handshake, in order: stage Desert, rating 300, car name
            // Rival, the Buggy's build data, then ready. The coin toss is held back.
            Send(MultiplayMessageHeaderEvent.SelectStage, new MultiplayMessageProtocol.DataFormat(0, (int)BattleSceneConfig.Field.Desert));
            Send(MultiplayMessageHeaderEvent.SendPlayerRating, new MultiplayMessageProtocol.DataFormat(0, 300));
            Send(MultiplayMessageHeaderEvent.SendCarName, new MultiplayMessageProtocol.DataFormat(0, "Rival"));
            Send(MultiplayMessageHeaderEvent.SendPlayerData, new MultiplayMessageProtocol.DataFormat(0, BuildDataDataManager.Instance.GetAll()[0].data));
            Send(MultiplayMessageHeaderEvent.ReadyToStart, new MultiplayMessageProtocol.DataFormat(0, true));
            game.Do("wait 1");
            // The Desert scene loads, but no enemy car is built before the coin toss arrives.
            Assert.Equal("BattleDesert", Application.loadedLevelName);
            Assert.Empty(BattleSceneController.Instance.EnemyCars);

            // No int is larger than int.MaxValue, so the opponent holds the biggest toss number;
            // it must become match owner and its car gets built.
            Send(MultiplayMessageHeaderEvent.CoinToss, new MultiplayMessageProtocol.DataFormat(0, int.MaxValue));
            game.Do("wait 1");
            Assert.True(battle.IfMatchOwnerIs(opponentId));
            Assert.Single(BattleSceneController.Instance.EnemyCars);
            // As owner, the opponent sends StartIn for the current time and then Finish naming
            // itself. The local side must settle as a loss from what it hears.
            Send(MultiplayMessageHeaderEvent.StartIn, new MultiplayMessageProtocol.DataFormat(0, battle.CommonDateTime.Ticks));
            Send(MultiplayMessageHeaderEvent.Finish, new MultiplayMessageProtocol.DataFormat(0, opponentId));
            game.Do("wait 1");

            Assert.Contains("Battle lost", game.Log);
            Assert.Equal(100 - StatsDataManager.Instance.CalculateLoseRating(100, 300), StatsDataManager.Instance.GetOnlineMedal());
        }
    }

    [Fact]
    public void BuildDataSentInFragmentsIsReassembledInOrder()
    {
        using (var game = InLobby())
        {
            var battle = MultiplayBattleManager.Instance;
            var manager = MultiplayManager.Instance;
            game.Do("click TestButton");
            game.Do("wait 2");
            var opponentId = battle.CurrentParticipants.Keys.Single();
            // Resets the participant's build-data state so the fragments below are the only build
            // data received.
            battle.CurrentParticipants[opponentId].receivedBuildData = false;
            battle.CurrentParticipants[opponentId].buildDataBuffer = new System.Collections.Generic.Dictionary<int, byte[]>();
            battle.CurrentParticipants[opponentId].buildDataSize = 0;
            // 250 bytes valued 0 to 249. Sequence s takes 100 bytes from (s-1)*100, so sequence 1
            // is bytes 0–99, 2 is 100–199 and 3 is the last 50 (200–249).
            var data = Enumerable.Range(0, 250).Select(i => (byte)i).ToArray();
            // Fragments arrive in the order 3, 1, 2, so the result only matches if reassembly
            // sorts by FlagmentSequence. FlagmentSize is the fragment count, 3.
            foreach (var sequence in new[] { 3, 1, 2 })
            {
                var fragment = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.SendPlayerData, data.Skip((sequence - 1) * 100).Take(100).ToArray());
                fragment.FlagmentSize = 3;
                fragment.FlagmentSequence = sequence;
                manager.HandleSentDataReceived_Fake(opponentId, BinarySerializer.Serialize(fragment));
            }
            Assert.Equal(data, battle.AllBuildData[opponentId]);
        }
    }

    [Fact]
    public void RatingsMoveByTheGapAndStayWithinTheirBounds()
    {
        // No ToMenu here, since only the StatsDataManager arithmetic is used.
        using (var game = new GameRun())
        {
            var stats = StatsDataManager.Instance;
            // A win against an opponent rated 200 higher gains 24, and a loss while rated 200
            // higher costs 18. A gap of 5000 gives 60 for a win and 1 for a loss, and a draw while
            // rated 200 higher yields 1.
            Assert.Equal(24, stats.CalculateWinRating(1000, 1200));
            Assert.Equal(18, stats.CalculateLoseRating(1200, 1000));
            Assert.Equal(60, stats.CalculateWinRating(0, 5000));
            Assert.Equal(1, stats.CalculateLoseRating(0, 5000));
            Assert.Equal(1, stats.CalculateDrawRating(1200, 1000));
        }
    }
}
