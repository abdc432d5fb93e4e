/*
 * Styles and places one day cell. Setup picks a panel sprite by comparing the date with the game
 * date, adds birthday and swimwear marks from the schedule params, then positions the cell by
 * weekday and row and draws the day number from digit sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;

namespace DRAVOVIA.Home
{
	public class CalendarDayPanel : GBBehaviour
	{
		protected override Cysharp.Threading.Tasks.UniTask GBUpdate() => Cysharp.Threading.Tasks.UniTask.CompletedTask;

		[SerializeField] private Image m_image;
		[SerializeField] private Image m_day1;
		[SerializeField] private Image m_day2;
		[SerializeField] private Image m_birthDay;
		[SerializeField] private Image m_swimWear;
		[SerializeField] private List<Sprite> m_panels;
		[SerializeField] private List<Color> m_dayColors;
		[SerializeField] private List<Sprite> m_birthdayOverlay;
		[SerializeField] private List<Sprite> m_dayNumbers;

		public void Setup( System.DateTime date, int weekNo)
		{
			var gameData = GBSystem.Instance.RefGameData();
			var now = gameData.GetGameDate();
			int panelType = 0;
			// Panel index is 0 for an earlier year or month, 1 for earlier this month, 2 for
			// today, 3 for later this month and 4 for a later month; m_panels therefore needs five
			// sprites.
			if( date.Year < now.Year) {
				panelType = 0;
			} else if( date.Year > now.Year) {
				panelType = 4;
			} else if( date.Month < now.Month) {
				panelType = 0;
			} else if( date.Month > now.Month) {
				panelType = 4;
			} else if( date.Day == now.Day) {
				panelType = 2;
			} else if( date.Day < now.Day) {
				panelType = 1;
			} else if( date.Day > now.Day) {
				panelType = 3;
			}

			var scheduleParam = GBSystem.Instance.RefScheduleParams().Get(date);
			int birthDay = -1;
			// Takes the first CharID, in enum order, whose birthday falls on this date and who is
			// invited; a hit also switches the number color to index 5, so m_dayColors needs six
			// entries.
			for(int i = 0; i < (int)CharID.NUM; i++) {
				if(scheduleParam != null && scheduleParam.IsBirthDay((CharID)i) && gameData.IsInvitedBirthday((CharID)i)) {
					birthDay = i;
					break;
				}
			}
			int colorType = panelType;
			if (birthDay == -1) {
				m_birthDay.gameObject.SetActive(false);
			}
			else {
				m_birthDay.gameObject.SetActive(true);
				m_birthDay.sprite = m_birthdayOverlay[birthDay];
				colorType = 5;
			}

			m_swimWear.gameObject.SetActive(scheduleParam != null && scheduleParam.IsSwimwearDay() && gameData.IsSwimWearDayNoticed());
			m_image.sprite = m_panels[panelType];
			m_day1.color = m_dayColors[colorType];
			m_day2.color = m_dayColors[colorType];
			m_image.SetNativeSize();
			// Monday is column 0 and Sunday is 6; a Wednesday gives 2, so x = -707 + 463.5 =
			// -243.5.
			int dayOfWeek = date.DayOfWeek == System.DayOfWeek.Sunday ? 6 :( int)date.DayOfWeek - 1;
			m_image.transform.localPosition = new Vector3(-707.00f + (231.75f * dayOfWeek), 263 - (weekNo * 132));



			// One-digit days show only m_day2; otherwise m_day1 gets the ones digit and m_day2 the
			// tens, so day 27 puts 7 in m_day1 and 2 in m_day2.
			if ( date.Day / 10 == 0 ) {
				m_day1.gameObject.SetActive(false);
				m_day2.sprite = m_dayNumbers[date.Day % 10];
			}
			else {
				m_day1.gameObject.SetActive(true);
				m_day1.sprite = m_dayNumbers[date.Day % 10];
				m_day2.sprite = m_dayNumbers[date.Day / 10];
			}
		}
	}
}
