using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The car design files the game ships, looked up by name.
/// </summary>
public class BuildTemplatesMaster : MonoInstance<BuildTemplatesMaster>
{
    public List<TextAsset> templates = new List<TextAsset>();

    public TextAsset GetOneByName(string name)
    {
        return templates.Find(t => t.name == name);
    }
}
