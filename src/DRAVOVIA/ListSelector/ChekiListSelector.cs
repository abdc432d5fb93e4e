/*
 * Drives a horizontally scrolling gallery of cheki items with a detail view for the chosen one.
 * Setup fills each item from the game data by its list index and plays the opening tweens. It
 * leaves the state at NONE until SetSelectActive moves it to SELECTING. In SELECTING, each
 * GBUpdate frame reads input: left and right move m_select, the wheel shifts m_displayIndex, and
 * playAnimation slides the container and scroll bar to match. A opens the detail panel (SELECTED)
 * for a selectable item and B closes it again; B while selecting runs Exit, which fades out,
 * purges textures and deactivates the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Cysharp.Threading.Tasks;

namespace DRAVOVIA.ListSelector
{
    public class ChekiListSelector : GBBehaviour
    {
        [SerializeField] private Image m_darken;
        [SerializeField] private Image m_base;
        [SerializeField] private CanvasGroup m_baseCanvas;

        [SerializeField] private ScrollBar m_scrollBar;

        [SerializeField] private GameObject m_chekiContainer;
        [SerializeField] private ChekiItem m_selectedCheki;
        [SerializeField] private CanvasGroup m_chekiCanvas;
        [SerializeField] private List<ChekiItem> m_chekiItems;

        /// <summary>
        /// Start and end point of the panel's open and close tweens.
        /// </summary>
        [SerializeField] private Vector3 m_iconPos = new Vector3(-720f, -350f, 0f);

        private int m_select;
        private int m_displayIndex;
        /// <summary>
        /// True while a container slide tween is running.
        /// </summary>
        private bool m_isMoving;
        /// <summary>
        /// Captured in Start; every scroll offset is measured from this position.
        /// </summary>
        private Vector3 m_startPos;

        private const int MAX_DISPLAY_COUNT = 4;
        /// <summary>
        /// Number of view positions; wheel scrolling wraps modulo 9, and the bar maps positions
        /// 0..8 onto 0..1.
        /// </summary>
        private const int MAX_SCROLL_COUNT = 9;
        private const float MOVE_DISTANCE = 460f;
        private const float FADE_DURATION = 0.2f;

        private State m_state;
        private enum State
        {
            SELECTING,
            SELECTED,
            CANCELLED,
            NONE,
        }

        private void Start()
        {
            m_startPos = m_chekiContainer.transform.localPosition;
        }

        public void Setup(DRAVOVIA.Game.GameData gameData)
        {
            // Each item's list index becomes the cheki number it loads.
            m_chekiItems.Select((value, index) => new { value, index }).ToList().ForEach(x =>
            {
                x.value.SetupCheki(gameData, x.index);
            });

            m_base.gameObject.SetActive(true);
            // The panel grows from the icon position at 0.1 scale to the centre at full scale
            // while the darken overlay fades in to 0.9.
            m_base.transform.localPosition = m_iconPos;
            m_base.transform.DOLocalMove(Vector3.zero, FADE_DURATION).Play();
            m_base.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            m_base.transform.DOScale(Vector3.one, FADE_DURATION).Play();
            m_baseCanvas.alpha = 0.1f;
            m_baseCanvas.DOFade(1f, FADE_DURATION).Play();
            m_darken.color = new Color(0f, 0f, 0f, 0f);
            m_darken.DOFade(0.9f, FADE_DURATION).Play();

            m_select = 0;
            m_displayIndex = 0;
            m_scrollBar.SetBarPosition(m_displayIndex / (float)(MAX_SCROLL_COUNT - 1));

            // NONE ignores input until SetSelectActive; all input is also blocked for the fade
            // duration.
            m_state = State.NONE;
            GBSystem.Instance.SetDisableInputTime(FADE_DURATION);
        }

        protected override async UniTask GBUpdate()
        {
            // A hidden panel does nothing; the method finishes synchronously on every path.
            if (!gameObject.activeSelf)
            {
                await UniTask.CompletedTask;
                return;
            }

            switch (m_state)
            {
                case State.SELECTING: selectingRoutine(); break;
                case State.SELECTED: selectedRoutine(); break;
                case State.CANCELLED: break;
                case State.NONE: break;
            }
            await UniTask.CompletedTask;
        }

        private void selectingRoutine()
        {
            if (GBInput.ATriggered)
            {
                SelectCheki();
                return;
            }
            else if (GBInput.BTriggered || GBInput.RightClick)
            {
                Exit();
                return;
            }
            else if (GBInput.RightTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // If wheel scrolling left the cursor off view, Right snaps it to the rightmost
                // visible item. Otherwise the cursor advances, wrapping from the last cheki back
                // to 0, and move scrolls the view.
                if (isOutOfRange(m_select)) m_select = getNewIndex(1);
                else
                {
                    m_select = (m_select + 1) % DRAVOVIA.Game.GameData.CHEKI_COUNT;
                    move(m_select);
                }
            }
            else if (GBInput.LeftTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Left snaps to the leftmost visible item, or steps back, wrapping from 0 to the
                // last cheki.
                if (isOutOfRange(m_select)) m_select = getNewIndex(-1);
                else
                {
                    m_select = (m_select - 1 + DRAVOVIA.Game.GameData.CHEKI_COUNT) % DRAVOVIA.Game.GameData.CHEKI_COUNT;
                    move(m_select);
                }
            }

            // Wheel up scrolls the view left and wheel down right; only the view moves, so the
            // cursor may leave the screen.
            if (GBInput.ScrollAxis > 0f) mouseDisplayControl(-1);
            else if (GBInput.ScrollAxis < 0f) mouseDisplayControl(1);

            // The highlight is refreshed every frame while selecting.
            updateItem();
        }

        /// <summary>
        /// The parameter is not read; the check uses m_select.
        /// </summary>
        private bool isOutOfRange(int index) => m_select < m_displayIndex || m_select > m_displayIndex + MAX_DISPLAY_COUNT - 1;

        private int getNewIndex(int direction)
        {
            if (direction >= 0) return m_displayIndex + MAX_DISPLAY_COUNT - 1;
            else return m_displayIndex;
        }

        private void updateItem()
        {
            for (int i = 0; i < m_chekiItems.Count; i++)
            {
                m_chekiItems[i].SetSelected(i == m_select);
            }
        }

        private void selectedRoutine()
        {
            if (GBInput.BTriggered || GBInput.RightClick)
            {
                deselectCheki();
            }
        }

        private void move(int index)
        {
            var oldDisplayindex = m_displayIndex;
            // Keeps index within the four visible slots, e.g. wrapping from the end to 0 resets
            // the view to 0, and index 5 with the view at 0 moves it to 2.
            if (index < m_displayIndex)
            {
                m_displayIndex = index;
            }
            else if (index >= m_displayIndex + MAX_DISPLAY_COUNT)
            {
                m_displayIndex = index - (MAX_DISPLAY_COUNT - 1);
            }

            if (m_displayIndex != oldDisplayindex)
            {
                playAnimation(m_displayIndex);
            }
        }

        private void mouseDisplayControl(int direction)
        {
            GBSystem.Instance.PlaySelectSE();
            var oldDisplayindex = m_displayIndex;
            if (direction > 0)
            {
                // Because of the wrap, scrolling past 8 returns to 0 and scrolling back from 0
                // goes to 8, so the index changes on every call.
                m_displayIndex = (m_displayIndex + 1) % MAX_SCROLL_COUNT;
            }
            else
            {
                m_displayIndex = (m_displayIndex - 1 + MAX_SCROLL_COUNT) % MAX_SCROLL_COUNT;
            }

            if (m_displayIndex != oldDisplayindex)
            {
                playAnimation(m_displayIndex);
            }
        }

        private void playAnimation(int nowCount)
        {
            // A running slide is completed at once so the new tween starts from its end position
            // rather than mid-way.
            if (m_isMoving)
            {
                m_chekiContainer.transform.DOComplete();
            }
            m_isMoving = true;
            // Each view step moves the container 460 to the left: view 2 puts it at start x - 920.
            // The bar shows view / 8, e.g. 4 gives 0.5.
            m_chekiContainer.transform.DOLocalMoveX(m_startPos.x - MOVE_DISTANCE * nowCount, 0.1f).Play().OnComplete(() => m_isMoving = false);
            m_scrollBar.SetBarPosition(m_displayIndex / (float)(MAX_SCROLL_COUNT - 1));
        }

        public void SelectCheki()
        {
            // A non-selectable item only beeps and the state stays SELECTING.
            if (m_chekiItems[m_select].IsSelectable)
            {
                GBSystem.Instance.PlayDecideSE();
                m_state = State.SELECTED;
                // The detail copy loads from GBSystem's game data at the current index and hides
                // its new label.
                m_selectedCheki.SetupCheki(GBSystem.Instance.RefGameData(), m_select);
                m_selectedCheki.SetNewLabelActive(false);
                m_chekiCanvas.gameObject.SetActive(true);
                m_chekiCanvas.DOFade(1f, FADE_DURATION).Play();
            }
            else GBSystem.Instance.PlayBeepSE();

        }

        private void deselectCheki()
        {
            GBSystem.Instance.PlayCancelSE();
            m_state = State.SELECTING;
            m_chekiCanvas.DOFade(0f, FADE_DURATION).Play().OnComplete(() => m_chekiCanvas.gameObject.SetActive(false));
        }

        public void Exit()
        {
            // Switching to NONE first stops input handling during the fade-out.
            m_state = State.NONE;
            GBSystem.Instance.PlayCancelSE();
            m_base.transform.DOLocalMove(m_iconPos, FADE_DURATION).Play();
            m_base.transform.DOScale(new Vector3(0.1f, 0.1f, 0.1f), FADE_DURATION).Play();
            m_baseCanvas.DOFade(0f, FADE_DURATION).Play().OnComplete(() => gameObject.SetActive(false));
            m_darken.DOFade(0f, FADE_DURATION).Play();

            // The container snaps back at once; Setup resets m_select and m_displayIndex on the
            // next open.
            m_chekiContainer.transform.localPosition = m_startPos;
            m_chekiItems.ForEach(x =>
            {
                x.SetSelected(false);
                x.PurgeTexture();
            });
            GBSystem.Instance.SetDisableInputTime(FADE_DURATION);
        }

        public void OnEnterButton(int index)
        {
            // Hover moves only the cursor, without scrolling the view; updateItem shows the
            // highlight on the next frame.
            if (m_state != State.SELECTING) return;
            GBSystem.Instance.PlaySelectSE();
            m_select = index;
        }

        public void OnClickButton()
        {
            if (m_state != State.SELECTING) return;
            SelectCheki();
        }

        /// <summary>
        /// Enables input handling, which Setup leaves off by setting NONE.
        /// </summary>
        public void SetSelectActive()
        {
            m_state = State.SELECTING;
        }
    }
}
