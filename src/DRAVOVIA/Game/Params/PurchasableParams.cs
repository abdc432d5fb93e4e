/*
 * Items that can be bought: drinks, food and presents. They share a base class with price,
 * likability and mood gains, per-character favorite bonuses and per-character limited flags. Name
 * and description message IDs are parsed from serialized strings in both serialization callbacks.
 * Subclasses add drink data (drunk amount, color, per-character champagne) and present data
 * (once-only type, birthday flag) by overriding virtual members whose base values are neutral. The
 * asset holds three arrays and exposes them typed as the base class.
 */
using System.Linq;
using UnityEngine;

namespace DRAVOVIA.Game.Params
{
    /// <summary>
    /// 購入可能アイテムのパラメータ
    /// </summary>
    public class PurchasableParam : ISerializationCallbackReceiver
    {
        [SerializeField] string m_itemName;
        [SerializeField] Sprite m_sprite;
        /// <summary>
        /// Per-character arrays, three long by default, indexed by casting CharID to int.
        /// </summary>
        [SerializeField] float[] m_favoriteLikability = new float[3];
        [SerializeField] float[] m_favoriteDayLikability = new float[3];
        [SerializeField] int m_price;
        [SerializeField] float m_addLikability;
        [SerializeField] float m_addDayLikability;
        /// <summary>
        /// Protected so DrinkParam can read it; the base IsLimited ignores it, but WhoseItems reads
        /// it for every item kind.
        /// </summary>
        [SerializeField] protected bool[] m_limited = new bool[3];
        [SerializeField] ExpensiveRank m_expensiveRank;
        MSGID m_nameTextLabel;
        MSGID m_descriptionTextLabel;
        [SerializeField] string m_nameTextLabelString;
        [SerializeField] string m_descriptionTextLabelString;
        public Sprite Sprite => m_sprite;
        public int Price => m_price;
        public float AddLikability => m_addLikability;
        public float AddDayLikability => m_addDayLikability;
        public float AddFavoriteLikability(CharID id) => m_favoriteLikability[(int)id];
        public float AddFavoriteDayLikability(CharID id) => m_favoriteDayLikability[(int)id];
        /// <summary>
        /// Food and presents never count as limited, even when flags are set.
        /// </summary>
        public virtual bool IsLimited => false;
        public virtual bool IsOriginalChampagne(CharID chara) => false;
        public virtual float AddDrunk => 0;
        /// <summary>
        /// Items that are not presents report OnlyOncePresentType.Num.
        /// </summary>
        public virtual OnlyOncePresentType PresentType => OnlyOncePresentType.Num;
        public virtual bool IsBirthdayPresent => false;
        public virtual Color Color => Color.white;
        public ExpensiveRank ExpensiveRank => m_expensiveRank;
        /// <summary>
        /// An item is a favorite only when its likability bonus for that character is positive; the
        /// mood bonus is not checked.
        /// </summary>
        public bool IsFavoriteItem(CharID chara) => m_favoriteLikability[(int)chara] > 0f;

        /// <summary>
        /// Returns the first character whose limited flag is set: {false, true, false} gives
        /// (CharID)1. With no flag set, FindIndex returns -1, so the result is (CharID)-1.
        /// </summary>
        public CharID WhoseItems() => (CharID)m_limited.ToList().FindIndex(x=>x);

        public MSGID NameTextLabel => m_nameTextLabel; //!< 商品名の表示テキスト(ローカライズ対象MSGID)
        public MSGID DescriptionTextLabel => m_descriptionTextLabel; //!< 商品説明の表示テキスト(ローカライズ対象MSGID)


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
            // Both IDs are rebuilt from their strings each time.
            m_nameTextLabel = string2MSGID(m_nameTextLabelString);
            m_descriptionTextLabel = string2MSGID(m_descriptionTextLabelString);
        }

        /// <summary>
        /// unity serialize 開始後
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_nameTextLabel = string2MSGID(m_nameTextLabelString);
            m_descriptionTextLabel = string2MSGID(m_descriptionTextLabelString);
        }
    }

    /// <summary>
    /// ドリンクのパラメータ
    /// </summary>
    [System.Serializable]
    public class DrinkParam : PurchasableParam
    {
        [SerializeField] float m_addDrunk;
        [SerializeField] Color m_color = Color.white;
        public override float AddDrunk => m_addDrunk;
        /// <summary>
        /// A drink is limited when any character's flag is set.
        /// </summary>
        public override bool IsLimited => m_limited.Any(x => x);
        public override Color Color => m_color;
        /// <summary>
        /// Reads the same flag array that WhoseItems uses.
        /// </summary>
        public override bool IsOriginalChampagne(CharID chara) => m_limited[(int)chara];
    }

    /// <summary>
    /// フードのパラメータ
    /// </summary>
    [System.Serializable]
    public class FoodParam : PurchasableParam
    {
    }

    /// <summary>
    /// プレゼントのパラメータ
    /// </summary>
    [System.Serializable]
    public class PresentParam : PurchasableParam
    {
        [SerializeField] OnlyOncePresentType m_presentType;
        [SerializeField] bool m_isBirthdayPresent;

        public override OnlyOncePresentType PresentType => m_presentType;
        public override bool IsBirthdayPresent => m_isBirthdayPresent;
    }

    /// <summary>
    /// 購入可能アイテムのパラメータ
    /// </summary>
    [CreateAssetMenu(menuName = "GB/Create PurchasableParams")]
    public class PurchasableParams : ScriptableObject
    {
        [SerializeField] DrinkParam[] m_drinkParams;
        [SerializeField] FoodParam[] m_foodParams;
        [SerializeField] PresentParam[] m_presentParams;

        /// <summary>
        /// Array covariance lets these typed arrays be returned as PurchasableParam[], so callers
        /// reach subclass data through the virtual members.
        /// </summary>
        public PurchasableParam[] DrinkParams  => m_drinkParams;        
        public PurchasableParam[] FoodParams   => m_foodParams;
        public PurchasableParam[] PresentParams => m_presentParams;
    }
}
