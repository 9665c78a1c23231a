/*
 * Shows a car name label. Setting CarName writes it to carNameText, while Hide and Show toggle the
 * label's parent object rather than the text itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIParticipantInfo : MonoBehaviour
{
    public Text carNameText;

    string carName;
    public string CarName {
        get { return carName; }
        set {
            this.carName = value;
            carNameText.text = this.carName;
        }
    }

    public void Start()
    {
     
    }

    public void Hide() {
        carNameText.transform.parent.gameObject.SetActive(false);
    }

    public void Show() {
        carNameText.transform.parent.gameObject.SetActive(true);
    }
}
