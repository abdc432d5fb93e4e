/*
 * Keeps an Image's sprite matched to the current language by listening for language changes from
 * the save data.
 */
using DRAVOVIA.Save;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    public class LocalizableImage : MonoBehaviour
    {
        [SerializeField] Image m_image;
        [SerializeField] System.Collections.Generic.List<Sprite> m_sptites;

        void Awake()
        {
            GBSystem.Instance.RefSaveData().OnLanguageChanged()
             .Subscribe(lang =>
             {
                 // The language value cast to int indexes the list, so sprites must be ordered to
                 // match it. AddTo disposes the subscription when this component is destroyed.
                 m_image.sprite = m_sptites[(int)lang];
             })
             .AddTo(this);
        }
    }
}
