/*
 * Form for uploading a car craft. OpenWithDefault copies a prepared CraftDataForm's non-empty
 * fields into the inputs and opens the panel. The player can switch to a screenshot panel to
 * capture a thumbnail, with the UI canvas hidden during capture. Submit reads the inputs back into
 * the form, stamps version, platform and device GUID, validates, and uploads through CraftService.
 * The close button clears the inputs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UISharePanel : UIPanelInstance<UISharePanel>
{
    public Text alertMessageText;
    public InputField titleField;
    public InputField descriptionField;
    public InputField tagField1;
    public InputField tagField2;
    public InputField tagField3;
    public InputField tagField4;
    public InputField tagField5;
    public RawImage thumbnailImage;
    public InputField usernameField;
    public RectTransform formPanel;
    public RectTransform screenshotPanel;

    /// <summary>
    /// Set just before the upload request and cleared in its callback, whether it succeeds or
    /// fails, so repeat taps do nothing meanwhile.
    /// </summary>
    bool isUploading = false;
    /// <summary>
    /// Replaced by OpenWithDefault on each open; a captured thumbnail texture is stored on it.
    /// </summary>
    CraftDataForm form = new CraftDataForm();

    // Use this for initialization
    void Start()
    {
        ShowAlertMessage(string.Empty);
        HideScreenshotPanel();
        Close();
    }

    public void OpenWithDefault(CraftDataForm f) {
        this.form = f;
        // An empty value leaves the field's current text as it is rather than clearing it.
        if (!string.IsNullOrEmpty(f.title)) {
            this.titleField.text = f.title;
        }
        if (!string.IsNullOrEmpty(f.description)) {
            this.descriptionField.text = f.description;
        }
        if (f.tags.Count > 0) {
            // Only five tag fields exist: with seven tags, the first five are shown and the sixth
            // and seventh are skipped.
            for (int i=0; i<f.tags.Count; ++i) {
                if (i == 0) {
                    this.tagField1.text = f.tags[i];
                }
                else if (i == 1) {
                    this.tagField2.text = f.tags[i];
                }
                else if (i == 2) {
                    this.tagField3.text = f.tags[i];
                }
                else if (i == 3) {
                    this.tagField4.text = f.tags[i];
                }
                else if (i == 4) {
                    this.tagField5.text = f.tags[i];
                }
            }
        }
        if (!string.IsNullOrEmpty(f.username)) {
            this.usernameField.text = f.username;
        }
        Open();
    }

    public void OnClickHideAndShowCamera(){
        ShowScreenshotPanel();
        HideFormPanel();
    }

    public void OnClickTakeThumbnail(){
        AudioManager.Instance.Play("Snap");

        // The first Canvas found is hidden so the UI stays out of the capture, and the callback
        // shows it again.
        var currentCanvas = GameObject.FindObjectOfType<Canvas>();
        if (currentCanvas) {
            currentCanvas.gameObject.SetActive(false);
        }
        var camera = Camera.main;
        camera.GetComponent<ScreenCapture>().Take((Texture2D texture) => {
            if (currentCanvas) {
                currentCanvas.gameObject.SetActive(true);
            }
            HideScreenshotPanel();
            ShowFormPanel();

            // A null texture keeps the previous thumbnail, but the panels are still swapped back.
            if (texture != null) {
                this.form.thumbnailTexture = texture;
                this.thumbnailImage.texture = this.form.thumbnailTexture;
            }
        });
    }

    public void OnClickCancelTakeThumbnail(){
        HideScreenshotPanel();
        ShowFormPanel();
    }

    public void OnClickSubmit(){
        if (isUploading) { return; }

        form.title = this.titleField.text;
        form.description = this.descriptionField.text;
        // Clearing first makes the tags reflect only the current fields, not earlier defaults.
        form.tags.Clear();
        form.tags.AddRange(GetTags());
        form.username = this.usernameField.text;
        form.appVersion = CurrentBundleVersion.version;
        form.platform = "android";
        form.udid = PreviewLabs.PlayerPrefs.GetGuid();


        // When validation fails, no request is sent and isUploading stays false, so the player can
        // fix the form and submit again.
        if (form.Validate()) {
            isUploading = true;

            ShowAlertMessage("UPLOADING");
            CraftService.Instance.AddCraftData(this.form, (CraftService.CraftDataAddResponse response) => {
                if (response.IsSuccess) {
                    this.Close();
                    UIAlertManager.Instance.__("CRAFTDATA_ADD_SUCCESS");
                }
                else {
                    UIAlertManager.Instance.__("CRAFTDATA_ADD_FAILED");
                }
                isUploading = false;
                ShowAlertMessage(string.Empty);
            });  
        }
        else {
            UIAlertManager.Instance.__("CRAFTDATA_VALIDATION_ERROR");
        }
    }

    List<string> GetTags() {
        var tags = new List<string>();
        // Only non-empty fields are kept, in field order. Example: tag1 empty and tag2 "race"
        // gives ["race"]; whitespace-only text is kept.
        if (this.tagField1.text != string.Empty) {
            tags.Add(this.tagField1.text);
        }
        if (this.tagField2.text != string.Empty) {
            tags.Add(this.tagField2.text);
        }
        if (this.tagField3.text != string.Empty) {
            tags.Add(this.tagField3.text);
        }
        if (this.tagField4.text != string.Empty) {
            tags.Add(this.tagField4.text);
        }
        if (this.tagField5.text != string.Empty) {
            tags.Add(this.tagField5.text);
        }
        return tags;
    }

    public void OnClickClose(){
        Reset();
        Close();
    }

    public void ShowFormPanel(){
        formPanel.gameObject.SetActive(true);
    }

    public void HideFormPanel(){
        formPanel.gameObject.SetActive(false);
    }

    public void ShowScreenshotPanel(){
        screenshotPanel.gameObject.SetActive(true);
    }

    public void HideScreenshotPanel(){
        screenshotPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// The message is treated as a localization key, such as UPLOADING.
    /// </summary>
    public void ShowAlertMessage(string message){
        alertMessageText.text = LocalizationHelper.__(message);
    }

    /// <summary>
    /// Clears the visible inputs and the thumbnail only; the form object is left as it is until the
    /// next OpenWithDefault replaces it.
    /// </summary>
    public void Reset(){
        this.alertMessageText.text = string.Empty;
        this.titleField.text = string.Empty;
        this.descriptionField.text = string.Empty;
        this.tagField1.text = string.Empty;
        this.tagField2.text = string.Empty;
        this.tagField3.text = string.Empty;
        this.tagField4.text = string.Empty;
        this.tagField5.text = string.Empty;
        this.thumbnailImage.texture = null;
        this.usernameField.text = string.Empty;
    }
}
