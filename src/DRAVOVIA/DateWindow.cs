/*
 * Plays a calendar animation that advances day by day from the previous game date to the current
 * one. DateScale draws one tick of a scrolling strip, showing the weekday or weekend icon, the day
 * digits tinted for Saturday or Sunday, and a month icon on the first of a month. DateWindow
 * builds ticks around the previous date, shows that date in large digits and slides the strip left
 * one step per day. Each step updates the large date and plays a sound, and after the last step
 * the window fades out and IsDone turns true. Call Enter, then Play; Update reads buttons to
 * shorten later steps.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    internal class DateScale : MonoBehaviour
    {
        [SerializeField] private GameObject m_weekdayIcon;
        [SerializeField] private GameObject m_weekendIcon;

        [SerializeField] private Image m_day1;
        [SerializeField] private Image m_day2;

        [SerializeField] private GameObject m_monthIcon;
        [SerializeField] private Image m_monthImg;


        [SerializeField] private List<Sprite> m_daySprite;
        [SerializeField] private List<Sprite> m_monthSprite;

        const int FIRST_DAY = 1;


        /// <summary>
        /// m_daySprite is indexed by digit, so it needs ten entries, and m_monthSprite by Month -
        /// 1, so it needs twelve.
        /// </summary>
        public void Setup(DateTime dateTime)
        {
            m_weekendIcon.SetActive(dateTime.DayOfWeek == DayOfWeek.Saturday || dateTime.DayOfWeek == DayOfWeek.Sunday);
            m_weekdayIcon.SetActive(dateTime.DayOfWeek != DayOfWeek.Saturday && dateTime.DayOfWeek != DayOfWeek.Sunday);

            var color = dateTime.DayOfWeek == DayOfWeek.Saturday ? GBSystem.SATURDAY_COLOR : dateTime.DayOfWeek == DayOfWeek.Sunday ? GBSystem.SUNDAY_COLOR : Color.black;

            m_day1.color = color;
            m_day2.color = color;




            // The month icon is only ever switched on here, never off.
            if (dateTime.Day == FIRST_DAY)
            {
                m_monthImg.sprite = m_monthSprite[dateTime.Month - 1];
                m_monthIcon.SetActive(true);
            }

            // For a single-digit day only m_day1 shows. For example, day 7 gives 7 / 10 = 0, so
            // m_day2 is hidden and m_day1 shows 7, while day 23 shows 2 then 3.
            if (dateTime.Day / 10 == 0)
            {
                m_day2.gameObject.SetActive(false);
                m_day1.sprite = m_daySprite[dateTime.Day % 10];
            }
            else
            {
                m_day2.gameObject.SetActive(true);
                m_day1.sprite = m_daySprite[dateTime.Day / 10];
                m_day2.sprite = m_daySprite[dateTime.Day % 10];
            }
        }
    }

    public class DateWindow : MonoBehaviour
    {
        [SerializeField] private CanvasGroup m_canvasGroup;

        [SerializeField] private GameObject m_dateContainer;

        [SerializeField] private Image m_dayOfWeek;
        [SerializeField] private Image m_month;
        [SerializeField] private Image m_slash;
        [SerializeField] private Image m_day1;
        [SerializeField] private Image m_day2;

        [SerializeField] private DateScale m_dateScale;

        [SerializeField] private HorizontalLayoutGroup m_dateScaleContainer;

        [SerializeField] private List<Sprite> m_dayOfWeekSprites;
        [SerializeField] private List<Sprite> m_numberSprites;

        /// <summary>
        /// Ticks instantiated by setup and destroyed in exit.
        /// </summary>
        private List<DateScale> m_dateScales;

        /// <summary>
        /// Start date of the run; after n steps the large date shows this date plus n days.
        /// </summary>
        private DateTime m_preDateParam;

        private Tweener m_tweenerCore;

        private bool m_isSkip;
        private bool m_isDone;

        public bool IsDone
        {
            get { return m_isDone; }
        }

        /// <summary>
        /// setup creates one tick for each offset from -20 through 19 days, giving 40 ticks.
        /// </summary>
        const int DATE_COUNT = 20;
        const int MOVE_DISTANCE = 100;
        const float FADE_DURATION = 0.2f;
        const float BASE_DURATION = 0.5f;
        const float SKIP_DURATION = 0.1f;
        const int FADE_END_DELAY = 1;
        const float PUNCH_SCALE = 0.2f;
        const float PUNCH_SCALE_DURATION = 0.2f;

        /// <summary>
        /// Count of completed one-day steps, which also equals the number of MOVE_DISTANCE shifts
        /// left applied to the strip.
        /// </summary>
        int m_addValue;
        /// <summary>
        /// Whole days between the previous and current game date. The animation ends when
        /// m_addValue reaches this value.
        /// </summary>
        int m_moveCount;

        /// <summary>
        /// Must run before Play, because setup resets the strip and computes the step count that
        /// Play and the callback depend on.
        /// </summary>
        public void Enter()
        {
            m_isDone = false;


            setup();

            gameObject.SetActive(true);

        }

        public void Play()
        {
            // The first slide waits BASE_DURATION and is started only when the fade-in completes.
            // Its duration is fixed from m_isSkip at the moment the tween is built.
            m_tweenerCore = m_dateScaleContainer.transform.DOLocalMoveX(m_dateScaleContainer.transform.localPosition.x - MOVE_DISTANCE, m_isSkip ? SKIP_DURATION : BASE_DURATION).SetEase(Ease.Linear).SetDelay(BASE_DURATION).OnComplete(() =>
            {
                animationEndCallBack();
            });

            m_canvasGroup.DOFade(1, FADE_DURATION).OnComplete(() =>
            {
                m_tweenerCore.Play();
            }).Play();
        }

        private void setup()
        {
            // 前回の演出で動かした分を戻す
            m_dateScaleContainer.transform.localPosition += new Vector3(m_addValue * MOVE_DISTANCE, 0, 0);
            m_addValue = 0;

            m_preDateParam = GBSystem.Instance.RefGameData().GetGamePreDate();

            setMainDate(m_preDateParam);

            var dateParam = GBSystem.Instance.RefGameData().GetGameDate();

            // For example, going from the 5th to the 8th gives 3 steps.
            m_moveCount = (dateParam - m_preDateParam).Days;

            m_dateScales = new List<DateScale>();

            for (int i = -DATE_COUNT; i < DATE_COUNT; ++i)
            {
                var add = Instantiate(m_dateScale, m_dateScaleContainer.transform);
                add.Setup(m_preDateParam.AddDays(i));

                m_dateScales.Add(add);
            }


        }

        void Update()
        {
            if (!gameObject.activeSelf && m_isDone)
            {
                return;
            }

            // Holding A or Y sets m_isSkip. This shortens only tweens created afterwards, because
            // each duration is read when its tween is built.
            if (GBInput.APressing || GBInput.YPressing)
            {
                m_isSkip = true;
            }
            else
            {
                m_isSkip = false;
            }
        }

        private void animationEndCallBack()
        {
            // The counter is incremented first, so after the first slide the large date shows
            // m_preDateParam plus one day.
            ++m_addValue;

            var date = m_preDateParam.AddDays(m_addValue);

            setMainDate(date);

            m_dateContainer.transform.DOPunchScale(new Vector3(PUNCH_SCALE, PUNCH_SCALE, 0), m_isSkip ? SKIP_DURATION : PUNCH_SCALE_DURATION, 10, 1).Play().SetAutoKill(true);

            // On the last step the calendar sound plays, the window waits a one-second delay,
            // fades out and exits. Otherwise the weekday sound plays and another slide is chained
            // with no delay, so this callback repeats until m_moveCount steps are done. With
            // m_moveCount 0 or less, the first step already ends the animation.
            if (m_addValue >= m_moveCount)
            {
                GBSystem.Instance.PlaySE(SoundManager.SE.Calendar);

                m_canvasGroup.DOFade(0, FADE_DURATION).OnComplete(() =>
                {
                    exit();
                }).Play().SetDelay(FADE_END_DELAY);
            }
            else
            {
                GBSystem.Instance.PlaySE(SoundManager.SE.CalendarWeekday);
                m_tweenerCore = m_dateScaleContainer.transform.DOLocalMoveX(m_dateScaleContainer.transform.localPosition.x - MOVE_DISTANCE, m_isSkip ? SKIP_DURATION : BASE_DURATION).SetEase(Ease.Linear).OnComplete(() =>
                {
                    animationEndCallBack();
                });
                m_tweenerCore.Play();
            }
        }

        private void setMainDate(DateTime dateTime)
        {
            var color = dateTime.DayOfWeek == DayOfWeek.Saturday ? GBSystem.SATURDAY_COLOR : dateTime.DayOfWeek == DayOfWeek.Sunday ? GBSystem.SUNDAY_COLOR : Color.black;

            // m_dayOfWeekSprites is indexed by DayOfWeek, with Sunday as 0. m_numberSprites is
            // indexed by month 1–12 directly and by digits 0–9 for days, so it needs at least 13
            // entries.
            m_dayOfWeek.sprite = m_dayOfWeekSprites[(int)dateTime.DayOfWeek];
            m_dayOfWeek.color = color;

            m_month.sprite = m_numberSprites[dateTime.Month];
            m_month.color = color;

            m_slash.color = color;

            m_day1.color = color;
            m_day2.color = color;

            if (dateTime.Day / 10 == 0)
            {
                m_day2.gameObject.SetActive(false);
                m_day1.sprite = m_numberSprites[dateTime.Day % 10];
            }
            else
            {
                m_day2.gameObject.SetActive(true);
                m_day1.sprite = m_numberSprites[dateTime.Day / 10];
                m_day2.sprite = m_numberSprites[dateTime.Day % 10];
            }
        }

        /// <summary>
        /// Only the ticks are destroyed here; the strip offset stays in place and is undone by the
        /// next setup.
        /// </summary>
        private void exit()
        {
            m_dateScales.ForEach(x => Destroy(x.gameObject));
            m_dateScales.Clear();

            gameObject.SetActive(false);
            m_isDone = true;
        }
    }
}
