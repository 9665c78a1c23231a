/*
 * Pages through four server-side design lists (new, hot, bookmarked and the user's own) using
 * cursors. Each list type keeps its own PageInfo, so switching tabs keeps each tab's page
 * position. Tab buttons and left/right buttons all end in one of four request methods. Each reads
 * the current cursor, replaces the table contents, stores any next cursor and refreshes the arrow
 * buttons. isLoading blocks every new request until the pending callback finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// 
/// 서버의 명세가 커서 기반이므로 next/prev를 위한 구조체를 설계함.
/// PageInfo 를 통해 타입 별 cursor 정보를 보여줌.
/// 
/// </summary>
public class UIGalleryPanel : UIPanelInstance<UIGalleryPanel> {
	public enum Type {
		NEW,
		HOT,
		BOOKMARK,
		MINE,
	}

	/// <summary>
	/// cursors[i] holds the cursor that loads page i+1, and page 0 is requested with an empty
	/// cursor. So HasNext is true exactly when the cursor for the following page is already known.
	/// </summary>
	public class PageInfo {
		public int currentPageIndex = 0;
		public List<string> cursors = new List<string>();

		public bool HasPrev {
			get {
				if (this.currentPageIndex > 0) {
					return true;
				}
				return false;
			}
		}

		public bool HasNext {
			get {
				if (this.currentPageIndex < this.cursors.Count) {
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Reading this property also moves the index back one. It then returns the cursor of the
		/// page that is now current, or an empty string for page 0.
		/// </summary>
		public string PrevCursor {
			get {
				if (this.HasPrev == true) {
					this.currentPageIndex -= 1;

					if (this.currentPageIndex > 0) {
						return this.cursors[this.currentPageIndex - 1];
					} else {
						return string.Empty;
					}
				} else {
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Reading this property advances the index and returns the cursor for the new page.
		/// </summary>
		public string NextCursor {
			get {
				if (this.HasNext == true) {
					this.currentPageIndex += 1;
					return this.cursors[this.currentPageIndex - 1];
				} else {
					return string.Empty;
				}
			}
			// Appends only while on the last known page, so revisiting earlier pages adds no
			// duplicates. Example: on page 0, a cursor c1 makes cursors [c1]. After going right,
			// c2 makes [c1, c2]. Going back to page 0 and storing again is ignored, because 0 !=
			// 2.
			set {
				if (this.IsLastPage == true) {
					this.cursors.Add(value);
				}
			}
		}

		public void GoPrev() {
			if (HasPrev == true) {
				this.currentPageIndex -= 1;
			}
		}

		public void GoNext() {
			if (HasNext == true) {
				this.currentPageIndex += 1;
			}
		}

		public string CurrentCursor {
			get {
				if (this.currentPageIndex > 0) {
					return this.cursors[this.currentPageIndex - 1];
				} else {
					return string.Empty;
				}
			}
		}

		public bool IsLastPage {
			get {
				if (this.currentPageIndex == cursors.Count) {
					return true;
				}
				return false;
			}
		}

		public void Reset() {
			this.cursors.Clear();
			this.currentPageIndex = 0;
		}
	}

	/// <summary>
	/// Page size sent with every list request.
	/// </summary>
	public const int COUNT_PER_PAGE = 100;

	public UIGalleryListPanel listPanel;

	public Button newButton;
	public Button hotButton;
	public Button bookmarkButton;
	public Button mineButton;

	public Button leftButton;
	public Button rightButton;

	private Type type = Type.NEW;
	private bool isLoading = false;

	private Dictionary<Type, PageInfo> pageInfos = new Dictionary<Type, PageInfo>() {
		{Type.NEW, new PageInfo()},
		{Type.HOT, new PageInfo()},
		{Type.BOOKMARK, new PageInfo()},
		{Type.MINE, new PageInfo()}
	};

	private string CurrentPageCursor {
		get {
			return this.pageInfos[this.type].CurrentCursor;
		}
	}

	void Awake() {
		base.Awake();
	}

	// Use this for initialization
	void Start () {
		// The panel starts hidden, and Open is what shows it and triggers the first load.
		this.Close();
	}

	public void Open() {
		base.Open();
		// Opening always selects the NEW tab. That tab keeps its stored page index, so it reloads
		// the page last viewed there.
		this.OnClickNewButton();
	}

	//! 새 차량 타입 요청
	public void OnClickNewButton() {
		// The left and right buttons also reach this method after moving the page index, and the
		// same guard applies to them.
		if (isLoading == true) {
			return;
		}
		isLoading = true;

		type = Type.NEW;

		// The selected tab's button is disabled, so it reads as the current tab and cannot be
		// re-requested.
		newButton.interactable = false;
		hotButton.interactable = true;
		bookmarkButton.interactable = true;
		mineButton.interactable = true;

		// Called before the request so the arrows reflect the stored page info of the newly
		// selected type while loading.
		UpdateButtons();

		CraftService.Instance.GetNewCraftDataList(UIGalleryPanel.COUNT_PER_PAGE, this.CurrentPageCursor, (response) => {
			// The table is cleared even on failure, so a failed request shows an empty list rather
			// than the previous type's items.
			listPanel.TableData.Clear();

			if (response.IsSuccess == true) {
				foreach(var item in response.Items) {
					listPanel.TableData.Add(item);
				}

				listPanel.UpdateContents();
				// In ScrollRect, a normalized vertical position of 1 is the top, so each new page
				// starts scrolled up.
				listPanel.CachedScrollRect.verticalNormalizedPosition = 1.0f;

				if (response.HasNext == true) {
					// The cursor is stored only when the server reports more items. Without it,
					// HasNext stays false and the right arrow stays disabled.
					pageInfos[type].NextCursor = response.Cursor;
				}
			} else {
				listPanel.UpdateContents();
			}

			UpdateButtons();

			isLoading = false;
		});
	}

	//! 인기 차량 타입 요청
	public void OnClickHotButton() {
		if (isLoading == true) {
			return;
		}
		isLoading = true;

		type = Type.HOT;

		newButton.interactable = true;
		hotButton.interactable = false;
		bookmarkButton.interactable = true;
		mineButton.interactable = true;

		UpdateButtons();
		
		CraftService.Instance.GetHotCraftDataList(UIGalleryPanel.COUNT_PER_PAGE, this.CurrentPageCursor, (response) => {
			listPanel.TableData.Clear();

			if (response.IsSuccess == true) {
				foreach(var item in response.Items) {
					listPanel.TableData.Add(item);
				}

				listPanel.UpdateContents();
				listPanel.CachedScrollRect.verticalNormalizedPosition = 1.0f;

				if (response.HasNext == true) {
					pageInfos[type].NextCursor = response.Cursor;
				}
			} else {
				listPanel.UpdateContents();
			}

			UpdateButtons();

			isLoading = false;
		});
	}

	//! 북마크한 차량 타입 요청
	public void OnClickBookmarkButton() {
		if (isLoading == true) {
			return;
		}
		type = Type.BOOKMARK;

		isLoading = true;

		newButton.interactable = true;
		bookmarkButton.interactable = false;
		hotButton.interactable = true;
		mineButton.interactable = true;

		UpdateButtons();

		string udid = PreviewLabs.PlayerPrefs.GetGuid();
		CraftService.Instance.GetBookmarkCraftDataListByUdid(udid, UIGalleryPanel.COUNT_PER_PAGE, this.CurrentPageCursor, (response) => {
			listPanel.TableData.Clear();

			if (response.IsSuccess == true) {
				foreach(var item in response.Items) {
					listPanel.TableData.Add(item);
				}

				listPanel.UpdateContents();
				listPanel.CachedScrollRect.verticalNormalizedPosition = 1.0f;

				if (response.HasNext == true) {
					pageInfos[type].NextCursor = response.Cursor;
				}
			} else {
				listPanel.UpdateContents();
			}

			UpdateButtons();

			isLoading = false;
		});
	}

	//! 소유한 차량 타입 요청
	public void OnClickMineButton() {
		if (isLoading == true) {
			return;
		}
		type = Type.MINE;

		isLoading = true;

		newButton.interactable = true;
		bookmarkButton.interactable = true;
		hotButton.interactable = true;
		mineButton.interactable = false;

		UpdateButtons();

		string udid = PreviewLabs.PlayerPrefs.GetGuid();
		CraftService.Instance.GetCraftDataListByUdid(udid, UIGalleryPanel.COUNT_PER_PAGE, this.CurrentPageCursor, (response) => {
			listPanel.TableData.Clear();

			if (response.IsSuccess == true) {
				foreach(var item in response.Items) {
					listPanel.TableData.Add(item);
				}
		
				listPanel.UpdateContents();
				listPanel.CachedScrollRect.verticalNormalizedPosition = 1.0f;

				if (response.HasNext == true) {
					pageInfos[type].NextCursor = response.Cursor;
				}
			} else {
				listPanel.UpdateContents();
			}

			UpdateButtons();

			isLoading = false;
		});
	}

	//! 화면 닫기
	public void OnClickCancelButton() {
		Close();
	}

	//! 페이지 좌로 이동
	public void OnClickLeftButton() {
		if (isLoading == true) {
			return;
		}

		// Nothing happens on page 0.
		if (this.pageInfos[this.type].HasPrev == false) {
			return;
		}

		// Only the index moves here. The type's request method then reads CurrentPageCursor for
		// the new index and reloads.
		this.pageInfos[this.type].GoPrev();

		switch(type) {
		case Type.NEW:
			this.OnClickNewButton();
			break;
		case Type.HOT:
			this.OnClickHotButton();
			break;
		case Type.BOOKMARK:
			this.OnClickBookmarkButton();
			break;
		case Type.MINE:
			this.OnClickMineButton();
			break;
		}
	}

	//! 페이지 우로 이동
	public void OnClickRightButton() {
		if (isLoading == true) {
			return;
		}

		if (this.pageInfos[this.type].HasNext == false) {
			return;
		}

		// HasNext has already confirmed that a cursor exists for the following page, so
		// CurrentCursor can index it.
		this.pageInfos[this.type].GoNext();

		switch(type) {
		case Type.NEW:
			this.OnClickNewButton();
			break;
		case Type.HOT:
			this.OnClickHotButton();
			break;
		case Type.BOOKMARK:
			this.OnClickBookmarkButton();
			break;
		case Type.MINE:
			this.OnClickMineButton();
			break;
		}
	}

	//! 버튼 인터랙션 끄고 키고하는 함수임.
	void UpdateButtons() {
		if (this.pageInfos[this.type].HasPrev == false) {
			this.leftButton.interactable = false;
		} else {
			this.leftButton.interactable = true;
		}

		if (this.pageInfos[this.type].HasNext == false) {
			this.rightButton.interactable = false;
		} else {
			this.rightButton.interactable = true;
		}
	}
}
