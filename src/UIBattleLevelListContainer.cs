using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the level lists of the SelectBattle scene, one panel a list; the first is the basic one.
/// </summary>
public class UIBattleLevelListContainer : MonoInstance<UIBattleLevelListContainer>
{
    public List<GameObject> levelPanels = new List<GameObject>();

    public event Action<UIBattleLevelListPanel> OnLevelListChanged = delegate(UIBattleLevelListPanel panel) {};
}
