/*
 * Builds ten save-slot objects in a scrolling column, shows four of them at a time, and fades the
 * panel in and out with DOTween. The visible window is tracked by the index of its topmost slot.
 * Setup, Select and MouseScroll change that index and then call playAnimation, which slides the
 * root so that slot sits at SLOT_TOP_Y and moves the scroll bar. Setup must run before UpdateSlot
 * or UpdateSelectedSlot, because it fills the slot list. Purge destroys and clears the list once
 * the fade-out ends.
 */
using System.Collections.Generic;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using System.Threading;

using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    public class LoadMenuUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_root = null;
        [SerializeField]
        private GameObject m_obj = null;
        [SerializeField]
        private Image m_darken;						// 暗転
        [SerializeField]
        private CanvasGroup m_canvasGroup = null;
        [SerializeField]
        private Image m_base = null;

        [SerializeField]
        private TextLabel m_title;
        [SerializeField]
        private ScrollBar m_scrollBar = null;

        private int m_displaySlotTop;                               // 表示しているスロットの一番上
        private List<GameObject> m_saveSlot = null;
        // フェード 再生時間
        public const float FADE_DURATION = 0.2f;
        const float SLOT_OFFSET = 215;                              // 1スロットあたりのオフセット
        const float SLOT_TOP_Y = 320.0f;                            // 一番上のスロットのY座標
        const int MAX_DISPLAY_COUNT = 4;                            // 一度に表示するスロット数
        const int SLOT_COUNT = 10;                                  // スロット数

        /// <summary>
        /// 読み込みスロット リスト作成
        /// </summary>
        public void Setup(int initialSelect, int displayIndex, System.Action<int> onEnter, System.Action onClick, MSGID titleID)
        {
            // 空スロットのプレハブを生成する
            m_saveSlot = new List<GameObject>();

            // Slot i sits at local Y 320 - 215 * i inside the root, so slot 0 is at 320 and slot 9
            // at -1615.
            for (int i = 0; i < SLOT_COUNT; ++i)
            {
                GameObject g = Instantiate(m_obj, m_root.transform);
                g.transform.localPosition = new Vector3(0, SLOT_TOP_Y - (SLOT_OFFSET * i), 0);
                SaveSlot save_slot = g.GetComponent<SaveSlot>();
                save_slot.Setup(i);
                save_slot.SetCallBack(onEnter, onClick);
                m_saveSlot.Add(g);
            }

            gameObject.SetActive(true);

            // Select runs against the top index left from a previous opening (0 the first time),
            // and displayIndex replaces its result below.
            this.Select(initialSelect);
            
            // フェードイン
            m_canvasGroup.alpha = 0.1f;
            m_canvasGroup.DOFade(1f, FADE_DURATION).Play();
            m_canvasGroup.transform.localPosition = new Vector3(0, -50, 0);
            m_canvasGroup.transform.DOLocalMoveY(0, FADE_DURATION).Play();

            // 暗くします
            m_darken.color = new Color(0, 0, 0, 0);
            m_darken.DOFade(0.9f, FADE_DURATION).Play();

            // スロットの初期化(表示領域の最上部を初期化する)
            m_displaySlotTop = displayIndex;
            // With lastCount fixed at 0, a root tween starts only when displayIndex is non-zero;
            // the scroll bar is set either way.
            this.playAnimation(0, m_displaySlotTop, 0f);
            m_root.transform.localPosition = Vector3.zero;
            m_title.Set(titleID);
        }

        public async UniTask Purge(CancellationToken cts)
        {
            // フェードアウト
            await UniTask.WhenAll(
                m_canvasGroup.DOFade(0f, FADE_DURATION).Play().ToUniTask(),
                m_canvasGroup.transform.DOLocalMoveY(-50, FADE_DURATION).Play().ToUniTask(),
                m_darken.DOFade(0f, FADE_DURATION).OnComplete(() =>
                {
                    // Runs when the darken fade completes; clearing the list lets the next Setup
                    // build a fresh set of ten.
                    this.gameObject.SetActive(false);
                    m_saveSlot.ForEach(x => Destroy(x));
                    m_saveSlot.Clear();
                }).Play().ToUniTask(cancellationToken: cts)
                );
        }

        /// <summary>
        /// 個別スロットのセットアップを再実行
        /// </summary>
        public void UpdateSlot(int slot)
        {
            m_saveSlot[slot].GetComponent<SaveSlot>().Setup(slot);
        }
        /// <summary>
        /// 選択されてるスロットの色更新
        /// </summary>
        public void UpdateSelectedSlot(int index)
        {
            for (int i = 0; i < SLOT_COUNT; ++i)
            {
                m_saveSlot[i].GetComponent<SaveSlot>().SetSelected(i == index);
            }
        }

        /// <summary>
        /// 選択スロットが現在表示している領域外かどうか
        /// </summary>
        public bool IsOutOfRange(int index)
        {
            // The visible window is top through top + 3; with top 2, indices 2 to 5 are inside and
            // 1 or 6 are outside.
            return (index < m_displaySlotTop)
                || (index >= m_displaySlotTop + MAX_DISPLAY_COUNT);
        }
        /// <summary>
        /// スロット領域外になった時の補正
        /// </summary>
        /// <param name="direction">補正の方向 正で下から移動</param>
        public int CorrectToDisplayArea(int direction)
        {
            // A non-negative direction gives the bottom visible index (top + 3), a negative one
            // the top index.
            return direction >= 0 ? (m_displaySlotTop + (MAX_DISPLAY_COUNT-1)) : m_displaySlotTop;
        }

        /// <summary>
        /// スロット選択変更
        /// 表示スロットの位置によって、アニメーションするかしないか、下へスクロールするか、上へスクロールするかを決める
        /// </summary>
        public void Select(int index)
        {
            int last_display_top = this.m_displaySlotTop;
            // 領域外を補正
            if (index < this.m_displaySlotTop)
            {
                this.m_displaySlotTop = index;
            }
            else if (index >= this.m_displaySlotTop + MAX_DISPLAY_COUNT)
            {
                // The window moves just far enough for the index to become the bottom row; index 7
                // with top 2 gives top 4, showing 4 to 7.
                this.m_displaySlotTop = index - (MAX_DISPLAY_COUNT-1);
            }

            this.playAnimation(last_display_top, m_displaySlotTop);
        }

        /// <summary>タッチスクロールを実行する</summary>
        public void MouseScroll(int direction)
        {
            // Seven top values (0 to 6) keep four rows inside the ten slots, and the value wraps:
            // a positive step from 6 gives 0, a negative step from 0 gives 6.
            const int SCROLLABLE_COUNT = 7;
            int last_display_top = this.m_displaySlotTop;
            if(0 < direction)
            {
                this.m_displaySlotTop = (this.m_displaySlotTop + 1) % SCROLLABLE_COUNT;
            }
            else
            {
                this.m_displaySlotTop = (this.m_displaySlotTop - 1 + SCROLLABLE_COUNT) % SCROLLABLE_COUNT;
            }

            this.playAnimation(last_display_top, m_displaySlotTop);
        }

        private bool m_isPlaying = false;
        private void playAnimation(int lastCount, int nowCount, float duration = 0.1f)
        {
            // Top values 0 to 6 divided by six put the scroll bar at 0 for the first window and 1
            // for the last; top 3 gives 0.5.
            const int CYCLE_COUNT = 6;
            if (lastCount != nowCount)
            {
                // A slide still running is jumped to its end first, so the new tween starts from
                // the previous target and not from a half-way point.
                if (this.m_isPlaying) {
                    m_root.transform.DOComplete();
                }

                m_isPlaying = true;
                // Raising the root by 215 per step puts slot nowCount at Y 320; top 2 moves the
                // root to 430, and slot 2's local -110 plus 430 gives 320.
                m_root.transform.DOLocalMoveY(SLOT_OFFSET * nowCount, duration).Play().OnComplete(() =>
                {
                    m_isPlaying = false;
                });
            }
            m_scrollBar.SetBarPosition((float)nowCount / CYCLE_COUNT);
        }

        public int GetDisplaySlotTop()
        {
            return m_displaySlotTop;
        }
    }

}
