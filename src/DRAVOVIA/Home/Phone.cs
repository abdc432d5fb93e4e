/*
 * Runs the home screen phone: it slides in and shows the game date using sprite digits. Show
 * tweens the phone to y=-60 over 0.2 s along the serialized curve, and the caller can await or
 * cancel it. SetDate places the month and day sprites, shifts the date block by digit count, and
 * sets the weekday label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System.Threading;
using System;

namespace DRAVOVIA.Home
{
	public class Phone : MonoBehaviour
	{
		[SerializeField] private Image m_month;
		[SerializeField] private Image m_day1;
		[SerializeField] private Image m_day2;
		[SerializeField] private GameObject m_dateRoot;
		[SerializeField] private List<Sprite> m_numbers;
		[SerializeField] private TextLabel m_dayOfWeek;
		[SerializeField] private AnimationCurve m_animationCurve;

		private const int PHONE_END_POS = -60;
		private const float DURATION = 0.2f;

		/// <summary>
		/// 画面に出す
		/// </summary>
		/// <returns></returns>
		public async UniTask Show( CancellationToken cts )
		{
			await this.gameObject.transform.DOLocalMoveY( PHONE_END_POS, DURATION, false ).SetEase( m_animationCurve ).SetAutoKill( true ).Play( ).ToUniTask( cancellationToken: cts );
		}

		public void SetDate( DateTime date )
		{
			// Sprites are indexed by value, so m_numbers needs entries 0 through 12 to cover month
			// 12.
			m_month.sprite = m_numbers[date.Month];

			var pos = m_dateRoot.transform.localPosition;
			// A two-digit day splits into tens and units (25 gives 2 and 5) and shifts the block
			// left to -140. A single digit uses only the first image, at -100.
			if ( date.Day >= 10 )
			{
				m_day1.sprite = m_numbers[date.Day / 10];
				m_day2.sprite = m_numbers[date.Day % 10];
				m_day2.gameObject.SetActive( true );
				pos.x = -140;
			}
			else
			{
				m_day1.sprite = m_numbers[date.Day];
				m_day2.gameObject.SetActive( false );
				pos.x = -100;
			}
			m_dateRoot.transform.localPosition = pos;

			// Only Saturday and Sunday get a label; every other day passes MSGID.NONE.
			MSGID tag = MSGID.NONE;
			switch ( date.DayOfWeek )
			{
				case System.DayOfWeek.Saturday:
					tag = MSGID.SATURDAY; 
					break;
				case System.DayOfWeek.Sunday:
					tag = MSGID.SUNDAY;
					break;
			}
			m_dayOfWeek.Set( tag );
		}
	}
}
