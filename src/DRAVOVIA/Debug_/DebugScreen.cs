/*
 * A MonoBehaviour holding a background image, frame-rate and memory text fields, and a reusable
 * string buffer.
 */
using UnityEngine;
using UnityEngine.Profiling;
using System.Text;
using TMPro;
using static UnityEngine.UI.Image;
using UnityEngine.UI;

namespace DRAVOVIA.Debug_ {
    public class DebugScreen : MonoBehaviour {
        [SerializeField] private Image m_bg;
        [SerializeField] private TextMeshProUGUI m_fpsText;
        [SerializeField] private TextMeshProUGUI m_memoryText;

        private StringBuilder _sb = new StringBuilder(1024);
    }
}
