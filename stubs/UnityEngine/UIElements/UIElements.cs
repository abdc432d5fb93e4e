// Stand-in for Unity's UnityEngine.UIElements namespace (the game only imports it), for running the game headless on .NET.
namespace UnityEngine.UIElements
{
    internal static class UIElementsNamespace { }
}
