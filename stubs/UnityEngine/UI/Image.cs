// Stand-in for Unity UI's Image, for running the game headless on .NET.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;

        // Nothing is rendered, so the size the sprite would give is not needed.
        public void SetNativeSize() { }
    }
}
