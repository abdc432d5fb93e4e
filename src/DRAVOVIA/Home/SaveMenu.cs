/*
 * Runs the home screen's save/load menu. It moves from a two-entry Save/Load chooser to a slot
 * list and then to a yes/no confirmation. Update polls input each frame and switches on m_state,
 * so each handler moves the menu on by assigning m_state. Mouse hover and click callbacks write to
 * the same fields (m_select, m_mode, m_reqUpdateUI) and are ignored outside their matching state.
 * Saving writes the current game into the chosen slot and saves at once. Loading copies the slot
 * into the live game data, reloads the scene and tears the menu down after the fade-out. Enter
 * opens the menu and exit shrinks it away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Cysharp.Threading.Tasks;
using DG.Tweening;

using DRAVOVIA.Game;

namespace DRAVOVIA.Home
{
    /// <summary>
    /// セーブ・ロードメニュー
    /// </summary>
    public class SaveMenu : MonoBehaviour
    {
        /// <summary>
        /// モード
        /// </summary>
        private enum Mode
        {
            /// <summary>
            /// Save must stay 0 and Load 1: selectSaveLoad flips the mode with XOR, and
            /// updateTextPanelButton compares (int)m_mode with the panel index.
            /// </summary>
            Save,
            Load,
        }
        /// <summary>
        /// Length in seconds of the chooser's grow and shrink tweens; exit also disables input for
        /// exactly this long.
        /// </summary>
        private const float SCALE_DURATION = 0.1f;

        /// <summary>
        /// スロット選択UI
        /// </summary>
        [SerializeField] private LoadMenuUI m_ui;
        /// <summary>
        /// セーブ・ロード選択カーソル
        /// </summary>
        [SerializeField] private Image m_saveLoadSelect;
        /// <summary>
        /// テキストパネルリスト
        /// </summary>
        [SerializeField] private List<TextPanel> m_textPanels;
        /// <summary>
        /// 確認ダイアログ
        /// </summary>
        private ConfirmDialog m_confirmDialog;
        /// <summary>
        /// 選択中インデクス
        /// </summary>
        private int m_select;
        /// <summary>
        /// 更新要求
        /// </summary>
        private bool m_reqUpdateUI;
        /// <summary>
        /// 終了フラグ
        /// </summary>
        private bool m_exit;
        /// <summary>
        /// 非表示フラグ
        /// </summary>
        private bool m_isHideDone;
        /// <summary>
        /// ステート
        /// </summary>
        private State m_state;
        /// <summary>
        /// セーブ・ロードモード
        /// </summary>
        private Mode m_mode;

        /// <summary>
        /// ステートの列挙体
        /// </summary>
        private enum State
        {
            /// <summary>
            /// 通常操作
            /// </summary>
            SELECT_SAVE_LOAD,

            /// <summary>
            /// セーブ・ロード選択に戻る
            /// </summary>
            BACK_TO_SELECT_SAVE_LOAD,

            /// <summary>
            /// スロット選択
            /// </summary>
            SELECT,
            
            /// <summary>
            /// 確認ダイアログ表示
            /// </summary>
            CONFIRM,
            
            /// <summary>
            /// 読み込み中
            /// </summary>
            LOADING,
        }

        /// <summary>
        /// 開始
        /// </summary>
        public void Enter()
        {
            // Every opening starts in Save mode at the chooser, with panel 0 highlighted to match;
            // clearing m_exit lets Update run again after an earlier exit.
            m_select = 0;
            m_mode = Mode.Save;
            m_exit = false;
            m_state = State.SELECT_SAVE_LOAD;
            // セーブ・ロード選択子を表示
            m_saveLoadSelect.gameObject.SetActive(true);
            // The chooser pops in from a tenth of its size to full size over SCALE_DURATION.
            m_saveLoadSelect.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            m_saveLoadSelect.transform.DOScale(Vector3.one, SCALE_DURATION).Play();
            m_textPanels[0].Setup(MSGID.SAVE_LOAD_SAVE);
            m_textPanels[0].SetSelected(true);
            m_textPanels[1].Setup(MSGID.SAVE_LOAD_LOAD);
            m_textPanels[1].SetSelected(false);
            
            // 入力無効時間設定
            GBSystem.Instance.SetDisableInputTime(0.2f);
        }

        /// <summary>
        /// exit
        /// </summary>
        /// <param name="cts">キャンセルトークン</param>
        private async UniTask exit(System.Threading.CancellationToken cts)
        {
            // Set before the await so that Update, which returns early on m_exit, starts no more
            // input handling while the chooser shrinks.
            m_exit = true;
            GBSystem.Instance.SetDisableInputTime(SCALE_DURATION);
            // Awaiting the shrink keeps the chooser visible until it reaches zero scale; if the
            // component is destroyed first, the token kills the tween.
            await m_saveLoadSelect.transform.DOScale(Vector3.zero, SCALE_DURATION).Play().ToUniTask(TweenCancelBehaviour.Kill, cts);
            // Once the chooser is hidden, IsActive turns false unless the slot list is still
            // shown.
            m_saveLoadSelect.gameObject.SetActive(false);
        }

        /// <summary>
        /// 有効フラグ
        /// </summary>
        /// <returns>フラグ</returns>
        public bool IsActive()
        {
            // The menu counts as open while either the slot list or the Save/Load chooser is
            // visible.
            return m_ui.gameObject.activeSelf || m_saveLoadSelect.gameObject.activeSelf;
        }

        /// <summary>
        /// Update()
        /// </summary>
        public async void Update()
        {
            // Because Update is async void, each frame starts its own pass even while an earlier
            // pass is still awaiting; m_exit and the state checks decide whether a pass acts.
            if (!IsActive() || m_exit) { return; }

            var cts = this.GetCancellationTokenOnDestroy();
            // BACK_TO_SELECT_SAVE_LOAD has no case here, so frames that arrive while selectRoutine
            // awaits the slot list's purge do nothing.
            switch(m_state)
            {
                // 入力受付(セーブ・ロード)
                case State.SELECT_SAVE_LOAD:
                    await selectSaveLoad(cts);
                    break;

                // 入力受付(Slot)
                case State.SELECT:
                    await selectRoutine(cts);
                    break;

                // 確認ダイアログ
                case State.CONFIRM:
                    // The dialog is polled rather than calling back; nothing happens until one of
                    // its buttons has been chosen.
                    if (m_confirmDialog.IsYesSelected())
                    {
                        await selectYes(cts);
                    }
                    else if (m_confirmDialog.IsNoSelected())
                    {
                        selectNo();
                    }
                    break;

                // 非表示完了待ち
                case State.LOADING:
                    // loadSlot's fade handler does the cleanup, so input is ignored until the
                    // scene changes.
                    break;
            }
        }

        /// <summary>
        /// セーブ・ロードスロット選択
        /// </summary>
        /// <param name="cts">キャンセルトークン</param>
        /// <returns>UniTask</returns>
        private async UniTask selectSaveLoad(System.Threading.CancellationToken cts)
        {
            if (GBInput.UpTriggeredR || GBInput.DownTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Save is 0 and Load is 1, so XOR with Load toggles: 0 ^ 1 = 1 (Load) and 1 ^ 1 =
                // 0 (Save). Up and Down both just flip between the two entries.
                m_mode ^= Mode.Load;
                updateTextPanelButton();
            }
            else if (GBInput.ATriggered)
            {
                // Opens the slot list for the current mode; the chooser is not hidden and stays
                // shown underneath.
                enterSelect();
            }
            else if (GBInput.BTriggered || GBInput.RightClick)
            {
                GBSystem.Instance.PlayCancelSE();
                // B or right click from the chooser closes the whole menu.
                await exit(cts);
            }
        }

        /// <summary>
        /// スロット選択
        /// </summary>
        /// <param name="cts">キャンセルトークン</param>
        /// <returns>UniTask</returns>
        private async UniTask selectRoutine(System.Threading.CancellationToken cts)
        {
            // Slot indices run from 0 to 9, and keyboard movement wraps at both ends.
            const int SELECT_MAX = 10;
            // m_selectが変更されたか
            var lastsel = m_select;
            if (GBInput.UpTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // When the selected slot is outside the part of the list now shown, the key brings
                // the selection back into view through CorrectToDisplayArea instead of stepping
                // from the old index.
                if (m_ui.IsOutOfRange(m_select))
                {
                    m_select = m_ui.CorrectToDisplayArea(-1);
                }
                else
                {
                    // Adding SELECT_MAX before the modulo keeps the result non-negative: from slot
                    // 0, (0 - 1 + 10) % 10 = 9.
                    m_select = (m_select - 1 + SELECT_MAX) % SELECT_MAX;
                    // スロット上方向処理
                    m_ui.Select(m_select);
                }
            }
            else if (GBInput.DownTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                if (m_ui.IsOutOfRange(m_select))
                {
                    m_select = m_ui.CorrectToDisplayArea(1);
                }
                else
                {
                    // From slot 9, (9 + 1) % 10 = 0.
                    m_select = (m_select + 1) % SELECT_MAX;
                    // スロット下方向処理
                    m_ui.Select(m_select);
                }
            }
            else if (GBInput.ATriggered)
            {
                // Depending on mode and slot contents this opens the confirmation, saves directly
                // or beeps; see enterAButton.
                enterAButton();
            }
            else if (GBInput.BTriggered || GBInput.RightClick)
            {
                GBSystem.Instance.PlayCancelSE();
                // Held during the awaited purge so that later frames find no matching case and do
                // nothing until the list is gone.
                m_state = State.BACK_TO_SELECT_SAVE_LOAD;
                await m_ui.Purge(cts);
                m_ui.gameObject.SetActive(false);
                // Shows again the money display that enterSelect hid.
                GBSystem.Instance.SetActiveMoneyUI(true);
                m_state = State.SELECT_SAVE_LOAD;
                // 更新リクエストをリセットしておく
                m_reqUpdateUI = false;
            }

            // Redraws the highlight when the keys moved the selection or a hover callback asked
            // for it; clearing m_reqUpdateUI serves each request once.
            if (m_select != lastsel || m_reqUpdateUI)
            {
                m_ui.UpdateSelectedSlot(m_select);
                m_reqUpdateUI = false;
            }

            // The wheel scrolls the slot list without changing m_select: a positive axis scrolls
            // by -1, a negative one by +1.
            if (GBInput.ScrollAxis > 0.0f)
            {
                GBSystem.Instance.PlaySelectSE();
                m_ui.MouseScroll(-1);
            }
            else if (GBInput.ScrollAxis < 0.0f)
            {
                GBSystem.Instance.PlaySelectSE();
                m_ui.MouseScroll(1);
            }
        }

        /// <summary>
        /// スロットに保存
        /// </summary>
        private void saveSlot()
        {
            // セーブ
            GBSystem.Instance.UpdateSaveSlot(m_select);
            // スロット情報更新
            m_ui.UpdateSlot(m_select);
            // The slot was first written from the current game and its row refreshed; the
            // highlight is redrawn so it shows the updated row.
            m_ui.UpdateSelectedSlot(m_select);
            // スロットの位置座標を保存
            GBSystem.Instance.RefSaveData().SetLastSavedSlot(m_select, m_ui.GetDisplaySlotTop());
            // Called last, so the slot and scroll position just recorded by SetLastSavedSlot are
            // part of what is saved; enterSelect reopens there next time.
            GBSystem.Instance.Save(true);
        }

        /// <summary>
        /// スロットから読み込む
        /// </summary>
        /// <param name="cts">キャンセルトークン</param>
        /// <returns>タスク</returns>
        private async UniTask loadSlot(System.Threading.CancellationToken cts)
        {
            // LOADING makes Update ignore all input from here on; this path never returns the menu
            // to SELECT.
            m_state = State.LOADING;
            m_isHideDone = false;
            var gb = GBSystem.Instance;
            // Overwrites the live game data with the slot's contents before the scene reload
            // starts.
            var slotData = gb.RefSaveData().GetSavedGameData(m_select);
            gb.RefGameData().CopyFrom(slotData);
            // Listens to the screen fade until the cleanup has run. TakeUntil ends the
            // subscription on the first frame m_isHideDone is true, and AddTo ends it if this
            // object is destroyed first.
            gb.OnScreenFadeStateChanged()
            .TakeUntil(Observable.EveryUpdate().Where(_ => m_isHideDone))
            .Subscribe(x =>
            {
                // Cleanup waits for the fade-out, so the CG, conversation window, dialog and slot
                // list disappear behind the faded-out screen rather than in view.
                if (x == ScreenFade.FadeState.FADEOUT_DONE)
                {
                    gb.HideEventCG(true);
                    if (!gb.IsConversationDone())
                    {
                        gb.HideConversationWindow();
                    }
                    // 確認ダイアログが残っていたら強制終了
                    if(m_confirmDialog != null)
                    {
                        m_confirmDialog.Exit();
                        m_confirmDialog = null;
                    }
                    m_ui.Purge(cts);
                    m_ui.gameObject.SetActive(false);
                    // Lets TakeUntil end the subscription on the next frame check.
                    m_isHideDone = true;
                }
            }).AddTo(this);
            // 再生
            gb.PlaySE(SoundManager.SE.GameStart, false);
            // The task finishes only when the scene change does; Update's CONFIRM pass awaits it
            // through selectYes.
            await gb.ChangeSceneReloadable(
                GBSystem.GetCurrentSceneName(),
                "HomeScene");
        }

        /// <summary>
        /// Aボタン入力
        /// </summary>
        private void enterAButton()
        {
            // The slot's contents choose the flow. A valid slot always asks first: to overwrite
            // when saving, or to load. An empty slot is saved at once or refused with a beep.
            var gb = GBSystem.Instance;
            var slotData = gb.RefSaveData().GetSavedGameData(m_select);
            switch (m_mode)
            {
                // セーブ
                case Mode.Save:
                    gb.PlayDecideSE();
                    if (slotData.IsValid())
                    {
                        m_confirmDialog = gb.GetConfirmDialog();
                        m_confirmDialog.SetText(MSGID.SAVE_LOAD_SAVE_CONFIRM);
                        m_confirmDialog.Enter();
                        // From now on the dialog is polled from Update's CONFIRM case.
                        m_state = State.CONFIRM;
                    }
                    else
                    {
                        saveSlot(); // 前情報が無いのでそのまま保存
                    }
                    break;

                // 読み込み
                case Mode.Load:
                    if (slotData.IsValid())
                    {
                        gb.PlayDecideSE();
                        m_confirmDialog = gb.GetConfirmDialog();
                        m_confirmDialog.SetText(MSGID.SAVE_LOAD_LOAD_CONFIRM);
                        m_confirmDialog.Enter();
                        m_state = State.CONFIRM;
                    }
                    else
                    {
                        // Loading an empty slot only beeps, and the state stays SELECT.
                        GBSystem.Instance.PlayBeepSE();
                    }
                    break;
            }
        }

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        private void exitDialog()
        {
            m_confirmDialog.Exit();
            m_confirmDialog = null;
            // Returns to slot selection with the same slot still selected.
            m_state = State.SELECT;
        }

        /// <summary>
        /// ダイアログでYESを選択
        /// </summary>
        /// <param name="cts">キャンセルトークン</param>
        /// <returns>UniTask</returns>
        private async UniTask selectYes(System.Threading.CancellationToken cts)
        {
            switch (m_mode)
            {
                // セーブ
                case Mode.Save:
                    // Saving completes synchronously, so the dialog can close right away.
                    saveSlot();
                    exitDialog();
                    break;

                // ロード
                case Mode.Load:
                    // For a load the dialog is not closed here; loadSlot's fade-out handler exits
                    // it.
                    await loadSlot(cts);
                    break;
            }
        }

        /// <summary>
        /// ダイアログでNOを選択
        /// </summary>
        private void selectNo()
        {
            exitDialog();
        }

        /// <summary>
        /// アイテムボタンにカーソルが入った時
        /// </summary>
        /// <param name="index">要素番号</param>
        public void OnItemButton(int index)
        {
            // ダイアログ表示中は操作できない
            if(m_state != State.SELECT)
            {
                return;
            }
            GBSystem.Instance.PlaySelectSE();
            // Hover selects the slot at once; the highlight is redrawn on the next selectRoutine
            // pass through m_reqUpdateUI.
            m_select = index;
            m_reqUpdateUI = true;
        }

        /// <summary>
        /// アイテムボタンを押した時
        /// </summary>
        public void OnClickItemButton()
        {
            // ダイアログ表示中は操作できない
            if (m_state != State.SELECT)
            {
                return;
            }
            // A click takes the same path as the A button on the hovered slot.
            enterAButton();
        }

        /// <summary>
        /// セーブ選択
        /// </summary>
        public void OnEnterSaveButton()
        {
            GBSystem.Instance.PlaySelectSE();
            // Hovering a chooser button sets the mode directly instead of toggling it as the keys
            // do.
            m_mode = Mode.Save;
            updateTextPanelButton();
        }

        /// <summary>
        /// ロード選択
        /// </summary>
        public void OnEnterLoadButton()
        {
            GBSystem.Instance.PlaySelectSE();
            m_mode = Mode.Load;
            updateTextPanelButton();
        }

        /// <summary>
        /// セーブ・ロード選択
        /// </summary>
        public void OnClickSaveOrLoadButton()
        {
            if (m_exit) { return; }
            if(m_state != State.SELECT_SAVE_LOAD) { return; }
            // Same path as pressing A in the chooser.
            enterSelect();
        }

        /// <summary>
        /// スロット選択に入る
        /// </summary>
        private void enterSelect()
        {
            m_state = State.SELECT;
            // モードタイトルメッセージを選出
            var msgid = m_mode == Mode.Save ? MSGID.SAVE_LOAD_SAVE_TITLE : MSGID.SAVE_LOAD_LOAD_TITLE;
            var sdata = GBSystem.Instance.RefSaveData();
            // Reopens at the slot and scroll position recorded by the last save, not at slot 0.
            m_select = sdata.GetLastSavedSlot();
            // OnItemButton and OnClickItemButton are passed in as the list's hover and click
            // callbacks; this is how mouse input on slots reaches this class.
            m_ui.Setup(m_select, sdata.GetLastSavedDisplaySlotTop(), OnItemButton, OnClickItemButton, msgid);
            m_ui.gameObject.SetActive(true);
            // Hidden while the slot list is shown; the B branch of selectRoutine shows it again.
            GBSystem.Instance.SetActiveMoneyUI(false);
            GBSystem.Instance.PlayDecideSE();
            m_ui.UpdateSelectedSlot(m_select);
        }

        /// <summary>
        /// テキストボタンを更新
        /// </summary>
        private void updateTextPanelButton()
        {
            for(int i = 0; i < m_textPanels.Count; ++i)
            {
                // Panel 0 is highlighted in Save mode and panel 1 in Load mode; any further panels
                // stay unselected.
                m_textPanels[i].SetSelected(i == (int)m_mode);
            }
        }
    }
}
