/*
 * An empty MonoBehaviour in the debug namespace with no fields or behavior.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using DRAVOVIA.Debug_;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using UnityEngine.Profiling;

namespace DRAVOVIA.Debug_
{
    public class Debugs : MonoBehaviour
    {
     
    }
}
