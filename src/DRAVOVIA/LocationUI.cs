using UnityEngine;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DRAVOVIA
{

    public class LocationUI : MonoBehaviour
    {

        [SerializeField] private TextLabel m_locationText;

        private Vector3 m_startPos;

        // Start is called before the first frame update
        void Start()
        {
            m_startPos = gameObject.transform.localPosition;
        }

        // 移動さンの登場・退場演出再生関数
        public async UniTask Play(MSGID msgID)
        {
            m_locationText.Set(msgID);

            // Wait a frame so that Content size fitter  update. 
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
            // Measured only after the one-frame wait, once the fitter has resized the panel. The
            // offset is the width plus 30: a 200-wide panel slides 230 right, holds 2 seconds,
            // then returns.
            float width = gameObject.GetComponent<RectTransform>().rect.width + 30;

            // 外から内へ登場演出
            await gameObject.transform.DOLocalMoveX(m_startPos.x + width, 0.2f).SetAutoKill(true).Play().ToUniTask();

            // 戻ってくる
            await gameObject.transform.DOLocalMoveX(m_startPos.x, 0.2f).SetAutoKill(true).SetDelay(2).Play().ToUniTask();
        }

        public void Rewind()
        {
            // Kill the running tweens first, or they would keep writing the position after the
            // snap.
            gameObject.transform.DOKill();
            gameObject.transform.localPosition = m_startPos;
        }
    } // class LocationUI

} // namespace DRAVOVIA
