/*
 * A serialized Vector4 holder with no behavior of its own.
 */
using UnityEngine;

namespace DRAVOVIA
{
    public class LightmapUV : MonoBehaviour
    {
        public Vector4 ScaleOffset;
    }
}
