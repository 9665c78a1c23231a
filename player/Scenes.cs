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

        static void Menu()
        {
            Common();
        }
    }
}
