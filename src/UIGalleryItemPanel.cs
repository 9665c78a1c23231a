/*
 * Shows one shared design in a gallery table row and handles that row's buttons. The table calls
 * UpdateContent, which goes through the Item setter to fill every label and start a cached
 * thumbnail load. The loaded texture is kept for sharing. The download, bookmark and open handlers
 * each use the item last assigned, and each runs its server or browser action only inside a
 * confirmation callback. A download charges money and gems only after the content bytes arrive and
 * are stored as a new car entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIGalleryItemPanel : TableViewCell<CraftDataItem> {
	public Text titleText;
	public Text descriptionText;
	public RawImage thumbnailImage;
	public Text parameterText;
	public Text totalBookmarksText;
	public Text totalDownloadsText;
	public Text costMoneyText;
	public Text costGoldText;
	public Button downloadButton;
	public Button bookmarkButton;

	/// <summary>
	/// Set only when a thumbnail load succeeds, and cleared when it fails. OnClickShareButton
	/// attaches it when present and otherwise shares text only.
	/// </summary>
	Texture2D thumbnailTexture;

	private CraftDataItem item;
	/// <summary>
	/// The setter is the only place the row's widgets are filled, so every field shown must be set
	/// here. A reused cell leaves nothing from its previous design, because each label is
	/// overwritten.
	/// </summary>
	public CraftDataItem Item {
		get {
			return item;
		}
		set {
			item = value;

			titleText.text = value.title;
			descriptionText.text = value.description;

			SetThumbnailImage(value.thumbnailUrl);

			costMoneyText.text = value.costMoney.ToString("0");
			costGoldText.text = value.costGold.ToString("0");

			totalBookmarksText.text = value.totalBookmarks.ToString("0");
			totalDownloadsText.text = value.totalDownloads.ToString("0");

			// Weight is divided by 1000 and shown with "t" to three decimals. Length, width and
			// height are divided by 100 and shown with "m" to two decimals. For example, weight
			// 1234 gives 1234/1000 = 1.234 before truncation. Length 250 gives 250/100 = 2.50.
			string paramText = LocalizationHelper.__("Weight") + ": " + 
				(MathUtil.TruncateFloat(value.weight / 1000.0f, 1000).ToString("0.000")) + "t " +
				LocalizationHelper.__("L") + " " + MathUtil.TruncateFloat((value.length / 100.0f), 1000).ToString("0.00") + "m x " + 
				LocalizationHelper.__("W") + " " + MathUtil.TruncateFloat((value.width / 100.0f), 1000).ToString("0.00") + "m x " + 
				LocalizationHelper.__("H") + " " + MathUtil.TruncateFloat((value.height / 100.0f), 1000).ToString("0.00") + "m " + 
				LocalizationHelper.__("OFF") + ": " + value.offense.ToString("0") + " " + LocalizationHelper.__("DEF") + ": " + value.defense.ToString("0") + " " + 
				LocalizationHelper.__("HP") + ": " + value.toughness.ToString("0") + " " +
				LocalizationHelper.__("Thrust") + ": " + value.thrust + " " + 
				LocalizationHelper.__("Output") + ": " + value.output + " " + 
				LocalizationHelper.__("Ver") + ": " + value.appVersion;
			parameterText.text = paramText;

			// The button state mirrors isSale. OnClickDownloadButton still checks isSale and
			// isDeleted itself, because it can be invoked regardless of this state.
			if (value.isSale == false) {
				downloadButton.interactable = false;
			} else {
				downloadButton.interactable = true;
			}
		}
	}

	void SetThumbnailImage(string url) {
		
		// The callback runs later: a cell whose image is gone, or that has been reused for another
		// design meanwhile, ignores it. A null texture clears the image so an earlier design's
		// picture is not left showing.
		WWWManager.Instance.RequestTextureWithCache(url, (texture) => {
			if (thumbnailImage == null || item.thumbnailUrl != url) {
				return;
			}
			if (texture != null && thumbnailImage != null) {
				thumbnailImage.texture = null;
				thumbnailImage.texture = texture;

				this.thumbnailTexture = null;
				this.thumbnailTexture = texture;
			} else {
				thumbnailImage.texture = null;
				this.thumbnailTexture = null;
			}
		});
	}

	/// <summary>
	/// This is the table's hook for binding data. It goes through the Item setter so labels,
	/// thumbnail and button state all refresh together.
	/// </summary>
	public override void UpdateContent(CraftDataItem itemData) {
		this.Item = itemData;
	}

	public void OnClickDownloadButton() {
		AudioManager.Instance.Play("Click");

		// Checks run cheapest first and each returns before any dialog or request: free slot, app
		// version, on sale, not deleted.
		if (BuildDataDataManager.Instance.HasEmptySlot() == false) {
			// 더 이상 차량을 저장할 슬롯이 없습니다. 차량을 교체하거나 기존 차량을 정리해주세요.
			UIAlertManager.Instance.__("REACHED_MAX_SLOT");
			return;
		}

		// 앱 버전 체크해서 작을 경우에는 다운로드하지 않고 리턴시킨다.
		Version appVersion = new Version(CurrentBundleVersion.version);
		// System.Version compares numerically by component. For example, current "1.2.0" against a
		// required "1.3" gives a negative result, so the download is refused. A malformed version
		// string makes the Version constructor throw.
		if (appVersion.CompareTo(new Version(item.appVersion)) < 0) {
			UIAlertManager.Instance.__("NEED_TO_UPDATE");
			return;
		}

		if (item.isSale == false) {
			// 판매 중이 아닙니다.
			UIAlertManager.Instance.__("UNAVAILABLE_FOR_DOWNLOAD");
			return;
		}

		if (item.isDeleted == true) {
			UIAlertManager.Instance.__("UNAVAILABLE_FOR_DOWNLOAD");
			return;
		}

		UIAlertManager.Instance.Create(LocalizationHelper.Format("DOWNLOAD_AND_BUILD_FOR", item.costMoney, item.costGold), () => {
			// Balances are checked when the user confirms, before the request is sent. They are
			// not deducted until the download has succeeded and the entity has been added.
			if (MoneyDataManager.Instance.Has(item.costMoney) == true && GemDataManager.Instance.Has(item.costGold) == true) {
				WWWManager.Instance.RequestGet(item.contentUrl, (www) => {
					// Returning here leaves storage and balances untouched, so a failed download
					// costs nothing.
					if (string.IsNullOrEmpty(www.error) == false) {
						// 다운로드에 실패하였습니다.
						UIAlertManager.Instance.__("FAILED_TO_DOWNLOAD");
						return;
					}

					int id = 0;
					CarEntity carEntity = new CarEntity();

					carEntity.data = www.bytes;
					carEntity.name = item.title;

					// Add reports the new id through its out parameter, which is then copied onto
					// the entity.
					BuildDataDataManager.Instance.Add(carEntity, out id);
					carEntity.id = id;

					MoneyDataManager.Instance.Consume(item.costMoney);
					GemDataManager.Instance.Consume(item.costGold);

					AudioManager.Instance.Play("Purchase");
					UIAlertManager.Instance.__("DOWNLOAD_SUCCESS");

					// The same device GUID identifies the user to CraftService here and in the
					// bookmark handlers, so a download is recorded against the same identity as
					// bookmarks.
					string udid = PreviewLabs.PlayerPrefs.GetGuid();
					CraftService.Instance.AddDownloadCraft(udid, item, (response) => { });

					GoogleAnalyticsTracker.LogEvent("Gallery", "Download", item.title + ":" + item.id, 0);
				});
			} else {
				// 재화가 부족합니다. 상점으로 이동 할까요?
				UIAlertManager.Instance.__("NO_MONEY_AND_OPEN_SHOP", () => {
					UIShopManager.Instance.Open();
				});
			}
		}, () => {

		});
	}

	public void OnClickBookmarkButton() {
		string udid = PreviewLabs.PlayerPrefs.GetGuid();

		// A successful HasBookmarkCraft response is taken to mean the design is already
		// bookmarked, so the user is offered removal. Any other response leads to the add prompt.
		CraftService.Instance.HasBookmarkCraft(udid, item, (response) => {
			if (response.IsSuccess == true) {
				// 북마크 삭제을 하시겠습니까?
				UIAlertManager.Instance.__("CONFIRM_TO_DELETE_BOOKMARK", () => {
					CraftService.Instance.DeleteBookmarkCraft(udid, item, (response2) => {
						if (response2.IsSuccess == true) {
							// 북마크를 삭제하였습니다.
							UIAlertManager.Instance.__("DELETED_BOOKMARK");
						} else {
							// 북마크 삭제에 실패하였습니다.
							UIAlertManager.Instance.__("FAILED_TO_DELETE_BOOKMARK");
						}
					});
				}, () => {
					
				});
			} else {
				// 북마크를 하시겠습니까?
				UIAlertManager.Instance.__("CONFIRM_TO_ADD_BOOKMARK", () => {
					CraftService.Instance.AddBookmarkCraft(udid, item, (response2) => {
						if (response2.IsSuccess == true) {
							// 북마크를 등록하였습니다.
							UIAlertManager.Instance.__("BOOKMARK_SUCCESS");
						} else {
							// 북마크 등록에 실패하였습니다.
							UIAlertManager.Instance.__("FAILED_TO_BOOKMARK");
						}
					});
				}, () => {
					
				});
			}
		});
	}

	public void OnClickShareButton() {
		// The shared text is the design's URL followed by a fixed hashtag.
		string message = item.url + " #battlecarcraft";

		if (this.thumbnailTexture != null) {
			AndroidSocialGate.StartShareIntent("Share Craft", message, this.thumbnailTexture, string.Empty);
		} else {
			AndroidSocialGate.StartShareIntent("Share Craft", message, string.Empty);
		}
	}

	/// <summary>
	/// The browser opens only from the confirm callback. The empty second callback means cancelling
	/// does nothing.
	/// </summary>
	public void OnClickOpenButton() {
		UIAlertManager.Instance.__("CONFIRM_TO_OPEN_BROWSER", () => {
			Application.OpenURL(item.url); 
		}, () => {
			
		});
	}
}
