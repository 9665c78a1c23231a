/*
 * Button handlers that open or close the option panel and play the click sound.
 */
using UnityEngine;

public class UIOptionButton : MonoInstance<UIOptionButton> {
	public void OpenOptionPanel() {
		UIOptionPanel.Instance.Open();
		AudioManager.Instance.Play ("Click");
	}
	
	public void CloseOptionPanel() {
		UIOptionPanel.Instance.Close();
		AudioManager.Instance.Play ("Click");
	}
}
