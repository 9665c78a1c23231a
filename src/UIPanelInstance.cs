/*
 * Base for singleton panels. Open and Close toggle the GameObject, record isOpened and fire
 * OnOpened and OnClosed. The hooks are static per closed type T, so each panel class has its own.
 */
using UnityEngine;

public class UIPanelInstance<T> : MonoInstance<T>
    where T : MonoBehaviour
{
    bool isOpened = false;
    public bool IsOpened {
        get { return this.isOpened; }
    }

    public static System.Action OnOpened = () => {};
    public static System.Action OnClosed = () => {};

    public void Open() {
        this.gameObject.SetActive(true);
        this.isOpened = true;
        OnOpened();
    }

    public void Close() {
        this.gameObject.SetActive(false);
        this.isOpened = false;
        OnClosed();
    }
}
