/// <summary>
/// Shows the money and gem totals of the inventory cart. Start reads the current expenses once.
/// While enabled, the panel also follows the cart manager's CartChanged event and copies each
/// reported total into the matching label.
/// </summary>
public class UICartExpensesPanel : MonoInstance<UICartExpensesPanel> {
    public UnityEngine.UI.Text moneyText;
    public UnityEngine.UI.Text gemText;

    private long moneyAmount;
    private long gemAmount;

    public UICartExpensesPanel() {}

    public long Money{
        get{ return moneyAmount; }
        set{ 
            moneyAmount = value;
            moneyText.text = moneyAmount.ToString();
        }
    }

    public long Gem {
        get{ return gemAmount; }
        set{ 
            gemAmount = value;
            gemText.text = gemAmount.ToString();
        }
    }

    // Use this for initialization
    private void Start () {
        var expenses = InventoryCartDataManager.Instance.GetExpenses();
        this.Money = expenses.money;
        this.Gem = expenses.gem;
    }
    
    // Update is called once per frame
    private void Update () {
    }

    private void OnEnable(){
        InventoryCartDataManager.Instance.CartChanged += HandleCartChanged;
    }

    private void OnDisable(){
        // HasInstance is checked first, so disabling during teardown does not go through Instance
        // when no manager exists.
        if(InventoryCartDataManager.HasInstance){
            InventoryCartDataManager.Instance.CartChanged -= HandleCartChanged;
        }
    }

    private void HandleCartChanged(InventoryCartDataManager.Expenses expenses){
        this.Money = expenses.money;
        this.Gem = expenses.gem;
    }
}
