/*
 * Runs the developer's test scenes and the car creator through GameRun's player commands, then
 * checks what each one logs, shows on GUI labels or leaves in its objects. Most tests use the
 * Scene helper, which reaches the Menu first and then loads the scene by name. The car creator
 * test launches straight into its scene instead. Each GameRun has its own data folder, and
 * disposing it fails the test if a script logged an exception.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The developer's test scenes, each started by name as the player starts it.</summary>
public class DevSceneTests
{
    /// <summary>
    /// Reaches the Menu through the first-launch alert, loads the scene, then waits half a second
    /// so its start-up code has run before the loaded name is checked.
    /// </summary>
    static GameRun Scene(string name)
    {
        var game = new GameRun().ToMenu();
        Application.LoadLevel(name);
        game.Do("wait 0.5");
        Assert.Equal(name, Application.loadedLevelName);
        return game;
    }

    [Fact]
    public void TestSQLiteAddsAUserToTheShippedDatabaseEachRun()
    {
        using (var game = Scene("TestSQLite"))
        {
            Assert.Single(game.Log, "SampleUser");
            Application.LoadLevel("TestSQLite");
            game.Do("wait 0.5");
            // Each load adds a row and logs every row. The first load logs one matching line and
            // the second logs two, which gives 3.
            Assert.Equal(3, game.Log.Count(l => l == "SampleUser"));
        }
    }

    [Fact]
    public void TestPosessionDAOObtainsConsumesAndRefusesWhenShort()
    {
        using (var game = Scene("TestPosessionDAO"))
        {
            var dao = PosessionDAO.GetInstance();
            game.Do("click Insert");
            // Holdings are read after Insert, so GetMine must log them relative to this point as
            // money:gem, with money up by 1000 and gems down by 10.
            var before = dao.GetMyPosession();
            game.Do("click ObtainMoney");
            game.Do("click ConsumeGem");
            game.Do("click GetMine");
            Assert.Contains((before.money + 1000) + ":" + (before.gem - 10), game.Log);
            // Asking for one coin more than is held must fail and leave the money unchanged.
            Assert.False(dao.ConsumeMoney(before.money + 1001));
            Assert.Equal(before.money + 1000, dao.GetMyPosession().money);
        }
    }

    [Fact]
    public void TheSqliteLayerReadsIntegersAsIntRaisesOnBadSqlAndRollsBack()
    {
        using (var game = new GameRun())
        {
            var db = new SqliteDatabase("rules.db");
            db.ExecuteNonQuery("CREATE TABLE t (n INTEGER, s TEXT)");
            db.ExecuteNonQuery("INSERT INTO t VALUES (7, 'seven')");
            var row = db.ExecuteQuery("SELECT * FROM t").Rows.Single();
            // Integer columns come back boxed as int rather than long, and an absent column reads
            // as null instead of throwing; SQL on a missing table raises SqliteException.
            Assert.IsType<int>(row["n"]);
            Assert.Equal("seven", row["s"]);
            Assert.Null(row["missing"]);
            Assert.Throws<SqliteException>(() => db.ExecuteNonQuery("INSERT INTO nowhere VALUES (1)"));

            // ROLLBACK drops the row inserted inside the transaction, so only the 7 row remains.
            db.ExecuteNonQuery("BEGIN TRANSACTION");
            db.ExecuteNonQuery("INSERT INTO t VALUES (8, 'eight')");
            db.ExecuteNonQuery("ROLLBACK");
            Assert.Single(db.ExecuteQuery("SELECT * FROM t").Rows);
            db.Close();
        }
    }

    [Fact]
    public void SavedDesignsAreZippedWrittenAndReadBack()
    {
        using (var game = Scene("TestZipSaveData"))
        {
            game.Do("click Zip and UnZip Save data");
            Assert.Contains(PreviewLabs.PlayerPrefs.SecureFileName, game.Log);
            Assert.Contains("tpp_BuildData_0_secure.txt", game.Log);
            Assert.DoesNotContain(game.Log, l => l.StartsWith("No main"));
        }
        using (var game = Scene("TestSaveSerializedByteArray"))
        {
            game.Do("click Convert & Save");
            Assert.Equal(2, game.Log.Count(l => l == "7"));
        }
        using (var game = Scene("TestSerializedCar"))
        {
            // Seven log lines carrying one of the three block-id prefixes must appear as the scene
            // starts, with no click needed.
            Assert.Equal(7, game.Log.Count(l => l.StartsWith("101:") || l.StartsWith("400:") || l.StartsWith("300:")));
        }
    }

    [Fact]
    public void TestPostCraftUploadsToTheGalleryServerAtItsAddress()
    {
        // The server is disposed in the finally block, so a failed assertion still stops it before
        // the next test.
        var server = new GalleryServer("http://localhost:8080");
        server.StartAsync().Wait();
        try
        {
            using (var game = Scene("TestPostCraft"))
            {
                game.Do("click Post");
                game.Do("wait 1");
                // The scene shows the response status line on a GUI label, which is read after
                // waiting a second for the request.
                Assert.Contains(GUI.Labels, l => l.Contains("STATUS: HTTP/1.1 200 OK"));
            }
        }
        finally
        {
            server.DisposeAsync().AsTask().Wait();
        }
    }

    [Fact]
    public void TestSalesHistoryRegisterPostsTheSaleAndShowsTheAnswer()
    {
        using (var game = Scene("TestSalesHistoryRegister"))
        {
            game.Do("click Post");
            game.Do("wait 1");
            Assert.Contains(GUI.Labels, l => l.StartsWith("https://platform.example/auth/iap/saleshistory/register"));
        }
    }

    [Fact]
    public void TheSmallTestScenesShowTheirResults()
    {
        using (var game = Scene("TestStringLength"))
        {
            // The expected 20 is more than the ten characters typed, so the scene reports a
            // measure other than the character count.
            Assert.Contains("abcdeあいうえお:20", game.Log);
        }
        using (var game = Scene("TestRatingMedal"))
        {
            Assert.Contains("Win 0800 -> 0048", GUI.Labels);
            game.Do("click Increase");
            Assert.Contains("Medal:50", GUI.Labels);
        }
        using (var game = Scene("TestRotatedChildPosition"))
        {
            game.Do("click Obj1");
            Assert.Contains(game.Log, l => l.StartsWith("Diff:"));
        }
    }

    [Fact]
    public void TestRotateWheelsDrivesItsWheelCollidersFromTheAxes()
    {
        using (var game = Scene("TestRotateWheels"))
        {
            game.Do("axis Vertical 1");
            game.Do("axis Horizontal -1");
            var colliders = UnityEngine.Object.FindObjectsOfType<WheelCollider>();
            Assert.Equal(4, colliders.Length);
            // The front wheels steer and the rear wheels drive.
            Assert.Equal(2, colliders.Count(c => c.steerAngle == -25f && c.motorTorque == 0f));
            Assert.Equal(2, colliders.Count(c => c.steerAngle == 0f && c.motorTorque == 200f));
            // The axes go back to zero so no input stays held.
            game.Do("axis Vertical 0");
            game.Do("axis Horizontal 0");
        }
    }

    [Fact]
    public void TestWeaponPutsTheFirstWeaponOnACarAgainstAnOpponent()
    {
        using (var game = Scene("TestWeapon"))
        {
            var cars = UnityEngine.Object.FindObjectsOfType<CarManager>();
            Assert.Equal(2, cars.Length);
            // Exactly one car is tagged Player, and only that car is checked for its single
            // launcher.
            var player = cars.Single(c => c.CompareTag("Player"));
            Assert.Single(player.WeaponLaunchers);
            Assert.Equal(TestWeapons.STEP.INBATTLE, UnityEngine.Object.FindObjectOfType<TestWeapons>().step);
        }
    }
}

public class CarCreatorTests
{
    [Fact]
    public void CarCreatorDressesACarFromItsParamsAndTheWingLiftsItsBody()
    {
        using (var game = new GameRun().Launch("CarCreator"))
        {
            var creator = UnityEngine.Object.FindObjectOfType<CarCreator>();
            var tune = creator._carModel.transform.Find("tune00");
            Assert.True(tune.gameObject.activeSelf);
            Assert.Null(creator._carModel.transform.Find("spoilers"));
            Assert.Equal(new[] { "wheel_0", "wheel_1", "wheel_2", "wheel_3" }, tune.Cast<Transform>().Where(t => t.name.StartsWith("wheel_")).Select(t => t.name));
            Assert.Equal(3, tune.Find("kuzov").GetComponent<Renderer>().materials.Length);
            Assert.Equal("5a5955".HexToColor(), tune.Find("kuzov").GetComponent<Renderer>().materials[0].color);
            Assert.Equal(0.12f, tune.Find("kuzov").localPosition.z, 3);
            Assert.False(tune.Find("neon_b").gameObject.activeSelf);

            // spo = 1 adds spoilers/spoiler1 and neonType = 1 turns neon_b on. The zero wait lets
            // one frame pass so the model is rebuilt before it is read.
            creator.setCarParams(new CarParams { spo = 1, neonType = 1 });
            game.Do("wait 0");
            var spoiler = creator._carModel.transform.Find("spoilers/spoiler1");
            Assert.True(spoiler.gameObject.activeSelf);
            Assert.Equal(3, spoiler.GetChild(0).GetComponent<Renderer>().materials.Length);
            Assert.True(creator._carModel.transform.Find("tune00/neon_b").gameObject.activeSelf);

            var body = creator.GetComponent<Rigidbody>();
            // With a forward speed of 10, one frame of physics must leave an upward velocity from
            // the wing.
            body.velocity = new Vector3(0f, 0f, 10f);
            game.Do("wait 0");
            Assert.True(body.velocity.y > 0f);
        }
    }
}
