/*
 * Lets the player pick battle lighting. The panel starts hidden, each button passes a LightKind to
 * BattleSceneLightManager, and the close button hides the panel.
 */
using UnityEngine;

// Scene Select Panel
public class UISceneSelectPanel : UIPanelInstance<UISceneSelectPanel>
{
	// Use this for initialization
	void Start () {
        // Hidden at start, so it appears only when something calls Open.
        Close();
	}

    public void OnClickDaylight() {
        BattleSceneLightManager.Instance.ChangeLight(BattleSceneLightManager.LightKind.Daytime);
    }

    public void OnClickSunset() {
        BattleSceneLightManager.Instance.ChangeLight(BattleSceneLightManager.LightKind.Sunset);
    }

    public void OnClickNight() {
        BattleSceneLightManager.Instance.ChangeLight(BattleSceneLightManager.LightKind.Night);
    }

    public void OnClickClose() {
        Close();
    }
}
