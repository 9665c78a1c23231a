using System;
using UnityEngine;

/// <summary>
/// One block of a saved design. The short field names are kept for saved data.
/// </summary>
[Serializable]
public class SerializedCar
{
    public int id;
    public Vector3 p;
    public Quaternion q;
    public Color c;
}
