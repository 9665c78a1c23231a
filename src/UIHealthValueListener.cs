/*
 * Keeps a Slider in step with a DamageManager's HP by setting its range once on Listen and
 * updating the value on each OnHPChanged event. It unsubscribes on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHealthValueListener : MonoBehaviour {
	private DamageManager damageManager;
	private Slider healthSlider;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Listen(DamageManager manager) {
		if (healthSlider == null) {
			// The Slider is looked up on the first Listen only and then reused.
			healthSlider = gameObject.GetComponent<Slider>();
		}

		damageManager = manager;

		// Unity's Slider clamps value to its range, so the maximum is set before the current HP.
		healthSlider.maxValue = damageManager.MaxHP;
		healthSlider.value = damageManager.HP;
		healthSlider.minValue = 0;

		damageManager.OnHPChanged += HandleHPChanged;
	}

	void HandleHPChanged (int hp) {
		healthSlider.value = hp;
	}

	void OnDisable() {
		if (damageManager) {
			damageManager.OnHPChanged -= HandleHPChanged;
		}
	}
}
