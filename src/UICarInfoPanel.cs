/// <summary>
/// Shows a car's stats: each property setter stores its value and rewrites its label at once in a
/// fixed format. CarParameter pushes a whole parameter set through the setters. Static Open and
/// Close, and TogglePanel, show or hide the panel's GameObject through the shared instance.
/// </summary>
public class UICarInfoPanel : MonoInstance<UICarInfoPanel> {
    public UnityEngine.UI.Text weightLabel;
    public UnityEngine.UI.Text lengthLabel;
    public UnityEngine.UI.Text widthLabel;
    public UnityEngine.UI.Text heightLabel;
    public UnityEngine.UI.Text offenseLabel;
    public UnityEngine.UI.Text defenseLabel;
    public UnityEngine.UI.Text toughnessLabel;
    public UnityEngine.UI.Text capacityLabel;
    public UnityEngine.UI.Text thrustLabel;
    public UnityEngine.UI.Text outputLabel;

    private UnityEngine.Vector3 size;
    private float weight;
    private float offense = 0f;
    private float defense = 0f;
    private float toughness = 0f;
    private float capacity = 0f;
    private float thrust = 0f;
    private float output = 0f;

    public UICarInfoPanel() {}

    public UnityEngine.Vector3 Size{
        get{ return size; }
        set{ 
            size = value;
            // Length comes from z, width from x and height from y, each with two decimals; for
            // example, size (1.5, 0.8, 3.2) shows length 3.20m, width 1.50m and height 0.80m.
            lengthLabel.text = size.z.ToString("0.00") + "m";
            widthLabel.text = size.x.ToString("0.00") + "m";
            heightLabel.text = size.y.ToString("0.00") + "m";
        }
    }

    public float Weight{
        get{ return weight; }
        set{ 
            weight = value;
            // The value is divided by 1000 and shown with three decimals and a "t" suffix; for
            // example, 1250 becomes "1.250t".
            weightLabel.text = (weight / 1000f).ToString("0.000") + "t";
        }
    }

    public float Offense{
        get{ return offense; }
        set{ 
            offense = value;
            // The "0" format rounds to a whole number; for example, 12.6 shows as 13.
            offenseLabel.text = offense.ToString("0");
        }
    }

    public float Defense{
        get{ return defense; }
        set{ 
            defense = value;
            defenseLabel.text = defense.ToString("0");
        }
    }

    public float Toughness{
        get{ return toughness; }
        set{ 
            toughness = value;
            toughnessLabel.text = toughness.ToString("0");
        }
    }

    public float Capacity{
        get{ return capacity; }
        set{ 
            capacity = value;
            capacityLabel.text = MathUtil.TruncateFloat(capacity, 10) + "%";
        }
    }
   
    /// <summary>
    /// Thrust and Output have no getter; setting them only stores the value and updates the label.
    /// </summary>
    public float Thrust{
        set{ 
            thrust = value;
            thrustLabel.text = thrust.ToString("0");
        }
    }

    public float Output{
        set{ 
            output = value;
            outputLabel.text = output.ToString("0");
        }
    }

    public void CarParameter (CarParameter value) {
        // Capacity is not among the values copied here, so its label changes only through its own
        // setter.
        Defense = value.Defense;
        Offense = value.Offense;
        Size = value.Size;
        Toughness = value.Toughness;
        Weight = value.Weight;
        Thrust = value.Thrust;
        Output = value.Output;
    }

    public static void Open(){
        UICarInfoPanel panel = instance;
        panel.gameObject.SetActive(true);    
    }

    public static void Close(){
        UICarInfoPanel panel = instance;
        panel.gameObject.SetActive(false);
    }

    public void TogglePanel(){
        var showed = this.gameObject.activeSelf;
        this.gameObject.SetActive(!showed);
    }

    protected void Awake() {
        base.Awake ();
    }
}
