/*
 * Fills a selectable panel's label with a message or a price, or hides the text behind a lock
 * image, and toggles a selection image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    // 文字の入った選択できるパネル: ラベル1つと、選択中・ロック中の見た目の画像。
    public class TextPanel : MonoBehaviour
    {
        [SerializeField] private TextLabel m_label;
        [SerializeField] private Image m_selectedImage;     // 選択中だけ表示
        [SerializeField] private Image m_lockedImage;       // ロック中だけ表示

        public void Setup(MSGID id)
        {
            m_lockedImage.gameObject.SetActive(false);
            m_label.Set(id);
        }

        // 値段を表示する
        public void SetupPrice(int price)
        {
            m_lockedImage.gameObject.SetActive(false);
            // The money tag stays on the label through Set, so the currency-unit message is drawn
            // with this amount.
            m_label.SetMoneyTag(price);
            m_label.Set(MSGID.CURRENCY_UNIT);
        }

        // ロック中: 文字を消して鍵を表示する
        public void SetupLocked()
        {
            m_lockedImage.gameObject.SetActive(true);
            m_label.Set(MSGID.NONE);
        }

        public void SetSelected(bool selected)
        {
            m_selectedImage.gameObject.SetActive(selected);
        }
    }
}
