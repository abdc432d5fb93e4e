/*
 * Money settings for the player: starting money for normal and rich mode, base salary, raise
 * amount, the number of send-offs needed for a raise, bonus and pay cut.
 */
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    [CreateAssetMenu(menuName = "GB/Create Salary Param")]
    public class SalaryParam : ScriptableObject
    {
        [Header("初期所持金額")]
        public int Money;
        [Header("初期所持金額（成金モード）")]
        public int MoneyRichMode;
        [Header("基本給")]
        public int Salary;
        [Header("昇給額")]
        public int SalaryRaiseValue;
        /// <summary>
        /// Counted in send-offs, with SalaryRaiseValue added at each raise.
        /// </summary>
        [Header("お見送り何回で昇給するか")]
        public int CountToRaise;
        [Header("ボーナス")]
        public int Bouns;
        [Header("減給")]
        public int SalaryCut;
    }
}
