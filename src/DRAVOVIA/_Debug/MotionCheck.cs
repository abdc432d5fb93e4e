/*
 * An empty MonoBehaviour in the _Debug namespace with no members.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DRAVOVIA._Debug
{
    public class MotionCheck : MonoBehaviour
    {

    }
}
