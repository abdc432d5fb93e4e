/*
 * Drives a list of HeartEffect objects as one display. Setup initializes each heart, and the play
 * methods rewind all of them, move the container for the VIP room, then start the first 4, 8 or 18
 * hearts.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace DRAVOVIA
{
    public class HeartManager : MonoBehaviour
    {
        [SerializeField]
        private System.Collections.Generic.List<HeartEffect> m_heartEffects 
            = new System.Collections.Generic.List<HeartEffect>();     // 気持ち表示オブジェクト
        

        private const int LOW = 4;              // 低段階用エフェクト数
        private const int MIDDLE = 8;           // 中段階用エフェクト数
        private const int MAX = 18;             // 最大気持ちエフェクト数
        private const float VIP_ROOM_POS = 140; // VIPルームでの座標

        /// <summary>
        /// 初期化
        /// </summary>
        public void Setup()
        {
            m_heartEffects.ForEach(x => x.Setup());
        }

        /// <summary>
        /// 再生（低段階）
        /// </summary>
        public void PlayLowState()
        {
            play(LOW);
        }

        /// <summary>
        /// 再生（中段階）
        /// </summary>
        public void PlayMiddleState()
        {
            play(MIDDLE);
        }

        /// <summary>
        /// すべてを再生
        /// </summary>
        public void PlayAll()
        {
            play(MAX);
        }

        /// <summary>
        /// リセット
        /// </summary>
        public void Rewind()
        {
            m_heartEffects.ForEach(x => x.Rewind());
            transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Rewinds first so hearts from an earlier play start again from their origin. The list
        /// must hold at least count entries, so PlayAll needs 18 or the index throws. Rewind zeroes
        /// the position, and the next line then overrides it.
        /// </summary>
        private void play(int count)
        {
            Rewind();
            transform.localPosition = new Vector3(GBSystem.Instance.RefGameData().IsInVipRoom() ? VIP_ROOM_POS : 0, 0, 0);
            for (var i = 0; i < count; i++)
            {
                m_heartEffects[i].Play();
            }
        }
    }
}
