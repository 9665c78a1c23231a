/*
 * Declares a singleton component with no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerHealthBar : MonoInstance<UIPlayerHealthBar>
{

}
