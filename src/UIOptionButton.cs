using UnityEngine;

/// <summary>
/// Forwards button clicks to the option panel and plays the click sound.
/// </summary>
public class UIOptionButton : MonoInstance<UIOptionButton> {
	public void OpenOptionPanel() {
		MonoInstance<UIOptionPanel>.Instance.Open();
		AudioManager.Instance.Play ("Click");
	}
	
	public void CloseOptionPanel() {
		MonoInstance<UIOptionPanel>.Instance.Close();
		AudioManager.Instance.Play ("Click");
	}
}
