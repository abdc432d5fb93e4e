/*
 * Declares two enums, icon kinds and controller key icons, each numbered from zero in declaration
 * order.
 */
namespace DRAVOVIA
{
    public enum IconType
    {
        GoodCondition,
        BadCondition,
        Exclamation,
        Exclamation_Gold,
        Default,
        Bell,
        Date
    }

    public enum KeyIcon
    {
        A,
        B,
        Y,
        X,
        L,
        R,
        AllDirection,
        Start,
        LeftStick,
        RightStick,
        AutoButton,
        LeftButton,
        RightButton
    }
}
