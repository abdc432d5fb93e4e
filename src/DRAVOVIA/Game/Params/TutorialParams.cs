/*
 * Tutorial pages, each with a title ID, a list of description IDs and image lists per language.
 * Both serialization callbacks parse the title and rebuild the description ID list from its
 * strings. GetSpriteList picks an image list by casting the current save-data language to int, so
 * m_localizeImageSprites must be ordered like the Language enum. The asset class is internal to
 * its assembly.
 */
using System.Collections.Generic;
using DRAVOVIA.Save;
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// チュートリアルパラメーター
    /// </summary>
    [System.Serializable]
    public class TutorialParam : ISerializationCallbackReceiver
    {
        /// <summary>
        /// One language's image list; the null initializer is replaced by Unity's serializer when
        /// the asset loads.
        /// </summary>
        [System.Serializable]
        private class LocalizeImage
        {
            [SerializeField] List<Sprite> m_imageSprites = null;
            public  List<Sprite>          ImageSprites   => m_imageSprites;
        }

        [SerializeField] string m_name;
        [SerializeField] string m_titleTextLabelString;
        [SerializeField] List<string>        m_descriptionTextLabelStrings = new List<string>();

        MSGID         m_title;
        /// <summary>
        /// Not serialized; the initializer makes it non-null before the first callback runs.
        /// </summary>
        List<MSGID>   m_descriptionIDs = new List<MSGID>();
        [SerializeField] List<LocalizeImage> m_localizeImageSprites;
        
        public MSGID         Title => m_title;
        public List<MSGID>   DescriptionIDs => m_descriptionIDs;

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

            if (System.Enum.TryParse(textLabelString, out MSGID result))
            {
                return result;
            }

            Debug.LogError($"Invalid MSGID [{textLabelString}]");
            return MSGID.NONE;
        }

        /// <summary>
        /// unity serialize 開放前
        /// </summary>
        public void OnBeforeSerialize()
        {
            m_title = string2MSGID(m_titleTextLabelString);
            // Cleared first because the callbacks run repeatedly and would otherwise keep
            // appending.
            m_descriptionIDs.Clear();
            foreach(string item in m_descriptionTextLabelStrings)
            {
                m_descriptionIDs.Add(string2MSGID(item));
            }
        }
        /// <summary>
        /// unity serialize 開始後
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_title = string2MSGID(m_titleTextLabelString);
            m_descriptionIDs.Clear();
            foreach(string item in m_descriptionTextLabelStrings)
            {
                // Unparsable strings still add a NONE entry, so each ID stays at the same position
                // as its string.
                m_descriptionIDs.Add(string2MSGID(item));
            }
        }
        public List<Sprite> GetSpriteList()
        {            
            // An out-of-range language value throws ArgumentOutOfRangeException.
            return m_localizeImageSprites[(int)GBSystem.Instance.RefSaveData().GetLanguage()].ImageSprites;
        }
    }

    /// <summary>
    /// チュートリアルパラメーター
    /// </summary>
    [CreateAssetMenu(menuName = "GB/Create Tutorial Params")]
    internal class TutorialParams : ScriptableObject
    {
        [SerializeField] List<TutorialParam> m_tutorialParams;

        public List<TutorialParam> TutorialParam => m_tutorialParams;
    }
}
