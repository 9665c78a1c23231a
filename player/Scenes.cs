// The scenes the game loads, built from code: only the objects and inspector values that the
// scripts look up or bind. Scene files are not written.
using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    /// <summary>
    /// Builds each scene in code when the engine asks for it by name. The builders share Common for
    /// the camera, canvas and sounds, and Place for components that need their inspector values
    /// before Awake.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The keys are the scene names; both battle fields share one builder, and most test scenes
        /// are a single script on the common objects.
        /// </summary>
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>
        {
            { "Title", Title },
            { "Menu", Menu },
            { "Build", Build },
            { "SelectBattle", SelectBattle },
            { "BattleDesert", Battle },
            { "BattleRockField", Battle },
            { "TryRun", TryRun },
            { "MultiplayLobby", MultiplayLobby },
            { "TestSQLite", () => DevScene<TestSQLite>() },
            { "TestPosessionDAO", () => DevScene<TestPosessionDAO>() },
            { "TestZipSaveData", () => DevScene<TestZipSaveData>() },
            { "TestSaveSerializedByteArray", () => DevScene<TestSaveSerializedByteArray>() },
            { "TestSerializedCar", TestSerializedCar },
            { "TestSalesHistoryRegister", () => DevScene<TestSalesHistoryRegister>() },
            { "TestPostCraft", () => DevScene<TestPostCraft>(() => Camera.main.gameObject.AddComponent<ScreenCapture>()) },
            { "TestStringLength", () => DevScene<TestStringLength>() },
            { "TestRatingMedal", () => DevScene<TestRatingMedal>() },
            { "TestRotatedChildPosition", TestRotatedChildPosition },
            { "TestRotateWheels", TestRotateWheels },
            { "TestWeapon", TestWeapon },
            { "CarCreator", CarCreator },
        };

        /// <summary>
        /// The scene names, taken from the same table that Build and the engine's name check use.
        /// </summary>
        public static IEnumerable<string> Names { get { return builders.Keys; } }

        /// <summary>Hooks the scene builders into the engine and loads the first scene.</summary>
        public static void Start(string scene)
        {
            // Prefabs are registered before the first scene is built, and the engine gets its
            // builder and its name check before LoadScene needs them.
            Prefabs.Register();
            Engine.SceneBuilder = Build;
            Engine.HasScene = builders.ContainsKey;
            Engine.LoadScene(scene);
        }

        static void Build(string name)
        {
            Action build;
            // An unknown name raises ArgumentException instead of loading an empty scene.
            if (!builders.TryGetValue(name, out build)) throw new ArgumentException("No scene named " + name);
            build();
        }

        /// <summary>What every scene holds: a canvas, the event system, the sounds and a camera.</summary>
        static Canvas Common()
        {
            Ui.Make("EventSystem", null, typeof(EventSystem));
            // The audio manager is made only when no instance exists, so loading a scene while one
            // is present adds no second manager.
            if (AudioManager.Instance == null)
            {
                // Built as an asset with fifteen named clips, BGM1 the only one marked as music,
                // then copied into the scene; the copy is renamed so it loses "(Clone)".
                var audio = Engine.BuildAsset(() => Ui.Make("AudioManager", null, typeof(AudioManager)));
                foreach (var clip in new[] { "BGM1", "Change", "Click", "Cancel", "DeleteBlock", "Fail", "Lose", "Purchase", "PutBlock", "Save", "Select", "Snap", "Success", "UndoBlock", "Win" })
                    audio.GetComponent<AudioManager>().sources.Add(new AudioManager.SoundSource { name = clip, bgm = clip == "BGM1", clip = new AudioClip { name = clip } });
                UnityEngine.Object.Instantiate(audio).name = "AudioManager";
            }
            var camera = Ui.Make("Main Camera", null, typeof(Camera));
            // Camera.main finds the camera by the MainCamera tag, and the builders below rely on
            // it.
            camera.tag = "MainCamera";
            return Ui.Canvas();
        }

        /// <summary>
        /// The editing scene. BlockBuilder is placed before the buttons panel because that panel's
        /// listeners target it.
        /// </summary>
        static void Build()
        {
            var canvas = Common().transform;
            OrbitCamera();
            Camera.main.gameObject.AddComponent<BlockWireRenderer>();
            // The main camera leaves out the GUI layer; only the GUI camera below draws that
            // layer.
            Camera.main.cullingMask = ~(1 << LayerMask.NameToLayer("GUI"));
            Catalogue.BlockSet();
            Catalogue.ColorSet();
            Ui.Make("BuildSceneController", null, typeof(BuildSceneController));
            // A fullscreen TouchScript layer with a tap gesture, so taps that miss every UI
            // element reach the scene.
            Ui.Make("TouchScriptFullscreenLayer", null, typeof(TouchScript.Gestures.TapGesture), typeof(TouchScript.FullscreenLayer));

            Place<UIMoneyManager>("Money", canvas);
            Place<UIGemManager>("Gem", canvas);
            Place<UICarInfoPanel>("CarInfoPanel", canvas);
            Place<UICapacityPanel>("CapacityPanel", canvas);
            Place<UICartExpensesPanel>("CartExpensesPanel", canvas);
            Shop(canvas);
            var builder = Place<BlockBuilder>("BlockBuilder", null);
            var buttons = Place<UIBuildingManager>("BuildingButtons", canvas, m =>
            {
                Ui.Wire(m);
                // The seven buttons are read from public fields by reflection. Each is renamed
                // with a capital first letter, "addButton" becoming "AddButton", and labelled with
                // that name; all of them call the builder's one handler.
                foreach (var name in new[] { "addButton", "deleteButton", "selectButton", "inventoryButton", "colorButton", "undoButton", "redoButton" })
                {
                    var button = (UnityEngine.UI.Button)m.GetType().GetField(name).GetValue(m);
                    button.name = char.ToUpper(name[0]) + name.Substring(1);
                    button.GetComponentInChildren<UnityEngine.UI.Text>().text = button.name;
                    button.onClick.AddPersistentListener(builder, "OnClickBuildingButton");
                }
                m.colorButtonSprite.transform.SetParent(m.colorButton.transform, false);
            });
            // Save, Back and TryRun sit in the buttons panel and call the builder.
            Ui.Button("SaveButton", buttons.transform, builder, "OnClickSaveButton");
            Place<UIVideoCameraButton>("VideoButton", canvas, v =>
            {
                v.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(v, "HandleClicked");
                // The video button's two texts read Rec and Stop.
                v.text = Ui.Text("text", v.transform, "Rec");
                v.recText = Ui.Text("recText", v.transform, "Stop");
            });
            Ui.Button("BackButton", buttons.transform, builder, "OnClickBackButton");
            Ui.Button("TryRunButton", buttons.transform, builder, "OnClickTryRunButton");

            var guiCamera = Ui.Make("GUICamera", null, typeof(Camera));
            guiCamera.GetComponent<Camera>().cullingMask = 1 << LayerMask.NameToLayer("GUI");
            // The GUI camera draws on top at depth 1, in a viewport that starts 80% across and
            // reaches 30% up: the lower right corner, one fifth of the width.
            guiCamera.GetComponent<Camera>().rect = new Rect(0.8f, 0f, 0.2f, 0.3f);
            guiCamera.GetComponent<Camera>().depth = 1;
            Place<BlockHolder>("BlockHolder", null, h =>
            {
                Ui.Wire(h);
                h.GUICamera = guiCamera;
                // The holder's two texts move onto the canvas to be drawn as UI. The holder itself
                // goes on the GUI layer, which only the GUI camera shows.
                h.blockNameText.transform.SetParent(canvas, false);
                h.blockUnitSizeText.transform.SetParent(canvas, false);
                h.gameObject.layer = LayerMask.NameToLayer("GUI");
                // A 10-unit collider gives the pan, press and release gestures something to hit.
                h.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 10f;
                h.gameObject.AddComponent<TouchScript.Gestures.PanGesture>();
                h.gameObject.AddComponent<TouchScript.Gestures.PressGesture>();
                h.gameObject.AddComponent<TouchScript.Gestures.ReleaseGesture>();
            });

            Place<UIInventoryManager>("InventoryPanel", canvas, m =>
            {
                Ui.Wire(m);
                m.inventoryItemPanelPrefab = Prefabs.InventoryItem();
                m.closeButton.onClick.AddPersistentListener(m, "OnClickCancelInventoryButton");
                // All four tabs share one handler; they are renamed so that click can find them by
                // a readable name.
                foreach (var tab in new[] { m.bodyTab, m.weaponTab, m.tireTab, m.miscTab })
                    tab.onClick.AddPersistentListener(m, "OnClickTabButton");
                m.bodyTab.name = "BodyButton"; m.weaponTab.name = "WeaponButton"; m.tireTab.name = "TireButton"; m.miscTab.name = "MiscButton";
                // Each item panel is moved into a new scrolling list of its own and becomes that
                // list's content, with a table controller alongside.
                foreach (var panel in new[] { m.bodyPanel, m.weaponPanel, m.tirePanel, m.miscPanel })
                {
                    var list = Ui.Make(panel.name + "List", m.transform, typeof(RectTransform), typeof(UnityEngine.UI.ScrollRect), typeof(UIInventoryItemTableViewController));
                    panel.SetParent(list.transform, false);
                    list.GetComponent<UnityEngine.UI.ScrollRect>().content = panel;
                }
            });

            var palette = Place<UIColorPaletteManager>("ColorPalette", canvas, m =>
            {
                Ui.Wire(m);
                // The palette takes the swatch's Image, and the store below takes the swatch
                // object; both come from the one cached prefab.
                m.colorItemPanelPrefab = Prefabs.ColorItem().GetComponent<UnityEngine.UI.Image>();
                m.cancelButton.onClick.AddPersistentListener(m, "OnClickCancelButton");
                m.paletteTab.name = "PaletteButton"; m.pickerTab.name = "PickerButton";
                m.paletteTab.onClick.AddPersistentListener(m, "OnClickTabButton");
                m.pickerTab.onClick.AddPersistentListener(m, "OnClickTabButton");
            });
            // The picker and the store are placed inside the palette's picker panel.
            Place<UIColorPickerManager>("ColorPicker", palette.pickerPanel.transform, m =>
            {
                Ui.Wire(m);
                // The three colour sliders share one handler.
                foreach (var slider in new[] { m.RSlider, m.GSlider, m.BSlider })
                    slider.onValueChanged.AddPersistentListener(m, "HandleSliderValueChanged");
                // The preview image is made clickable by adding a Button to it.
                m.previewImage.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(m, "HandleClickPreviewImage");
            });
            Place<UIColorStorePanel>("ColorStore", palette.pickerPanel.transform, m => m.colorItemPrefab = Prefabs.ColorItem());
        }

        static void SelectBattle()
        {
            var canvas = Common().transform;
            var campaign = Catalogue.Campaign();
            var terrains = new List<GameObject>();
            // One terrain per field, 1000 m apart along x in field order, each with a camera point
            // 30 m up and 60 m back.
            foreach (var field in BattleSceneConfig.GetAllFields())
            {
                var terrain = Ui.Make(field.ToString());
                terrain.transform.position = new Vector3(terrains.Count * 1000f, 0f, 0f);
                Ui.Make("CameraPosition", terrain.transform).transform.localPosition = new Vector3(0f, 30f, -60f);
                terrains.Add(terrain);
            }
            Place<UIBattleLevelListContainer>("LevelLists", canvas, container =>
            {
                var list = Place<UIBattleLevelListPanel>("BasicLevels", container.transform);
                // One item and button per campaign level. The level index starts at 0, while names
                // and labels count from 1, so the first Desert level becomes Level1 with a button
                // labelled "Level 1 Desert".
                for (int i = 0; i < campaign.campaigns.Count; i++)
                {
                    int level = i;
                    var item = Place<UIBattleLevelItemPanel>("Level" + (i + 1), list.transform, it =>
                    {
                        it.field = campaign.campaigns[level].field;
                        it.level = level;
                    });
                    Ui.Button("LevelButton" + (i + 1), item.transform, item, "HandleClicked", "Level " + (i + 1) + " " + item.field);
                    list.items.Add(item);
                }
                container.levelPanels.Add(list.gameObject);
            });
            // The controller gets the terrains in field order.
            var controller = Place<SelectBattleController>("SelectBattleController", null, c => c.battleTerrains = terrains);
            Ui.Button("SelectButton", canvas, controller, "HandleSelectButtonClicked");
            Ui.Button("BackButton", canvas, controller, "HandleBackButtonClicked");
        }

        /// <summary>A field to drive on: flat ground, the light, and the cameras that follow the car.</summary>
        static Transform Field()
        {
            var canvas = Common().transform;
            var camera = Camera.main.gameObject;
            camera.AddComponent<CarSmoothFollow>();
            // Both follow scripts are added with the orbit one disabled, so the smooth follow
            // drives the camera at the start.
            camera.AddComponent<FollowOrbit>().enabled = false;
            camera.AddComponent<ScreenCapture>();
            Ui.Make("Terrain", null, typeof(Terrain));
            Ui.Make("Directional Light", null, typeof(Light));
            // Two start points: the first at the origin, the second 40 m ahead and turned 180
            // degrees to face it.
            Place<BattleStartPositions>("StartPositions", null, p =>
            {
                p.positions.Add(Ui.Make("Start", p.transform).transform);
                var second = Ui.Make("Start2", p.transform).transform;
                second.position = new Vector3(0f, 0f, 40f);
                second.rotation = Quaternion.Euler(0f, 180f, 0f);
                p.positions.Add(second);
            });
            Place<UICameraSwitchButton>("CameraSwitchButton", canvas, b => Ui.Button("CameraSwitchButton", b.transform, b, "OnClick"));
            Place<UISceneSelectPanel>("LightPanel", canvas, p =>
            {
                // Each light button calls OnClick plus its name, so SunsetButton calls
                // OnClickSunset.
                foreach (var name in new[] { "Daylight", "Sunset", "Night", "Close" })
                    Ui.Button(name + "Button", p.transform, p, "OnClick" + name);
            });
            Place<UISceneSwitchButton>("LightButton", canvas, b => Ui.Button("LightButton", b.transform, b, "OnClick"));
            // A looping ambience at volume 0, with a 20 by 10 by 20 trigger zone centred 15 m
            // ahead that runs a SoundToggler.
            Place<SoundController>("Ambience", null, c =>
            {
                c.source = c.gameObject.AddComponent<AudioSource>();
                c.source.clip = new AudioClip { name = "Ambience" };
                c.source.loop = true;
                c.source.volume = 0f;
            });
            var zone = Ui.Make("AmbienceZone", null, typeof(BoxCollider), typeof(SoundToggler));
            zone.transform.position = new Vector3(0f, 0f, 15f);
            zone.GetComponent<BoxCollider>().size = new Vector3(20f, 10f, 20f);
            zone.GetComponent<BoxCollider>().isTrigger = true;
            return canvas;
        }

        static void Battle()
        {
            var canvas = Field();
            Catalogue.BlockSet();
            Catalogue.Campaign();
            Place<BattleEnemyPositions>("EnemyPositions", null, p =>
            {
                // Three enemy points 10 m apart along x, 40 m ahead, each turned to face the
                // start.
                for (int i = 0; i < 3; i++)
                {
                    var position = Ui.Make("Enemy" + (i + 1), p.transform).transform;
                    position.position = new Vector3(i * 10f, 0f, 40f);
                    position.rotation = Quaternion.Euler(0f, 180f, 0f);
                    p.positions.Add(position);
                }
            });
            Place<UIPlayerHealthBar>("PlayerHealthBar", canvas, h =>
            {
                // The health bar's Slider and listener are added before activation, so both exist
                // when it wakes.
                h.gameObject.AddComponent<UnityEngine.UI.Slider>();
                h.gameObject.AddComponent<UIHealthValueListener>();
            });
            // The map camera starts disabled.
            Place<MapCameraManager>("MapCamera", null, m => m.gameObject.AddComponent<Camera>().enabled = false);
            Place<BattleSceneController>("BattleSceneController", null, c =>
            {
                // The controller draws on this field's canvas and makes hit-point bars from the
                // cached prefab.
                c.hudCanvas = canvas.GetComponent<Canvas>();
                c.hpSliderPrefab = Prefabs.HPSlider();
            });
        }

        static void MultiplayLobby()
        {
            var canvas = Common().transform;
            Place<UIMedalPanel>("MedalPanel", canvas, m => Ui.Button("MedalButton", m.transform, m, "OnClick"));
            Place<UIRoomStatusText>("RoomStatus", canvas);
            // Placed without a setup, so its multiplay button exists only after wiring. It is then
            // renamed ConnectButton and labelled the same, so "click ConnectButton" finds it.
            var lobby = Place<MultiplayLobbyController>("MultiplayLobbyController", canvas);
            lobby.multiplayButton.onClick.AddPersistentListener(lobby, "HandleConnectButtonClicked");
            lobby.multiplayButton.name = "ConnectButton";
            lobby.multiplayButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "ConnectButton";
            Ui.Button("OpenButton", canvas, lobby, "HandleMultiplayOpenButtonClicked");
            Ui.Button("NoRewardButton", canvas, lobby, "HandleMultiplayNoRewardButtonClicked");
            Ui.Button("TestButton", canvas, lobby, "HandleMultiplayTestButtonClicked");
            Ui.Button("BackButton", canvas, lobby, "HandleBackButtonClicked");
        }

        static void TryRun()
        {
            // A driving test without enemy points or a campaign, plus a back button wired to the
            // controller.
            var canvas = Field();
            Catalogue.BlockSet();
            var controller = Place<BattleSceneController>("BattleSceneController", null, c =>
            {
                c.hudCanvas = canvas.GetComponent<Canvas>();
                c.hpSliderPrefab = Prefabs.HPSlider();
            });
            Ui.Button("BackButton", canvas, controller, "HandleBackButtonClicked");
        }

        /// <summary>A developer's test scene: the common objects and its one script.</summary>
        static T DevScene<T>(Action before = null, Action<T> setup = null) where T : Component
        {
            Common();
            // before runs once the common objects exist and before the script is placed;
            // TestPostCraft uses it to add ScreenCapture to the camera.
            if (before != null) before();
            return Place<T>(typeof(T).Name, null, setup);
        }

        static void TestSerializedCar()
        {
            // The BlockSet is made before the test scene. The Starter design is read into bytes
            // and written back as base64 text in a new asset named Starter.
            var set = Catalogue.BlockSet();
            var design = BlockStore.LoadByteArrayFromTextAsset(Catalogue.Template("Starter").resource);
            DevScene<TestSerializedCar>(null, t =>
            {
                t.blockSet = set;
                t.file = new TextAsset(BinarySerializer.SerializeToBase64String(design)) { name = "Starter" };
            });
        }

        /// <summary>A block placed in the scene, as a prefab dragged into it.</summary>
        static Transform Block(BlockSet set, int id, Vector3 position)
        {
            // Copies the set's prefab for that id and moves the copy to the given world position.
            var block = Object.Instantiate(set.GetOneById(id).transform);
            block.position = position;
            return block;
        }

        static void TestRotatedChildPosition()
        {
            var set = Catalogue.BlockSet();
            DevScene<TestRotatedChildPosition>(null, t =>
            {
                // A Plate at the origin and a Machine Gun 3 m along x.
                t.obj1 = Block(set, 101, Vector3.zero);
                t.obj2 = Block(set, 200, new Vector3(3f, 0f, 0f));
            });
        }

        static void TestRotateWheels()
        {
            var set = Catalogue.BlockSet();
            DevScene<TestRotateWheels>(null, t =>
            {
                t.gameObject.AddComponent<Rigidbody>();
                t.COM = Ui.Make("COM", t.transform).transform;
                // Four Tyres at the corners: the first two become front wheels and the other two
                // rear wheels. SetParent keeps their world positions.
                var corners = new[] { new Vector3(-0.5f, 0f, 1f), new Vector3(1f, 0f, 1f), new Vector3(-0.5f, 0f, 0f), new Vector3(1f, 0f, 0f) };
                for (int i = 0; i < 4; i++)
                {
                    var wheel = Block(set, 302, corners[i]);
                    wheel.SetParent(t.transform, true);
                    if (i < 2) t.frontWheels[i] = wheel; else t.rearWheels[i - 2] = wheel;
                }
            });
        }

        static void TestWeapon()
        {
            // Unlike Field, both follow scripts stay enabled, and no light, start points or
            // controller are made.
            Common();
            var camera = Camera.main.gameObject;
            camera.AddComponent<CarSmoothFollow>();
            camera.AddComponent<FollowOrbit>();
            Ui.Make("Terrain", null, typeof(Terrain));
            Catalogue.BlockSet();
            Catalogue.TemplatesMaster();
            Place<TestWeapons>("TestWeapons", null);
        }

        /// <summary>A car dressed by CarCreator, on a body with a wing.</summary>
        static void CarCreator()
        {
            Common();
            Ui.Make("Light", null, typeof(Light));
            var creator = Ui.Make("CarCreator", null, typeof(Rigidbody), typeof(CarCreator));
            // A wing child with a lift coefficient of 0.5, under the rigid body.
            Ui.Make("Wing", creator.transform, typeof(Wing)).GetComponent<Wing>().liftCoefficient = 0.5f;
        }

        static void Title()
        {
            Common();
            var title = Ui.Add<TitleController>("TitleController");
            // The first car is Starter with no costs.
            title.initialCarTemplate = new CarTemplate
            {
                displayName = "Starter",
                resource = Resources.Load<TextAsset>("CarTemplates/Starter"),
            };
        }

        /// <summary>Makes a component on an inactive object, lets setup fill its inspector values (a
        /// setup that uses the UI references wires them first), fills the rest, then activates it, so
        /// Awake sees them as it would in a scene file.</summary>
        static T Place<T>(string name, Transform parent, System.Action<T> setup = null) where T : Component
        {
            var go = Ui.Make(name, parent);
            // Unity delays Awake on an inactive object until it is activated, so the setup and the
            // wiring both finish before the component's own Awake runs.
            go.SetActive(false);
            var c = go.AddComponent<T>();
            if (setup != null) setup(c);
            Ui.Wire(c);
            go.SetActive(true);
            return c;
        }

        /// <summary>The shop panel, and the button that opens it.</summary>
        static UIShopManager Shop(Transform canvas)
        {
            // The panel, tabs and row prefab are set up as for the inventory; ShopButton on the
            // canvas opens the panel.
            var shop = Place<UIShopManager>("ShopPanel", canvas, m =>
            {
                Ui.Wire(m);
                m.itemPanelPrefab = Prefabs.ShopItem();
                m.closeButton.onClick.AddPersistentListener(m, "OnClickCancelButton");
                m.coinTab.name = "CoinButton"; m.gemTab.name = "GemButton";
                m.coinTab.onClick.AddPersistentListener(m, "OnClickTabButton");
                m.gemTab.onClick.AddPersistentListener(m, "OnClickTabButton");
            });
            Ui.Button("ShopButton", canvas, shop, "OnClickOpenButton");
            return shop;
        }

        static void OrbitCamera()
        {
            // Orbit control and screen capture on the main camera, for Build and Menu.
            var camera = Camera.main.gameObject;
            camera.AddComponent<MouseOrbitImproved>();
            camera.AddComponent<ScreenCapture>();
        }

        static void Menu()
        {
            var canvas = Common().transform;
            OrbitCamera();
            Catalogue.BlockSet();
            Place<UIMoneyManager>("Money", canvas);
            Place<UIGemManager>("Gem", canvas);
            Place<UICarInfoPanel>("CarInfoPanel", canvas);
            Place<UICarInfoButton>("CarInfoButton", canvas, b => Ui.Button("CarInfoButton", b.transform, b, "ToggleCarInfoPanel"));
            Shop(canvas);
            // The list panel's edit and cost panels and their texts are made in setup, so these
            // fields are already set when the wiring runs.
            var list = Place<UICarListPanel>("CarListPanel", canvas, l =>
            {
                l.editPanel = Ui.Add<UnityEngine.UI.Image>("editPanel", l.transform);
                l.deleteButton = Ui.Button("deleteButton", l.editPanel.transform);
                l.costPanel = Ui.Add<UnityEngine.UI.Image>("costPanel", l.transform);
                l.costMoneyText = Ui.Text("costMoneyText", l.costPanel.transform);
                l.costGemText = Ui.Text("costGemText", l.costPanel.transform);
            });
            var menu = Place<MenuController>("MenuController", null, m =>
            {
                // An empty SelectedCar transform and the car templates offered under New.
                m.SelectedCar = new GameObject("SelectedCar").transform;
                m.BuildCarTemplateSet = Catalogue.BuildTemplates();
            });
            // These buttons exist only after Place's wiring, so their listeners are added
            // afterwards.
            list.rightButton.onClick.AddPersistentListener(menu, "HandleCarListRightButtonClicked");
            list.leftButton.onClick.AddPersistentListener(menu, "HandleCarListLeftButtonClicked");
            list.deleteButton.onClick.AddPersistentListener(menu, "HandleDeleteButtonClicked");
            list.nameInputField.onEndEdit.AddPersistentListener(menu, "HandleNameInputFieldTextEdited");
            // A Button is added to the purchase slot so that it can be clicked.
            list.purchaseSlotButton.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(menu, "HandlePurchaseSlotButtonClicked");
            // New and Back each call two handlers, the menu's first and then the list's, in the
            // order they were added.
            var newButton = Ui.Button("NewButton", list.editPanel.transform, menu, "HandleNewButtonClicked");
            newButton.onClick.AddPersistentListener(list, "HandleNewButtonClicked");
            Ui.Button("EditButton", list.editPanel.transform, menu, "HandleEditButtonClicked");
            Ui.Button("CopyButton", list.editPanel.transform, menu, "HandleCopyButtonClicked");
            Ui.Button("MailButton", list.editPanel.transform, menu, "HandleSendUserBuildTemplateByMailButtonClicked");
            Ui.Button("CampaignButton", list.editPanel.transform, menu, "HandleCampaignButtonClicked");
            Ui.Button("OnlineButton", list.editPanel.transform, menu, "HandleOnlineButtonClicked");
            Ui.Button("BuyButton", list.newPanel.transform, menu, "HandleSelectButtonClicked");
            var back = Ui.Button("BackButton", list.newPanel.transform, menu, "HandleBackButtonClicked");
            back.onClick.AddPersistentListener(list, "HandleBackButtonClicked");
            Gallery(canvas);
            Options(canvas);
            Place<UIMedalPanel>("MedalPanel", canvas, m => Ui.Button("MedalButton", m.transform, m, "OnClick"));
        }

        /// <summary>The share menu, the posting form and the gallery.</summary>
        static void Gallery(Transform canvas)
        {
            // Each share-menu button calls the handler of the same name.
            var shareMenu = Place<UIShareMenuPanel>("ShareMenuPanel", canvas, m =>
            {
                Ui.Button("PostButton", m.transform, m, "OnClickPostButton");
                Ui.Button("GalleryButton", m.transform, m, "OnClickGalleryButton");
                Ui.Button("WebGalleryButton", m.transform, m, "OnClickWebGalleryButton");
                Ui.Button("DownloadButton", m.transform, m, "OnClickDownloadButton");
                Ui.Button("CancelButton", m.transform, m, "OnClickCancelButton");
            });
            Place<UIShareButton>("ShareButton", canvas, b => Ui.Button("ShareButton", b.transform, b, "OpenPanel"));
            Place<UISharePanel>("SharePanel", canvas, p =>
            {
                Ui.Wire(p);
                // The form's buttons sit in its form panel; Take and CancelTake sit in its
                // screenshot panel.
                Ui.Button("CameraButton", p.formPanel, p, "OnClickHideAndShowCamera");
                Ui.Button("SubmitButton", p.formPanel, p, "OnClickSubmit");
                Ui.Button("CloseButton", p.formPanel, p, "OnClickClose");
                Ui.Button("TakeButton", p.screenshotPanel, p, "OnClickTakeThumbnail");
                Ui.Button("CancelTakeButton", p.screenshotPanel, p, "OnClickCancelTakeThumbnail");
            });
            Place<UIGalleryPanel>("GalleryPanel", canvas, g =>
            {
                Ui.Wire(g);
                var list = g.listPanel.gameObject;
                // The gallery list gets a content object for its scroll view, and its cell
                // template is the cached gallery row.
                list.GetComponent<UnityEngine.UI.ScrollRect>().content = Ui.Make("Content", list.transform, typeof(RectTransform)).GetComponent<RectTransform>();
                g.listPanel.cellBase = Prefabs.GalleryItem();
                foreach (var (button, method) in new[] { (g.newButton, "OnClickNewButton"), (g.hotButton, "OnClickHotButton"),
                    (g.bookmarkButton, "OnClickBookmarkButton"), (g.mineButton, "OnClickMineButton"), (g.leftButton, "OnClickLeftButton"), (g.rightButton, "OnClickRightButton") })
                    button.onClick.AddPersistentListener(g, method);
                Ui.Button("CloseButton", g.transform, g, "OnClickCancelButton");
            });
        }

        /// <summary>The options panel and the button that opens it.</summary>
        static void Options(Transform canvas)
        {
            var panel = Place<UIOptionPanel>("OptionPanel", canvas, p =>
            {
                // The first six buttons call Handle plus the name plus ButtonClicked, so
                // HelpButton calls HandleHelpButtonClicked. The next five drop "Button", so
                // CodeButton calls HandleCodeClicked.
                foreach (var name in new[] { "Close", "Help", "Twitter", "Facebook", "GameCenter", "Review" })
                    Ui.Button(name + "Button", p.transform, p, "Handle" + name + "ButtonClicked");
                foreach (var name in new[] { "MoreGames", "InfoPage", "Everyplay", "Gallery", "Code" })
                    Ui.Button(name + "Button", p.transform, p, "Handle" + name + "Clicked");
                Ui.Button("CloudButton", p.transform, p, "HandleiCloudClicked");
            });
            Place<UIOptionButton>("OptionButton", canvas, b => Ui.Button("OptionButton", b.transform, b, "OpenOptionPanel"));
            Place<UIWebviewPanel>("WebviewPanel", canvas, w =>
            {
                // Page buttons follow one pattern: ForwardPageButton calls
                // HandleForwardButtonClicked.
                foreach (var name in new[] { "Forward", "Back", "Reload", "Close" })
                    Ui.Button(name + "PageButton", w.transform, w, "Handle" + name + "ButtonClicked");
            });
            Place<UIiCloudPanel>("iCloudPanel", canvas, c =>
            {
                Ui.Button("SaveButton", c.transform, c, "HandleSaveClicked");
                Ui.Button("LoadButton", c.transform, c, "HandleLoadClicked");
                Ui.Button("CloseCloudButton", c.transform, c, "Close");
            });
            Place<UIGooglePlusButton>("GooglePlayButton", canvas, b => Ui.Button("GooglePlayButton", b.transform, b, "OnClick"));
            // The inner button here is named LeaderboardButton, since the option panel already has
            // its own GameCenterButton.
            Place<UIGameCenterButton>("GameCenterButton", canvas, b => Ui.Button("LeaderboardButton", b.transform, b, "OnClicked"));
            Place<UICameraButton>("ScreenshotButton", canvas, b => Ui.Button("ScreenshotButton", b.transform, b, "OnClick"));
        }
    }
}
