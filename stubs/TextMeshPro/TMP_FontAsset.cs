// Stand-in for TextMeshPro's TMP_FontAsset, for running the game headless on .NET.
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Holds no font data, unlike TextMeshPro's.
    /// </summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
