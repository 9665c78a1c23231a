// Stand-in for the in-app web view: it keeps the pages it was sent to and moves through them;
// nothing is drawn. Each page is printed.
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject
{
    readonly List<string> history = new List<string>();
    int current = -1;

    public bool Visible { get; private set; }
    public string Url { get { return current >= 0 ? history[current] : ""; } }

    public void LoadURL(string url)
    {
        history.RemoveRange(current + 1, history.Count - current - 1);
        history.Add(url);
        current = history.Count - 1;
        Debug.Log("Web view: " + url);
    }

    public void GoBack() { if (current > 0) { current--; Debug.Log("Web view: " + Url); } }
    public void GoForward() { if (current < history.Count - 1) { current++; Debug.Log("Web view: " + Url); } }
    public void Reload() { Debug.Log("Web view: " + Url); }
    public void SetVisibility(bool visible) { Visible = visible; }
}
