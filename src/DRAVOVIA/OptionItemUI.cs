/*
 * Drives one row of an options menu, shown either as an eleven-step gauge (0 to 10) or as a
 * cycling list of text labels. SetupCallBack makes hover report this row's index and sends both
 * arrows to one left/right callback. SetupText or SetupGauge then stores the value, switches the
 * visible root and builds the looping glow and arrow tweens before redrawing. ChangeSelect steps
 * the value and redraws. SetSelected shows or hides the highlight and plays or pauses the glow
 * tweens, so a setup call must come first.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DRAVOVIA
{

    class OptionItemUI : PointerEvent
    {

        // 表示するモード切り分け
        private enum DisplayMode
        {
            GAUGE, // ゲージモード
            TEXT,  // テキストモード

        }

        // ゲージモード用定数
        // 上下に UI を拡大縮小して光らせている演出の
        // 拡大率と時間の設定
        private const float WAVE_END_SCALE_X = 1.02f;
        private const float WAVE_END_SCALE_Y = 1.17f;
        private const float WAVE_END_DURATION = 0.5f;

        // グラフィック
        [SerializeField] private TextLabel m_title;

        [SerializeField] private GameObject m_effRoot;
        [SerializeField] private Image m_effFade;

        [SerializeField] private GameObject m_on;
        [SerializeField] private GameObject m_gaugeRoot;
        [SerializeField] private RectMask2D m_gaugeMask;

        [SerializeField] private GameObject m_textRoot;
        [SerializeField] private TextLabel m_text;

        [SerializeField] private GameObject m_arrowRoot;
        [SerializeField] private OptionItemArrowUI m_leftArrow;
        [SerializeField] private OptionItemArrowUI m_rightArrow;
        [SerializeField] private List<Material> m_fontMaterials;

        // ポインタが入った時に実行するコールバック
        private Action<int> m_onEnterAction = null;

        // Vars
        private int m_index;
        /// <summary>
        /// Holds the current value: an index into m_labels in text mode, or a step from 0 to 10 in
        /// gauge mode.
        /// </summary>
        private int m_select;
        private List<MSGID> m_labels;

        private TweenerCore<Vector3, Vector3, VectorOptions> m_waveScaleXEffectCore = null;
        private TweenerCore<Vector3, Vector3, VectorOptions> m_waveScaleYEffectCore = null;
        private TweenerCore<Color, Color, ColorOptions> m_waveFadeEffectCore = null;

        private DisplayMode m_displayMode;


        //-------------------------------------
        // CallBackの設置
        public void SetupCallBack(int index, Action<int> onButtonAction, Action<bool> onArrowClickAction)
        {
            m_index = index;
            setOnEnterCallBack(onButtonAction);
            m_leftArrow.SetAction(onArrowClickAction, true);
            m_rightArrow.SetAction(onArrowClickAction, false);
        }


        //-------------------------------------
        // ゲージモードとテキストモードをセットアップする、


        // テキスト更新
        public void SetupText(MSGID title, int sel, List<MSGID> list)
        {
            m_title.Set(title);
            m_select = sel;
            m_labels = list;
            setupCommon(DisplayMode.TEXT);
        }

        // ゲージ更新
        public void SetupGauge(MSGID title, int num)
        {
            m_title.Set(title);
            // Gauge values outside 0..10 are clamped, so 14 becomes 10.
            m_select = Mathf.Clamp(num, 0, 10);
            setupCommon(DisplayMode.GAUGE);
        }

        // 表示モード共通のセットアップ
        void setupCommon(DisplayMode mode)
        {
            m_gaugeRoot.SetActive(mode == DisplayMode.GAUGE);
            m_textRoot.SetActive(mode == DisplayMode.TEXT);
            // The tweens below run on unscaled time (SetUpdate(true)), so they keep playing when
            // Time.timeScale is zero. SetLink ties their lifetime to this object.
            m_displayMode = mode;

            // 横に伸びるエフェクト準備
            m_waveScaleXEffectCore = m_effFade.transform.DOScaleX(WAVE_END_SCALE_X, WAVE_END_DURATION)
                .SetUpdate(true)
                .SetLoops(-1, LoopType.Restart)
                .SetLink(this.gameObject);

            // 縦伸びるエフェクト準備
            m_waveScaleYEffectCore = m_effFade.transform.DOScaleY(WAVE_END_SCALE_Y, WAVE_END_DURATION)
                .SetUpdate(true)
                .SetLoops(-1, LoopType.Restart)
                .SetLink(this.gameObject);

            // 明るく点灯するエフェクトを準備
            m_waveFadeEffectCore = m_effFade.DOFade(0f, WAVE_END_DURATION)
                .SetUpdate(true)
                .SetLoops(-1, LoopType.Restart)
                .SetLink(this.gameObject);

            // 矢印が大きくなったり小さくなったりするエフェクトを開始する
            {
                // The right arrow's X scale is negative, so it is drawn as a mirror of the left
                // one and must keep that sign whenever it is scaled.
                float scale = 1.15f;
                m_leftArrow.transform.DOScale(new Vector3(scale, scale, 1), 0.5f)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetUpdate(true)
                    .SetLink(this.gameObject)
                    .Play();

                m_rightArrow.transform.DOScale(new Vector3(-scale, scale, 1), 0.5f)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetUpdate(true)
                    .SetLink(this.gameObject)
                    .Play();
            }

            // 見た目更新
            updateDisplay();
        }

        // 現在の選択値を返す
        public int GetSelection()
        {
            return m_select;
        }


        //-------------------------------------
        // Private Method

        // ゲージの長さ調整や文字を書く
        void updateDisplay()
        {
            if (m_displayMode == DisplayMode.TEXT)
            {
                // m_select must be a valid index into the list passed to SetupText.
                m_text.Set(m_labels[m_select]);
            }
            else if (m_displayMode == DisplayMode.GAUGE)
            {
                // The gauge fill is set through the mask's right padding, 3 + (w − 8) × (1 −
                // select/10). With w 108 and select 4, per is 0.6 and the padding is 63. Select 10
                // leaves 3 and select 0 leaves w − 5.
                float per = 1f - m_select / 10f;
                float w = m_gaugeMask.rectTransform.rect.width;
                float offsetMin = 5;
                float offsetMax = 3;
                float value = offsetMax + (w - (offsetMin + offsetMax)) * per;

                m_gaugeMask.padding = new Vector4(0, 0, value, 0);

                // An arrow is hidden at the end of the range where no further step is possible in
                // its direction.
                m_leftArrow.gameObject.SetActive(m_select > 0);
                m_rightArrow.gameObject.SetActive(m_select < 10);
            }
        }

        // 値 1 をズラして値を更新して見た目を更新する
        public void ChangeSelect(bool left)
        {
            int inc = left ? -1 : 1;

            if (m_displayMode == DisplayMode.TEXT)
            {
                // 数を増やしたり減らしたりする。
                m_select = (m_select + inc + m_labels.Count) % m_labels.Count;
            }
            else if (m_displayMode == DisplayMode.GAUGE)
            {
                int next = Mathf.Clamp(m_select + inc, 0, 10);
                // At a gauge limit nothing changes, and the arrow pop below is skipped.
                if (m_select == next) return;

                m_select = next;
            }

            updateDisplay();

            // 矢印が前方に飛び出す演出
            Transform target = left ? m_leftArrow.transform : m_rightArrow.transform;
            float sign = left ? 1 : -1;
            float scale = 1.3f;
            // The scale is reset to rest (mirrored for the right arrow), then pops to 1.3 and back
            // once, as two yoyo loops of 0.05 s.
            target.localScale = new Vector3(1 * sign, 1, 1);
            target.DOScale(new Vector3(scale * sign, scale, 1), 0.05f)
                .SetLoops(2, LoopType.Yoyo)
                .SetUpdate(true)
                .SetAutoKill()
                .SetLink(this.gameObject)
                .Play();

        }

        // 選択されてそれかどうか..
        public void SetSelected(bool selected)
        {
            m_on.SetActive(selected);
            m_effRoot.SetActive(selected);
            m_arrowRoot.SetActive(selected);

            // The value text switches to the selected font material. The three glow tweens built
            // in setupCommon are resumed or paused, so they must already exist.
            m_text.SetMaterial(selected ? TextLabel.TextMaterial.FontSelected : TextLabel.TextMaterial.Font);
            if (selected)
            {
                m_waveScaleXEffectCore.Play();
                m_waveScaleYEffectCore.Play();
                m_waveFadeEffectCore.Play();
            }
            else
            {
                m_waveScaleXEffectCore.Pause();
                m_waveScaleYEffectCore.Pause();
                m_waveFadeEffectCore.Pause();
            }
        }


        // メニューに入る時に実行するコールバック
        void setOnEnterCallBack(Action<int> action)
        {
            m_onEnterAction = action;
        }

        protected override void OnEnter(PointerEventData eventData)
        {
            // Hovering reports this row's index. Clicking the row does nothing here; arrow clicks
            // are handled by OptionItemArrowUI.
            m_onEnterAction?.Invoke(m_index);
        }

        protected override void OnClick(PointerEventData eventData)
        {
        }

    } // class OptionItemUI
} // namespace DRAVOVIA
