/*
 * Shows a message chosen by ID, in the saved language, on a TextMeshPro label. Start draws a
 * message fixed in the prefab, and Set replaces it and can cap the characters shown. Number,
 * string and money tags stay on the label and are pushed into the message lookup before every
 * draw, so tag setters work before or after Set. The first draw subscribes to language changes and
 * redraws when the language differs.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using TMPro;
using DRAVOVIA.Save;

namespace DRAVOVIA
{
    // MSGID の文をセーブの言語で TextMeshProUGUI に表示するラベル。
    // タグ (<NUM>/<STRING>/<MONEY>) はラベルが覚えていて、Set の前でも後でも効く。言語が変わると描き直す。
    public class TextLabel : MonoBehaviour
    {
        // m_materials の添字
        public enum TextMaterial
        {
            Font,
            FontSelected,
            DEFAULT,
            BORDER,
            BORDER_YELLOW,
        }

        [SerializeField] private TextMeshProUGUI m_text;
        [SerializeField] private MSGID m_id = MSGID.NONE;           // プレハブで決まっている文 (NONE なら Set まで触らない)
        [SerializeField] private List<Material> m_materials = new List<Material>();

        private int m_count = -1;               // 表示する文字数 (-1 = 全部)
        /// <summary>
        /// refresh draws nothing while this is false, so a tag set earlier is only stored until Set
        /// or Start.
        /// </summary>
        private bool m_isSet = false;
        private int? m_numberTag = null;
        private string m_stringTag = null;
        private int? m_moneyTag = null;
        /// <summary>
        /// Language of the last draw; a change event carrying the same language is skipped.
        /// </summary>
        private Language m_language;
        private bool m_subscribed = false;

        // プレハブで文が決まっていて、まだ Set されていなければ表示する
        private void Start()
        {
            // A Set before Start has already drawn its message, so this would only overwrite it.
            if (!m_isSet && m_id != MSGID.NONE)
            {
                m_isSet = true;
                refresh();
            }
        }

        #region 表示
        public void Set(MSGID id, int count = -1)
        {
            m_id = id;
            m_count = count;
            m_isSet = true;
            refresh();
        }

        public void SetNumberTag(int number)
        {
            m_numberTag = number;
            refresh();
        }

        public void SetStringTag(string text)
        {
            m_stringTag = text;
            refresh();
        }

        public void SetMoneyTag(int money)
        {
            m_moneyTag = money;
            refresh();
        }

        private void refresh()
        {
            if (!m_isSet)
            {
                return;
            }

            var sys = GBSystem.Instance;
            var msg = sys.RefMessage();
            m_language = sys.RefSaveData().GetLanguage();

            // MessageManager のタグは次の RefText 1回分なので、描くたびに入れ直す
            if (m_numberTag != null) msg.SetNumberTag(new List<int> { m_numberTag.Value });
            if (m_stringTag != null) msg.SetStringTag(new List<string> { m_stringTag });
            if (m_moneyTag != null) msg.SetMoneyTag(m_moneyTag);

            m_text.text = msg.RefText(m_id, m_count);

            // Subscribing once keeps one handler however often the label redraws; AddTo ends it
            // with this component.
            if (!m_subscribed)
            {
                m_subscribed = true;
                sys.RefSaveData().OnLanguageChanged()
                    .Subscribe(lang =>
                    {
                        if (lang != m_language) refresh();
                    })
                    .AddTo(this);
            }
        }
        #endregion

        #region 見た目
        public void SetColor(Color color)
        {
            m_text.color = color;
        }

        // "#rrggbb" または "#rrggbbaa"
        public void SetColor(string html)
        {
            // "#ff8000" gives red 1, green 128/255 ≈ 0.50 and blue 0; with only six digits alpha
            // is 1.
            var hex = html.TrimStart('#');
            float part(int i) => System.Convert.ToInt32(hex.Substring(i * 2, 2), 16) / 255f;
            m_text.color = new Color(part(0), part(1), part(2), hex.Length >= 8 ? part(3) : 1f);
        }

        public void SetMaterial(TextMaterial material)
        {
            // Slots follow TextMaterial's order, from slot 0 Font to slot 4 BORDER_YELLOW; a
            // missing or null slot leaves the material unchanged.
            int index = (int)material;
            if (index < m_materials.Count && m_materials[index] != null)
            {
                m_text.fontSharedMaterial = m_materials[index];
            }
        }
        #endregion

        #region 大きさ
        public Vector2 GetTextSize()
        {
            return m_text.GetPreferredValues();
        }

        public int GetLineCount()
        {
            return m_text.textInfo.lineCount;
        }

        public float GetFontSize()
        {
            return m_text.fontSize;
        }
        #endregion
    }
}
