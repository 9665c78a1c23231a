/*
 * Shows a slider's value against its maximum on the Text of the same object; for example, 3 out of
 * 10 appears as "3 / 10".
 */
using UnityEngine;
using UnityEngine.UI;

public class UISliderValueText : MonoBehaviour {
	public Slider slider;
	Text text;

	void Start () {
		text = this.gameObject.GetComponent<Text>();
	}

	public void HandleSliderValueChanged (float value) {
		text.text = value + " / " + slider.maxValue;
	}

	void OnDisable() {
		if (slider) {
		}
	}
}
