// Stand-in for Unity UI's RectMask2D, for running the game headless on .NET.
namespace UnityEngine.UI
{
    public class RectMask2D : MonoBehaviour
    {
        public Vector4 padding;

        public RectTransform rectTransform => transform as RectTransform;
    }
}
