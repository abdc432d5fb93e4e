/*
 * A confirmation dialog that also shows an item picture. The sprite passed to SetItemSprite is
 * copied into the image on Enter and then cleared, and the bottom line turns white in the bar and
 * black elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    /// <summary>
    /// アイテム確認ダイアログ
    /// </summary>
    public class ItemConfirmDialog : ConfirmDialog
    {
        #region SERIALIZE_FIELD

        [SerializeField] private Image m_itemImg;       // アイテムのイメージ画像
        [SerializeField] private Image m_bottomLine;    // ウィンドウ下の横線

        private Sprite m_itemSprite; // 表示するアイテムのスプライト

        #endregion

        /// <summary>
        /// 表示するアイテムのスプライトを設定
        /// </summary>
        /// <param name="sprite">表示アイテムのスプライト</param>
        public override void SetItemSprite(Sprite sprite)
        {
            m_itemSprite = sprite;
        }

        public override void Enter()
        {
            base.Enter();

            var isInBar = GBSystem.Instance.RefGameData().IsInBar();

            m_bottomLine.color = isInBar ? Color.white : Color.black;

            setImage();
        }

        /// <summary>
        /// アイテムのスプライトをImageに反映する
        /// </summary>
        private void setImage()
        {
            // Because the sprite is cleared after use, every Enter needs a fresh SetItemSprite
            // call. Without one it logs an error and the image keeps its previous sprite.
            if (m_itemSprite != null)
            {
                m_itemImg.sprite = m_itemSprite;
                m_itemSprite = null;
            }
            else
            {
                Debug.LogError("plz set image");
            }
        }
    }
}
