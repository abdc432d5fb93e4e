/*
 * Shows the home-screen month calendar. Enter builds the grid for the current game date through
 * setup and animates it in; GBUpdate calls Exit on B or right click; Exit animates it back out.
 * setup creates one day panel per day, starting at the Monday on or before the 1st and running
 * through six Sundays, which makes 42 panels, and adds bonus badges along the way. Panels stay in
 * two lists until Exit's fade finishes, when purge destroys them and the object is deactivated,
 * which IsDone reports.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using Cysharp.Threading.Tasks;
using DRAVOVIA.Game;

namespace DRAVOVIA.Home
{
    // ホーム画面のカレンダー (Enterで開き、B/右クリックで閉じる)
    public class Calendar : GBBehaviour
    {
        protected override Cysharp.Threading.Tasks.UniTask GBUpdate()
        {
            // Exit clears m_isOpen at once, so this check keeps a second Exit from starting while
            // the close tween is still running.
            if (m_isOpen && (GBInput.BTriggered || GBInput.RightClick))
            {
                Exit();
            }
            return Cysharp.Threading.Tasks.UniTask.CompletedTask;
        }

		[SerializeField] private GameObject m_dayPanelPrefab;
		[SerializeField] private GameObject m_bonusPlusPrefab;

		[SerializeField] private Image m_base;
		[SerializeField] private Image m_darken;
		[SerializeField] private Image m_monthNumber;
		[SerializeField] private Image m_monthWord;
		[SerializeField] private List<Sprite> m_monthNumbers;
		[SerializeField] private List<Sprite> m_monthWords;

		private CanvasGroup m_canvasGroup = null;

		List<GameObject> m_dayPanels = new List<GameObject>();
		List<GameObject> m_bonusPanels = new List< GameObject >();


		const int WEEK_COUNT = 6;

		private System.DateTime m_showDate;
		private bool m_isOpen = false;		// Enterしてから閉じ始めるまで
		const float FADE_DURATION = 0.2f;

		public void Enter()
		{
			m_isOpen = true;
			setup(GBSystem.Instance.RefGameData().GetGameDate());
			gameObject.SetActive(true);
			m_canvasGroup = m_base.GetComponent<CanvasGroup>();

			m_base.transform.localPosition = new Vector3(-280.0f, 175.0f, 0.0f);
			m_base.transform.DOLocalMove(Vector3.zero, FADE_DURATION).Play();
			m_base.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			m_base.transform.DOScale(Vector3.one, FADE_DURATION).Play();

			m_canvasGroup.alpha = 0.1f;
			m_canvasGroup.DOFade(1.0f,FADE_DURATION).Play();

			m_darken.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			m_darken.DOFade(0.9f, FADE_DURATION).Play();

			GBSystem.Instance.SetDisableInputTime(FADE_DURATION);
		}

		public void setup(System.DateTime date) {
            var now = GBSystem.Instance.RefGameData().GetGameDate();

			var start = new System.DateTime(date.Year, date.Month, 1);
			// Backs up to the Monday on or before the 1st; if the 1st is a Wednesday, start moves
			// back two days.
			while (start.DayOfWeek != System.DayOfWeek.Monday) {
				start = start.AddDays(-1);
			}

			int weekCount = 0;

			var day = start;
			while( weekCount < WEEK_COUNT) {
				GameObject obj = UnityEngine.Object.Instantiate(m_dayPanelPrefab, m_base.transform);
				obj.GetComponent<CalendarDayPanel>().Setup(day, weekCount);
				m_dayPanels.Add(obj);

                // Sunday ends a row, so the badge check and weekCount++ happen here; with a Monday
                // start, six Sundays give exactly 42 panels.
                if (day.DayOfWeek == System.DayOfWeek.Sunday) {
                    // The badge is for the Saturday before this Sunday; it appears only when that
                    // bonus is nonzero and not after the game date.
                    var date_sunday = day.AddDays(-1);
                    var bonus_money = GBSystem.Instance.RefGameData().GetPayDayBonus(date_sunday);
                    if (bonus_money != 0 && date_sunday <= now) {

                        GameObject bonus_obj = UnityEngine.Object.Instantiate(m_bonusPlusPrefab, m_base.transform);
                        bonus_obj.GetComponent<CalendarBonus>().Setup(bonus_money);
                        // The badge y uses the row before weekCount is incremented, so in row 2 it
                        // sits at 222 - 268 = -46.
                        bonus_obj.transform.localPosition = new Vector3(-240, 222 - weekCount * 134, 0);

                        m_bonusPanels.Add(bonus_obj);
                    }

                    weekCount++;
                }

				day = day.AddDays(1.0);
			}
			// Months 1 to 12 index entries 0 to 11, so both sprite lists need twelve entries.
			m_monthNumber.sprite = m_monthNumbers[date.Month - 1];
			m_monthWord.sprite = m_monthWords[date.Month - 1];
			m_showDate = date;

        }

		public void Exit()
		{
			m_isOpen = false;
			m_base.transform.DOLocalMove( new Vector3(-280.0f, 175.0f, 0.0f), FADE_DURATION).Play();
			m_base.transform.DOScale(new Vector3(0.1f, 0.1f, 0.1f), FADE_DURATION).Play();
			// Panels are destroyed and the object hidden only after the fade finishes, so IsDone
			// stays false during the close animation, and the lists are empty before the next
			// Enter.
			m_canvasGroup.DOFade(0.0f, FADE_DURATION).OnComplete(() => { purge();  gameObject.SetActive(false); } ).Play();
			m_darken.DOFade(0.0f, FADE_DURATION).Play();
			GBSystem.Instance.SetDisableInputTime(FADE_DURATION);
			GBSystem.Instance.PlayCancelSE();
		}

		// 閉じ終わったら true
		public bool IsDone()
		{
			return !gameObject.activeSelf;
		}

		void purge()
		{
			m_dayPanels.ForEach(x => GameObject.Destroy(x));
			m_dayPanels.Clear();
			m_bonusPanels.ForEach(x=>GameObject.Destroy(x));
			m_bonusPanels.Clear();
		}
    }
}
