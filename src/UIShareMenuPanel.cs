/*
 * Hub for sharing crafts: it starts hidden and offers posting the current car, the in-app or web
 * gallery, and download by ID. Posting, the in-app gallery and download each stop with an alert
 * when the network is unreachable; the web gallery does not check. Posting runs a coroutine that
 * switches the menu to the player's own cars, defers to a later frame, then builds a CraftDataForm
 * from the current car and hands it to UISharePanel. Downloading fetches the item by ID, runs
 * DownloadItem's checks, confirms the cost, then stores the fetched bytes as a new car and charges
 * the player.
 */
using UnityEngine;
using System.Collections;

// Share Menu Panel
public class UIShareMenuPanel : UIPanelInstance<UIShareMenuPanel>
{

    void Awake()
    {
        // Declaring Awake here hides the base one, so the base version is called explicitly to
        // keep its setup.
        base.Awake();
    }

    // Use this for initialization
    void Start()
    {
        Close();    
    }

    public void OnClickPostButton(){
        AudioManager.Instance.Play("Click");

        if (Application.internetReachability == NetworkReachability.NotReachable) { 
            UIAlertManager.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }

        // The coroutine is started by name, so it could also be stopped by that same name.
        StartCoroutine("WaitAndOpen");
    }

    IEnumerator WaitAndOpen()
    {
        if (MenuController.Instance.Mode != MenuController.SelectMode.MINE) {
            MenuController.Instance.GoToModeMine();
        }
        // A zero-second wait still resumes on a later frame, so the current car is read after the
        // mode switch has had a frame to apply.
        yield return new WaitForSeconds(0.0f);
        var entity = MenuController.Instance.CurrentCarEntity();
        var parameter = MenuController.Instance.CurrentCarParameter;
        var form = new CraftDataForm();
        // Both populates fill the same form: first from the car entity, then from its parameters.
        form.Populate(entity);   
        form.Populate(parameter);

        UISharePanel.Instance.OpenWithDefault(form);

        Close();
    }

    public void OnClickGalleryButton(){
        if (Application.internetReachability == NetworkReachability.NotReachable) { 
            UIAlertManager.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }

        Close();

        UIGalleryPanel.Instance.Open();

        AudioManager.Instance.Play("Click");
    }

    public void OnClickWebGalleryButton(){
        Close();

        string url = "http://battlecarcraft.example/";
        Application.OpenURL(url);

        AudioManager.Instance.Play("Click");
    }

    public void OnClickDownloadButton(){
        if (Application.internetReachability == NetworkReachability.NotReachable) { 
            UIAlertManager.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }
        UIInputPanelManager.Instance.Create(LocalizationHelper.__("INPUT_CRAFT_ID"), (string str) => {
            // Whitespace-only input trims to empty and gets the same alert as an unknown ID.
            var id = str.Trim();
            if (string.IsNullOrEmpty(id)) {
                UIAlertManager.Instance.__("INPUT_VALID_ID");
                return;
            }
            CraftService.Instance.GetNewCraftDataOneById(id, (CraftService.CraftDataOneResponse response) => {
                if (response.IsSuccess) {
                    DownloadItem(response.Item);           
                }
                else {
                    UIAlertManager.Instance.__("INPUT_VALID_ID");
                    return;
                }
            });
        }, () => {});
    }

    public void OnClickCancelButton() {
        Close(); 
        
        AudioManager.Instance.Play("Cancel");
    }

    void DownloadItem(CraftDataItem item){
        AudioManager.Instance.Play("Click");

        // Checks run in order: free slot, app version, on sale, not deleted. The first failure
        // shows an alert and stops.
        if (!BuildDataDataManager.Instance.HasEmptySlot()) {
            UIAlertManager.Instance.__("REACHED_MAX_SLOT");
            return;
        }
        // Example: current "1.2.0" against item "1.10.0" compares 2 with 10 numerically, so the
        // result is negative and the player is told to update. Items built with the same or an
        // older version pass.
        var currentVersion = new System.Version(CurrentBundleVersion.version);
        if (currentVersion.CompareTo(new System.Version(item.appVersion)) < 0) {
            UIAlertManager.Instance.__("NEED_TO_UPDATE");
            return;
        }
        if (!item.isSale) {
            UIAlertManager.Instance.__("UNAVAILABLE_FOR_DOWNLOAD");
            return;
        }
        if (item.isDeleted) {
            UIAlertManager.Instance.__("UNAVAILABLE_FOR_DOWNLOAD");
            return;
        }

        UIAlertManager.Instance.Create(
            LocalizationHelper.Format("DOWNLOAD_AND_BUILD_FOR", item.costMoney, item.costGold), () => {
                // The balance is checked only after the player confirms the cost. Money is spent
                // only after the download succeeds, so a failed fetch charges nothing.
                if (MoneyDataManager.Instance.Has(item.costMoney) 
                    && GemDataManager.Instance.Has(item.costGold)) {

                    WWWManager.Instance.RequestGet(item.contentUrl, (www) => {
                        if (!string.IsNullOrEmpty(www.error)) {
                            UIAlertManager.Instance.__("FAILED_TO_DOWNLOAD");
                            return;
                        }
                        var index = 0;
                        var entity = new CarEntity();
                        entity.data = www.bytes;
                        entity.name = item.title;    
                        // Add reports the slot it used, and that index becomes the entity's id.
                        BuildDataDataManager.Instance.Add(entity, out index);
                        entity.id = index;
                        
                        MoneyDataManager.Instance.Consume(item.costMoney);
                        GemDataManager.Instance.Consume(item.costGold);
                        AudioManager.Instance.Play("Purchase");
                        UIAlertManager.Instance.__("DOWNLOAD_SUCCESS");

                        var udid = PreviewLabs.PlayerPrefs.GetGuid();
                        // The download is recorded on the server, and the response is ignored.
                        CraftService.Instance.AddDownloadCraft(udid, item, (response) => {});
                        GoogleAnalyticsTracker.LogEvent("Gallery", "Download", item.title + ":" + item.id, 0);
                    }); 
                }
                else {
                    UIAlertManager.Instance.__("NO_MONEY_AND_OPEN_SHOP", () => {
                        UIShopManager.Instance.Open();
                    }); 
                }
            }, () => {});
    }
}
