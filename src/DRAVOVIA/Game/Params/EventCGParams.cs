/*
 * Event CG definitions, each holding a CG type, a title message ID and a list of sprites. Both
 * Unity serialization callbacks parse the title string into the unserialized MSGID and overwrite
 * m_label with the type name, so the inspector label always follows the type. The asset class only
 * exposes the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// 会話イベントCG
    /// </summary>
    [Serializable]
    public class EventCGParam : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Overwritten with m_type's name in both serialization callbacks, so a hand-typed label
        /// does not stay.
        /// </summary>
        [SerializeField] string m_label; // エディタ上で見えやすくするためのLabel
        [SerializeField] EventCG.CGType  m_type;        
        public EventCG.CGType Type => m_type;
        /// <summary>
        /// Not serialized; rebuilt from m_titleTextLabelString in the callbacks.
        /// </summary>
        MSGID           m_titleTextLabel; //!< 名前の表示テキスト(ローカライズ対象MSGID)
        [SerializeField] string m_titleTextLabelString;
        [SerializeField] List<Sprite>    m_sprites;
        
        public List<Sprite> Sprites => m_sprites;
        public MSGID TitleTextLabel => m_titleTextLabel; //!< "イベントCG"の表示テキスト(ローカライズ対象MSGID)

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

            // Numeric strings also parse, even if they name no defined MSGID.
            if (Enum.TryParse(textLabelString, out MSGID result))
            {
                return result;
            }

            // Unmatched labels are logged and become NONE instead of throwing.
            Debug.LogError($"Invalid MSGID [{textLabelString}]");
            return MSGID.NONE;
        }

        /// <summary>
        /// unity serialize 開始後
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_titleTextLabel = string2MSGID(m_titleTextLabelString);
            m_label = m_type.ToString();
        }
        /// <summary>
        /// unity serialize 開放前
        /// </summary>
        public void OnBeforeSerialize()
        {
            m_titleTextLabel = string2MSGID(m_titleTextLabelString);
            m_label = m_type.ToString();
        }
    }

    /// <summary>
    /// 会話イベントCGのパラメーター
    /// </summary>
    [CreateAssetMenu(menuName = "GB/Create EventCGParams")]
    public class EventCGParams : ScriptableObject
    {
        [SerializeField] List<EventCGParam> m_params;
        /// <summary>
        /// Returns the list itself, so changes made by callers show up in the asset's data.
        /// </summary>
        public List<EventCGParam> Params => m_params;
    }
}
