/*
 * Loads a localized message table from the addressable CSV asset "msg.csv" and returns text by
 * MSGID, where each ID's integer value is its row index. Each row becomes a MessageItem, and Get
 * picks its column from the saved language setting. RefText redirects character-name tag rows to
 * their name entries, then fills <NUM>, <STRING> and <MONEY> placeholders from values queued by
 * the Set*Tag methods. Setup must finish before any lookup, because every lookup indexes the
 * loaded list.
 */
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;

using UnityEngine;
using UnityEngine.AddressableAssets;
using DRAVOVIA.Save;
using DRAVOVIA.Game;

namespace DRAVOVIA
{

    // 文字を一つ分のところ
    class MessageItem
    {
        // 次の言葉で入力する。
        protected string m_Japanese = string.Empty;
        protected string m_English = string.Empty;
        protected string m_ChineseZHCN = string.Empty;
        protected string m_ChineseZHTW = string.Empty;
        protected string m_Korean = string.Empty;

        // CSVから来たやつをパーズする。
        public void Parse(List<string> elements)
        {
            // Column 0 is required. Any missing or empty later column falls back to the Japanese
            // text, so a row holding only "A" yields "A" for every language.
            m_Japanese = elements[0];
            m_English = elements.Count >= 2 && elements[1] != string.Empty ? elements[1] : m_Japanese;
            m_ChineseZHCN = elements.Count >= 3 && elements[2] != string.Empty ? elements[2] : m_Japanese;
            m_ChineseZHTW = elements.Count >= 4 && elements[3] != string.Empty ? elements[3] : m_Japanese;
            m_Korean = elements.Count >= 5 && elements[4] != string.Empty ? elements[4] : m_Japanese;
        }

        // 用途別に分けたこれを入手する。
        public string Get()
        {
            if (GBSystem.Instance == null) return m_Japanese;

            switch (GBSystem.Instance.RefSaveData().GetLanguage())
            {
                case Language.Japanese: return m_Japanese;
                case Language.English: return m_English;
                case Language.Chinese_zhCN: return m_ChineseZHCN;
                case Language.Chinese_zhtw: return m_ChineseZHTW;
            }

            return "Unknown Language !!!";
        }

    } // class MessageItem

    public class MessageManager
    {

        // vars ----
        private List<MessageItem> m_messages = new List<MessageItem>();

        private List<int> m_numberTag = null;
        private List<string> m_stringTag = null;
        private int? m_moneyTag = null;

        // Public Method ----
        public async UniTask Setup()
        {
            // The handle is released as soon as the text has been split, since the split strings
            // no longer need the asset.
            var handle = Addressables.LoadAssetAsync<TextAsset>("msg.csv");
            TextAsset textAsset = await handle;

            // Line i becomes message i, so the CSV row order must match the MSGID numbering. A
            // trailing newline adds one last item whose text is empty.
            string[] lines = textAsset.text.Split("\n");
            Addressables.Release(handle); // テキストは分割済みなので解放する

            // 各行から順番に一つ一つ読み込む。
            foreach (string line in lines)
            {
                // 改行を抜いてCSVで変換する。
                List<string> elements = new List<string>(line.Replace("\r", "").Split(",,"));

                // 一つそれの文字のオブジェクトを作る。
                var msgItem = new MessageItem();

                // 中身をパーズしてメモリーに表示する。
                msgItem.Parse(elements);

                // 登録する。
                m_messages.Add(msgItem);
            } // foreach

            // 終了する。 
            return;

        } //プロシージャ Setup


        // 数字を代替する関数... このシステムを使う前には必ずこの関数で数字を先に挿入してください。
        public void SetNumberTag(List<int> numberTag)
        {
            // The list is kept as given and cleared by the next RefText, so it must be set again
            // before each call that needs it.
            m_numberTag = numberTag;
        } // method

        // 文字を代替する関数...このシステムを使う前には必ずこの関数で文字を先に挿入してください。
        public void SetStringTag(List<string> stringTag)
        {
            m_stringTag = stringTag;
        }


        // お金を入れ込む関数
        public void SetMoneyTag(int? moneyTag)
        {
            m_moneyTag = moneyTag;
        }

        // タグが付いている文字名を本物の名前に変換します。
        private MSGID replaceNameLabel(MSGID label)
        {
            // The text is read in the current language. Only a row whose whole text is exactly one
            // of the tags below is redirected; any other text containing the prefix maps to
            // CHARNAME_UNKNOWN.
            string text = m_messages[(int)label].Get();

            if (text.Contains("<CHARNAME=") == false) return label;

            switch (text)
            {
                case "<CHARNAME=HAITO>": return MSGID.CHARNAME_HAITO;
                case "<CHARNAME=KANA>": return MSGID.CHARNAME_KANA;
                case "<CHARNAME=RIN>": return MSGID.CHARNAME_RIN;
                case "<CHARNAME=MIUKA>": return MSGID.CHARNAME_MIUKA;

                case "<CHARNAME=KANA_2>": return MSGID.CHARNAME_KANA_2;
                case "<CHARNAME=RIN_2>": return MSGID.CHARNAME_RIN_2;
                case "<CHARNAME=MIUKA_2>": return MSGID.CHARNAME_MIUKA_2;

                case "<CHARNAME=UNKNOWN>": return MSGID.CHARNAME_UNKNOWN;
                default:
                    return MSGID.CHARNAME_UNKNOWN;
            }
        }

        // CharNameをCharIDに転換する。
        public CharID MSGIDToCharId(MSGID label)
        {
            var name = replaceNameLabel(label);

            switch (name)
            {
                case MSGID.CHARNAME_KANA: return CharID.KANA;
                    case MSGID.CHARNAME_KANA_2: return CharID.KANA;
                    case MSGID.CHARNAME_RIN: return CharID.RIN;
                    case MSGID.CHARNAME_RIN_2: return CharID.RIN;
                    case MSGID.CHARNAME_MIUKA: return CharID.MIUKA;
                    case MSGID.CHARNAME_MIUKA_2: return CharID.MIUKA;
            }
            // CHARNAME_HAITO, CHARNAME_UNKNOWN and any label that is not a name tag all end up
            // here.
            return CharID.NUM;
        }

        // このメッセージIDにボイスファイルは存在するか？
        public bool HasVoice(MSGID label)
        {
            // A label counts as voiced only when its row is a name tag redirected to another ID
            // whose current-language text is non-empty. Plain text rows return false at the next
            // check.
            MSGID name = replaceNameLabel(label);

            if (name == label) return false;
            if (name == MSGID.NONE) return false;
            if (string.IsNullOrEmpty(m_messages[(int)name].Get())) return false;

            return true;
        }

        // 指定したラベルのメッセージを参照する。
        public string RefText(MSGID label, int substring = -1)
        {

            label = replaceNameLabel(label);

            // まず、テキストを掬い上げる。
            string text = m_messages[(int)label].Get();

            // 数字から入って代替する。
            {
                if (m_numberTag != null)
                {
                    Regex rg = new Regex("<NUM>");  // <NUM> を置き換えます。
                    // Each number replaces the first remaining <NUM>, left to right, so [3, 50] on
                    // "<NUM> of <NUM>" gives "3 of 50". Surplus numbers are ignored and surplus
                    // tags stay in the text.
                    foreach (int number in m_numberTag)
                    {
                        text = rg.Replace(text, number.ToString(), 1);
                    }
                    m_numberTag = null;
                }
            }

            // 文字から入って代替する。
            {
                if (m_stringTag != null)
                {
                    Regex rg = new Regex("<STRING>");       // <STRING> を置き換えます。
                    foreach (string s in m_stringTag)
                    {
                        text = rg.Replace(text, s, 1);
                    }
                    m_stringTag = null;
                }
            }

            // お金があったら、お金を挿入する。
            {
                if (m_moneyTag != null)
                {
                    Regex rg = new Regex("<MONEY>");       // <MONEY> を置き換えます。
                    // For both Chinese settings the amount is multiplied by ten before formatting;
                    // the other languages keep it as is.
                    switch (GBSystem.Instance.RefSaveData().GetLanguage())
                    {
                        case Language.Chinese_zhCN:
                        case Language.Chinese_zhtw:
                            m_moneyTag = m_moneyTag * 10;
                            break;
                        case Language.Japanese:
                            break;
                        case Language.English:
                            break;
                    }

                    string value = m_moneyTag.ToString();
                    // c is the number of separators, (digit count − 1) / 3. Each pass inserts from
                    // the right and skips commas already added: 1234567 gives "1234,567" and then
                    // "1,234,567". The digit count ignores the sign, so −1234567 gives
                    // "-1,234,567".
                    int c = System.Math.Abs(m_moneyTag.Value).ToString().Length - 1;
                    c /= 3;
                    for (int n = 0; n < c; n++)
                    {
                        value = value.Insert(value.Length - ((n + 1) * 3 + (n)), ",");
                    }
                    text = rg.Replace(text, value, 1);
                    m_moneyTag = null;
                }
            }
            
            // With the default −1, <BR> is left as it is. Otherwise <BR> becomes a newline before
            // the text is cut to at most substring characters, so "ab<BR>cdef" with 4 gives
            // "ab\nc".
            if (substring != -1)
            {
                text = text.Replace("<BR>","\n");
                text = text.Substring(0, Mathf.Min(substring, text.Length));
            }

            return text;
        } // 関数

        
        //---------------------------
        // 指定した範囲の文章をペアに分けて抽出する。
        public List<( MSGID, MSGID)> GetTextGroup( MSGGROUP bgn, MSGGROUP ed )
        {
            // The range runs from begin to end − 1 and keeps values with the same parity as begin,
            // each paired with the next ID. Begin 10 with end 14 gives (10,11),(12,13), and end 13
            // gives the same pairs. If end is below begin, Enumerable.Range throws.
            int begin = (int)bgn;
            int end = (int)ed;

            // ペアで関数の対象をとる関数でペアのリストを返す。
            var list = Enumerable.Range(begin, end - begin)
                .Where(x => (x % 2) == (begin % 2))
                .Select(x => ((MSGID)x, (MSGID)(x + 1)))
                .ToList();

            return list;
        }

    } // class MessageManager

} // namespace DRAVOVIA
