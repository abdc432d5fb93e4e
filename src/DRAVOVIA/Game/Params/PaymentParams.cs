/*
 * Fees as integer inspector fields: three kinds of after, four mini-games, the cover charge and
 * the private room.
 */
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// 料金のパラメータ
    /// </summary>
    [CreateAssetMenu(menuName = "GB/Create Payment Params")]
    public class PaymentParams : ScriptableObject
    {
        [Header("通常アフター")]
        public int NormalAfter;
        [Header("高級アフター")]
        public int HighClassAfter;
        [Header("休日アフター")]
        public int HolidayAfter;
        /// <summary>
        /// These four mini-game fees are returned by MiniGameTypeExtensions.GetPayment.
        /// </summary>
        [Header("ツイスターゲーム")]
        public int Twister;
        [Header("手押し相撲")]
        public int HandSumo;
        [Header("チェキ")]
        public int Cheki;
        [Header("ASMR")]
        public int ASMR;
        /// <summary>
        /// Cover charge.
        /// </summary>
        [Header("チャージ料金")]
        public int Charge;
        [Header("個室利用料")]
        public int VipRoom;
    }
}
