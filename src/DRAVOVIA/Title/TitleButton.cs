/*
 * A title screen button. Setup gives it its own copy of a material and a looping fade on its
 * effect image, and must run before SetSelected. Selection toggles the effect and bunny objects
 * and a gradient flag in the shader. A separate press animation scales the button and flashes an
 * overlay. All tweens run on unscaled time, so they still animate while the game is paused.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using DRAVOVIA.ListSelector;

namespace DRAVOVIA.Title
{
    public class TitleButton : PointerEvent
    {
        [SerializeField] private Image m_base;
        [SerializeField] private GameObject m_bunnyContainer;
        [SerializeField] private GameObject m_effectContainer;
        [SerializeField] private Image m_effect;
        [SerializeField] private Image m_flash;
        [SerializeField] private TextLabel m_textLabel;
        [SerializeField] private Material m_material;

        [SerializeField] private UnityEvent m_onEnterEvent;
        [SerializeField] private UnityEvent m_onClickEvent;

        Tweener m_fadeEffectCore;


        public void Setup(bool isSelectable)
        {
            // The copy lets each button set its shader flag without changing other buttons that
            // share m_material; OnDestroy frees the copy.
            m_base.material = new Material(m_material);
            // Fades the effect to alpha 0 over 1 s and back, endlessly; SetSelected plays and
            // pauses it.
            m_fadeEffectCore = m_effect.DOFade(0f, 1f)
                                       .SetUpdate(true)
                                       .SetLoops(-1, LoopType.Yoyo)
                                       .SetLink(gameObject);
            // Unselectable buttons get gray text; nothing else here blocks them.
            m_textLabel.SetColor(isSelectable ? Color.white : Color.gray);
        }

        private void OnDestroy()
        {
            // Setupで作ったマテリアルを破棄する
            Destroy(m_base.material);
        }

        public void SetSelected(bool selected)
        {
            // The effect container's active state is the stored selection, so repeated calls do
            // nothing.
            if (m_effectContainer.activeSelf == selected) { return; }
            setSelectedEffect(selected);
            if (selected)
            {
                m_fadeEffectCore.Play();
            }
            else
            {
                m_fadeEffectCore.Pause();
            }
        }
        /// <summary>
        /// 選択された場合のボタン画像をセットする関数
        /// </summary>
        private void setSelectedEffect(bool isSelected)
        {
            m_effectContainer.SetActive(isSelected);
            m_bunnyContainer.SetActive(isSelected);
            // The property name must match the shader exactly; 1 turns the gradient on and 0 turns
            // it off.
            m_base.material.SetFloat("_GradationEneble", isSelected ? 1 : 0);
        }

        // 決定ボタンを押した時のエフェクト
        public void PlayPressedEffect() {
            // Two yoyo loops shrink the button to 0.9 and back, taking 0.4 s in total.
            transform.DOScale(0.9f, 0.2f).SetUpdate(true).SetLoops(2, LoopType.Yoyo).SetLink(gameObject).Play();
            m_flash.gameObject.SetActive(true);
            // The flash is hidden when its fade ends, and its alpha is reset to 1 so the next
            // press starts fully visible.
            m_flash.DOFade(0f, 0.4f).SetUpdate(true).SetLink(gameObject).Play().OnComplete(
                () =>
                {
                    m_flash.gameObject.SetActive(false);
                    m_flash.color = new Color(1f, 1f, 1f, 1f);
                }
            );
            // Two loops of 0.4 s grow the flash to 1.2 and back, but it is hidden at 0.4 s, so
            // only the growth is seen.
            m_flash.transform.DOScale(1.2f, 0.4f).SetUpdate(true).SetLoops(2, LoopType.Yoyo).SetLink(gameObject).Play();
        }

        protected override void OnEnter(PointerEventData eventData)
        {
            m_onEnterEvent?.Invoke();
        }

        protected override void OnClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_onClickEvent?.Invoke();
            }
        }
    }
}
