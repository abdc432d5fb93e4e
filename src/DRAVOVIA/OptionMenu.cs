/*
 * Presents the game options as nine setting rows plus a separate exit button. The rows are built
 * from a prefab in the same order as the OptionItem values before EXIT. Enter loads the current
 * SaveData values into the rows and fades the menu in. Each Update while the menu is active moves
 * the cursor, changes the focused row from key, pad or wheel input, and writes the value straight
 * back to SaveData through setItemValue. Pointer callbacks from the rows and the exit button take
 * the same paths. A sample message is typed out with the current text speed and auto-advance
 * settings.
 */
using System.Collections.Generic;
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;
using DRAVOVIA.Save;
using DRAVOVIA.Game;

namespace DRAVOVIA
{
    public class OptionMenu : MonoBehaviour
    {
        /// <summary>
        /// 選択項目
        /// </summary>
        private enum OptionItem
        {
            DISPLAY,            // ディスプレイ設定
            TEXT_SPEED,         // テキスト速度
            TEXT_AUTO_SPEED,    // テキスト自動送り速度
            TEXT_SKIP,          // 文字スキップ設定
            TEXT_COLOR,         // 既読したテキストの色変え設定
            BGM,                // BGMボリューム
            SE,                 // SEボリューム
            VOICE,              // ボイスボリューム
            LANGUAGE,           // 言語設定
            /// <summary>
            /// EXIT has no row in m_ui; it stands for the exit button and is also the number of
            /// rows Enter creates.
            /// </summary>
            EXIT,           // option exit
            /// <summary>
            /// MAX is the cursor wrap length, so the cursor cycles through the nine rows and EXIT.
            /// </summary>
            MAX,
        };

        /// <summary>
        /// Indexes m_ui for values 0 to 8; when it equals EXIT it means the exit button.
        /// </summary>
        private int m_optionItem = 0;				// 選択UIの項目								

        [SerializeField]
        private GameObject m_baseContainer;			// オプションアイテムをツリー構造に繋げる
        [SerializeField]
        private Image m_darken;						// 暗転
        [SerializeField]
        private CanvasGroup m_canvasGroup = null;
        [SerializeField]
        private GameObject m_uiPrefab;				// メニューアイテムのプレハブ
        [SerializeField]
        private TextLabel m_sampleText;             // 既読したテキストの色変えのサンプルテキスト

        /// <summary>
        /// Index i holds the row for OptionItem value i; purge empties the list so that Enter can
        /// rebuild it.
        /// </summary>
        private List<OptionItemUI> m_ui = new List<OptionItemUI>();	// メニューアイテムのUIリスト
        [SerializeField]
        private CommonButton m_exitButton = null;

        const float FADE_DURATION = 0.2f;      // フェード 再生時間

        private int m_sampleTextIndex;          // サンプルテキストの番号
        private int m_sampleTextDispCount;      // サンプルテキストの表示文字数
        private float m_lastTime;               // 最後に文字を表示した時間
        private float m_timeAllTextShown;       // 全文字を表示した時間
        private int m_sampleVoiceIndex;         // サンプルボイスの番号

        public void Enter()
        {
            // --------------------------------------
            // メニューアイテム生成
            for (int i = 0; i < (int)OptionItem.EXIT; ++i) {
                GameObject g = Instantiate(m_uiPrefab, m_baseContainer.transform);
                OptionItemUI ui = g.GetComponent<OptionItemUI>();
                // Each row gets its own index, which comes back through onItemButton when clicked;
                // arrow clicks arrive through onArrowClick and act on the currently selected row.
                ui.SetupCallBack(i,
                        (int index) => this.onItemButton(index),
                        (bool isLeft) => this.onArrowClick(isLeft));
                m_ui.Add(ui);
            }

            // --------------------------------------
            // UIデータセットアップ
            SaveData save = GBSystem.Instance.RefSaveData();

            // ディスプレイ
            m_ui[(int)OptionItem.DISPLAY].SetupText(
                    MSGID.OPTION_DISPLAY,
                    (int)save.GetDisplaySize(),
                    new List<MSGID>
                    {
                        MSGID.OPTION_DISPLAY_1080P,
                        MSGID.OPTION_DISPLAY_720P,
                        MSGID.OPTION_DISPLAY_FULLSCREEN,
                    });
            // テキスト速度
            m_ui[(int)OptionItem.TEXT_SPEED].SetupText(
                    MSGID.OPTION_TEXT_SPEED,
                    (int)save.GetTextSpeed(),
                    new List<MSGID>
                    {
                        MSGID.OPTION_TEXT_SPEED_SLOW,
                        MSGID.OPTION_TEXT_SPEED_NORMAL,
                        MSGID.OPTION_TEXT_SPEED_FAST,
                        MSGID.OPTION_TEXT_SPEED_SONIC,
                    });
            // テキスト自動送り速度
            m_ui[(int)OptionItem.TEXT_AUTO_SPEED].SetupText(
                    MSGID.OPTION_TEXT_AUTO_SPEED,
                    (int)save.GetTextAutoSpeed(),
                    new List<MSGID>
                    {
                        MSGID.OPTION_TEXT_SPEED_SLOW,
                        MSGID.OPTION_TEXT_SPEED_NORMAL,
                        MSGID.OPTION_TEXT_SPEED_FAST,
                    });
            // 文字スキップ設定
            m_ui[(int)OptionItem.TEXT_SKIP].SetupText(
                    MSGID.OPTION_TEXT_SKIP,
                    (int)save.GetTextSkipMode(),
                    new List<MSGID>
                    {
                        MSGID.OPTION_SKIP_ALREADY,
                        MSGID.OPTION_SKIP_ALL,
                    });
            // 既読したテキストの色変え設定
             m_ui[(int)OptionItem.TEXT_COLOR].SetupText(
                    MSGID.OPTION_TEXT_COLOR,
                    (int)save.GetReadTextColorChange(),
                    new List<MSGID>
                    {
                        MSGID.OPTION_READ_TEXT_COLOR_OFF,
                        MSGID.OPTION_READ_TEXT_COLOR_ON,
                    });
            // BGMボリューム
            m_ui[(int)OptionItem.BGM].SetupGauge(
                    MSGID.OPTION_BGM,
                    save.GetBGMVolume());
            // SEボリューム
            m_ui[(int)OptionItem.SE].SetupGauge(
                    MSGID.OPTION_SE,
                    save.GetSEVolume());
            // ボイスボリューム
            m_ui[(int)OptionItem.VOICE].SetupGauge(
                    MSGID.OPTION_VOICE,
                    save.GetVoiceVolume());
            // 言語
            m_ui[(int)OptionItem.LANGUAGE].SetupText(
                    MSGID.OPTION_LANGUAGE,
                    (int)save.GetLanguage(),
                    new List<MSGID>
                    {
                        MSGID.OPTION_LANGUAGE_JP,
                        MSGID.OPTION_LANGUAGE_EN,
                        MSGID.OPTION_LANGUAGE_ZHCN,
                        MSGID.OPTION_LANGUAGE_ZHTW,
                    });
            // The exit button starts unselected; onChangeItem below highlights whichever entry
            // m_optionItem points at.
            m_exitButton.Setup(MSGID.OPTION_EXIT);
            m_exitButton.SetSelected(false);

            // フェードイン
            m_canvasGroup.alpha = 0.1f;
            // Independent update set to true makes these tweens run on unscaled time, so the fade
            // plays even when Time.timeScale is zero.
            m_canvasGroup.DOFade(1f, FADE_DURATION).SetUpdate(UpdateType.Normal, true).Play();
            m_canvasGroup.transform.localPosition = new Vector3(0, -50, 0);
            m_canvasGroup.transform.DOLocalMoveY(0, FADE_DURATION).SetUpdate(UpdateType.Normal, true).Play();

            // 暗くします
            m_darken.color = new Color(0, 0, 0, 0);
            m_darken.DOFade(0.9f, FADE_DURATION).SetUpdate(UpdateType.Normal, true).Play();

            // ----暗転開始--------------------------
            // 項目選択有効
            m_optionItem = 0;
            // The cursor resets to the first row on every opening.
            this.onChangeItem();
            this.gameObject.SetActive(true);
            // The input-disable call is given the same length as the fade tweens.
            GBSystem.Instance.SetDisableInputTime(FADE_DURATION);
        }

        private void exit()
        {
            m_canvasGroup.DOFade(0f, FADE_DURATION).SetUpdate(UpdateType.Normal, true).Play();
            m_canvasGroup.transform.DOLocalMoveY(-50, FADE_DURATION).SetUpdate(UpdateType.Normal, true).Play();
            // Rows are destroyed only when the darken fade completes, so they stay visible while
            // fading out.
            m_darken.DOFade(0f, FADE_DURATION).SetUpdate(UpdateType.Normal, true).Play().OnComplete(() =>
            {
                this.purge();
            });

            // Saving is requested at the start of the fade, not when it ends.
            GBSystem.Instance.Save(true);
        }

        /// <summary>
        /// 終了
        /// </summary>
        private void purge()
        {
            gameObject.SetActive(false);
            // After the destroy and clear, a later Enter starts from an empty list and row indices
            // again match OptionItem values.
            m_ui.ForEach(x => Destroy(x.gameObject));
            m_ui.Clear();
        }

        public bool IsActive()
        {
            return gameObject.activeSelf;
        }

        void Update()
        {
            if (!this.IsActive())
                return;
            
            this.updateSampleText();

            int oldOptionItem = m_optionItem;
            // ボタン更新
            // 上下で項目準備
            if (GBInput.UpTriggeredR) {
                GBSystem.Instance.PlaySelectSE();
                // Adding MAX before the modulo keeps the result non-negative; moving up from
                // DISPLAY gives (0 - 1 + 10) % 10 = 9, which is EXIT.
                m_optionItem = (m_optionItem - 1 + (int)OptionItem.MAX) % (int)OptionItem.MAX;
            }
            if (GBInput.DownTriggeredR) {
                GBSystem.Instance.PlaySelectSE();
                m_optionItem = (m_optionItem + 1) % (int)OptionItem.MAX;
            }

            if(m_optionItem!=(int)OptionItem.EXIT && GBInput.BTriggered) {
                GBSystem.Instance.PlayCancelSE();
                m_optionItem = (int)OptionItem.EXIT;
            }
            

            // 項目変化あったら更新処理
            if (m_optionItem != oldOptionItem) {
                // Returning here means a frame that moves the cursor never also changes a value or
                // exits; the B press that jumps to EXIT needs a second press to leave.
                this.onChangeItem();
                return;
            }

            // exitだけボタン判定
            if (m_optionItem == (int)OptionItem.EXIT) {
                // 選択されている場合はボタンチェック
                if ((GBInput.ATriggered || GBInput.BTriggered)) {
                    GBSystem.Instance.PlayDecideSE();
                    exit();
                }
            }
            // exitで無い場合はボタンチェック
            else {
                OptionItemUI item = m_ui[m_optionItem];
                // A positive scroll axis counts as left and a negative one as right, each passed
                // to the row's ChangeSelect.
                if (GBInput.LeftTriggeredR || GBInput.ScrollAxis > 0f) {
                    item.ChangeSelect(true);
                }
                if (GBInput.RightTriggeredR || GBInput.ScrollAxis < 0f) {
                    item.ChangeSelect(false);
                }

                // setItemValue runs once per frame if any of these inputs fired, and it reads the
                // value the row holds after the changes above.
                if(GBInput.LeftTriggeredR || GBInput.RightTriggeredR || GBInput.ScrollAxis > 0f || GBInput.ScrollAxis < 0f) {
                    this.setItemValue();
                }
            }
        }

        /// <summary>
        /// サンプルテキスト更新
        /// </summary>
        private void updateSampleText()
        {
            // m_sampleTextIndex, flipped between 0 and 1 by restartSampleText, picks one of these
            // two labels.
            MSGID[] labels = new MSGID[] { MSGID.OPTION_TEXT_SAMPLE_1, MSGID.OPTION_TEXT_SAMPLE_2 };
            MSGID label = labels[m_sampleTextIndex];
            int text_length = GBSystem.Instance.RefMessage().RefText(label).Length;
            // 全部表示されている
            if (m_sampleTextDispCount >= text_length)
            {
                // A duration of zero or less means auto-advance is off, so a fully shown sample
                // stays until something else restarts it.
                float next_duration = GBSystem.Instance.RefSaveData().GetTextAutoSpeedDuration();
                // テキスト自動送りONかつ一定時間経過したか
                if (next_duration > 0 && Time.realtimeSinceStartup >= m_timeAllTextShown + next_duration)
                {
                    this.restartSampleText();
                }
                return;
            }

            // 1文字ずつ表示
            float duration = GBSystem.Instance.RefSaveData().GetTextSpeedDuration();
            // 瞬間文字表示
            if (duration <= 0)
            {
                // A zero or negative speed shows the whole label at once and starts the
                // auto-advance wait from now.
                m_sampleText.Set(label);
                m_sampleTextDispCount = text_length;
                m_timeAllTextShown = Time.realtimeSinceStartup;
            }
            // 1文字ずつ表示
            else if (Time.realtimeSinceStartup > (m_lastTime + duration))
            {
                // At most one character is added per frame, so the frame rate caps the speed; with
                // duration 0.05 at 60 frames per second, a 20 character sample takes about one
                // second.
                ++m_sampleTextDispCount;
                m_sampleText.Set(label, m_sampleTextDispCount);
                m_lastTime = Time.realtimeSinceStartup;

                // 全部表示した時の処理
                if (m_sampleTextDispCount >= text_length)
                {
                    // The auto-advance wait above measures from this time.
                    m_timeAllTextShown = Time.realtimeSinceStartup;
                }
            }
        }
        private void restartSampleText()
        {
            // XOR with 1 swaps 0 and 1; m_lastTime is kept, so the first character of the new
            // label can appear on the very next frame.
            m_sampleTextIndex ^= 1;
            m_sampleTextDispCount = 0;
        }

        /// <summary>
        /// 選択項目が変化した
        /// </summary>
        private void onChangeItem()
        {
            for (int i = 0; i < m_ui.Count; ++i)
            {
                bool is_select = (i == m_optionItem);
                OptionItemUI item = m_ui[i];
                item.SetSelected(is_select);
            }

            // EXIT has no row, so its highlight goes on the separate button.
            m_exitButton.SetSelected(m_optionItem == (int)OptionItem.EXIT);

            // テキスト自動送り速度なら、再生すします
            if (m_optionItem == (int)OptionItem.TEXT_AUTO_SPEED)
            {
                // Restarting when the auto-advance row gains focus shows one full type-out and
                // wait with the current setting.
                this.restartSampleText();
            }
        }

        /// <summary>
        /// UI ボタンを押した
        /// </summary>
        private void onItemButton(int index)
        {
            GBSystem.Instance.PlaySelectSE();

            // The row index from the callback becomes the cursor directly, so a click moves focus
            // without the up and down keys.
            m_optionItem = index;
            onChangeItem();
        }
        /// <summary>
        /// OptionItemの値セット
        /// </summary>
        private void setItemValue()
        {
            bool is_se = true;
            SaveData save = GBSystem.Instance.RefSaveData();
            // The row is read after ChangeSelect, so selection is the new value; m_optionItem must
            // be below EXIT here, since m_ui has no row for the exit entry.
            int selection = m_ui[m_optionItem].GetSelection();
            switch ((OptionItem)m_optionItem)
            {
                case OptionItem.DISPLAY:
                    // Text rows pass their selection index to SaveData cast to the matching enum,
                    // so each label list in Enter has to follow that enum's order.
                    save.SetDisplaySize((Save.DisplaySize)selection);
                    break;
                case OptionItem.TEXT_SPEED:
                    // The sample restarts so the new speed is seen from the first character.
                    this.restartSampleText();
                    save.SetTextSpeed(selection);
                    break;
                case OptionItem.TEXT_AUTO_SPEED:
                    save.SetTextAutoSpeed(selection);
                    break;
                case OptionItem.TEXT_SKIP:
                    save.SetTextSkipMode((Save.TextSkipMode)selection);
                    break;
                case OptionItem.TEXT_COLOR:
                    save.SetReadTextColorChange((Save.ReadTextColorChange)selection);
                    break;
                case OptionItem.BGM:
                    // Comparing with the stored volume before it is overwritten tells whether the
                    // value really changed; if it did not, the confirm sound is skipped.
                    if (selection == save.GetBGMVolume())
                    {
                        is_se = false;
                    }
                    save.SetBGMVolume(selection);
                    break;
                case OptionItem.SE:
                    if (selection == save.GetSEVolume())
                    {
                        is_se = false;
                    }
                    save.SetSEVolume(selection);
                    break;
                case OptionItem.VOICE:
                    if (selection == save.GetVoiceVolume())
                    {
                        is_se = false;
                    }
                    else
                    {
                        // SEボリューム変更音から、ボイスの音を参照するように仕様変更
                        string[] voices = new string[]
                        {
                            "ACTION_KANA_4101101_0_0_0_TEXT",
                            "ACTION_RIN_4201101_0_0_0_TEXT",
                            "ACTION_MIUKA_4301101_0_0_0_TEXT",
                            "ACTION_KANA_4101090_0_0_0_TEXT",
                            "ACTION_RIN_4201090_0_0_0_TEXT",
                            "ACTION_MIUKA_4301090_0_0_0_TEXT",
                        };
                        // A changed voice volume plays the next of six sample lines, cycling 0 to
                        // 5 and back to 0; is_se stays true, so the select sound plays as well.
                        string target = voices[m_sampleVoiceIndex];
                        GBSystem.Instance.PlayVoice(CharID.NUM, target);
                        m_sampleVoiceIndex = (m_sampleVoiceIndex + 1) % voices.Length;
                    }
                    save.SetVoiceVolume(selection);
                    break;
                case OptionItem.LANGUAGE:
                    save.SetLanguage((Save.Language)selection);
                    break;
            }

            // Only the three volume rows clear is_se, and only when their value is unchanged.
            if (is_se)
            {
                GBSystem.Instance.PlaySE(SoundManager.SE.Select_2);
            }
        }

        /// <summary>
        /// 外部コールバック　左右何れか
        /// </summary>
        private void onArrowClick(bool isleft)
        {
            // Arrow clicks take the same path as the left and right keys and act on the selected
            // row.
            m_ui[m_optionItem].ChangeSelect(isleft);
            this.setItemValue();
        }

        /// <summary>
        /// 外部コールバック　Exit
        /// </summary>
        public void onExitButton()
        {
            GBSystem.Instance.PlaySelectSE();
            // Pointing at the exit button only moves the cursor there; onEnterExitButton is what
            // leaves.
            m_optionItem = (int)OptionItem.EXIT;
            onChangeItem();
        }
        /// <summary>
        /// 外部コールバック　Exit
        /// </summary>
        public void onEnterExitButton()
        {
            GBSystem.Instance.PlayDecideSE();
            // Same exit path as pressing A or B on the exit entry: fade out, save, then destroy
            // the rows.
            this.exit();
        }
    }
}
