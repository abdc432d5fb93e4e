/*
 * A save slot: game data plus a validity flag and the time it was saved. UpdateData copies the
 * given game data in, marks the slot valid and stamps the current local time, while Invalidate
 * re-initializes the data and clears the flag.
 */
namespace DRAVOVIA.Game
{
    /// <summary>
    /// 複数セーブのデーター
    /// </summary>
    [System.Serializable]
    public class SavedGameData : GameData
    {
        private bool m_isValid;
        private System.DateTime m_saveDate;

        /// <summary>
        /// セーブデータをInvalidにする。新規データ
        /// </summary>
        public void Invalidate()
        {
            // m_saveDate is left as it was, so GetDate still returns the last save time after
            // invalidation.
            Initialize(false);
            m_isValid = false;
        }

        /// <summary>
        /// ゲームデータを元にセーブデータを更新する
        /// </summary>
        /// <param name="dat"></param>
        public void UpdateData(GameData dat)
        {
            CopyFrom(dat);
            m_isValid = true;
            // DateTime.Now gives local time.
            m_saveDate = System.DateTime.Now;
        }

        /// <summary>
        /// セーブデータが有効かどうか
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return m_isValid;
        }
        
        /// <summary>
        /// セーブ日時取得
        /// </summary>
        /// <returns></returns>
        public System.DateTime GetDate()
        {
            return m_saveDate;
        }
    }
}
