/*
 * A selectable icon button for a list UI. Selecting it shows its cursor images, loops a pulse on
 * the cursor and plays a one-time punch on the icon. Deselecting hides the cursor images, rewinds
 * the punch and pauses the pulse. Start builds both tweens once, and SetSelected reuses them.
 * Pointer enter and left clicks are forwarded to UnityEvents assigned in the inspector.
 */
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DRAVOVIA.ListSelector
{
    /// <summary>
    /// アイコンアプリのボタンUI
    /// </summary>
    public class AppIconItem : PointerEvent
    {
        [UnityEngine.SerializeField] private Image m_cursor;
        [UnityEngine.SerializeField] private Image m_textCursor;
        [UnityEngine.SerializeField] private Image m_cursorEffect;
        [UnityEngine.SerializeField] private Image m_icon;
        [UnityEngine.SerializeField] private Image m_noticeIcon;

        [UnityEngine.SerializeField] private UnityEvent m_onEnterEvent;
        [UnityEngine.SerializeField] private UnityEvent m_onClickEvent;

        /// <summary>
        /// ICON_MAX_SIZE is the punch amount added to the icon's scale on x and y, not a final
        /// size; the z component is 0 so depth is untouched.
        /// </summary>
        private const float ICON_MAX_SIZE = 0.1f;
        private const float ICON_DURATION = 0.2f;
        private const float CURSOR_MAX_SIZE = 1.03f;
        private const float CURSOR_DURATION = 0.4f;
        private bool m_isSelectable = true;
        public bool IsSelectable => m_isSelectable;

        private Tweener m_cursorCore;
        private Tweener m_punchScaleCore;

        private void Start()
        {
            // Yoyo with -1 loops scales the cursor up to 1.03 over 0.4 s and back, endlessly,
            // until SetSelected pauses it; SetLink ties the tween's life to this object.
            m_cursorCore = m_cursor.transform.DOScale(new UnityEngine.Vector3(CURSOR_MAX_SIZE, CURSOR_MAX_SIZE, 0.0f), CURSOR_DURATION)
                                                .SetLink(gameObject).SetLoops(-1, LoopType.Yoyo);
            // アイコンの揺れるアニメーション
            m_punchScaleCore = m_icon.transform.DOPunchScale(new UnityEngine.Vector3(ICON_MAX_SIZE, ICON_MAX_SIZE, 0.0f), ICON_DURATION)
                                                .SetLink(gameObject).SetAutoKill(false);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Setup(bool active)
        {
            // Inactive items are drawn at half alpha; the colour is also reset to white, which
            // clears any earlier tint.
            float alpha = active ? 1.0f : 0.5f;
            m_icon.color = new UnityEngine.Color(1, 1, 1, alpha);
            // m_isSelectable is only read through IsSelectable; Setup changes nothing else about
            // input.
            m_isSelectable = active;
        }

        /// <summary>
        /// プレイヤーが選択中かどうか
        /// </summary>
        public void SetSelected(bool selected)
        {
            // The cursor effect's active state doubles as the stored selection, so repeated calls
            // with the same value do not restart the punch.
            if (m_cursorEffect.gameObject.activeSelf == selected) { return; }
            SetCursorActive(selected);
            if (selected)
            {
                m_punchScaleCore.Play();
                m_cursorCore.Play();
            }
            else
            {
                // Rewind returns the icon to its starting scale so the next selection punches from
                // rest; the cursor pulse is only paused and resumes where it stopped.
                m_punchScaleCore.Rewind();
                m_cursorCore.Pause();
            }

        }

        /// <summary>
        /// お知らせアイコンのアクティブ状態を設定
        /// </summary>
        public void SetNoticeIconActive(bool active)
        {
            m_noticeIcon.gameObject.SetActive(active);
        }

        /// <summary>
        /// カーソルのアクティブ状態を設定
        /// </summary>
        public void SetCursorActive(bool isActive)
        {
            m_cursor.gameObject.SetActive(isActive);
            m_cursorEffect.gameObject.SetActive(isActive);
            m_textCursor.gameObject.SetActive(isActive);
        }



        protected override void OnEnter(PointerEventData eventData)
        {
            m_onEnterEvent?.Invoke();
        }

        protected override void OnClick(PointerEventData eventData)
        {
            // Only the left button fires the click event; right and middle clicks are ignored.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_onClickEvent?.Invoke();
            }

        }
    }
}
