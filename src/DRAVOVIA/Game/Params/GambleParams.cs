/*
 * Donation amounts for each gambling rank, each made of a base amount and a random extra, stored
 * in an asset list and read by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// ギャンブル時の献金ランク情報
    /// </summary>
    [System.Serializable]
    public class GambleParam
    {
        [SerializeField] int   m_base; //!< 基本行動で得られる額
        [SerializeField] int m_random; //!< ランダムで加算される額
        
        public int BaseAmount   => m_base;
        public int RandomAmount => m_random;
    }

    /// <summary>
    /// GambleParamのScriptableObject
    /// </summary>
    [CreateAssetMenu(menuName = "GB/Create Gamble Params")]
    public class GambleParams : ScriptableObject
    {
        [SerializeField] List<GambleParam>   m_params; //!< ギャンブル時の献金ランク情報

        public int Length => m_params.Count;
        /// <summary>
        /// There is no range check: an index outside 0 to Length-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public GambleParam Get(int index) => m_params[index];
    }

}
