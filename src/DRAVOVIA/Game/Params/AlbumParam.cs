/*
 * Holds album entries that pair a sprite with a title message ID. The ID is stored in the asset as
 * a string and parsed into MSGID in both Unity serialization callbacks, so the unserialized
 * m_titleTextLabel is filled after loading and refreshed before saving. The base class reports no
 * mini-game and no swimwear through virtual properties, and MiniGameParam overrides both with its
 * own serialized fields.
 */
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// アルバム画像可能レベルのデータ
    /// </summary>
    [System.Serializable]
    public class AlbumParam : ISerializationCallbackReceiver
    {
        [SerializeField] string m_name; //!< 名前
        [SerializeField] Sprite m_sprite; //!< Sprite
        
        /// <summary>
        /// Not serialized; it is rebuilt from m_titleTextLabelString by the serialization
        /// callbacks.
        /// </summary>
        MSGID   m_titleTextLabel; //!< 名前の表示テキスト(ローカライズ対象MSGID)
        public Sprite Sprite { get { return m_sprite; } } //!< Sprite
        public MSGID  TitleTextLabel { get { return m_titleTextLabel; } } //!< 名前の表示テキスト(ローカライズ対象MSGID)

        /// <summary>
        /// localizeStringの文字列をMSGIDで返す
        /// </summary>
        /// <param name="textLabelString"></param>
        /// <returns></returns>
        private MSGID string2MSGID(string textLabelString)
        {
            if (textLabelString == null)
            {
                Debug.LogError("Invalid MSGID [textLabelString == null]");
                return MSGID.NONE;
            }

            // Enum.TryParse also accepts numeric strings, so a number parses even if it names no
            // defined MSGID.
            if (System.Enum.TryParse(textLabelString, out MSGID result))
            {
                return result;
            }

            // A string that matches no MSGID is logged as an error and resolved to NONE, so a bad
            // label shows up as a log entry and does not throw.
            Debug.LogError($"Invalid MSGID [{textLabelString}]");
            return MSGID.NONE;
        }

        /// <summary>
        /// unity serialize 開放前
        /// </summary>
        public void OnBeforeSerialize()
        {
            m_titleTextLabel = string2MSGID(m_titleTextLabelString);
        }
        /// <summary>
        /// unity serialize 開始後
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_titleTextLabel = string2MSGID(m_titleTextLabelString);
        }

        /// <summary>
        /// This is the serialized source of TitleTextLabel; its position after the callbacks has no
        /// effect on serialization.
        /// </summary>
        [SerializeField] string m_titleTextLabelString;

        //名前解決用
        public virtual MiniGameType MiniGameType => MiniGameType.NONE;
        /// <summary>
        /// Plain album entries, such as ASMR ones, keep these defaults.
        /// </summary>
        public virtual bool  IsSwimwear => false;
    }
    /// <summary>
    /// A mini-game album entry that takes its mini-game type and swimwear flag from the inspector.
    /// </summary>
    [System.Serializable]
    public class MiniGameParam : AlbumParam
    {
        [SerializeField] MiniGameType m_miniGameType;
        public override MiniGameType MiniGameType => m_miniGameType;
        [SerializeField] bool m_isSwimwear;
        public override bool IsSwimwear => m_isSwimwear;
    }
}
