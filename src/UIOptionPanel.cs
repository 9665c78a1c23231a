/*
 * Drives the options menu. Start hides the iCloud button, if one is assigned, and closes the
 * panel. Open and Close toggle the GameObject, track isOpened and fire the static OnOpened and
 * OnClosed hooks. Each button handler plays a click sound, then does one of three things: shows a
 * page in WebviewManager, logs a URL with the analytics tracker before passing it to
 * Application.OpenURL, or hands off to another manager. The code handler prompts for input and
 * redeems prefixed codes through CraftService, crediting money and gems on success.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

// Option Panel Button
public class UIOptionPanel : MonoInstance<UIOptionPanel>
{
    /// <summary>
    /// Input must start with this prefix to reach the server; the prefix is stripped before
    /// sending, and other input is rejected without a request.
    /// </summary>
    const string SECRET_REWARD_CODE_PREFIX = "sr_";

    public UnityEngine.UI.Button iCloudButton;

    bool isOpened = false;
    public bool IsOpened {
        get { return this.isOpened; }
    }

    /// <summary>
    /// Both hooks start as empty lambdas, so Open and Close can invoke them without a null check.
    /// Being static, they are shared by every instance.
    /// </summary>
    public static System.Action OnOpened = () => {};
    public static System.Action OnClosed = () => {};

    // Use this for initialization
    void Start()
    {
        if (iCloudButton != null) {
            iCloudButton.gameObject.SetActive(false);
        }

        // Closing in Start makes the panel begin hidden; this also fires OnClosed once at startup.
        Close();
    }

    void Update()
    {
    }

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

    public void HandleOpenButtonClicked() {
        Open();

        AudioManager.Instance.Play("Click");
    }

    public void HandleCloseButtonClicked() {
        Close();

        AudioManager.Instance.Play("Click");
    }

    public void HandleHelpButtonClicked() {
        Close();

        AudioManager.Instance.Play("Click");

        string url = "http://m.studio.example/help/battlecarcraft";

        WebviewManager.Instance.OpenUrl(url);
    }

    public void HandleTwitterButtonClicked() {
        string id = "example_user";
        string appUrl = "twitter://user?screen_name=" + id;
        GoogleAnalyticsTracker.TrackOpenUrl(appUrl);
        Application.OpenURL(appUrl);

        AudioManager.Instance.Play("Click");
    }

    public void HandleFacebookButtonClicked() {
        string id = "000000000000000";
        string appUrl = "fb://profile/" + id;
        GoogleAnalyticsTracker.TrackOpenUrl(appUrl);
        Application.OpenURL(appUrl);

        AudioManager.Instance.Play("Click");
    }

    public void HandleGameCenterButtonClicked() {
        AudioManager.Instance.Play("Click");

        // Init runs only when the player is not yet authenticated, and ShowLeaderBoards is called
        // right after in either case.
        if (!GameCentersManager.Instance.IsAuthenticated) {
            GameCentersManager.Instance.Init();
        }
        GameCentersManager.Instance.ShowLeaderBoards();
    }

    public void HandleReviewButtonClicked() {
        AudioManager.Instance.Play("Click");

         RateUsHelper.OpenReview();
    }

    public void HandleMoreGamesClicked(){
        AudioManager.Instance.Play("Click");
        Close();
        string url = "http://m.studio.example/android/apps";
        WebviewManager.Instance.OpenUrl(url);
    }

    public void HandleInfoPageClicked(){
        AudioManager.Instance.Play("Click");
        Close();
        string url = "http://m.studio.example/battlecarcraft/info";
        WebviewManager.Instance.OpenUrl(url);
    }

    public void HandleEveryplayClicked(){
        AudioManager.Instance.Play("Click");

        Everyplay.Show();
    }

    public void HandleiCloudClicked(){
        AudioManager.Instance.Play("Click");

        UIiCloudPanel.Instance.Open();
    }

    public void HandleGalleryClicked(){
        AudioManager.Instance.Play("Click");

        string url = "http://battlecarcraft.example/";
        Application.OpenURL(url);
    }

    public void HandleCodeClicked(){
        AudioManager.Instance.Play("Click");

        // The second callback is the cancel action and does nothing.
        UIInputPanelManager.Instance.Create(LocalizationHelper.__("INPUT_CODE_IF_YOU_HAVE"), (string str) => {
            var udid = PreviewLabs.PlayerPrefs.GetGuid();

            if (str.StartsWith(SECRET_REWARD_CODE_PREFIX)) {
                // Example: input "sr_ABC" sends "ABC" along with the device GUID from PlayerPrefs.
                var secretCode = str.Remove(0, SECRET_REWARD_CODE_PREFIX.Length);

                CraftService.Instance.ReceiveSecretReward(udid, secretCode, (response) => {
                    // MoneyAmount is credited to MoneyDataManager and GoldAmount to
                    // GemDataManager, and both are shown in one alert.
                    if (response.IsSuccess) {
                        MoneyDataManager.Instance.Increase(response.MoneyAmount);
                        GemDataManager.Instance.Increase(response.GoldAmount);

                        UIAlertManager.Instance.Create(
                            LocalizationHelper.Format("RECEIVED_MONEY_AND_GOLD", 
                                                      response.MoneyAmount, 
                                                      response.GoldAmount));
                    }
                    else {
                        UIAlertManager.Instance.__("INVALID_CODE");
                    }
                });
            }
            else {
                UIAlertManager.Instance.__("INVALID_CODE");
            }

        }, () => {});
    }
}
