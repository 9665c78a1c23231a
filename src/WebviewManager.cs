/// <summary>
/// Opens pages in the in-app web view, under UIWebviewPanel's bar, whose buttons move through the
/// pages and close it.
/// </summary>
public class WebviewManager : MonoSingleton<WebviewManager>
{
    /// <summary>
    /// Made on the first OpenUrl and then kept; while it is null, browser buttons are ignored.
    /// </summary>
    private WebViewObject webView;

    void OnEnable()
    {
        // Paired with the removal in OnDisable, so the static event holds this handler only while
        // the manager is enabled, and never twice.
        UIWebviewPanel.OnBrowserButtonClicked += HandleBrowserButtonClicked;
    }

    void OnDisable()
    {
        UIWebviewPanel.OnBrowserButtonClicked -= HandleBrowserButtonClicked;
    }

    public void OpenUrl(string url)
    {
        if (webView == null)
        {
            webView = new WebViewObject();
        }
        webView.LoadURL(url);
        webView.SetVisibility(true);
        UIWebviewPanel.Instance.Open();
    }

    void HandleBrowserButtonClicked(UIWebviewPanel.BrowserButton button)
    {
        if (webView == null)
        {
            return;
        }
        switch (button)
        {
        case UIWebviewPanel.BrowserButton.FORWARD:
            webView.GoForward();
            break;
        case UIWebviewPanel.BrowserButton.BACK:
            webView.GoBack();
            break;
        case UIWebviewPanel.BrowserButton.RELOAD:
            webView.Reload();
            break;
        case UIWebviewPanel.BrowserButton.CLOSE:
            // Close only hides the view and keeps it, so a later OpenUrl reuses it instead of
            // making another.
            webView.SetVisibility(false);
            UIWebviewPanel.Instance.Close();
            break;
        }
    }
}
