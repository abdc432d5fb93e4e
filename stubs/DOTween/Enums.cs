// Small working replacement of DOTween's enums (Ease, LoopType, UpdateType, AutoPlay, RotateMode), for running the game headless on .NET.
namespace DG.Tweening
{
    public enum Ease { Linear, InQuad, OutQuad, OutCubic, InOutSine, InOutQuint }

    public enum LoopType { Restart, Yoyo }

    public enum UpdateType { Normal }

    public enum AutoPlay { None, All }

    public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }
}

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions { }
    public struct ColorOptions { }
    public struct QuaternionOptions { }
}
