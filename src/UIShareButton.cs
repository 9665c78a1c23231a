/*
 * Opens the share menu panel and plays a click sound.
 */
using UnityEngine;

// Share Menu Button
public class UIShareButton : MonoInstance<UIShareButton>
{
    public void OpenPanel(){
        UIShareMenuPanel.Instance.Open();

        AudioManager.Instance.Play("Click");
    }
}
