// The prefabs the game loads by path, registered with the Resources stand-in.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Two kinds of prefab are made here. UI rows that scenes hand to their managers are built on
    /// first request and kept in static fields, so every later call returns the same object.
    /// Register files models, materials and panels under the paths the game loads.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>
        /// Set by the first Register call, so later calls return at once and no path is registered
        /// twice.
        /// </summary>
        static bool registered;

        static GameObject inventoryItem, colorItem;

        /// <summary>A row of the inventory: the block's name, price, stock, size and picture.</summary>
        public static RectTransform InventoryItem()
        {
            // Built once. The manager's field takes a RectTransform, so that is returned rather
            // than the GameObject.
            if (inventoryItem == null)
                inventoryItem = Engine.BuildAsset(() =>
                {
                    var row = Ui.Make("InventoryItem", null, typeof(RectTransform), typeof(Image), typeof(Button), typeof(UIInventoryItem2));
                    var item = row.GetComponent<UIInventoryItem2>();
                    // Each label name gives its panel name, "quantityLabel" becoming
                    // "quantityPanel", and the three Find calls below rely on it; the labels are
                    // then made inside those panels.
                    foreach (var panel in new[] { "quantityLabel", "costMoneyLabel", "costGemLabel" })
                        Ui.Make(panel.Replace("Label", "Panel"), row.transform, typeof(RectTransform));
                    item.quantityLabel = Ui.Text("quantityLabel", row.transform.Find("quantityPanel"));
                    item.costMoneyLabel = Ui.Text("costMoneyLabel", row.transform.Find("costMoneyPanel"));
                    item.costGemLabel = Ui.Text("costGemLabel", row.transform.Find("costGemPanel"));
                    // The three labels are set by hand first; the wiring then fills the item's
                    // other references.
                    Ui.Wire(item);
                    // A persistent listener, the kind a saved prefab holds, that calls OnClick on
                    // the row's own item.
                    row.GetComponent<Button>().onClick.AddPersistentListener(item, "OnClick");
                    return row;
                });
            return (RectTransform)inventoryItem.transform;
        }

        static GameObject shopItem, hpSlider, galleryItem;

        /// <summary>A gallery row: a posted car's title, picture, stats and prices, and its buttons.</summary>
        public static GameObject GalleryItem()
        {
            if (galleryItem == null)
                galleryItem = Engine.BuildAsset(() =>
                {
                    var row = Ui.Make("GalleryItem", null, typeof(RectTransform), typeof(UIGalleryItemPanel));
                    // Wiring comes first here because the download and bookmark buttons are read
                    // from the item straight after. The share and open buttons are then added by
                    // hand with their handlers.
                    var item = Ui.Wire(row.GetComponent<UIGalleryItemPanel>());
                    item.downloadButton.onClick.AddPersistentListener(item, "OnClickDownloadButton");
                    item.bookmarkButton.onClick.AddPersistentListener(item, "OnClickBookmarkButton");
                    Ui.Button("shareButton", row.transform, item, "OnClickShareButton");
                    Ui.Button("openButton", row.transform, item, "OnClickOpenButton");
                    return row;
                });
            return galleryItem;
        }

        /// <summary>A hit-point bar that follows a car's damage.</summary>
        public static Slider HPSlider()
        {
            // The Slider and the health listener share one object. The Slider is returned because
            // BattleSceneController's hpSliderPrefab takes a Slider.
            if (hpSlider == null)
                hpSlider = Engine.BuildAsset(() => Ui.Make("HPSlider", null, typeof(RectTransform), typeof(Slider), typeof(UIHealthValueListener)));
            return hpSlider.GetComponent<Slider>();
        }

        /// <summary>A shop row: amounts and prices, each label on a panel of its own.</summary>
        public static GameObject ShopItem()
        {
            if (shopItem == null)
                shopItem = Engine.BuildAsset(() =>
                {
                    var row = Ui.Make("ShopItem", null, typeof(RectTransform), typeof(Image), typeof(Button), typeof(UIShopItem));
                    var item = row.GetComponent<UIShopItem>();
                    // Unlike the inventory row, each panel is made inline and its label is placed
                    // inside it.
                    item.coinAmountText = Ui.Text("coinAmountText", Ui.Make("coinAmountPanel", row.transform).transform);
                    item.gemAmountText = Ui.Text("gemAmountText", Ui.Make("gemAmountPanel", row.transform).transform);
                    item.priceText = Ui.Text("priceText", Ui.Make("pricePanel", row.transform).transform);
                    item.gemPriceText = Ui.Text("gemPriceText", Ui.Make("gemPricePanel", row.transform).transform);
                    Ui.Wire(item);
                    row.GetComponent<Button>().onClick.AddPersistentListener(item, "OnClickItem");
                    return row;
                });
            return shopItem;
        }

        /// <summary>A colour swatch of the palette and of the stored colours.</summary>
        public static GameObject ColorItem()
        {
            // One cached swatch serves two users: the palette takes its Image, and the colour
            // store takes the object.
            if (colorItem == null)
                colorItem = Engine.BuildAsset(() =>
                {
                    var swatch = Ui.Make("ColorItem", null, typeof(RectTransform), typeof(Image), typeof(Button), typeof(UIColorPaletteItem));
                    var item = swatch.GetComponent<UIColorPaletteItem>();
                    item.itemPanel = swatch.GetComponent<Image>();
                    swatch.GetComponent<Button>().onClick.AddPersistentListener(item, "OnClickItem");
                    return swatch;
                });
            return colorItem;
        }

        /// <summary>A blank part: a unit cube with a renderer, at a place.</summary>
        static GameObject Part(string name, Transform parent, Vector3 position, bool active = true)
        {
            var part = Ui.Make(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
            part.GetComponent<MeshFilter>().sharedMesh = Mesh.Cube();
            part.transform.localPosition = position;
            part.SetActive(active);
            return part;
        }

        /// <summary>The models CarCreator dresses: a car with its tune, spoilers, exhausts and wheels,
        /// each a blank part where the art would be.</summary>
        static void CarModels()
        {
            Ui.Prefab("models/cars/subreza", () =>
            {
                var car = Ui.Make("subreza");
                var tune = Ui.Make("tune00", car.transform);
                // Both tune variants start hidden. All of the car's parts sit under tune00: seven
                // body parts raised 0.6 m and four neon parts near the ground.
                tune.SetActive(false);
                Ui.Make("tune01", car.transform).SetActive(false);
                foreach (var name in new[] { "kuzov", "glass", "interior", "mirror", "optica", "nomer_f", "nomer_r" })
                    Part(name, tune.transform, new Vector3(0f, 0.6f, 0f));
                // An empty glush point, 0.4 m to the side and 2 m behind the centre.
                Ui.Make("glush", tune.transform).transform.localPosition = new Vector3(0.4f, 0.3f, -2f);
                var corners = new[] { new Vector3(-0.8f, 0.35f, 1.3f), new Vector3(0.8f, 0.35f, 1.3f), new Vector3(-0.8f, 0.35f, -1.3f), new Vector3(0.8f, 0.35f, -1.3f) };
                // Four wheel points, one at each corner, 0.8 m to either side and 1.3 m ahead of
                // or behind the centre: wheel1 and wheel2 in front, wheel3 and wheel4 at the back.
                for (int i = 0; i < 4; i++) Ui.Make("wheel" + (i + 1), tune.transform).transform.localPosition = corners[i];
                foreach (var neon in new[] { "neon_b", "neon_f", "neon_l", "neon_r" }) Part(neon, tune.transform, new Vector3(0f, 0.05f, 0f));
                var spoilers = Ui.Make("spoilers", car.transform);
                Part("part", Ui.Make("spoiler1", spoilers.transform).transform, Vector3.zero);
                // The first child of spoilers is spoiler1, hidden after its part has been added.
                spoilers.transform.GetChild(0).gameObject.SetActive(false);
                return car;
            });
            Ui.Prefab("models/glush/glush", () =>
            {
                var glush = Ui.Make("glush");
                // Three variants, glush0 to glush2, all hidden.
                for (int i = 0; i < 3; i++) Part("glush" + i, glush.transform, Vector3.zero, false);
                return glush;
            });
            Ui.Prefab("models/wheels/wheels", () =>
            {
                var wheels = Ui.Make("wheels");
                var disk = Ui.Make("disk_0", wheels.transform);
                disk.SetActive(false);
                // Sizes 14, 15 and 16 and two brakes, all hidden under a disk_0 that is hidden
                // too.
                foreach (var size in new[] { 14, 15, 16 }) Part("wheel" + size, disk.transform, Vector3.zero, false);
                Part("brake_l", disk.transform, Vector3.zero, false);
                Part("brake_r", disk.transform, Vector3.zero, false);
                return wheels;
            });
        }

        /// <summary>
        /// Scenes.Start calls this before the first scene loads, so every path here is registered
        /// before any script loads it.
        /// </summary>
        public static void Register()
        {
            if (registered) return;
            registered = true;
            // Materials are given names, so Look's skybox line can show which skybox is set.
            Resources.Register("Materials/BlockChunk", new Material { name = "BlockChunk" });
            foreach (var sky in new[] { "Daytime", "Sunset", "Night" })
                Resources.Register("Materials/Skybox" + sky, new Material { name = "Skybox" + sky });
            Ui.Prefab("Prefabs/General/CarAudio", () =>
            {
                // Wired first so its two sources exist; the clips are named, and Look prints those
                // names for loops that are playing.
                var audio = Ui.Wire(Ui.Make("CarAudio", null, typeof(CarAudio)).GetComponent<CarAudio>());
                audio.engineSound.clip = new AudioClip { name = "Engine" };
                audio.crashSound.clip = new AudioClip { name = "Crash" };
                return audio.gameObject;
            });
            CarModels();
            // Markers with a mesh filter and a renderer but no mesh set.
            Ui.Prefab("Prefabs/General/PlayerMarker", () => Ui.Make("PlayerMarker", null, typeof(MeshFilter), typeof(MeshRenderer)));
            Ui.Prefab("Prefabs/General/EnemyMarker", () => Ui.Make("EnemyMarker", null, typeof(MeshFilter), typeof(MeshRenderer)));

            Ui.Prefab("Prefabs/UI/LoadingPanel", () =>
                Ui.Make("LoadingPanel", null, typeof(RectTransform), typeof(Image), typeof(UILoadingPanel)));

            // The alert and input panels use the same handler names for yes and no. While either
            // is open, Commands treats every element outside it as covered.
            Ui.Prefab("Prefabs/UI/AlertBgPanel", () =>
            {
                var panel = Ui.Wire(Ui.Make("AlertBgPanel", null, typeof(RectTransform), typeof(Image), typeof(UIAlertPanel)).GetComponent<UIAlertPanel>());
                panel.yesButton.onClick.AddPersistentListener(panel, "OnClickedYes");
                panel.noButton.onClick.AddPersistentListener(panel, "OnClickedNo");
                return panel.gameObject;
            });

            Ui.Prefab("Prefabs/UI/InputBgPanel", () =>
            {
                var panel = Ui.Wire(Ui.Make("InputBgPanel", null, typeof(RectTransform), typeof(Image), typeof(UIInputPanel)).GetComponent<UIInputPanel>());
                panel.yesButton.onClick.AddPersistentListener(panel, "OnClickedYes");
                panel.noButton.onClick.AddPersistentListener(panel, "OnClickedNo");
                return panel.gameObject;
            });
        }
    }
}
