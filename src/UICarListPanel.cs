/// <summary>
/// Drives the car list screen. Property setters mirror the name, costs, list position and slot
/// count into their UI elements. Two handlers switch between an edit state and a new-car state, and
/// Start puts the panel into the edit state. The position text is built from both listIndex and
/// maxListIndex, so either setter redraws it using the other's current value.
/// </summary>
public class UICarListPanel : MonoInstance<UICarListPanel> {
    public UnityEngine.UI.Button rightButton;
    public UnityEngine.UI.Button leftButton;
    public UnityEngine.UI.InputField nameInputField;
    public UnityEngine.UI.Button deleteButton;
    public UnityEngine.UI.Image newPanel;
    public UnityEngine.UI.Image editPanel;
    public UnityEngine.UI.Image costPanel;
    public UnityEngine.UI.Text costMoneyText;
    public UnityEngine.UI.Text costGemText;
    public UnityEngine.UI.Text listIndexText;
    public UnityEngine.UI.Image purchaseSlotButton;
    public UnityEngine.UI.Text maxSlotText;
    public UnityEngine.UI.Text messageText;

    private string carName = string.Empty;
    private long costMoney = 0;
    private long costGem = 0;
    private int listIndex;
    private int maxListIndex;
    private int maxSlotNum;

    public UICarListPanel() {}

    public string CarName {
        get{ return carName; }
        set{ 
            carName = value;
            nameInputField.text = value;
        }
    }

    public string NameText {
        get{
            // Reads the input field directly, so it reflects user edits that the value stored by
            // CarName does not.
            return nameInputField.text;
        }
    }

    public long CostMoney{
        get{return costMoney;}
        set{
            costMoney = value;
            costMoneyText.text = costMoney.ToString();
        }
    }

    public long CostGem{
        get{return costGem;}
        set{
            costGem = value;
            costGemText.text = costGem.ToString();
        }
    }

    public int ListIndex{
        get{ return listIndex; }
        set{ 
            listIndex = value;
            // Shown as current over total; for example, index 2 with a total of 5 reads "2 / 5".
            listIndexText.text = listIndex + " / " + maxListIndex;
        }
    }

    public int MaxListIndex{
        set{ 
            maxListIndex = value;
            listIndexText.text = listIndex + " / " + maxListIndex;

            // With one entry or none there is nothing to page to, so both arrow buttons are
            // hidden; any larger total shows them.
            if(value <= 1){
                leftButton.gameObject.SetActive(false);
                rightButton.gameObject.SetActive(false);
            } else {
                leftButton.gameObject.SetActive(true);
                rightButton.gameObject.SetActive(true);
            }
        }
    }

    public int MaxSlotNum{
        get{ return maxSlotNum; }
        set{ 
            maxSlotNum = value;
            maxSlotText.text = "(" + maxSlotNum + ")";
        }
    }

    private void Start () {
        HandleBackButtonClicked();
    }
    
    private void Update () {
    }

    /// <summary>
    /// The new-car state locks the name field, shows the cost panel and the message text, and hides
    /// the edit panel, the slot purchase button and the slot count. HandleBackButtonClicked sets
    /// each of these back.
    /// </summary>
    public void HandleNewButtonClicked(){
        editPanel.gameObject.SetActive(false);
        newPanel.gameObject.SetActive(true);
        nameInputField.interactable = false;
        costPanel.gameObject.SetActive(true);
        purchaseSlotButton.gameObject.SetActive(false);
        maxSlotText.gameObject.SetActive(false);
        messageText.gameObject.SetActive(true);
    }

    public void HandleBackButtonClicked(){
        editPanel.gameObject.SetActive(true);
        newPanel.gameObject.SetActive(false);
        nameInputField.interactable = true;
        costPanel.gameObject.SetActive(false);
        purchaseSlotButton.gameObject.SetActive(true);
        maxSlotText.gameObject.SetActive(true);
        messageText.gameObject.SetActive(false);
    }
}
