// Stand-in for Unity UI's Graphic (base of Image, RawImage and TextMeshPro texts), for running the game headless on .NET.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        /// <summary>
        /// Unset stays null here; Unity's material getter falls back to defaultMaterial.
        /// </summary>
        public Material material;

        public RectTransform rectTransform => transform as RectTransform;
    }
}
