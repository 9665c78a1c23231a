/*
 * Totals for one car. The float totals are kept exact, and the integer properties below round them
 * for display. Size and Center are in metres.
 */
using UnityEngine;

/// <summary>
/// A car's totals over its blocks, as CarAssembler.CalculateCarParameter adds them up.
/// </summary>
public class CarParameter
{
    public float Weight;
    public float Defense;
    public float Offense;
    public float Toughness;
    public float Output;
    public float Thrust;
    public int Capacity;
    public int NumOfWeapon;
    public int NumOfTire;
    public int NumOfBlock;
    public int Tier;
    public long CostMoney;
    public long CostGem;
    public Vector3 Size;
    public Vector3 Center;

    /// <summary>
    /// Metres become whole centimetres: Size.z 1.234 gives 123.4, shown as 123. Width and height
    /// work the same way.
    /// </summary>
    public int LengthCentimeter { get { return Mathf.RoundToInt(Size.z * 100f); } }
    public int WidthCentimeter { get { return Mathf.RoundToInt(Size.x * 100f); } }
    public int HeightCentimeter { get { return Mathf.RoundToInt(Size.y * 100f); } }
    /// <summary>
    /// Mathf.RoundToInt sends halves to the even neighbour, so a Weight of 12.5 shows as 12 and
    /// 13.5 shows as 14. The other Int properties round the same way.
    /// </summary>
    public int WeightKilogram { get { return Mathf.RoundToInt(Weight); } }
    public int OffenseInt { get { return Mathf.RoundToInt(Offense); } }
    public int DefenseInt { get { return Mathf.RoundToInt(Defense); } }
    public int ToughnessInt { get { return Mathf.RoundToInt(Toughness); } }
    public int ThrustInt { get { return Mathf.RoundToInt(Thrust); } }
    public int OutputInt { get { return Mathf.RoundToInt(Output); } }
}
