/*
 * Conversation definitions, one per MSGID, each naming the speaking character and its facial, eye
 * and motion settings. The ID is stored as a string and parsed every time GetMsgid is called, so
 * Find parses each entry it visits until one matches. The constructor builds an entry holding a
 * shortened preview of the text.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// CSVからエクセルでマクロ組んで出力されるから会話定義元データ
    /// MSGIDと一対一
    /// </summary>
    [System.Serializable]
    public class ConversationParam
    {
        [SerializeField] string  m_text;
        
        /// <summary>
        /// Parsed by GetMsgid; kept as a string so entries still load if MSGID values change.
        /// </summary>
        [SerializeField] string  m_msgidStr; //!< MSGIDの文字列

        [SerializeField] CharID m_charID; //!< 表示されるキャラ
        
        [SerializeField] DRAVOVIA.Scene.EnvSceneBase.FACIAL m_facial; //!< 顔表現(自動制御になるもの含む)
        [SerializeField] DRAVOVIA.Scene.EnvSceneBase.EYE    m_eye; //!< 目線(自動制御になるもの含む)
        [SerializeField] DRAVOVIA.Scene.EnvSceneBase.MOTION m_motion; //!< モーション(自動制御になるもの含む)
		
        /// <summary>
        /// MSGID取得
        /// </summary>
        /// <returns></returns>
        public MSGID GetMsgid()
        {
            // Enum.TryParse returns false for null or unmatched strings, and those become NONE
            // without any log, unlike the other parameter classes.
            if(System.Enum.TryParse(m_msgidStr, out MSGID result))
            {
                return result;
            }

            return MSGID.NONE;
        }

        public string Text => m_text; // デバッグ用文字列
        public string MsgIDStr => m_msgidStr; // デバッグ用文字列
        public CharID CharID => m_charID;
        public DRAVOVIA.Scene.EnvSceneBase.FACIAL Facial => m_facial;
        public DRAVOVIA.Scene.EnvSceneBase.EYE Eye => m_eye;
        public DRAVOVIA.Scene.EnvSceneBase.MOTION Motion => m_motion;

        public ConversationParam(string text, MSGID id)
        {
            // Example: "Hello<BR>there friend" becomes "Hello there friend", 18 characters, and is
            // cut to "Hello ther...".
            text = text.Replace("<BR>", " ");
            if(text.Length > 10)
            {
                text = text.Substring(0, 10) + "...";
            }

            m_text = text;
            // Only the text and ID are set here; facial, eye and motion keep their defaults, and
            // the character is set afterwards through SetCharID.
            m_msgidStr = id.ToString();
        }

        public void SetCharID(CharID id)
        {
            m_charID = id;
        }

        public void Dump()
        {
            UnityEngine.Debug.Log($"{m_msgidStr} : facial={m_facial}, motion={m_motion}");
        }

    }

    [CreateAssetMenu(menuName = "GB/Create Conversation Params")]
    public class ConversationParams : ScriptableObject
    {
        [SerializeField] List<ConversationParam> m_conversationParams;

        public void Dump()
        {
            // Logs every entry's ID, facial and motion.
            m_conversationParams.ForEach(x => x.Dump());
        }

        /// <summary>
        /// Returns the first match or null. Because unparsable IDs become NONE, Find(MSGID.NONE)
        /// can match any such entry.
        /// </summary>
        public ConversationParam Find(MSGID id) => m_conversationParams.Find(x=>x.GetMsgid() == id);
    }
    
    
}
