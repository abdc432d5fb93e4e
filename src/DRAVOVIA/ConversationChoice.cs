/*
 * Runs a two- or three-way conversation choice panel. Enter reads a semicolon-separated integer
 * list from a message entry into m_offset. That list sets the choice count, each item's label
 * message, the jump offsets and a bitmask of likability-raising choices; Enter then shows and
 * animates the matching panel. UpdateRoutine moves the highlighted index with up/down input and
 * marks the choice done on A, and the pointer callbacks do the same. The caller then reads
 * GetChoice, IsLikabilityUpChoice and CalcTextJumpIndex and closes the panel with Exit or
 * ForceExit.
 */
using System.Linq;
using DG.Tweening;

namespace DRAVOVIA
{
    public class ConversationChoice : UnityEngine.MonoBehaviour
    {
        //２択・３択の背景
        [UnityEngine.SerializeField] private System.Collections.Generic.List<UnityEngine.Sprite> m_panels;
        //2つの選択肢
        [UnityEngine.SerializeField] private UnityEngine.UI.Image m_panel2;
        [UnityEngine.SerializeField] private System.Collections.Generic.List<ConversationChoiceItem> m_items2;
        //好感度アップ度
        [UnityEngine.SerializeField] private LikabilityUpChance m_likabilityUpChance2;
        //3つの選択肢
        [UnityEngine.SerializeField] private UnityEngine.UI.Image m_panel3;
        [UnityEngine.SerializeField] private System.Collections.Generic.List<ConversationChoiceItem> m_items3;
        //好感度アップ度
        [UnityEngine.SerializeField] private LikabilityUpChance m_likabilityUpChance3;
        //現在の選択肢
        private int m_choiceIndex;
        //アクティブか
        private bool m_isActive;
        //完了したか
        private bool m_isDone;


        /// <summary>
        /// 動作
        /// </summary>
        public void UpdateRoutine()
        {
            //完了した場合は何もしない
            if (m_isDone)
            {
                // Once confirmed, input is ignored and the index stays frozen until Enter resets
                // it.
                return;
            }

            //選択肢の数
            var choiceCount = getChoiceCount();

            //上
            if(GBInput.UpTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Adding choiceCount keeps the left operand non-negative, because C# % keeps the
                // sign of the dividend; with 3 choices, index 0 goes to (0-1+3)%3 = 2 and wraps to
                // the bottom.
                m_choiceIndex = (m_choiceIndex - 1 + choiceCount) % choiceCount;
            }

            //下
            if(GBInput.DownTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                m_choiceIndex = (m_choiceIndex + 1) % choiceCount;
            }

            //選択肢の選択
            System.Collections.Generic.List<ConversationChoiceItem> items = getCurrentItems();
            // The highlight is refreshed every frame, so index changes made by pointer hover also
            // show up here.
            for (var i = 0; i < items.Count; i++)
            {
                items[i].SetSelected(i == m_choiceIndex);
            }

            //A
            if (GBInput.ATriggered)
            {
                onAButton();
            }
        }

        /// <summary>
        /// 選択肢の数を取得する
        /// </summary>
        private int getChoiceCount()
        {
            // The list holds two entries per choice, then the jump offset, then the likability
            // mask; "0;2;4;6;8;1" has 6 entries, so (6-2)/2 = 2 choices.
            return (m_offset.Count - 2) / 2;
        }

        /// <summary>
        /// Jumpのオフセットを取得する
        /// </summary>
        private int getJumpOffset()
        {
            // Second-to-last entry, shared by every choice.
            return m_offset[m_offset.Count - 2];
        }

        /// <summary>
        /// 好感度が上がる選択肢
        /// </summary>
        private int getLikabilityUpChoice()
        {
            // Last entry, read as a bitmask where bit n stands for choice n.
            return m_offset[m_offset.Count - 1];
        }

        /// <summary>
        /// 現在使用しているItem群を取得する
        /// </summary>
        private System.Collections.Generic.List<ConversationChoiceItem> getCurrentItems()
        {
            // Any count other than 2 uses the three-item set.
            return getChoiceCount() == 2 ? m_items2 : m_items3;
        }

        /// <summary>
        /// 現在使用しているパネルを取得する
        /// </summary>
        private UnityEngine.UI.Image getCurrentPanel()
        {
            return getChoiceCount() == 2 ? m_panel2 : m_panel3;
        }

        /// <summary>
        /// 有効か
        /// </summary>
        public bool IsActive()
        {
            return m_isActive;
        }

        /// <summary>
        /// 完了したか
        /// </summary>
        public bool IsDone()
        {
            return m_isDone;
        }

        /// <summary>
        /// 選択肢を取得する
        /// </summary>
        public int GetChoice()
        {
            return m_choiceIndex;
        }

        /// <summary>
        /// 現在の選択肢が好感度の上がる選択肢か
        /// </summary>
        public bool IsLikabilityUpChoice()
        {
            // With mask 5 (binary 101), choices 0 and 2 return true and choice 1 returns false.
            return (getLikabilityUpChoice() & (1 << m_choiceIndex)) != 0;
        }

        ///  <summary>
        ///  メッセージのジャンプ位置を取得する
        ///  </summary>
        ///  <param name="baseIndex">基準となるのindex</param>
        public System.Collections.Generic.List<int> CalcTextJumpIndex(int baseIndex)
        {
            // Uses the current choice's two entries plus the shared jump offset, all added to
            // baseIndex; with "0;2;4;6;8;1", choice 1 and base 100 this gives [104, 106, 108].
            return new System.Collections.Generic.List<int>() 
            {
                baseIndex + m_offset[m_choiceIndex * 2],
                baseIndex + m_offset[m_choiceIndex * 2 + 1],
                baseIndex + getJumpOffset(),
            };
        }

        #region 選択肢オフセット
        //選択時のオフセット
        private System.Collections.Generic.List<int> m_offset = new System.Collections.Generic.List<int>();
        #endregion

        /// <summary>
        /// 会話選択の開始し、有効化する
        /// </summary>
        /// <param name="baseid">現在のメッセージのベースID</param>
        /// <param name="choice">会話選択肢のID</param>
        public void Enter(MSGID baseid, MSGID choice)
        {
            //選択肢のオフセットを読み込む
            m_offset.Clear();
            // Every segment must be an integer, since int.Parse throws otherwise, for example on
            // the empty piece left by a trailing ';'.
            m_offset = GBSystem.Instance.RefMessage().RefText(choice).Split(';').Select(x => int.Parse(x)).ToList();

            //2択 and 3択を調べる
            int choiceCount = getChoiceCount();
            // Only the panel matching the count is shown; a count other than 2 or 3 hides both.
            m_panel2.gameObject.SetActive(choiceCount == 2);
            m_panel3.gameObject.SetActive(choiceCount == 3);
            for (int i = 0; i < choiceCount; i++)
            {
                //選択肢が属するメッセージブロックを取得する
                int index = (m_offset[i * 2] * 2) + 1;

                //会話タグが見つかるならば続ける
                while (true)
                {
                    // Messages come in pairs after baseid: entry index-1 is checked for
                    // conversation tags and entry index is the label. A first offset of 3 gives
                    // index 7 and checks baseid+6; if that entry is tagged, index becomes 9 and
                    // baseid+8 is checked, and so on.
                    string text = GBSystem.Instance.RefMessage().RefText((MSGID)((int)baseid + (index - 1)));
                    if (!ConversationWindow.CONVERSATION_TAGS.Any(x => text.Contains(x)))
                    {
                        break;
                    }

                    index += 2;
                }
                // The label is the entry just after the first untagged one.
                MSGID msg = (MSGID)((int)baseid + index);

                //セットアップを行う
                getCurrentItems()[i].Setup(msg);
            }

            //背景画像を設定
            var isBar = GBSystem.Instance.RefGameData().IsInBar();
            // m_panels needs at least four sprites: 0 and 1 for the bar, 2 and 3 elsewhere.
            m_panel2.sprite = m_panels[isBar ? 0 : 2];
            m_panel3.sprite = m_panels[isBar ? 1 : 3];

            //初期化する
            m_choiceIndex = 0;
            // Cleared so that a confirmation from an earlier choice does not carry over.
            m_isDone = false;

            //パネルの開始アニメーション
            gameObject.SetActive(true);
            var panel = getCurrentPanel();
            // The panel grows from 0.1 to full scale over 0.2 s, and input is blocked for the same
            // 0.2 s, so a press during the pop-in is ignored.
            panel.transform.localScale = new UnityEngine.Vector3(0.1f, 0.1f, 1.0f);
            panel.transform.DOScale(UnityEngine.Vector3.one, 0.2f).Play();
            //少し押しできないようにする
            GBSystem.Instance.SetDisableInputTime(0.2f);

            //好感度アップ表示
            var hasLikabilityUp = getLikabilityUpChoice() != 0;
            // Both indicators use the gold style during a drunk conversation and the normal style
            // otherwise.
            var type = GBSystem.Instance.RefGameData().IsDrunkConversation() ? LikabilityUpChance.PanelType.Gold : LikabilityUpChance.PanelType.Normal;
            // The indicator is shown only when the mask is nonzero, that is, when at least one
            // choice raises likability.
            m_likabilityUpChance2.gameObject.SetActive(hasLikabilityUp);
            m_likabilityUpChance2.ChangePanel(type);
            m_likabilityUpChance3.gameObject.SetActive(hasLikabilityUp);
            m_likabilityUpChance3.ChangePanel(type);

            // Set last, so OnEnterChoiceButton ignores pointer hover until setup is finished.
            m_isActive = true;

            //かぁーん
            GBSystem.Instance.PlaySE(SoundManager.SE.Choice_1);

            //フッターに反映する
            GBSystem.Instance.GetFooter().Show(FooterType.ConversationChoice);
        }

        /// <summary>
        /// 無効化する
        /// </summary>
        public void Exit()
        {
            // The GameObject is hidden only when the shrink tween completes, but the flags are
            // cleared at once, so IsActive is false during the animation.
            getCurrentPanel().transform.DOScale(UnityEngine.Vector3.zero, 0.2f).OnComplete(() => gameObject.SetActive(false)).Play();
            m_isDone = false;
            m_isActive = false;

            //フッターに反映する
            GBSystem.Instance.GetFooter().Show(FooterType.Conversation);
        }

        /// <summary>
        /// なんとしても無効化する
        /// </summary>
        public void ForceExit()
        {
            // Hides at once, with no tween and no footer change.
            gameObject.SetActive(false);
            m_isDone = false;
            m_isActive = false;
        }

        /// <summary>
        /// Aボタン
        /// </summary>
        private void onAButton()
        {
            //どんっと押したときのSE
            GBSystem.Instance.PlayDecideSE();

            // Only sets the flag; the caller polls IsDone, and UpdateRoutine stops reacting to
            // input from then on.
            m_isDone = true;
        }

        /// <summary>
        /// 会話ボタンにマウスが入った
        /// </summary>
        public void OnEnterChoiceButton(int index)
        {
            // Hover is ignored while inactive, including during Exit's shrink animation.
            if (!m_isActive)
            {
                return;
            }

            GBSystem.Instance.PlaySelectSE();

            // The index is the item's position in the current list, and its highlight updates on
            // the next UpdateRoutine.
            m_choiceIndex = index;
        }

        /// <summary>
        /// 会話ボタンをクリックした
        /// </summary>
        public void OnClickChoiceButton()
        {
            // Confirms whatever m_choiceIndex currently holds, the same as pressing A.
            onAButton();
        }
    }
}
