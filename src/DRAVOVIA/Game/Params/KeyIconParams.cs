/*
 * Key icon sprites grouped per item, each item holding an array of icons selected by an integer
 * type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// キーアイコンのパラメーター
    /// </summary>
    [System.Serializable]
    public class KeyIconParam
    {
        [SerializeField] string m_itemName;
        [SerializeField] Sprite[] m_sprites;
        
        public Sprite GetKeyIcon(int type)
        {
            // type indexes the array directly, so it must lie between 0 and the array length minus
            // one, or IndexOutOfRangeException is thrown.
            return m_sprites[type];
        }
    }

    /// <summary>
    /// キーアイコンパラメーター
    /// </summary>
    [CreateAssetMenu(menuName = "GB/Create KeyIconParams")]
    public class KeyIconParams : ScriptableObject
    {
        [SerializeField] List<KeyIconParam> m_keyIconParams;
        /// <summary>
        /// Exposes the list itself.
        /// </summary>
        public List<KeyIconParam> KeyIconParam => m_keyIconParams;
    }
}
