/*
 * Shows one gallery entry as a thumbnail with a title, a lock state and a "new" label, and reports
 * pointer hover and left clicks to callbacks the owner installs. Setup fills the entry from the
 * parameter table for the given menu item. SetSelected moves the cursor, and when a new entry
 * loses the selection it writes the UNLOCKED state to save data and hides the label. Hover reports
 * the display index, not the item index, so the owner gets the slot position on screen.
 */
using DRAVOVIA.Game.Params;
using DRAVOVIA.Save;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DRAVOVIA.Gallery
{
	public class AlbumItem : PointerEvent
	{
		[SerializeField] private Image		m_image			= default;
		[SerializeField] private Image		m_lock			= default;
		[SerializeField] private GameObject	m_imageContainer= default;
		[SerializeField] private GameObject	m_newLabel		= default;
		[SerializeField] private GameObject	m_cursor		= default;
		[SerializeField] private TextPanel	m_textPanel		= default;

		private Action<int>	m_onEnterAction	= null;
		private Action		m_onClickAction	= null;

		/// <summary>
		/// Cleared once a new entry is deselected, so the save-data write in SetSelected happens at
		/// most once until Setup runs again.
		/// </summary>
		private bool	m_isNew			= false;
		/// <summary>
		/// m_itemIndex indexes the parameter and save-data tables; m_displayIndex is the position
		/// handed to the enter callback.
		/// </summary>
		private int		m_itemIndex		= 0;
		private int		m_displayIndex	= 0;

		private GalleryUnlockState	m_galleryUnlockState = GalleryUnlockState.LOCKED;

		public Sprite	Sprite			=> m_image.sprite;
		public int		ItemIndex		=> m_itemIndex;

		public GalleryUnlockState	GalleryUnlockState		=> m_galleryUnlockState;

		/// <summary>
		/// 表示設定
		/// </summary>
		public void Setup(Album.MenuItem menuItem, GalleryUnlockState galleryUnlockState, int itemIndex, int displayIndex)
		{
			m_galleryUnlockState = galleryUnlockState;
			// Only UNLOCKED_NEW counts as new; the flag drives both the label and the later
			// save-data write.
			m_isNew = (m_galleryUnlockState == GalleryUnlockState.UNLOCKED_NEW);
			m_itemIndex = itemIndex;
			m_displayIndex = displayIndex;

			m_newLabel.SetActive(m_isNew);

			var LabelID = MSGID.NONE;
			Sprite sprite = null;
			// The locked branch changes only the text panel and leaves the sprite, lock icon and
			// container visibility as they already were.
			if (m_galleryUnlockState != GalleryUnlockState.LOCKED)
			{
				AlbumParam[] albumParams = null;
				System.Collections.Generic.List<EventCGParam> eventCGParams;
				switch (menuItem)
				{
					case Album.MenuItem.EVENTCG:
						// Event CG entries come from their own table whose items hold several
						// sprites; the first one is the thumbnail.
						eventCGParams = GBSystem.Instance.RefEventCGParams().Params;
						sprite = eventCGParams[itemIndex].Sprites[0];
						LabelID = eventCGParams[itemIndex].TitleTextLabel;
						break;
					case Album.MenuItem.ASMR:
						albumParams = GBSystem.Instance.RefAlbumParams().ASMRParams;
						break;
					case Album.MenuItem.MINI_GAME:
						albumParams = GBSystem.Instance.RefAlbumParams().MiniGameParams;
						break;
					// Any other menu item falls back to the ASMR table.
					default:
						albumParams = GBSystem.Instance.RefAlbumParams().ASMRParams;
						break;
				}
				// EVENTCG already set sprite and label above, so only album-table cases read them
				// here; itemIndex must lie within the chosen array.
				if(menuItem != Album.MenuItem.EVENTCG)
				{
					sprite = albumParams[itemIndex].Sprite;
					LabelID = albumParams[itemIndex].TitleTextLabel;
				}


				m_image.sprite = sprite;
				m_lock.gameObject.SetActive(false);
				m_imageContainer.gameObject.SetActive(true);
				m_textPanel.Setup(LabelID);
			}
			else
			{
				m_textPanel.SetupLocked();
			}
		}

		/// <summary>
		/// 選択設定
		/// </summary>
		public void SetSelected(bool selected, Album.MenuItem menuItem)
		{
			// Repeating the current selection returns at once, so the save write below runs only
			// on a real change.
			if (m_cursor.activeSelf == selected) return;

			m_cursor.SetActive(selected);
			m_textPanel.SetSelected(selected);

			// Only a new entry going from selected to deselected is cleared; selecting it keeps
			// the label until the cursor leaves.
			if (!m_isNew || selected) return;

			switch (menuItem)
			{
				case Album.MenuItem.EVENTCG:
					GBSystem.Instance.RefSaveData().SetEventCGUnlockState(m_itemIndex, GalleryUnlockState.UNLOCKED);
					break;
				case Album.MenuItem.ASMR:
					GBSystem.Instance.RefSaveData().SetASMRUnlockState(m_itemIndex, GalleryUnlockState.UNLOCKED);
					break;
				case Album.MenuItem.MINI_GAME:
					GBSystem.Instance.RefSaveData().SetMiniGameUnlockState(m_itemIndex, GalleryUnlockState.UNLOCKED);
					break;
				// Other menu items write nothing to save data, but the label is still cleared
				// below.
				default:
					break;
			}

			m_isNew = false;
			m_newLabel.SetActive(m_isNew);
		}

		public void SetCallBack(Action<int> onEnter, Action onClick)
		{
			setOnEnterCallBack(onEnter);
			setOnClickCallBack(onClick);
		}

		private void setOnEnterCallBack(Action<int> action)
		{
			m_onEnterAction = action;
		}

		private void setOnClickCallBack(Action action)
		{
			m_onClickAction = action;
		}

		protected override void OnEnter(PointerEventData eventData)
		{
			m_onEnterAction?.Invoke(m_displayIndex);
		}

		protected override void OnClick(PointerEventData eventData)
		{
			// Only the left button fires the click callback.
			if (eventData.button != PointerEventData.InputButton.Left) return;

			m_onClickAction?.Invoke();
		}
	}
}
