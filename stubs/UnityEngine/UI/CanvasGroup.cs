// Stand-in for Unity's CanvasGroup, for running the game headless on .NET.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
