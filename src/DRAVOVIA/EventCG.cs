/*
 * Shows event illustrations with a two-image cross-fade and marks them unlocked in the save data.
 * Show looks up the sprite list for a CG type and fades the front image (index 1) in over the back
 * image (index 0). It then copies the sprite to the back image and makes the front transparent
 * again, so the next Show can fade over it. Hide fades the back image, deactivates the object and
 * resets both images to transparent.
 */
using DG.Tweening;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Save;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    public class EventCG : MonoBehaviour
    {
        /// <summary>
        /// Each value is cast to int as the key for unlock state in the save data, so reordering
        /// the entries changes which saved state a type reads.
        /// </summary>
        public enum CGType
        {
            KANA_BIRTHDAY,
            KANA_HOLIDAY_AFTER_1,
            KANA_HOLIDAY_AFTER_2,
            KANA_PROPOSE,

            KANA_EPILOGUE,
            KANA_ASMR_1,
            KANA_ASMR_2,

            RIN_BIRTHDAY,
            RIN_HOLIDAY_AFTER_1,
            RIN_HOLIDAY_AFTER_2,
            RIN_PROPOSE,

            RIN_EPILOGUE,
            RIN_ASMR_1,
            RIN_ASMR_2,

            MIUKA_BIRTHDAY,
            MIUKA_HOLIDAY_AFTER_1,
            MIUKA_HOLIDAY_AFTER_2,
            MIUKA_PROPOSE,

            MIUKA_EPILOGUE,
            MIUKA_ASMR_1,
            MIUKA_ASMR_2,

            PROLOGUE,
            HAREM_PROPOSE,
            HAREM_EPILOGUE,

            NUM
        }

        [SerializeField] EventCGParams m_param;
        [SerializeField] List<Image> m_image;

        const float FADE_DURATION = 1.0f;

        /// <summary>
        /// 表示
        /// </summary>
        /// <param name="index"></param>
        public void Show(CGType type, int index, bool immediate)
        {
            gameObject.SetActive(true);
            // Uses the first parameter entry whose Type matches, and index selects one sprite from
            // that entry's list.
            m_image[1].sprite = m_param.Params.Where(x => x.Type == type).FirstOrDefault().Sprites[index];

            m_image[1].DOFade(1, immediate ? 0.01f : FADE_DURATION).OnComplete(() =>
            {
                m_image[0].sprite = m_image[1].sprite;
                m_image[0].color = new Color(1, 1, 1, 1);
                m_image[1].color = new Color(1, 1, 1, 0);
            }).Play();

            var save = GBSystem.Instance.RefSaveData();

            // Only LOCKED changes to UNLOCKED_NEW, so repeated Show calls for an already unlocked
            // CG leave its state alone.
            if (save.GetEventCGUnlockState((int)type) == GalleryUnlockState.LOCKED)
            {
                Debug.Log(string.Format("EventCG [{0}] Unlock", type));
                save.SetEventCGUnlockState((int)type, GalleryUnlockState.UNLOCKED_NEW);
            }
        }

        /// <summary>
        /// 非表示
        /// </summary>
        public void Hide(bool immediate)
        {
            var duration = immediate ? 0 : FADE_DURATION;
            // This fades only to alpha 0.01; the completion callback then sets both images fully
            // transparent.
            m_image[0].DOFade(0.01f, duration).OnComplete(() =>
            {
                gameObject.SetActive(false);
                m_image.ForEach(x => x.color = new Color(1, 1, 1, 0));
            }).Play();
        }

        public EventCGParams GetEventCGParams()
        {
            return m_param;
        }
    }
}
