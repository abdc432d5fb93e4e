/*
 * Draws one character card in the holiday-after popup. Setup picks the tint, the message and a
 * price or locked panel from game data, and starts an endless effect pulse. SetSelected raises or
 * lowers the card, toggles its effect, and clears the card's new flag on deselect. Jump stores its
 * tween so SetSelected can cancel it. Pointer enter and left click are forwarded to serialized
 * UnityEvents.
 */
using System.Runtime.CompilerServices;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DRAVOVIA.Scene;
using DRAVOVIA.Game;

namespace DRAVOVIA.Home
{
	public class HolidayAfterChara : PointerEvent
	{
		[SerializeField] private Image m_chara;
		[SerializeField] private GameObject m_effRoot;
		[SerializeField] private Image m_eff;
		[SerializeField] private GameObject m_root;
		[SerializeField] private TextPanel m_panel;
		[SerializeField] private TextLabel m_text;
		[SerializeField] private UnityEvent m_onEnterEvent;
		[SerializeField] private UnityEvent m_onClickEvent;

		private Tweener m_jumpTween;
		private CharID m_charID;
		/// <summary>
		/// セットアップ
		/// </summary>
		/// <param name="chara"></param>
		/// <param name="price"></param>
		public void Setup( CharID chara, int price )
		{
			m_charID = chara;

			// Indexed by (int)chara, so only the first three CharID values have a message here.
			MSGID[] messageList = { MSGID.HOLIDAY_AFTER_KANA, MSGID.HOLIDAY_AFTER_RIN, MSGID.HOLIDAY_AFTER_MIUKA };
			bool isAvailable = GBSystem.Instance.RefGameData( ).IsHolidayAfterAvailable( chara );
			if ( isAvailable )
			{
				m_chara.color = Color.white;
				m_text.Set( messageList[(int)chara] );
				m_panel.SetupPrice( price );
			}
			else
			{
				// Unavailable cards are dimmed to 30% grey and show either the gone or the locked
				// text.
				m_chara.color = new Color( 0.3f, 0.3f, 0.3f );
				
				m_text.Set( GBSystem.Instance.RefGameData().IsHolidayAfterGone( chara ) ? MSGID.HOLIDAY_AFTER_GONE : MSGID.HOLIDAY_AFTER_LOCKED );
				m_panel.SetupLocked( );
			}

			// Pulses the effect alpha to 0.2 and back every 0.5 s, forever, for as long as the
			// GameObject lives.
			m_eff.DOFade( 0.2f, 0.5f ).SetLoops( -1, LoopType.Yoyo ).Play( ).SetLink( this.gameObject );

			m_jumpTween = null;
		}

		/// <summary>
		/// 選択
		/// </summary>
		/// <param name="selected"></param>
		public void SetSelected( bool selected )
		{
			// Whether the effect root is active doubles as the selected flag, so repeating the
			// same state does nothing.
			if ( m_effRoot.activeSelf == selected )
			{
				return;
			}

			// Kills any hop without completing it, so the y reset below is not overwritten by the
			// tween.
			if ( m_jumpTween != null )
			{
				m_jumpTween.Kill( false );
				m_jumpTween = null;
			}

			var pos = m_root.transform.localPosition;
			bool activeEffect = false;
			if ( selected )
			{
				// Selected cards rest at y=-50 and unselected ones at y=-150.
				pos.y = -50.0f;
				activeEffect = true;
			}
			else
			{
				pos.y = -150.0f;
			}
			m_root.transform.localPosition = pos;
			m_effRoot.SetActive( activeEffect );
			m_panel.SetSelected(selected);

			// Leaving an available card that is still flagged new clears that flag, so the mark
			// lasts until the first deselect.
			if(!selected && GBSystem.Instance.RefGameData().GetHolidayAfterNewState(m_charID)	&& GBSystem.Instance.RefGameData().IsHolidayAfterAvailable(m_charID))
			{
				GBSystem.Instance.RefGameData().SetHolidayAfterNewState(m_charID);
			}
		}

		/// <summary>
		/// ジャンプ
		/// </summary>
		public void Jump( )
		{
			// Two yoyo loops give one up-and-down hop; from the selected y=-50 the card rises to 0
			// and returns, 0.2 s each way.
			m_jumpTween = m_root.transform.DOLocalMoveY( 0.0f, 0.2f, false ).SetLoops( 2, LoopType.Yoyo ).SetEase( Ease.InOutQuint ).Play( );
		}

		#region Event
		/// <summary>
		/// ポインターが乗った
		/// </summary>
		/// <param name="eventData"></param>
		protected override void OnEnter( UnityEngine.EventSystems.PointerEventData eventData )
		{
			m_onEnterEvent?.Invoke( );
		}

		/// <summary>
		/// ポインターをクリック
		/// </summary>
		/// <param name="eventData"></param>
		protected override void OnClick( UnityEngine.EventSystems.PointerEventData eventData )
		{
			// Only the left button triggers the click event.
			if ( eventData.button == PointerEventData.InputButton.Left )
			{
				m_onClickEvent?.Invoke( );
			}
		}
		#endregion
	}
}
