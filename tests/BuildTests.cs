/*
 * These tests cover the Build scene: placing blocks, shop and stock rules, undo and redo, the
 * inventory list and colours. They drive a GameRun with commands and look at the Block children of
 * the "Artifact" object. Tap and Drag turn world points into screen pixels through the main
 * camera, so a test can name a block face by its coordinates. StarterInBuild opens the starter car
 * from the menu through EditButton. Most tests take its 7 blocks, with plates at y 0, as their
 * starting layout.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BuildTests
{
    static List<Block> Blocks()
    {
        return GameObject.Find("Artifact").transform.Cast<Transform>().Select(t => t.GetComponent<Block>()).Where(b => b != null).ToList();
    }

    static Block BlockAt(float x, float y, float z)
    {
        // This uses Unity's approximate Vector3 ==, and gives null when no block sits at the
        // point.
        return Blocks().FirstOrDefault(b => b.transform.position == new Vector3(x, y, z));
    }

    /// <summary>Where a person sees a point of the scene on the screen.</summary>
    static string Screen(Vector3 world)
    {
        // WorldToScreenPoint gives pixel coordinates, which are rounded to whole numbers. For
        // example, (512.4, 300.6) becomes "512 301".
        var p = Camera.main.WorldToScreenPoint(world);
        return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
    }

    static void Tap(GameRun game, Vector3 world) { game.Do("tap " + Screen(world)); }

    static void Drag(GameRun game, Vector3 from, Vector3 to) { game.Do("drag " + Screen(from) + " " + Screen(to)); }

    /// <summary>The starter car opened in Build: plates at y 0, their top faces at y 0.125.</summary>
    static GameRun StarterInBuild()
    {
        var game = new GameRun().ToMenu();
        game.Do("click EditButton");
        return game;
    }

    /// <summary>
    /// The inventory is opened each time, then the tab and the block are clicked by their object
    /// names.
    /// </summary>
    static void Choose(GameRun game, string tab, string block)
    {
        game.Do("click InventoryButton");
        game.Do("click " + tab);
        game.Do("click " + block);
    }

    [Fact]
    public void ANewCarStartsWithTheDefaultBlockAndASavedOneWithItsBlocks()
    {
        using (var game = new GameRun().Launch("Build"))
        {
            // Opening Build without going through the menu gives a car of one default block, id
            // 100.
            Assert.Equal(new[] { 100 }, Blocks().Select(b => b.id));
        }
        using (var game = StarterInBuild())
        {
            Assert.Equal(7, Blocks().Count);
            // The starter's 7 blocks use 29 of the 1500 capacity.
            Assert.Equal("29 / 1500", game.Text("capacityLabel"));
        }
    }

    [Fact]
    public void TappingAFaceAddsABlockThereAndDraggingAddsARow()
    {
        using (var game = StarterInBuild())
        {
            // Tapping the top face of the plate at y 0.125 places the new block above it at y
            // 0.25. Capacity rises from 29 to 30.
            Tap(game, new Vector3(0.5f, 0.125f, 0.25f));
            Assert.Equal(100, BlockAt(0.5f, 0.25f, 0.25f).id);
            Assert.Equal("30 / 1500", game.Text("capacityLabel"));

            // A drag across the face fills each 0.25 step between its ends: x 0.25, 0.5 and 0.75.
            Drag(game, new Vector3(0.25f, 0.125f, 0f), new Vector3(0.75f, 0.25f, 0f));
            Assert.NotNull(BlockAt(0.25f, 0.25f, 0f));
            Assert.NotNull(BlockAt(0.5f, 0.25f, 0f));
            Assert.NotNull(BlockAt(0.75f, 0.25f, 0f));
        }
    }

    [Fact]
    public void APartWithoutStockGoesIntoTheCartAndSavingPaysIt()
    {
        using (var game = StarterInBuild())
        {
            Choose(game, "BodyButton", "Plate");
            Assert.Equal("Plate", game.Text("blockNameText"));
            Tap(game, new Vector3(0.5f, 0.125f, 1.5f));

            Assert.Equal(8, Blocks().Count);
            // The Plate has no stock, so it goes into the cart. moneyText shows its 500-coin price
            // until the save pays it.
            Assert.Equal("500", game.Text("moneyText"));
            game.Do("click SaveButton");
            game.Do("click yesButton");

            Assert.Equal("Saved.", game.Text("errorMessageText"));
            // 9363636 is the coin balance that GameRun starts with in this test. The save
            // subtracts the 500 and clears the cart total to "0".
            Assert.Equal(9363636L - 500L, MoneyDataManager.Instance.Amount);
            Assert.Equal("0", game.Text("moneyText"));
            game.Launch();
            Assert.Equal(8, MenuController.Instance.CurrentCarParameter.NumOfBlock);
        }
    }

    [Fact]
    public void SavingIsRefusedWhenTheCartCantBePaid()
    {
        using (var game = StarterInBuild())
        {
            Choose(game, "BodyButton", "Plate");
            Tap(game, new Vector3(0.5f, 0.125f, 1.5f));
            // This leaves 100 coins, too few for the 500-coin Plate.
            MoneyDataManager.Instance.Consume(MoneyDataManager.Instance.Amount - 100);
            game.Do("click SaveButton");
            game.Do("click yesButton");

            Assert.Equal("The car could not be saved.", game.Text("errorMessageText"));
            Assert.Equal(100L, MoneyDataManager.Instance.Amount);
            // The refused save leaves the stored car (record 0) at its 7 blocks, and no coins are
            // taken.
            Assert.Equal(7, BlockStore.DeserializeWithDecomporessionFromByteArray(BuildDataDataManager.Instance.Get(0).data).Count);
        }
    }

    [Fact]
    public void PartsThatCantBeHadPlacedOrJoinedAreRefusedWithTheirMessages()
    {
        using (var game = StarterInBuild())
        {
            MoneyDataManager.Instance.Consume(MoneyDataManager.Instance.Amount);
            Choose(game, "BodyButton", "Plate");
            // With no coins left, an unstocked Plate cannot be bought.
            Tap(game, new Vector3(0.5f, 0.125f, 1.5f));
            Assert.Equal("You have none of that part in stock, and not enough coins or gems.", game.Text("errorMessageText"));

            Choose(game, "TireButton", "Small Tyre");
            Tap(game, new Vector3(-0.25f, 0f, -0.125f));
            Assert.Equal("That part can't be joined to this one.", game.Text("errorMessageText"));

            // Capacity 29 equals the current load, so even a block with stock is refused. No block
            // is added by any of the three attempts.
            BlockBuilder.Instance.MaxCapacity = 29;
            Tap(game, new Vector3(0.5f, 0.125f, 0.25f));
            Assert.Equal("The car can't carry any more.", game.Text("errorMessageText"));
            Assert.Equal(7, Blocks().Count);
        }
    }

    [Fact]
    public void NoMoreThanTwentyWeaponsFit()
    {
        var design = new List<SerializedCar>();
        // Four body blocks (id 101) sit at the corners of a 1 by 1 square.
        foreach (var p in new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1) })
            design.Add(new SerializedCar { id = 101, p = p, q = Quaternion.identity, c = Color.gray });
        for (int i = 0; i < 20; i++)
            design.Add(new SerializedCar { id = 200, p = new Vector3(i % 8 * 0.25f, 0.25f, i / 8 * 0.5f), q = Quaternion.identity, c = Color.gray });
        using (var game = new GameRun().ToMenu())
        {
            var car = new CarEntity { name = "Gunner", data = BlockStore.SerializeWithCompressionToByteArray(design) };
            int id;
            BuildDataDataManager.Instance.Add(car, out id);
            car.id = id;
            BuildSettings.Instance.playerCarEntity = car;
            // The stored design is opened in Build directly, with a half-second wait for the scene
            // to assemble it.
            Application.LoadLevel("Build");
            game.Do("wait 0.5");

            Choose(game, "WeaponButton", "Machine Gun");
            Tap(game, new Vector3(1.75f, 0.125f, 1.75f));
            // A 21st weapon is refused, and the car keeps its 24 blocks.
            Assert.Equal("The car can't take any more of that part.", game.Text("errorMessageText"));
            Assert.Equal(24, Blocks().Count);
        }
    }

    [Fact]
    public void MovingRotatingDeletingAndColouringAreUndoneAndRedoneInOrder()
    {
        using (var game = StarterInBuild())
        {
            Assert.False(Player.Commands.Find<UnityEngine.UI.Button>("UndoButton").interactable);
            Tap(game, new Vector3(0.5f, 0.125f, 0.25f));
            var added = BlockAt(0.5f, 0.25f, 0.25f);

            game.Do("click SelectButton");
            // In select mode, a drag moves the block along x toward 0.05. It ends somewhere below
            // x 0.5 at the same height and depth.
            Drag(game, new Vector3(0.5f, 0.25f, 0.25f), new Vector3(0.05f, 0.25f, 0.25f));
            Assert.Null(BlockAt(0.5f, 0.25f, 0.25f));
            var moved = added.transform.position;
            Assert.True(moved.x < 0.5f && moved.y == 0.25f && moved.z == 0.25f);

            Choose(game, "WeaponButton", "Machine Gun");
            Tap(game, new Vector3(0.75f, 0.125f, 0f));
            var gun = BlockAt(0.75f, 0.25f, 0f);
            game.Do("click SelectButton");
            Tap(game, new Vector3(0.75f, 0.375f, 0.125f));
            // This fixed screen-pixel drag turns the selected gun. Taking the angle modulo 180
            // accepts either 90 or 270 degrees.
            game.Do("drag 1022 96 1082 96");
            Assert.Equal(90f, Mathf.Round(gun.transform.eulerAngles.y) % 180f);

            game.Do("click DeleteButton");
            // The moved block's top face is 0.125 above its centre. Tapping it deletes that block,
            // and Unity's == then reports the destroyed object as null.
            Tap(game, moved + new Vector3(0f, 0.125f, 0f));
            Assert.True(added == null);

            game.Do("click ColorButton");
            game.Do("click ColorItem#1");
            Tap(game, new Vector3(0.25f, 0.125f, 1.25f));
            var plate = BlockAt(0f, 0f, 1f);
            Assert.Equal(Color.black, plate.color);

            // Six actions were made: add, move, add gun, rotate, delete and colour. The five undos
            // reverse them newest first, leaving only the first add in place.
            game.Do("click UndoButton");
            Assert.Equal(Color.gray, plate.color);
            game.Do("click UndoButton");
            Assert.NotNull(BlockAt(moved.x, moved.y, moved.z));
            game.Do("click UndoButton");
            Assert.Equal(0f, Mathf.Round(gun.transform.eulerAngles.y) % 180f);
            game.Do("click UndoButton");
            Assert.Null(BlockAt(0.75f, 0.25f, 0f));
            game.Do("click UndoButton");
            Assert.NotNull(BlockAt(0.5f, 0.25f, 0.25f));
            Assert.True(Player.Commands.Find<UnityEngine.UI.Button>("RedoButton").interactable);

            // Redo reapplies the most recent undone action, which is the move.
            game.Do("click RedoButton");
            Assert.Null(BlockAt(0.5f, 0.25f, 0.25f));
            Assert.Equal(moved, BlockAt(moved.x, moved.y, moved.z).transform.position);
        }
    }

    [Fact]
    public void TheInventoryListsEachTabsBlocksWithTheirStockAndChoosingOneSelectsIt()
    {
        using (var game = StarterInBuild())
        {
            InventoryItemStockDao.Instance.Set("302", 1);
            // Relaunching and reopening Build makes the inventory show the stock of 1 just set.
            game.Launch();
            game.Do("click EditButton");
            game.Do("click InventoryButton");
            Assert.Contains("Plate / 60.0kg / HP:300 / DEF:20 / Output:0 / Capacity:8 / 4x1x4", game.Look());
            game.Do("click TireButton");
            // The Tyre row is expected to begin with the stock of 1 set above.
            Assert.Contains("[1 / 300 / Tyre / 30.0kg / DEF:0 / Thrust:60 / Capacity:4 / 2x3x3]", game.Look());
            game.Do("click MiscButton");
            Assert.Contains("Engine", game.Look());
            game.Do("click Spoiler");

            Assert.Equal("Spoiler", game.Text("blockNameText"));
            // Choosing a block closes the inventory, so its tabs are no longer on screen.
            Assert.DoesNotContain("MiscButton", game.Look());
        }
    }

    [Fact]
    public void AnInventoryRowFollowsItsPartsStock()
    {
        using (var game = StarterInBuild())
        {
            InventoryItemStockDao.Instance.Set("400", 1);
            game.Launch();
            game.Do("click EditButton");
            Choose(game, "MiscButton", "Engine");
            Tap(game, new Vector3(0.5f, 0.125f, 0.25f));
            // The starter car already carries one engine, so placing the stocked one makes two.
            // The engine row then shows 0 in stock.
            Assert.Equal(2, Blocks().Count(b => b.id == 400));
            game.Do("click InventoryButton");
            Assert.Contains("[0 / 800 / Engine / 50.0kg / HP:100 / DEF:0 / Output:200 / Capacity:5 / 2x2x2]", game.Look());
            game.Do("click InventoryPanel/closeButton");

            game.Do("click DeleteButton");
            Tap(game, new Vector3(0.5f, 0.625f, 0f));
            Assert.Single(Blocks().Where(b => b.id == 400));
            game.Do("click SaveButton");
            game.Do("click yesButton");
            game.Do("click InventoryButton");
            // After one engine is deleted and the car saved, the engine row shows 1 in stock
            // again.
            Assert.Contains("[1 / 800 / Engine / 50.0kg / HP:100 / DEF:0 / Output:200 / Capacity:5 / 2x2x2]", game.Look());
        }
    }

    [Fact]
    public void PickedColoursAreStoredAndKept()
    {
        using (var game = StarterInBuild())
        {
            game.Do("click ColorButton");
            game.Do("click PickerButton");
            // A slider value of 1 shows as 255 in its label.
            game.Do("slide RSlider 1");
            game.Do("slide BSlider 0.5");
            Assert.Equal("255", game.Text("RValueText"));
            game.Do("click previewImage");
            game.Do("slide RSlider 0");
            // Each previewImage click stores the current colour. The second one stores (0, 0,
            // 0.5).
            game.Do("click previewImage");
            game.Do("click ColorStore/list/ColorItem#2");
            Tap(game, new Vector3(0.25f, 0.125f, 1.25f));
            // ColorItem#2 applies the first stored colour, (1, 0, 0.5). After a relaunch that
            // colour is still found at index 0.
            Assert.Equal(new Color(1f, 0f, 0.5f), BlockAt(0f, 0f, 1f).color);

            game.Launch();
            Assert.Equal(new Color(1f, 0f, 0.5f), ColorStoreDataManager.Instance.GetColorAt(0));
        }
    }

    [Fact]
    public void BackSavesOrDiscardsAndReturnsToTheMenu()
    {
        using (var game = StarterInBuild())
        {
            Tap(game, new Vector3(0.5f, 0.125f, 0.25f));
            game.Do("click BackButton");
            // "No" discards the added block and returns to the menu, where the car still has 7
            // blocks.
            game.Do("click noButton");
            Assert.Equal("Menu", Application.loadedLevelName);
            Assert.Equal(7, MenuController.Instance.CurrentCarParameter.NumOfBlock);

            game.Do("click EditButton");
            Tap(game, new Vector3(0.5f, 0.125f, 0.25f));
            game.Do("click BackButton");
            // "Yes" saves the added block before returning, so the menu's car has 8.
            game.Do("click yesButton");
            Assert.Equal("Menu", Application.loadedLevelName);
            Assert.Equal(8, MenuController.Instance.CurrentCarParameter.NumOfBlock);
        }
    }
}
