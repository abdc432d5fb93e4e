/*
 * Displays one cheki slot from game data. The photo is rebuilt as a texture from raw RGBA bytes,
 * and the graffiti sprite and NEW label come from the slot's state. Each SetupCheki first destroys
 * the texture this item made earlier, so reusing the item for another slot doesn't keep old
 * textures alive. Empty slots hide the photo and graffiti and are not selectable.
 */
using UnityEngine;
using UnityEngine.UI;
using DRAVOVIA.Game;
using DRAVOVIA.Save;

namespace DRAVOVIA.ListSelector
{
    /// <summary>
    /// チェキ1枚分の表示 (写真・落書き・NEWラベル)
    /// </summary>
    public class ChekiItem : MonoBehaviour
    {
        [SerializeField] private RawImage m_photo;          // 写真
        [SerializeField] private Image m_graffiti;          // 落書き
        [SerializeField] private GameObject m_newLabel;     // 未読ラベル
        [SerializeField] private GameObject m_selected;     // 選択中の枠

        private Texture2D m_texture;
        private bool m_isSelectable;

        /// <summary> 写真が入っているか </summary>
        public bool IsSelectable { get { return m_isSelectable; } }

        /// <summary>
        /// ゲームデータのチェキ枠の写真を表示する
        /// </summary>
        public void SetupCheki(GameData gameData, int slot)
        {
            PurgeTexture();

            m_isSelectable = gameData.IsChekiValid(slot);
            m_photo.gameObject.SetActive(m_isSelectable);
            m_graffiti.gameObject.SetActive(m_isSelectable);
            // This is set before the early return, so an empty slot whose state is UNLOCKED_NEW
            // still shows the label.
            m_newLabel.SetActive(gameData.GetChekiUnlockState(slot) == GalleryUnlockState.UNLOCKED_NEW);

            if (!m_isSelectable)
            {
                return;
            }

            // 写真のバイナリ(RGBA)からテクスチャを作る
            m_texture = new Texture2D(GameData.CHEKI_WIDTH, GameData.CHEKI_HEIGHT, TextureFormat.RGBA32, false);
            // The data must hold CHEKI_WIDTH × CHEKI_HEIGHT × 4 bytes to fill an RGBA32 texture
            // without mipmaps. Apply then uploads it so the RawImage can draw it.
            m_texture.LoadRawTextureData(gameData.GetRawChekiData(slot));
            m_texture.Apply();
            m_photo.texture = m_texture;

            m_graffiti.sprite = GBSystem.Instance.RefChekiGraffitiParams().GetSprite(gameData.GetChekiGraffiti(slot));
        }

        public void SetNewLabelActive(bool active)
        {
            m_newLabel.SetActive(active);
        }

        public void SetSelected(bool selected)
        {
            m_selected.SetActive(selected);
        }

        /// <summary>
        /// 写真のテクスチャを破棄する
        /// </summary>
        public void PurgeTexture()
        {
            if (m_texture != null)
            {
                m_photo.texture = null;
                Destroy(m_texture);
                m_texture = null;
            }
        }

        public void ShowGraffiti()
        {
            m_graffiti.gameObject.SetActive(true);
        }

        public void HideGraffiti()
        {
            m_graffiti.gameObject.SetActive(false);
        }
    }
}
