/*
 * Spins a roulette arrow to a preset segment for each move. Setup fixes six target segments,
 * swapping the third one when drunk, and records the arrow's starting rotation. StartRoulette
 * enlarges the wheel, spins the arrow to the segment for the given move, and scales the wheel back
 * when the spin ends. Rewind restores the starting rotation.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System.Threading;
using UnityEngine;
namespace DRAVOVIA.Bar.MiniGame
{
    public class TwisterUI : MonoBehaviour
    {
        [SerializeField] private GameObject m_roulette;
        [SerializeField] private GameObject m_arrow;
        private DG.Tweening.Core.TweenerCore<
        Quaternion, Vector3, DG.Tweening.Plugins.Options.QuaternionOptions> m_rotate;
        private const int SCALE = 16;
        /// <summary>
        /// The wheel has 16 segments of 22.5 degrees, and OFFSET is half a segment.
        /// </summary>
        private const float DISTANCE = 22.5f;
        private const float OFFSET = DISTANCE * 0.5f;
        private const int PLAY_MAX_COUNT = 6;
        private const int DRUNK_FALL_DOWN_COUNT = 2;
        private const int FIRST = 3;
        private const int SECOND = 9;
        private const int THIRD = 15;
        private const int FOURTH = 5;
        private const int FIFTH = 10;
        private const int SIXTH = 6;
        private const int DRUNK = 13;
        private int[] m_indexArray;
        private bool m_isPlaying;
        private Quaternion m_startRot;
        public void Setup(bool isDrunk)
        {
            // Indexed by playCount - 1, so StartRoulette expects playCount from 1 to 6.
            m_indexArray = new int[] { FIRST, SECOND, THIRD, FOURTH, FIFTH, SIXTH };
            if (isDrunk)
            {
                m_indexArray[2] = DRUNK;
            }
            m_startRot = m_arrow.transform.rotation;
        }

        public async UniTask StartRoulette(CancellationToken cts, int playCount)
        {
            GBSystem.Instance.PlaySE(SoundManager.SE.TwisterRoulette);
            // A spin still running is completed at once, firing its OnComplete, and the wheel is
            // scaled back before the new spin starts.
            if (m_isPlaying)
            {
                m_rotate.Complete();//UniTaskAwaiterがエラーを吐いてしまうのでスキップ
                m_roulette.transform
                    .DOScale(Vector3.one, 0.2f)
                    .SetAutoKill()
                    .Play()
                    .ToUniTask(TweenCancelBehaviour.Kill, cts)
                    .Forget();
            }
            m_isPlaying = true;

            m_roulette.transform
                    .DOScale(new Vector3(1.3f, 1.3f), 0.2f)
                    .SetAutoKill()
                    .Play()
                    .ToUniTask(TweenCancelBehaviour.Kill, cts)
                    .Forget();
            // Spins for 3 seconds with OutCubic easing; FastBeyond360 allows a full extra turn.
            m_rotate = m_arrow.transform
                                .DORotate(new Vector3(0.0f, 0.0f, calcTargetAngle(m_indexArray[playCount - 1])), 3.0f, RotateMode.FastBeyond360)
                                .SetEase(Ease.OutCubic)
                                .OnComplete(() =>
                                {
                                    m_isPlaying = false;
                                    m_roulette.transform
                                        .DOScale(Vector3.one, 0.2f)
                                        .SetAutoKill()
                                        .Play()
                                        .ToUniTask(TweenCancelBehaviour.Kill, cts)
                                        .Forget();
                                })
                                ;

            await m_rotate.Play().ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, cts);
        }

        private float calcTargetAngle(int index)
        {
            // Index 3 gives (67.5 - 11.25 + 360) × -1 = -416.25 degrees.
            return (DISTANCE * index - OFFSET + 360.0f) * -1.0f;
        }

        public void Rewind()
        {
            m_arrow.transform.rotation = m_startRot;
        }
    }
}
