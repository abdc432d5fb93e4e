/*
 * An asset holding two arrays of album entries: ASMR ones as plain AlbumParam and mini-game ones
 * as MiniGameParam.
 */
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// AlbumParamのScriptable Object
    /// </summary>
    [CreateAssetMenu(menuName = "GB/Create AlbumParams")]
    public class AlbumParams : ScriptableObject
    {
        [SerializeField] AlbumParam[]     m_ASMRParams; //!< ASMR
        /// <summary>
        /// MiniGameParams returns this array typed as AlbumParam[] through array covariance, so
        /// readers get the overridden MiniGameType and IsSwimwear; storing a plain AlbumParam into
        /// it would throw ArrayTypeMismatchException.
        /// </summary>
        [SerializeField] MiniGameParam[]  m_miniGameParams; //!< ミニゲーム
        
        /// <summary>
        /// ASMR                        
        /// </summary>
        public AlbumParam[] ASMRParams => m_ASMRParams;
        /// <summary>
        /// ミニゲーム
        /// </summary>
        public AlbumParam[] MiniGameParams => m_miniGameParams;
        
    }
}
