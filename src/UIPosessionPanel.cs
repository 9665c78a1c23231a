/*
 * Opens and closes the shop through UIShopManager, playing a click sound after each.
 */
using UnityEngine;

/// <summary>
/// 財産パネルクラス
/// </summary>
public class UIPosessionPanel : MonoInstance<UIPosessionPanel>
{
    public void OpenShop() {
        UIShopManager.Instance.Open();
        
        AudioManager.Instance.Play("Click");
    }

    public void CloseShop() {
        UIShopManager.Instance.Close();

        AudioManager.Instance.Play("Click");
    }
}
