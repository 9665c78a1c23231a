using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The paint materials offered in the colour palette; the first is the default paint.
/// </summary>
public class ColorSet : MonoInstance<ColorSet>
{
    public List<Material> materials = new List<Material>();

    public Color GetDefaultColor()
    {
        return materials.Count > 0 ? materials[0].color : Color.gray;
    }

    public List<Material> GetAll()
    {
        return materials;
    }
}
