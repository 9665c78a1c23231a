// The scenes the game loads, built from code: only the objects and inspector values that the
// scripts look up or bind. Scene files are not written.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    public static class Scenes
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>
        {
            { "Title", Title },
            { "Menu", Menu },
            { "Build", Build },
        };

        public static IEnumerable<string> Names { get { return builders.Keys; } }

        /// <summary>Hooks the scene builders into the engine and loads the first scene.</summary>
        public static void Start(string scene)
        {
            Prefabs.Register();
            Engine.SceneBuilder = Build;
            Engine.LoadScene(scene);
        }

        static void Build(string name)
        {
            Action build;
            if (!builders.TryGetValue(name, out build)) throw new ArgumentException("No scene named " + name);
            build();
        }

        /// <summary>What every scene holds: a canvas, the event system, the sounds and a camera.</summary>
        static Canvas Common()
        {
            Ui.Make("EventSystem", null, typeof(EventSystem));
            if (AudioManager.Instance == null)
            {
                var audio = Engine.BuildAsset(() => Ui.Make("AudioManager", null, typeof(AudioManager)));
                foreach (var clip in new[] { "Click", "Purchase", "Cancel", "Build", "Delete", "Menu", "Battle", "Win", "Lose", "Explosion", "Crash" })
                    audio.GetComponent<AudioManager>().sources.Add(new AudioManager.SoundSource { name = clip, clip = new AudioClip { name = clip } });
                UnityEngine.Object.Instantiate(audio).name = "AudioManager";
            }
            var camera = Ui.Make("Main Camera", null, typeof(Camera));
            camera.tag = "MainCamera";
            return Ui.Canvas();
        }

        static void Build()
        {
            var canvas = Common().transform;
            OrbitCamera();
            Camera.main.gameObject.AddComponent<BlockWireRenderer>();
            Camera.main.cullingMask = ~(1 << LayerMask.NameToLayer("GUI"));
            Catalogue.BlockSet();
            Catalogue.ColorSet();
            Ui.Make("BuildSceneController", null, typeof(BuildSceneController));
            var layer = Ui.Make("TouchScriptFullscreenLayer", null, typeof(TouchScript.Gestures.TapGesture), typeof(TouchScript.FullscreenLayer));

            Place<UIMoneyManager>("Money", canvas);
            Place<UIGemManager>("Gem", canvas);
            Place<UICarInfoPanel>("CarInfoPanel", canvas);
            Place<UICapacityPanel>("CapacityPanel", canvas);
            Place<UICartExpensesPanel>("CartExpensesPanel", canvas);
            Shop(canvas);
            var builder = Place<BlockBuilder>("BlockBuilder", null);
            var buttons = Place<UIBuildingManager>("BuildingButtons", canvas, m =>
            {
                foreach (var name in new[] { "addButton", "deleteButton", "selectButton", "inventoryButton", "colorButton", "undoButton", "redoButton" })
                {
                    var button = (UnityEngine.UI.Button)m.GetType().GetField(name).GetValue(m);
                    button.name = char.ToUpper(name[0]) + name.Substring(1);
                    button.GetComponentInChildren<UnityEngine.UI.Text>().text = button.name;
                    button.onClick.AddPersistentListener(builder, "OnClickBuildingButton");
                }
                m.colorButtonSprite.transform.SetParent(m.colorButton.transform, false);
            });
            Ui.Button("SaveButton", buttons.transform, builder, "OnClickSaveButton");
            Ui.Button("BackButton", buttons.transform, builder, "OnClickBackButton");
            Ui.Button("TryRunButton", buttons.transform, builder, "OnClickTryRunButton");

            var guiCamera = Ui.Make("GUICamera", null, typeof(Camera));
            guiCamera.GetComponent<Camera>().cullingMask = 1 << LayerMask.NameToLayer("GUI");
            guiCamera.GetComponent<Camera>().rect = new Rect(0.8f, 0f, 0.2f, 0.3f);
            guiCamera.GetComponent<Camera>().depth = 1;
            Place<BlockHolder>("BlockHolder", null, h =>
            {
                h.GUICamera = guiCamera;
                h.blockNameText.transform.SetParent(canvas, false);
                h.blockUnitSizeText.transform.SetParent(canvas, false);
                h.gameObject.layer = LayerMask.NameToLayer("GUI");
                h.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 10f;
                h.gameObject.AddComponent<TouchScript.Gestures.PanGesture>();
                h.gameObject.AddComponent<TouchScript.Gestures.PressGesture>();
                h.gameObject.AddComponent<TouchScript.Gestures.ReleaseGesture>();
            });

            var inventory = Place<UIInventoryManager>("InventoryPanel", canvas, m =>
            {
                m.inventoryItemPanelPrefab = Prefabs.InventoryItem(Catalogue.BlockNames);
                m.closeButton.onClick.AddPersistentListener(m, "OnClickCancelInventoryButton");
                foreach (var tab in new[] { m.bodyTab, m.weaponTab, m.tireTab, m.miscTab })
                    tab.onClick.AddPersistentListener(m, "OnClickTabButton");
                m.bodyTab.name = "BodyButton"; m.weaponTab.name = "WeaponButton"; m.tireTab.name = "TireButton"; m.miscTab.name = "MiscButton";
                foreach (var panel in new[] { m.bodyPanel, m.weaponPanel, m.tirePanel, m.miscPanel })
                {
                    var list = Ui.Make(panel.name + "List", m.transform, typeof(RectTransform), typeof(UnityEngine.UI.ScrollRect), typeof(UIInventoryItemTableViewController));
                    panel.SetParent(list.transform, false);
                    list.GetComponent<UnityEngine.UI.ScrollRect>().content = panel;
                }
            });

            var palette = Place<UIColorPaletteManager>("ColorPalette", canvas, m =>
            {
                m.colorItemPanelPrefab = Prefabs.ColorItem().GetComponent<UnityEngine.UI.Image>();
                m.cancelButton.onClick.AddPersistentListener(m, "OnClickCancelButton");
                m.paletteTab.name = "PaletteButton"; m.pickerTab.name = "PickerButton";
                m.paletteTab.onClick.AddPersistentListener(m, "OnClickTabButton");
                m.pickerTab.onClick.AddPersistentListener(m, "OnClickTabButton");
            });
            Place<UIColorPickerManager>("ColorPicker", palette.pickerPanel.transform, m =>
            {
                foreach (var slider in new[] { m.RSlider, m.GSlider, m.BSlider })
                    slider.onValueChanged.AddPersistentListener(m, "HandleSliderValueChanged");
                m.previewImage.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(m, "HandleClickPreviewImage");
            });
            Place<UIColorStorePanel>("ColorStore", palette.pickerPanel.transform, m => m.colorItemPrefab = Prefabs.ColorItem());
        }

        static void Title()
        {
            Common();
            var title = Ui.Add<TitleController>("TitleController");
            title.initialCarTemplate = new CarTemplate
            {
                displayName = "Starter",
                resource = Resources.Load<TextAsset>("CarTemplates/Starter"),
            };
        }

        /// <summary>Makes a component on an inactive object, lets setup fill its inspector values, then
        /// activates it, so Awake sees them as it would in a scene file.</summary>
        static T Place<T>(string name, Transform parent, System.Action<T> setup = null) where T : Component
        {
            var go = Ui.Make(name, parent);
            go.SetActive(false);
            var c = Ui.Wire(go.AddComponent<T>());
            if (setup != null) setup(c);
            go.SetActive(true);
            return c;
        }

        /// <summary>The shop panel, and the button that opens it.</summary>
        static UIShopManager Shop(Transform canvas)
        {
            var shop = Place<UIShopManager>("ShopPanel", canvas, m =>
            {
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
            var list = Place<UICarListPanel>("CarListPanel", canvas);
            var menu = Place<MenuController>("MenuController", null, m =>
            {
                m.SelectedCar = new GameObject("SelectedCar").transform;
                m.BuildCarTemplateSet = Catalogue.BuildTemplates();
            });
            list.rightButton.onClick.AddPersistentListener(menu, "HandleCarListRightButtonClicked");
            list.leftButton.onClick.AddPersistentListener(menu, "HandleCarListLeftButtonClicked");
            list.deleteButton.onClick.AddPersistentListener(menu, "HandleDeleteButtonClicked");
            list.nameInputField.onEndEdit.AddPersistentListener(menu, "HandleNameInputFieldTextEdited");
            list.purchaseSlotButton.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(menu, "HandlePurchaseSlotButtonClicked");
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
        }
    }
}
