// Stand-in for Unity UI's RawImage, for running the game headless on .NET.
namespace UnityEngine.UI
{
    public class RawImage : Graphic
    {
        public Texture texture;
    }
}
