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

        /// <summary>The Build scene's objects come with part C; the scene loads.</summary>
        static void Build()
        {
            Common();
            OrbitCamera();
            Catalogue.BlockSet();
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
