using System;
using UnityEngine;

/// <summary>
/// A ready-made car: its name, its design file (a compressed List&lt;SerializedCar&gt;) and its price.
/// </summary>
[Serializable]
public class CarTemplate
{
    public string displayName;
    public TextAsset resource;
    public long costMoney;
    public long costGem;

    public long CostMoney
    {
        get { return costMoney; }
    }

    public long CostGem
    {
        get { return costGem; }
    }

    public bool IsValid()
    {
        return resource != null && resource.bytes.Length > 0;
    }

    public CarEntity ToEntity()
    {
        return new CarEntity(this);
    }
}
