/*
 * Schedule entries for each date. They hold per-character flags for absence, after invitations,
 * high-class after and birthdays, plus day-wide flags and a salary amount. The asset is searched
 * by month and day only, so the year is ignored and an entry applies every year. Both
 * serialization callbacks refresh the inspector name from the date, formatted against one fixed
 * year.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// 店の営業でも無かったり、お誘いを受けたりするスケジュール定義
    /// </summary>
    [System.Serializable]
    public class ScheduleParam : ISerializationCallbackReceiver
    {
        [SerializeField] string m_itemName;
        [SerializeField] int    m_month;
        [SerializeField] int    m_day;
        /// <summary>
        /// Per-character flag arrays, three long by default, indexed by casting CharID to int.
        /// </summary>
        [SerializeField] bool[] m_absence   = new bool[3];
        [SerializeField] bool[] m_after     = new bool[3];
        [SerializeField] bool[] m_highAfter = new bool[3];
        [SerializeField] bool[] m_isBirthDay = new bool[3];
        [SerializeField] bool m_nightPoolAfter;
        [SerializeField] bool m_proposeAfter;
        [SerializeField] bool m_swimwearDay;
        /// <summary>
        /// Paid on this date; entries that are not paydays keep the default of 0.
        /// </summary>
        [SerializeField] int m_salary;

        public int Month => m_month;
        public int Day => m_day;
        public bool IsAbsent(CharID chara) => m_absence[(int)chara];
        public bool IsAfterEnabled(CharID chara) => m_after[(int)chara];
        public bool IsHighClassAfterEnabled(CharID chara) => m_highAfter[(int)chara];
        public bool IsBirthDay(CharID chara) => m_isBirthDay[(int)chara];
        public bool IsNightPoolAfter() => m_nightPoolAfter;
        public bool IsProposeAfter() => m_proposeAfter;
        public bool IsSwimwearDay() => m_swimwearDay;
        //Inspector表示の日付をよしなに
        private void updateItemName()
        {
            // 追加したばかりの要素 (0月0日) や2023年に無い日付は名前を付けない
            if (m_month < 1 || m_month > 12 || m_day < 1 || m_day > DateTime.DaysInMonth(2023, m_month))
            {
                // A new entry (month 0, day 0) or a date the fixed year lacks keeps its old name;
                // February 29 falls here because that year's February has 28 days.
                return;
            }
            DateTime date = new DateTime(2023, m_month, m_day);
            // For example, month 3 day 5 gives "03/05 (" plus the weekday that date falls on in
            // the fixed year, abbreviated in the current culture, then ")".
            m_itemName = date.ToString("MM/dd (ddd)");
        }
        public void OnBeforeSerialize()
        {
            updateItemName();
        }

        /// <summary>
        /// unity serialize 開始後
        /// </summary>
        public void OnAfterDeserialize()
        {
            updateItemName();
        }

        /// <summary>
        /// 給料日は給料
        /// </summary>
        public int GetSalary()
        {
            return m_salary;
        }
    }
    
    /// <summary>
    /// ScheduleParamのScriptable Object
    /// </summary>
    [CreateAssetMenu(menuName = "GB/Create Schedule Params")]
    public class ScheduleParams : ScriptableObject
    {
        [SerializeField] List<ScheduleParam> m_scheduleParams;
        
        /// <summary>
        /// 日付に対応する店の営業でも無かったり、お誘いを受けたりするスケジュールを返す
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public ScheduleParam Get(DateTime date)
        {
            // Returns the first entry matching month and day, or null when none exists; the year
            // of date plays no part.
            return m_scheduleParams.Find(x => x.Month == date.Month && x.Day == date.Day);
        }
    }
}
