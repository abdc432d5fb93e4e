/*
 * Shows the holiday-after popup, where the player picks one character card, confirms, and is taken
 * from HomeScene to HolidayAfterScene. Enter() resets the selection and sets up each
 * HolidayAfterChara with the price from the payment params. It then plays the zoom-and-fade intro
 * and starts in TUTORIAL or SELECT. GBUpdate runs a per-frame state machine over m_state. Key
 * input and the pointer handlers share m_select and m_lastSelect, and both are honoured only in
 * SELECT. Callers poll IsDone and IsCanceled; exit() plays the intro in reverse and deactivates
 * the object when that finishes.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DRAVOVIA.Scene;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;

namespace DRAVOVIA.Home
{
	public class HolidayAfter : GBBehaviour
	{
		private enum State
		{
			SELECT,
			CONFIRM,
			CONFIRM_SUNDAY,
			CANCELED,
			NOITEM,
			TUTORIAL,
			WAIT,
			DONE
		}

		[SerializeField] private List<HolidayAfterChara> m_charas;
		[SerializeField] private Image m_baloon;
		[SerializeField] private Image m_darken;
		[SerializeField] private Image m_base;
		[SerializeField] private CanvasGroup m_canvasGroup;

		private ConfirmDialog m_confirmDialog;
		private int m_select;
		private int m_lastSelect;
		private float m_timeLastJump;


		private TweenerCore<Vector3, Vector3, VectorOptions> m_baloonTween;

		private State m_state;
		/// <summary>
		/// Local position the base panel grows out of on Enter and shrinks back into on exit.
		/// </summary>
		private Vector3 ICON_POS = new Vector3( -500f, -90f, 0f );
		private const float FADE_IN_TIME = 0.2f;

		private PaymentParams paymentParams => GBSystem.Instance.RefPaymentParam( );

		private void Start( )
		{
			// Endless balloon bob: it rises to y=200 over 5 s and eases back. SetLink ties the
			// tween's lifetime to this GameObject, and Enter restarts it from the beginning.
			m_baloonTween = m_baloon.transform.DOLocalMoveY( 200.0f, 5.0f, false )
			   .SetLoops( -1, LoopType.Yoyo )
			   .SetEase( Ease.InOutSine )
			   .Play( )
			   .SetLink( this.gameObject );
		}
		public void Enter( )
		{
			m_select = 0;
			m_lastSelect = 0;
			// Iterates up to CharID.NUM, so m_charas must hold at least that many cards, ordered
			// by CharID.
			for ( int i = 0; i < (int)CharID.NUM; i++ )
			{
				m_charas[i].Setup( (CharID)i, paymentParams.HolidayAfter );
				m_charas[i].SetSelected( i == m_select );
			}
			m_baloonTween.Restart( );

			this.gameObject.SetActive( true );
			// Start values are set here so each tween runs from ICON_POS and scale 0.1 up to the
			// resting pose.
			m_base.transform.localPosition = ICON_POS;
			m_base.transform.DOLocalMove( Vector3.zero, FADE_IN_TIME, false ).Play( );
			m_base.transform.localScale = new Vector3( 0.1f, 0.1f, 0.1f );
			m_base.transform.DOScale( Vector3.one, FADE_IN_TIME ).Play( );

			m_canvasGroup.alpha = 0.1f;
			m_canvasGroup.DOFade( 1.0f, FADE_IN_TIME ).Play( );

			m_darken.color = new Color( 0, 0, 0, 0 );
			m_darken.DOFade( 0.9f, FADE_IN_TIME ).Play( );

			m_timeLastJump = Time.realtimeSinceStartup;
			// Blocks input for the 0.2 s intro, so a press during the animation does nothing.
			GBSystem.Instance.SetDisableInputTime( FADE_IN_TIME );


			// Until the tutorial is completed, selection waits in TUTORIAL, and GBUpdate moves to
			// SELECT once GBSystem reports it done.
			if ( !GBSystem.Instance.RefSaveData().IsCompleteTutorial( TutorialType.HOLIDAY_AFTER ) )
			{
				GBSystem.Instance.ShowTutorial( TutorialType.HOLIDAY_AFTER );
				m_state = State.TUTORIAL;
				return;
			}

			m_state = State.SELECT;
		}

		protected override async UniTask GBUpdate( )
		{
			var cts = this.GetCancellationTokenOnDestroy( );
			switch ( m_state )
			{
				case State.SELECT:
					// Snapshot taken before input so updateCharaButton can tell whether the
					// selection changed this frame.
					m_lastSelect = m_select;
					if ( GBInput.LeftTriggeredR )
					{
						GBSystem.Instance.PlaySelectSE( );
						--m_select;
						// Wraps around; with three cards, moving left from 0 gives 2.
						if ( m_select < 0 ) m_select = m_charas.Count - 1;
					}
					if ( GBInput.RightTriggeredR )
					{
						GBSystem.Instance.PlaySelectSE( );
						++m_select;
						if ( m_select >= m_charas.Count ) m_select = 0;
					}
					// Cancel is checked before A, so if both fire in the same frame the popup
					// closes.
					if ( GBInput.BTriggered || GBInput.RightClick )
					{
						m_state = State.CANCELED;
						exit( );
					}
					else if ( GBInput.ATriggered )
					{
						if ( GBSystem.Instance.RefGameData( ).IsHolidayAfterAvailable( (CharID)m_select ) )
						{
							gotoConfirm( );
						}
						else
						{
							GBSystem.Instance.PlayBeepSE( );
						}
					}
					updateCharaButton( );
					// After 2 s without a selection change, the selected card hops if it is
					// available. The timer resets either way, so hops repeat every 2 s.
					if ( Time.realtimeSinceStartup > m_timeLastJump + 2.0f )
					{
						if ( GBSystem.Instance.RefGameData( ).IsHolidayAfterAvailable( (CharID)m_select ) )
						{
							m_charas[m_select].Jump( );
						}
						m_timeLastJump = Time.realtimeSinceStartup;
					}
					break;

				case State.CONFIRM:
					if ( m_confirmDialog == null ) break;
					if ( m_confirmDialog.IsYesSelected( ) )
					{
						// Enters the holiday, preloads the chosen character into its target scene,
						// pays, and sets the cast before closing everything. DONE is set before
						// the awaited scene change, so IsDone is already true while the scene
						// loads.
						GBSystem.Instance.RefGameData( ).EnterHolidayAfter( );
						var charID = (CharID)m_select;
						GBSystem.Instance.GetEnvScene( HolidayAfterScene.SceneType( charID ) )
							.PreloadCharacter( 0, charID, ClothType.Auto, false, false );
						GBSystem.Instance.RefGameData().SpendMoney( paymentParams.HolidayAfter, false );
						GBSystem.Instance.RefGameData().SetCastCharacter((CharID)m_select);
						exit( false );
						m_confirmDialog.Exit( );
						m_confirmDialog = null;
						m_state = State.DONE;
						await GBSystem.Instance.ChangeSceneAsyncFromTo( "HomeScene", "HolidayAfterScene" );
					}
					else if ( m_confirmDialog.IsNoSelected( ) )
					{
						await cancelDialog( );
					}
					break;

				case State.CONFIRM_SUNDAY:
					// This dialog is yes-only, so Yes simply closes it and returns to SELECT.
					if ( m_confirmDialog.IsYesSelected( ) )
					{
						await cancelDialog( );
					}
					break;

				case State.NOITEM:
					if ( GBInput.BTriggered )
					{
						m_state = State.CANCELED;
						exit( );
					}
					break;

				case State.TUTORIAL:
					if ( GBSystem.Instance.IsTutorialDone( ) )
					{
						m_state = State.SELECT;
					}
					break;

				// Idle while cancelDialog waits for the dialog to close, so the dialog is not
				// polled twice.
				case State.WAIT:
					break;
			}
		}

		/// <summary>
		/// ボタンの状態を更新する
		/// </summary>
		private void updateCharaButton( )
		{
			// Refreshes the cards only on a change, and restarts the jump timer so a newly
			// selected card waits the full 2 s before hopping.
			if ( m_select != m_lastSelect )
			{
				for ( int i = 0; i < m_charas.Count; ++i )
				{
					m_charas[i].SetSelected( i == m_select );
				}
				m_timeLastJump = Time.realtimeSinceStartup;
			}
		}

		/// <summary>
		/// 確認ダイアログを表示
		/// </summary>
		private void gotoConfirm( )
		{
			GBSystem.Instance.PlayDecideSE( );
			m_confirmDialog = GBSystem.Instance.GetConfirmDialog( );
			// Only a Saturday game date offers the paid yes/no confirmation. Every other day
			// routes to CONFIRM_SUNDAY with a yes-only refusal.
			if ( GBSystem.Instance.RefGameData().GetGameDate().DayOfWeek == DayOfWeek.Saturday )
			{
				// SATURDAY
				m_state = State.CONFIRM;
				m_confirmDialog.SetText( MSGID.HOLIDAY_AFTER_CONFIRM );
				m_confirmDialog.Enter( );
			}
			else
			{
				m_state = State.CONFIRM_SUNDAY;
				m_confirmDialog.SetYesOnly( );
				m_confirmDialog.SetText( MSGID.HOLIDAY_AFTER_CANNOT );
				m_confirmDialog.Enter( );
			}
		}

		/// <summary>
		/// 宿泊したかどうか
		/// </summary>
		/// <returns></returns>
		public bool IsDone( )
		{
			return m_state == State.DONE;
		}

		/// <summary>
		/// キャンセルしたかどうか
		/// </summary>
		/// <returns></returns>
		public bool IsCanceled( )
		{
			return m_state == State.CANCELED;
		}

		/// <summary>
		/// ダイアログのキャンセル
		/// </summary>
		/// <returns></returns>
		private async UniTask cancelDialog( )
		{
			// WAIT keeps GBUpdate from acting on the closing dialog. SELECT is restored only after
			// the dialog reports inactive.
			m_state = State.WAIT;
			m_confirmDialog.Exit( );
			await UniTask.WaitUntil( ( ) => !m_confirmDialog.IsActive( ) );
			m_confirmDialog = null;
			m_state = State.SELECT;
		}

		/// <summary>
		/// 終了
		/// </summary>
		private void exit( bool withSE = true )
		{
			// The caller sets m_state first; this only animates out, blocks input for the fade,
			// and deselects every card.
			if ( withSE ) GBSystem.Instance.PlayCancelSE( );
			m_base.transform.DOLocalMove( this.ICON_POS, FADE_IN_TIME, false ).Play( );
			m_base.transform.DOScale( new Vector3( 0.1f, 0.1f, 0.1f ), FADE_IN_TIME ).Play( )
				.OnComplete( ( ) =>
				{
					this.gameObject.SetActive( false );
				} );

			m_canvasGroup.DOFade( 0.0f, FADE_IN_TIME ).Play( );
			m_darken.DOFade( 0.0f, FADE_IN_TIME ).Play( );

			GBSystem.Instance.SetDisableInputTime( FADE_IN_TIME );

			m_charas.ForEach( x => x.SetSelected( false ) );
		}


		#region Event
		/// <summary>
		/// ボタンにカーソル
		/// </summary>
		/// <param name="index"></param>
		public void OnEnterButton( int index )
		{
			// Hover is ignored outside SELECT. It records the previous selection so
			// updateCharaButton sees the change.
			if ( m_state != State.SELECT ) return;
			GBSystem.Instance.PlaySelectSE( );
			m_lastSelect = m_select;
			m_select = index;
			updateCharaButton( );
		}

		/// <summary>
		/// ボタンのクリック
		/// </summary>
		public void OnClickButton( )
		{
			if ( m_state != State.SELECT ) return;
			// Same availability gate as the A button: unavailable cards only beep.
			if ( GBSystem.Instance.RefGameData( ).IsHolidayAfterAvailable( (CharID)m_select ) )
			{
				gotoConfirm( );
			}
			else
			{
				GBSystem.Instance.PlayBeepSE( );
			}
		}
		#endregion
	}
}
