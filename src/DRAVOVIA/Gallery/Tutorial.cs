/*
 * Drives a scrollable tutorial list. Show fills a fixed set of ChekiPoseItem rows with consecutive
 * tutorial entries, and Update handles up/down, wheel scrolling, confirm and back input each
 * frame. m_select is the tutorial index under the cursor and m_showIndex is the first tutorial
 * shown, so row i displays tutorial m_showIndex + i. Completed tutorials show their title and can
 * be replayed through GBSystem; others show MSGID.MESSAGE_07 and only beep. Mouse hover and click
 * on a row feed the same selection through OnEnterButton and OnClickButton.
 */
using UnityEngine;
using UnityEngine.UI;
using DRAVOVIA.Bar.MiniGame;
using DRAVOVIA.Game.Params;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using DG;
using DRAVOVIA.Game;
using Cysharp.Threading.Tasks;
using System;

namespace DRAVOVIA.Gallery {
    public class Tutorial : MonoBehaviour {
        [SerializeField] private Image m_darken;
        [SerializeField] private CanvasGroup m_base;
        [SerializeField] private ScrollBar m_scrollBar;

        private List<ChekiPoseItem> m_items;
        private const int MAX_DISPLAY_COUNT = 8;
        private const float FADE_DURATION = 0.2f;

        private int m_select = 0;
        private int m_showIndex = 0;
        private int m_tutorialCount = 0;

        private bool m_isDone;
        public bool IsDone => m_isDone;

        private int m_lastShowIndex;
        private bool m_isShowingTutorial;   // 閉じたフレームのボタンを一覧が拾わないように

        private bool isComplete(int tutorialIndex) {
            return GBSystem.Instance.RefSaveData().IsCompleteTutorial((TutorialType)tutorialIndex);
        }

        private void setupItem(int index, int tutorialIndex) {
            var param = GBSystem.Instance.RefTutorialParams().TutorialParam[tutorialIndex];
            // Tutorials that are not complete show MSGID.MESSAGE_07 instead of their title. The
            // row still records its tutorial index for the hover and click callbacks.
            m_items[index].SetText(isComplete(tutorialIndex) ? param.Title : MSGID.MESSAGE_07);
            m_items[index].SetIndex(tutorialIndex);
            m_items[index].SetCallBack(OnEnterButton, async () => {
                await OnClickButton();
            });
        }

        public async void Update() {

            if(m_isDone) {
                return;
            }

            // List input waits until GBSystem reports that no tutorial is running and no replay
            // started from this list is still pending.
            if(!GBSystem.Instance.IsTutorialDone() || m_isShowingTutorial) {
                return;
            }

            if(GBInput.UpTriggeredR) {
                GBSystem.Instance.PlaySelectSE();
                // If the wheel has scrolled the cursor out of view, the first press snaps it to
                // the top or bottom visible row instead of moving it. The highlight catches up on
                // the next frame without key input.
                if(isOutOfRange(m_select)) {
                    m_select = correctToDisplayArea(-1);
                } else {
                    // Adding m_tutorialCount makes the cursor wrap upward from the first entry to
                    // the last.
                    m_select = (m_select - 1 + m_tutorialCount) % m_tutorialCount;
                    select(m_select);
                }
            } else if(GBInput.DownTriggeredR) {
                GBSystem.Instance.PlaySelectSE();
                if(isOutOfRange(m_select)) {
                    m_select = correctToDisplayArea(1);
                } else {
                    m_select = (m_select + 1) % m_tutorialCount;
                    select(m_select);
                }
            } else if(GBInput.BTriggered || GBInput.RightClick) {
                // Back input marks the list done before hiding it, which also makes the hover and
                // click handlers ignore further input.
                m_isDone = true;
                hide();
            } else if(GBInput.ATriggered) {
                await selectButton();
            } else {
                // Rows are refreshed only on frames without key input. setupItem reruns when the
                // last select or scroll changed m_showIndex, and the highlight goes to row
                // m_select - m_showIndex.
                for(int i=0; i<m_items.Count; ++i) {
                    if(m_showIndex != m_lastShowIndex) {
                        setupItem(i, m_showIndex + i);
                    }
                    m_items[i].SetSelected(i == (m_select - m_showIndex));
                }
            }

            if(GBInput.ScrollAxis > 0) {
                mouseDisplayControl(-1);
            } else if(GBInput.ScrollAxis < 0) {
                mouseDisplayControl(1);
            }
        }

        /// <summary>
        /// Uses the cursor position as the tutorial index. After starting playback, it waits until
        /// GBSystem reports the tutorial done before the list accepts input again.
        /// </summary>
        private async UniTask selectButton() {
            if(isComplete(m_select)) {
                GBSystem.Instance.PlayDecideSE();
                m_isShowingTutorial = true;
                GBSystem.Instance.ShowTutorial((TutorialType)m_select);
                await UniTask.WaitUntil(GBSystem.Instance.IsTutorialDone);
                m_isShowingTutorial = false;
            } else {
                GBSystem.Instance.PlayBeepSE();
            }
        }

        private void select(int index) {
            m_lastShowIndex = m_showIndex;
            // Scrolls just far enough to keep index visible: with 8 rows, showIndex 0 and index 9,
            // showIndex becomes 9 - 8 + 1 = 2.
            if(index < m_showIndex) {
                m_showIndex = index;
            } else if(index >= m_showIndex + MAX_DISPLAY_COUNT) {
                m_showIndex = index - MAX_DISPLAY_COUNT + 1;
            }
            // The bar position is the scroll fraction: with 12 tutorials and 8 rows, showIndex 2
            // gives 2 / 4 = 0.5.
            m_scrollBar.SetBarPosition((float)m_showIndex / (m_tutorialCount - m_items.Count), true);
        }

        private bool isOutOfRange(int index) {
            return (index < m_showIndex || index >= m_showIndex + MAX_DISPLAY_COUNT);
        }

        private int correctToDisplayArea(int direction) {
            if(direction >= 0) {
                return m_showIndex + MAX_DISPLAY_COUNT - 1;
            }
            return m_showIndex;
        }

        private void mouseDisplayControl(int direction) {
            GBSystem.Instance.PlaySelectSE();
            // size counts the valid first-row positions, and wheel scrolling wraps around: with 12
            // tutorials size is 5, so scrolling down from 4 returns to 0.
            int size = m_tutorialCount - MAX_DISPLAY_COUNT + 1;
            m_lastShowIndex = m_showIndex;
            if(direction > 0) {
                m_showIndex = (m_showIndex + 1) % size;
            } else {
                m_showIndex = (m_showIndex - 1 + size) % size;
            }
            m_scrollBar.SetBarPosition((float)m_showIndex / (m_tutorialCount - m_items.Count), true);
        }

        public void Show() {
            gameObject.SetActive(true);
            m_select = 0;
            m_showIndex = 0;
            m_tutorialCount = GBSystem.Instance.RefTutorialParams().TutorialParam.Count;
            m_isDone = false;
            m_base.alpha = 0.1f;
            m_base.DOFade(1.0f, FADE_DURATION).Play();
            m_base.transform.localPosition = new Vector3(0, -50, 0);
            m_base.transform.DOLocalMoveY(0f, FADE_DURATION).Play();
            m_darken.DOFade(0.9f, FADE_DURATION).Play();
            // Rows are collected from the children of m_base on each Show and bound to tutorials 0
            // onward.
            m_items = m_base.GetComponentsInChildren<ChekiPoseItem>().ToList();
            for(int i=0; i<m_items.Count; ++i) {
                setupItem(i, i);
                m_items[i].SetSelected(i == 0);
            }
            // The thumb size is the visible share, for example about 0.67 for 8 rows of 12
            // tutorials.
            m_scrollBar.SetBarSize((float)m_items.Count / m_tutorialCount);
            m_scrollBar.SetBarPosition(0f, true);
        }
        public void hide() {
            m_base.DOFade(0.0f, FADE_DURATION).Play();
            m_base.transform.DOLocalMoveY(-50f, FADE_DURATION).Play();
            // The object is deactivated only once the darken fade completes.
            m_darken.DOFade(0.0f, FADE_DURATION).OnComplete(() => { gameObject.SetActive(false); }).Play();
            GBSystem.Instance.PlayCancelSE();
        }

        public void OnEnterButton(int index) {
            if(m_isDone) {
                return;
            }
            m_select = index;
            GBSystem.Instance.PlaySelectSE();
        }

        public async UniTask OnClickButton() {
            if(m_isDone) {
                return;
            }
            await selectButton();
        }
    }
}
