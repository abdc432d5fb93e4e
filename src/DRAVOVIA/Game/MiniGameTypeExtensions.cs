/*
 * Maps each mini-game type to the confirmation message shown when inviting a character to play,
 * and to the fee for that game read from the shared payment parameters. Both switches cover the
 * same four types and have no default branch, so any other value falls through to the code after
 * the switch.
 */
using DRAVOVIA.Game.Params;

namespace DRAVOVIA.Game
{
    /// <summary>
    /// ミニゲームタイプの拡張機能
    /// </summary>
    public static class MiniGameTypeExtensions
    {
        /// <summary>
        /// ミニゲームお誘い時に表示するメッセージ
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static MSGID GetInviteText(this MiniGameType type)
        {
            switch (type)
            {
                case MiniGameType.TWISTER:   return MSGID.BAR_T_GAME_CONFIRM;
                case MiniGameType.HAND_SUMO: return MSGID.BAR_HAND_SUMO_CONFIRM;
                case MiniGameType.CHEKI:     return MSGID.BAR_CHEKI_CONFIRM;
                case MiniGameType.ASMR:      return MSGID.BAR_ASMR_CONFIRM;
            }
            // Any type not listed above, such as MiniGameType.NONE, gets MSGID.NONE.
            return MSGID.NONE;
        }

        /// <summary>
        /// ミニゲームで発生する料金
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int GetPayment(this MiniGameType type)
        {
            // The payment asset is fetched from GBSystem on each call and not kept here.
            PaymentParams paymentParams = GBSystem.Instance.RefPaymentParam();
            switch (type)
            {
                case MiniGameType.TWISTER:   return paymentParams.Twister;
                case MiniGameType.HAND_SUMO: return paymentParams.HandSumo;
                case MiniGameType.CHEKI:     return paymentParams.Cheki;
                case MiniGameType.ASMR:      return paymentParams.ASMR;
            }
            // Unlisted types cost nothing.
            return 0;
        }
    }
}
