/*
 * Tuning values for likability and the day's mood (the DayLikability fields), kept as public
 * floats edited in the inspector under Japanese headers. Thresholds come first, then amounts added
 * on events, then decreases. Most event amounts come in pairs, one for likability and one for
 * mood.
 */
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// 好感度とそれに関わる処理に関するパラメータ
    /// </summary>
    [CreateAssetMenu(menuName = "GB/Create Likability Params")]
    public class LikabilityParams : ScriptableObject
    {
        /// <summary>
        /// Upper limit of likability.
        /// </summary>
        [Header("好感度最大値")]
        public float MaxLikability;
        /// <summary>
        /// Likability thresholds at which she comes close when the player enters the bar; the array
        /// length is set in the asset.
        /// </summary>
        [Header("入店時に近寄ってくる好感度")]
        public float[] BarComeClose;
        /// <summary>
        /// Threshold for a confession.
        /// </summary>
        [Header("告白好感度")]
        public float Propose;
        [Header("個室のお誘いをする好感度")]
        public float VipRoom;
        [Header("通常アフターのお誘いをする好感度")]
        public float NormalAfter;
        [Header("高級アフターのお誘いをする好感度")]
        public float HighClassAfter;
        /// <summary>
        /// Threshold above which conversations use the high-likability set.
        /// </summary>
        [Header("高好感度会話になる好感度")]
        public float ConversationHigh;
        
        /// <summary>
        /// These thresholds, per their headers, test mood instead of likability; mini-game invites
        /// check both a likability and a mood value.
        /// </summary>
        [Header("退店時にお見送りに来るご機嫌")]
        public float SendOff;
        [Header("アフターのお誘いをするご機嫌")]
        public float GoAfter;
        [Header("ミニゲームのお誘いをする好感度")]
        public float InviteMinigame;
        [Header("ミニゲームのお誘いをするご機嫌")]
        public float InviteMinigameDayLikability;
        /// <summary>
        /// Likability at which all cheki poses are available.
        /// </summary>
        [Header("チェキの全ポーズが解放される好感度")]
        public float ChekiPoseAvailable;
        
        /// <summary>
        /// Amounts added when events happen, each with a DayLikability pair for mood.
        /// </summary>
        [Header("ミニゲームプレイ時の好感度上昇値")]
        public float AddMinigame;
        [Header("ミニゲームプレイ時のご機嫌上昇値")]
        public float AddMinigameDayLikability;
        [Header("個室利用承諾時の好感度上昇値")]
        public float AddVipRoom;
        [Header("個室利用承諾時のご機嫌上昇値")]
        public float AddVipRoomDayLikability;
        /// <summary>
        /// A multiplier while the private room is in use, not an added amount.
        /// </summary>
        [Header("個室利用中の好感度上昇倍率")]
        public float AddRatioInVipRoom;
        /// <summary>
        /// Per the header, a coefficient applied to the drink bought for her when the player orders
        /// a drink.
        /// </summary>
        [Header("主人公のドリンク注文での好感度上昇値（女の子に購入したドリンクへの係数）")]
        public float AddDrinkHaitoRatio;
        [Header("アフターに行った時の好感度上昇値")]
        public float AddAfter;
        [Header("アフターに行った時のご機嫌上昇値")]
        public float AddAfterDayLikability;
        [Header("高級アフターに行った時の好感度上昇値")]
        public float AddHighClassAfter;
        [Header("高級アフターに行った時のご機嫌上昇値")]
        public float AddHighClassAfterDayLikability;
        [Header("バースデーのアフターに行った時の好感度上昇値")]
        public float AddBirthdayAfter;
        [Header("バースデーのアフターに行った時のご機嫌上昇値")]
        public float AddBirthdayAfterDayLikability;
        [Header("休日アフターに行った時の好感度上昇値")]
        public float AddHolidayAfter;
        [Header("休日アフターに行った時のご機嫌上昇値")]
        public float AddHolidayAfterDayLikability;
        [Header("3択の会話選択肢での好感度上昇値")]
        public float AddConversation;
        [Header("3択の会話選択肢でのご機嫌上昇値")]
        public float AddConversationDayLikability;
        /// <summary>
        /// Separate three-choice amounts are used when she is drunk.
        /// </summary>
        [Header("3択の会話選択肢での好感度上昇値（酔ってる時）")]
        public float AddConversationDrunk;
        [Header("3択の会話選択肢でのご機嫌上昇値（酔ってる時）")]
        public float AddConversationDrunkDayLikability;
        [Header("組み合わせ会話　正解の好感度上昇値")]
        public float AddConversationConjunction;
        [Header("組み合わせ会話　正解のご機嫌上昇値")]
        public float AddConversationConjunctionDayLikability;
        /// <summary>
        /// Decreases for a wrong answer in the combination conversation; the sign they are stored
        /// with is not fixed here.
        /// </summary>
        [Header("組み合わせ会話　不正解時の好感度減少値")]
        public float DownConversationConjunction;
        [Header("組み合わせ会話　不正解時のご機嫌減少値")]
        public float DownConversationConjunctionDayLikability;
        /// <summary>
        /// Likability decreases for a day without conversation, stored as an array whose length is
        /// set in the asset.
        /// </summary>
        [Header("1日会話をしなかった時の好感度減少値")]
        public float[] DownNoConversation;



    }

}
