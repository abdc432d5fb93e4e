/*
 * Drives the bar charge gauge from game data: each change of the charge count, pushed through a
 * UniRx subscription, lights one number image, tweens the gauge marker to that count's stored
 * position and, for counts of 2 or more, plays a notice slide-in with a looping ripple.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace DRAVOVIA.Bar
{
    public class ChargeUI : MonoBehaviour
    {
        [SerializeField] Image m_gauge;	//ゲージ
        [SerializeField] List<Vector3> m_gaugePosList;	//ゲージ位置(5)
        [SerializeField] List<Image> m_numberList;	//マス数(6)

        [SerializeField] GameObject m_notice; //リアクションお知らせアイコン
        [SerializeField] Image m_circle; //リアクションお知らせ波紋

        const int LOOP_COUNT = 3;
        const int NOTICE_DISTANCE = 450;
        const float MOVE_DURATION = 0.2f;
        const float FADE_DURATION = 0.5f;
        const float CIRCLE_MAX_SIZE = 2.5f;

        public void Start()
        {
            // AddTo(this) ties the subscription to this component, so it is disposed when the
            // component is destroyed.
            GBSystem.Instance.RefGameData().OnBarChargeChanged()
                .Subscribe(x => moveGauge(x))
                .AddTo(this);
        }

        readonly Color m_inactiveColor = new Color(1f, 1f, 1f, 0.1f);
        void moveGauge(int chargeCount)
        {
            //マス数
            m_numberList.ForEach(x => x.color = m_inactiveColor);
            // All images are dimmed first and then one is set white, so exactly one stays
            // highlighted; for example, a count of 2 lights the third image. The count is used
            // directly as an index into both lists, so each list needs an entry at that index.
            m_numberList[chargeCount].color = Color.white;
            //ゲージ
            m_gauge.transform.DOLocalMove(m_gaugePosList[chargeCount], MOVE_DURATION).Play();

            // Counts 0 and 1 only move the gauge; the notice plays from 2 upward.
            if (chargeCount <= 1) return;
            slideNotice();
        }

        void slideNotice()
        {
            // The steps run in order: slide in, ripple scale and fade together for LOOP_COUNT
            // loops, then slide back out to NOTICE_DISTANCE.
            var seq = DOTween.Sequence();
            seq.Append(m_notice.transform.DOLocalMoveX(0f, MOVE_DURATION))
                .Append(m_circle.transform.DOScale(CIRCLE_MAX_SIZE, FADE_DURATION).SetLoops(LOOP_COUNT))
                .Join(m_circle.DOFade(0f, FADE_DURATION).SetLoops(LOOP_COUNT))
                .Append(m_notice.transform.DOLocalMoveX(NOTICE_DISTANCE, MOVE_DURATION).SetDelay(LOOP_COUNT))
                .Play()
                .OnComplete(() =>
                {
                    // The ripple is reset after the loops end, so the next notice starts from an
                    // unscaled, opaque circle.
                    m_circle.transform.localScale = Vector3.one;
                    m_circle.color = Color.white;
                });
        }
    }
}
