/*
 * Shows one album tab and reports hover and left click to the owner with the tab's index; the
 * selected tab is drawn black, the others gray.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DRAVOVIA.Gallery
{
	public class AlbumTab : PointerEvent
	{
		[SerializeField]	private Image		m_image		= default;
		[SerializeField]	private TextLabel	m_textLabel	= default;

		private Action<int>	m_onEnterAction = null;
		private Action<int>	m_onClickAction = null;

		/// <summary>
		/// Starts true, so a first SetSelected(true) returns early and keeps the image colour from
		/// the prefab; only a false call changes it first.
		/// </summary>
		private bool	m_isSelected	= true;
		private int		m_index			= 0;

		public void Setup(MSGID id, int index)
		{
			m_textLabel.Set(id);
			m_index = index;
		}

		public void SetSelected(bool selected)
		{
			if (m_isSelected == selected) return;

			if (selected)
			{
				m_isSelected = true;
				m_image.color = Color.black;
			}
			else
			{
				m_isSelected = false;
				m_image.color = Color.gray;
			}
		}

		public void SetCallBack(Action<int> onEnter, Action<int> onClick)
		{
			setOnEnterCallBack(onEnter);
			setOnClickCallBack(onClick);
		}

		private void setOnEnterCallBack(Action<int> action)
		{
			m_onEnterAction = action;
		}

		private void setOnClickCallBack(Action<int> action)
		{
			m_onClickAction = action;
		}

		protected override void OnEnter(PointerEventData eventData)
		{
			m_onEnterAction?.Invoke(m_index);
		}

		protected override void OnClick(PointerEventData eventData)
		{
			// Other mouse buttons are ignored.
			if (eventData.button != PointerEventData.InputButton.Left) return;

			m_onClickAction?.Invoke(m_index);
		}
	}
}
