/*
 * Fills one tutorial page: a label shows the given message and an image shows the given sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    // チュートリアルの1ページ (説明文と画像)
    public class TutorialItem : MonoBehaviour
    {
        [SerializeField] private TextLabel m_description;
        [SerializeField] private Image m_image;

        public void Setup(MSGID description, Sprite image)
        {
            m_description.Set(description);
            m_image.sprite = image;
        }
    }
}
