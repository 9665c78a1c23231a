/*
 * Opens the scene select panel and plays a click sound.
 */
using UnityEngine;

public class UISceneSwitchButton : MonoInstance<UISceneSwitchButton>
{
    public void OnClick(){
        UISceneSelectPanel.Instance.Open();
        
        AudioManager.Instance.Play("Click");
    }
}
