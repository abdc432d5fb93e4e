/*
 * Cheki board graffiti sprites, grouped into sets that each hold normal and drunk lists in
 * Japanese and in another language. GetSprite turns one flat graffiti number into a sprite: the
 * sets are laid end to end, and inside a set the normal sprites come before the drunk ones. All
 * counts come from the Japanese lists, so the other-language lists must be at least as long. The
 * language is read from the save data on every access.
 */
using System;
using System.Collections.Generic;
using DRAVOVIA.Save;
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// チェキボードの落書き定義
    /// </summary>
    [System.Serializable]
    public class Graffitis
    {
        [SerializeField] List<Sprite> m_normal;
        [SerializeField] List<Sprite> m_drunk;
        [SerializeField] List<Sprite> m_normalEn;
        [SerializeField] List<Sprite> m_drunkEn;

        /// <summary>
        /// Any language other than Japanese uses the En lists.
        /// </summary>
        bool IsJp => GBSystem.Instance.RefSaveData().GetLanguage() == Language.Japanese;
        public List<Sprite> NormalGraffiti => IsJp ? m_normal : m_normalEn;
        public List<Sprite> DrunkGraffiti => IsJp ? m_drunk : m_drunkEn;
        /// <summary>
        /// Counts always come from the Japanese lists, whatever the current language.
        /// </summary>
        public int NormalCount => m_normal.Count;
        public int DrunkCount => m_drunk.Count;
        public int AllCount => NormalCount + DrunkCount;
        
    }

    /// <summary>
    /// チェキボードの落書きパラメーター
    /// </summary>
    [CreateAssetMenu(menuName = "GB/Create Cheki Graffiti Params")]
    public class ChekiGraffitiParams : ScriptableObject
    {
        [SerializeField] List<Graffitis> m_params;

        /// <summary>
        /// 解放されている落書きのSpriteを取得する
        /// </summary>
        /// <param name="graffitiNo"></param>
        /// <returns></returns>
        public Sprite GetSprite(int graffitiNo)
        {
            // Example: with sets of AllCount 5 (3 normal, 2 drunk) and 4, graffitiNo 6 skips the
            // first set and becomes 1, then picks index 1 of the second set's normal list if that
            // list has at least 2 sprites.
            for(int setNo = 0; setNo < m_params.Count; setNo++)
            {
                //範囲内にいなかったらとばす
                if (graffitiNo >= m_params[setNo].AllCount)
                {
                    graffitiNo -= m_params[setNo].AllCount;
                    continue;
                }

                Graffitis graffitis = m_params[setNo];
                //ノーマルかどうか判定　(true:ノーマル、false:ドランク)
                if(graffitiNo < graffitis.NormalCount)
                {
                    return graffitis.NormalGraffiti[graffitiNo];
                }
                else
                {
                    // Drunk sprites are numbered after the normal ones, so the normal count is
                    // subtracted.
                    return graffitis.DrunkGraffiti[graffitiNo - graffitis.NormalCount];
                }
            }

            // A number at or above AllGraffitisCount runs past every set and gets null.
            return null;
        }

        /// <summary>
        /// 落書きの総数
        /// </summary>
        /// <returns></returns>
        public int AllGraffitisCount()
        {
            int ret = 0;
            // Total of AllCount over all sets, which is one more than the highest number GetSprite
            // accepts.
            m_params.ForEach(x => ret += x.AllCount);
            return ret;
        }
    }
}
