/*
 * Renders one row of the back log. It holds a name message and a text message, draws them through
 * the conversation panel, and switches the panel between its normal look and its back-log-selected
 * look. Init must run once before Set, because Set, SetSelected and the icon methods drive tweens
 * that only Init creates. The owning list supplies callbacks through SetCallBack: a pointer
 * entering the row reports its index, and a left click fires the click callback. The owner then
 * pushes focus back through SetSelected.
 */
namespace DRAVOVIA.BackLog
{
    using DRAVOVIA.Game;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using System;
    using DG.Tweening;
    using DG.Tweening.Core;
    using DG.Tweening.Plugins.Options;


    /// <summary> バックログ １行分 </summary>
    public class BackLogItem :PointerEvent
    {
        [SerializeField] private ConversationWindowPanel m_panel;
        [SerializeField] private Image m_eff;
        [SerializeField] private Image m_sound;

        private MSGID m_name;
        private MSGID m_text;
        private int m_textLength;

        /// <summary>
        /// Ripple tweens on m_eff that loop forever. They play only while the row is selected and
        /// are paused otherwise.
        /// </summary>
        private TweenerCore<Vector3, Vector3, VectorOptions> m_waveScaleXEffectCore;
        private TweenerCore<Vector3, Vector3, VectorOptions> m_waveScaleYEffectCore;
        private TweenerCore<Color, Color, ColorOptions> m_waveFadeEffectCore;

        /// <summary>
        /// Pulse tweens on the voice icon that loop forever. PlaySoundIconAnim starts them and
        /// RewindSoundIconAnim resets them.
        /// </summary>
        private TweenerCore<Vector3, Vector3, VectorOptions> m_soundScaleXEffectCore;
        private TweenerCore<Vector3, Vector3, VectorOptions> m_soundScaleYEffectCore;

        private const float WAVE_END_SCALE_X = 1.2f;
        private const float WAVE_END_SCALE_Y = 1.2f;
        private const float WAVE_END_DURATION = 0.5f;

        private const float SOUND_END_SCALE = 1.1f;
        private const float SOUND_END_DURATION = 0.5f;

        /// <summary>
        /// This row's position, passed to the enter callback so the owner can tell which row the
        /// pointer reached.
        /// </summary>
        private int m_itemIndex = 0;
        private Action<int> m_onEnterAction;
        private Action m_onClickAction;
        /// <summary>
        /// The last look applied by SetSelected, so a repeated call with the same value can skip
        /// redrawing the panel.
        /// </summary>
        private bool m_selected = false;


        /// <summary> 初期化 </summary>
        public void Init()
        {
            // The effect image grows to 1.2 times its size while fading to transparent over 0.5 s.
            // It then jumps back and repeats (Restart), giving an expanding ring.
            m_waveScaleXEffectCore = m_eff.transform.DOScaleX(WAVE_END_SCALE_X, WAVE_END_DURATION).SetLoops(-1, LoopType.Restart);
            m_waveScaleYEffectCore = m_eff.transform.DOScaleY(WAVE_END_SCALE_Y, WAVE_END_DURATION).SetLoops(-1, LoopType.Restart);
            m_waveFadeEffectCore = m_eff.DOFade(0.0f, WAVE_END_DURATION).SetLoops(-1, LoopType.Restart);

            // The voice icon swings between its starting scale and 1.1 every 0.5 s, going back and
            // forth (Yoyo) instead of jumping back.
            m_soundScaleXEffectCore = m_sound.transform.DOScaleX(SOUND_END_SCALE, SOUND_END_DURATION).SetLoops(-1, LoopType.Yoyo);
            m_soundScaleYEffectCore = m_sound.transform.DOScaleY(SOUND_END_SCALE, SOUND_END_DURATION).SetLoops(-1, LoopType.Yoyo);
        }


        /// <summary>
        /// セット
        /// </summary>
        /// <param name="name">キャラクター名メッセージ</param>
        /// <param name="text">テキストメッセージ</param>
        /// <param name="index">バックログアイテム番号</param>
        public void Set(MSGID name, MSGID text, int index)
        {
            m_itemIndex = index;
            m_name = name;                          // name を、そのまま SetConversationMessage に投げたい所だが、GetConversationData をしないと、name: などのセリフ用情報が入らないので、ここに投げる。
            m_text = text;
            // The length of the resolved text is stored here, so every redraw in SetSelected can
            // pass it to the panel without looking the text up again.
            m_textLength = (GBSystem.Instance.RefMessage().RefText(m_text, -1)).Length;

            // The voice icon is shown only when the speaker's name message has a voice asset.
            m_sound.gameObject.SetActive(HasVoice());

            // A reused row may have been left mid-pulse. Rewinding puts the icon back at its start
            // scale and leaves the pulse paused.
            RewindSoundIconAnim();

            // force is required here: a row that was already unselected would otherwise return
            // early and keep showing its previous name and text.
            SetSelected(false, true);
        }


        /// <summary> 選択中かどうかのセッター </summary>
        public void SetSelected(bool selected, bool force = false)
        {
            //同じ値の時はreturn
            if (!force && m_selected == selected)
            {
                return;
            }
            var type = (selected) ? (ConversationWindowPanel.PanelType.BackLogSelected) : (ConversationWindowPanel.PanelType.Normal);
            // The whole panel is redrawn on every change of selection, with white passed for both
            // colour arguments.
            m_panel.Set(m_name, m_text, m_textLength, Color.white, Color.white, type);

            if (selected)
            {
                m_waveScaleXEffectCore.Play();
                m_waveScaleYEffectCore.Play();
                m_waveFadeEffectCore.Play();
            }
            else
            {
                // Pausing rather than rewinding freezes the ripple at its current scale and alpha
                // until the row is selected again.
                m_waveScaleXEffectCore.Pause();
                m_waveScaleYEffectCore.Pause();
                m_waveFadeEffectCore.Pause();
            }

            m_selected = selected;
        }


        /// <summary> 音声再生アイコンのアニメーションを再生 </summary>
        public void PlaySoundIconAnim()
        {
            m_soundScaleXEffectCore.Play();
            m_soundScaleYEffectCore.Play();
        }


        /// <summary> 音声再生アイコンのアニメーションを停止 </summary>
        public void RewindSoundIconAnim()
        {
            m_soundScaleXEffectCore.Rewind(true);
            m_soundScaleYEffectCore.Rewind(true);
        }


        /// <summary> 表示 </summary>
        public void Show()
        {
            base.gameObject.SetActive(true);
        }


        /// <summary> 非表示 </summary>
        public void Hide()
        {
            base.gameObject.SetActive(false);
        }


        /// <summary>
        /// コールバック処理セット
        /// </summary>
        /// <param name="onEnter">ポインタ―がオブジェクト内に入った時の処理</param>
        /// <param name="onClick">クリックした時の処理</param>
        public void SetCallBack(Action<int> onEnter, Action onClick)
        {
            setOnEnterCallBack(onEnter);
            setOnClickCallBack(onClick);
        }


        private void setOnEnterCallBack(Action<int> action)
        {
            m_onEnterAction = action;
        }


        private void setOnClickCallBack(Action action)
        {
            m_onClickAction = action;
        }


        /// <summary> フォーカスしたイベント </summary>
        protected override void OnEnter(PointerEventData eventData)
        {
            // Reports this row's index so the owner can move the selection to it. Nothing happens
            // if no callback was set.
            m_onEnterAction?.Invoke(m_itemIndex);
        }


        /// <summary> クリックした時のイベント </summary>
        protected override void OnClick(PointerEventData eventData)
        {
            // Only the left button fires the click callback; other buttons are ignored.
            if(eventData.button == PointerEventData.InputButton.Left)
            {
                m_onClickAction?.Invoke();
            }
        }


        /// <summary> テキストメッセージ ID の取得 </summary>
        public MSGID GetTextID()
        {
            return m_text;
        }


        /// <summary> キャラクター ID の取得 </summary>
        public CharID GetCharID()
        {
            var message = GBSystem.Instance.RefMessage();
            return message.MSGIDToCharId(m_name);
        }


        /// <summary> 音声アセットがあるかどうかの判定 </summary>
        public bool HasVoice()
        {
            var message = GBSystem.Instance.RefMessage();
            return message.HasVoice(m_name);
        }
    }
}
