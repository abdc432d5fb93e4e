// Stand-in for Unity UI's HorizontalLayoutGroup, for running the game headless on .NET: nothing is rendered, so it lays nothing out.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }
    }
}
