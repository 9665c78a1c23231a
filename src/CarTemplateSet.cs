using System;
using System.Collections.Generic;

/// <summary>
/// A list of car templates, as set in the inspector.
/// </summary>
[Serializable]
public class CarTemplateSet
{
    public List<CarTemplate> templates = new List<CarTemplate>();

    /// <summary>
    /// A copy, so callers may drop entries without changing the set.
    /// </summary>
    public List<CarTemplate> GetAll()
    {
        return new List<CarTemplate>(templates);
    }
}
