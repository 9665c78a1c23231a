// The prefabs the game loads by path, registered with the Resources stand-in.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Prefabs
    {
        static bool registered;

        public static void Register()
        {
            if (registered) return;
            registered = true;

            Ui.Prefab("Prefabs/UI/LoadingPanel", () =>
                Ui.Make("LoadingPanel", null, typeof(RectTransform), typeof(Image), typeof(UILoadingPanel)));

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
