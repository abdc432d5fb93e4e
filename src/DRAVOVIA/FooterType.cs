/*
 * Enumerates footer variants, numbered from zero in declaration order.
 */
using UnityEngine;
namespace DRAVOVIA
{
    public enum FooterType
    {
        Default,
        TitleScene,
        Conversation,
        ConversationChoice,
        BarPurchase,
        CameraMove,
        BarMenu,
        Twister,
        HandSumo,
        Cheki,
        ChekiDrunk,
        Photographing,
        ASMR,
        Album,
        Tutorial,
        TutorialLastPage,
        DialogOnlyYes,
        ASMRRecommend,
        License,
        /// <summary>
        /// Being last, its value, 19, equals the count of members above it.
        /// </summary>
        NUM,
    }
}
