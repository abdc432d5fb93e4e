/*
 * Runs the home screen of one game day. Start plays a one-time opening sequence, and then GBUpdate
 * polls a small state machine each frame: it either moves the cursor over a grid of app icons laid
 * out three per row, or waits for whichever sub-screen or dialog is open to finish. The opening
 * sequence preloads the bar character and shows the date window. It then either plays the bad-end
 * conversation and changes to the title scene, or runs the day-begin reaction and the debt, payday
 * and swimwear notices before showing the phone. While that sequence runs, m_returnTitle is true
 * and GBUpdate does nothing. Each enterX method hides the icon cursor, sets m_state and opens a
 * sub-screen, and backHome reverses this once GBUpdate sees that sub-screen cancelled or done.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

using DRAVOVIA.Game;

namespace DRAVOVIA.Scene
{
    public class HomeScene : GBBehaviour
    {
        /// <summary>
        /// The selectable home apps. Each value is also the icon's index in m_icons and in
        /// m_appDescriptions, and enterIcon casts m_select straight to this enum, so all three
        /// orders must match.
        /// </summary>
        private enum HomeItem
        {
            BAR,
            SHOP,
            CALENDAR,
            GAMBLE,
            HOLIDAY_AFTER,
            WORK,
            CHEKI,
            SLEEP,
            SAVE,
        }

        /// <summary>
        /// Decides what owns input. In MAIN the player moves the cursor; in every other state
        /// GBUpdate only waits for the open sub-screen or dialog to close, then calls backHome or
        /// sets MAIN.
        /// </summary>
        private enum State
        {
            MAIN,
            BAR_CANT_ENTER,
            SHOP,
            CALENDAR,
            GAMBLE,
            HOLIDAY_AFTER,
            WORK,
            CHEKI,
            SLEEP,
            SAVE,
            CONFIRM,
        }

        /// <summary>
        /// App icons in HomeItem order, filled row by row with three per row. updateMain derives
        /// the row and column counts from the size of this list.
        /// </summary>
        [SerializeField] private List<ListSelector.AppIconItem> m_icons;

        [SerializeField] private Home.Shop m_shop;
        [SerializeField] private Home.Calendar m_calendar;
        [SerializeField] private Home.Gamble m_gamble;
        [SerializeField] private Home.Work m_work;
        [SerializeField] private Home.Cheki m_cheki;
        [SerializeField] private Home.Sleep m_sleep;
        [SerializeField] private Home.HolidayAfter m_holidayAfter;
        [SerializeField] private Home.SaveMenu m_save;
        [SerializeField] private Home.Phone m_phone;

        [SerializeField] private DateWindow m_dateWindow;
        [SerializeField] private CanvasGroup m_appDescription;
        [SerializeField] private TextLabel m_appDescriptionLabel;
        [SerializeField] private Image m_bgNight;
        [SerializeField] private Image m_bgMorning;
        /// <summary>
        /// Linear index of the highlighted icon. Its column is m_select % 3 and its row is m_select
        /// / 3.
        /// </summary>
        private int m_select = 0;
        private State m_state = State.MAIN;
        /// <summary>
        /// Set once the change to the bar scene starts, so a second confirm cannot start it again.
        /// Nothing in this class clears it.
        /// </summary>
        private bool m_enterBar = false;
        /// <summary>
        /// While true, GBUpdate returns at once, so no input is handled during Start's opening
        /// sequence.
        /// </summary>
        private bool m_returnTitle = false;

        /// <summary>
        /// Seconds for the description fade-in. It is also used as the delay before the night
        /// background starts to fade.
        /// </summary>
        private const float FADE_DURATION = 0.2f;

        /// <summary>
        /// Holds only the not-available dialog opened by enterIcon. It is read and cleared in the
        /// CONFIRM state; every other dialog is fetched from GBSystem each time it is needed.
        /// </summary>
        private ConfirmDialog m_confirmDialog;
        private List<MSGID> m_appDescriptions;
        /// <summary>
        /// Index of the next expected step in updateHiddenCommand's key sequence. It is reset to 0
        /// on completion or when a different key is pressed.
        /// </summary>
        private int m_hiddenCommandProcess = 0;

        public HomeScene()
        {
            // Descriptions in the same order as HomeItem, so m_appDescriptions[m_select] is the
            // text for the highlighted icon.
            m_appDescriptions = new List<MSGID>
            {
                MSGID.HOME_BAR_DESCRIPTION,
                MSGID.HOME_SHOP_DESCRIPTION,
                MSGID.HOME_CALENDAR_DESCRIPTION,
                MSGID.HOME_GAMBLE_DESCRIPTION,
                MSGID.HOME_HOLIDAY_AFTER_DESCRIPTION,
                MSGID.HOME_WORK_DESCRIPTION,
                MSGID.HOME_CHEKI_DESCRIPTION,
                MSGID.HOME_SLEEP_DESCRIPTION,
                MSGID.HOME_SAVE_LOAD_DESCRIPTION,
            };
        }

        /// <summary>
        /// Declared async void so Unity can call it. The token from GetCancellationTokenOnDestroy
        /// stops the awaits if the object is destroyed. Every step awaits the one before it, so
        /// each notice appears only after the previous one has closed.
        /// </summary>
        public async void Start()
        {
            var cts = this.GetCancellationTokenOnDestroy();

            var system = GBSystem.Instance;
            var gameData = system.RefGameData();

            // 最初にタイトルに戻らない
            m_returnTitle = true;

            system.PlayBGM(SoundManager.BGM.Home);

            m_phone.SetDate(gameData.GetGameDate());

            // Inside this branch IsFirstDate() is already true, so Setup receives false for every
            // icon except BAR and SAVE. Those two icons are not touched.
            if (gameData.IsFirstDate())
            {
                // ゲーム開始日は一部のappだけ明るく
                m_icons
                .Select((item, index) => new { item, index })
                .Where(x => !(x.index == (int)HomeItem.BAR || x.index == (int)HomeItem.SAVE))
                .ToList()
                .ForEach(x => x.item.Setup(!gameData.IsFirstDate()));
            }

            // 通知アイコン
            m_icons[(int)HomeItem.SHOP].SetNoticeIconActive(gameData.GetShopNoticeActive());
            // Notice badges are set only here and turned off in backHome. Nothing in this scene
            // turns one back on.
            m_icons[(int)HomeItem.HOLIDAY_AFTER].SetNoticeIconActive(gameData.GetHolidayAfterNoticeActive());

            // spriteなど差し替えは、他処理の影響をうけないように Start に
            // アプリ選択カーソルの説明文表示の更新
            m_appDescriptionLabel.Set(m_appDescriptions[m_select]);

            system.PlaySE(SoundManager.SE.DayStart);
            await UniTask.WaitUntil(() => !system.IsScreenFadeActive(), cancellationToken: cts);
            // The bar character is preloaded after the screen fade ends. The loading icon stays up
            // until BarScene reports that the preload is done.
            BarScene.PreloadCharacter();

            system.ShowLoadingIcon();
            await UniTask.WaitUntil(() => BarScene.IsPreloadCharacterDone(), cancellationToken: cts);
            system.HideLoadingIcon();        

            m_dateWindow.Enter();
            m_dateWindow.Play();

            // Not awaited, so the background fade runs while the date window plays.
            playBGFade();

            await UniTask.WaitUntil(() => m_dateWindow.IsDone, cancellationToken: cts);

            // The money UI appears only after the date window has finished.
            system.SetActiveMoneyUI(true);

            // 誕生日
            if (gameData.IsInvitedBirthday(gameData.GetCastCharacter()))
            {
                // The -6 day offset and the value 3 are compared as they stand. When both checks
                // pass, the cast character's trophy is unlocked and then the birthday tutorial
                // runs.
                if (gameData.GetAfterAdvno(gameData.GetGameDate().AddDays(-6)) == 3)
                {
                    string inviteBirthdayTrophyPath;

                    switch (gameData.GetCastCharacter())
                    {
                        case CharID.KANA: 
                            inviteBirthdayTrophyPath = "InviteBirthdayKana";
                            break;
                        case CharID.RIN:
                            inviteBirthdayTrophyPath = "InviteBirthdayRin";
                            break;
                        case CharID.MIUKA:
                            inviteBirthdayTrophyPath = "InviteBirthdayMiuka";
                            break;
                        default:
                            inviteBirthdayTrophyPath = "";
                            break;
                    }                    

                    Trophy.Unlock(inviteBirthdayTrophyPath);
                    
                    await system.ExecuteTutorial(cts, TutorialType.BIRTHDAY);
                }
            }

            // ----------------------------------------
            // 終了分チェック

            var endType = gameData.QueryEndingType();

            if (GameData.IsBadEnd(endType))
            {
                // Stores the ending as a cleared route in save data before the conversation plays
                // and the scene leaves for the title.
                system.RefSaveData().SetClearRoute((int)endType);

                // Hides both backgrounds as soon as a fade-out completes. AddTo(this) ties the
                // subscription to this component, so it is disposed along with it.
                system.OnScreenFadeStateChanged()
                .Subscribe((ScreenFade.FadeState x) =>
                {
                    if (x == ScreenFade.FadeState.FADEOUT_DONE)
                    {
                        m_bgNight.gameObject.SetActive(false);
                        m_bgMorning.gameObject.SetActive(false);
                    }
                })
                .AddTo(this);

                var msgGroups = gameData.QueryBadEndConversationIDs();
                await system.ExecuteConversation(cts, msgGroups, true);

                // タイトルへ遷移
                await system.ChangeSceneReloadable(GBSystem.GetCurrentSceneName(), "TitleScene", () =>
                {
                    system.StopSEAll();
                    system.GetUIManager().SetActiveMoneyUI(false);
                    system.ExitIngame();
                });
            }
            else
            {
                // 日付開始時リアクション
                await showDayBeginReaction(cts);

                // 借金
                if (gameData.GetMoney() < 0)
                {
                    await system.ExecuteTutorial(cts, TutorialType.DEBT);
                }

                // 給料
                if (gameData.IsEnableGetSalary())
                {
                    await system.ExecuteTutorial(cts, TutorialType.PAYDAY);
                    // The PAYDAY tutorial plays first, and then the dialog that actually adds the
                    // money.
                    await showPayDayDialog(cts);
                }

                // 水着イベント通知
                if (gameData.IsSwimWearNoticeDay())
                {
                    await showSwimWearDayNotice(cts);
                }

                // ----------------------------------------

                await UniTask.WaitUntil(() => !system.IsLoadingActive(), cancellationToken: cts);

                await m_phone.Show(cts);

                // ----------------------------------------

                await m_appDescription.DOFade(1f, FADE_DURATION).SetAutoKill().Play().ToUniTask(cancellationToken: cts);
                // Fired without waiting, so the location UI plays while input is enabled below.
                system.PlayLocationUI(MSGID.LOCATION_HOUSE).Forget();
            }

            // Only from here does GBUpdate start handling input. The footer is shown after that.
            m_returnTitle = false;
            system.GetFooter().Show(FooterType.Default, true);
        }

        private void playBGFade()
        {
            // Fades the night background's alpha to 0 over one second, after a delay of
            // FADE_DURATION. Nobody awaits the tween.
            m_bgNight.DOFade(0f, 1f).SetDelay(FADE_DURATION).SetAutoKill().Play();
        }

        /// <summary>
        /// Called each frame. It returns at once while m_returnTitle is true, and otherwise
        /// dispatches on m_state. Awaiting updateMain keeps this call pending while a
        /// hidden-command preload or the bar scene change finishes. The pause check runs after the
        /// state handling.
        /// </summary>
        protected override async UniTask GBUpdate()
        {
            if (m_returnTitle)
            {
                return;
            }

            var cts = this.GetCancellationTokenOnDestroy();
            switch (m_state)
            {
                case State.MAIN:
                    {
                        await updateMain(cts);
                    }
                    break;
                // Waits for the yes-only dialog that enterBar opens when the bar cannot be
                // entered.
                case State.BAR_CANT_ENTER:
                    {
                        var dialog = GBSystem.Instance.GetConfirmDialog();
                        if (dialog.IsYesSelected())
                        {
                            dialog.Exit();
                            backHome();
                        }
                    }
                    break;
                case State.SHOP:
                    {
                        // The shop returns home on either cancel or done.
                        if (m_shop.IsCanceled())
                        {
                            backHome();
                        }

                        if (m_shop.IsDone())
                        {
                            backHome();
                        }
                    }
                    break;
                case State.CALENDAR:
                    {
                        if (m_calendar.IsDone())
                        {
                            backHome();
                            // enterCalendar and enterCheki hid the money UI, so it is shown again
                            // here when they finish.
                            GBSystem.Instance.SetActiveMoneyUI(true);
                        }
                    }
                    break;
                case State.GAMBLE:
                    {
                        if (m_gamble.IsCanceled())
                        {
                            backHome();
                        }
                    }
                    break;
                case State.WORK:
                    {
                        // Repeats enterWork's Saturday test. On Saturday the work screen was
                        // opened and is watched for cancel; on any other day the WORK_NONE dialog
                        // is watched instead.
                        if (GBSystem.Instance.RefGameData().GetGameDate().DayOfWeek == System.DayOfWeek.Saturday)
                        {
                            if (m_work.IsCanceled())
                            {
                                backHome();
                            }
                        }
                        else
                        {
                            var dialog = GBSystem.Instance.GetConfirmDialog();
                            if (dialog.IsYesSelected())
                            {
                                dialog.Exit();
                                backHome();
                            }
                        }
                    }
                    break;
                case State.CHEKI:
                    {
                        if (m_cheki.IsDone())
                        {
                            backHome();
                            GBSystem.Instance.SetActiveMoneyUI(true);
                        }
                    }
                    break;
                case State.SLEEP:
                    {
                        if (m_sleep.IsCanceled())
                        {
                            backHome();
                        }
                    }
                    break;
                case State.HOLIDAY_AFTER:
                    {
                        if (m_holidayAfter.IsCanceled())
                        {
                            backHome();
                        }
                    }
                    break;
                case State.SAVE:
                    {
                        // The save menu exposes no cancel flag, so it counts as closed as soon as
                        // it becomes inactive.
                        if (!m_save.IsActive())
                        {
                            backHome();
                        }
                    }
                    break;
                case State.CONFIRM:
                    {
                        // The field is cleared after Exit. This state never hid the cursor, so it
                        // sets MAIN directly instead of calling backHome.
                        if (m_confirmDialog.IsYesSelected())
                        {
                            m_confirmDialog.Exit();
                            m_confirmDialog = null;
                            m_state = State.MAIN;
                        }
                    }
                    break;
            }

            // ポーズメニュー
            if (GBInput.StartTriggered && m_state != State.SAVE)
            {
                // The pause menu opens from any state except SAVE.
                GBSystem.Instance.ShowPauseMenu();
            }
        }

        private async UniTask updateMain(CancellationToken cts)
        {
            // count is the number of rows in the current column: the full rows, plus one more if
            // the short last row reaches this column. With 8 icons and selX 1, count = 8/3 = 2,
            // and 8 >= 2*3+2 holds, so count becomes 3. With selX 2, 8 >= 9 fails and that column
            // has 2 rows.
            int selX = m_select % 3;
            int selY = m_select / 3;
            int count = m_icons.Count / 3;
            if (m_icons.Count >= count * 3 + (selX + 1))
            {
                count++;
            }

            // 横移動限定
            int countX = 3;
            // Rows before the last one wrap over three columns, while on the last row countX is
            // that row's width. With 8 icons the last row starts at (7/3)*3 = 6, so at index 6 or
            // 7 countX = 8 - 6 = 2, and Right from column 1 wraps to column 0.
            if (m_select >= ((m_icons.Count - 1) / 3) * 3)
            {
                countX = m_icons.Count - ((m_icons.Count - 1) / 3) * 3;
            }

            if (GBInput.RightTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                selX = (selX + 1) % countX;
            }
            if (GBInput.LeftTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Adding countX or count before % keeps the result non-negative. Both limits come
                // from the position before this frame's moves.
                selX = (selX - 1 + countX) % countX;
            }
            if (GBInput.UpTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                selY = (selY - 1 + count) % count;
            }
            if (GBInput.DownTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                selY = (selY + 1) % count;
            }
            m_select = selX + selY * 3;

            // Checked after movement, so the arrow presses that make up the sequence also move the
            // cursor.
            await updateHiddenCommand(cts);

            // アプリ選択カーソル更新
            updateIcons();

            // A confirms the icon only after the cursor and the description have been refreshed.
            if (GBInput.ATriggered)
            {
                await enterIcon(cts);
            }
        }

        /// <summary>
        /// Highlights only the icon at m_select and shows its description. OnEnterButton uses it
        /// for pointer hover as well.
        /// </summary>
        private void updateIcons()
        {
            // アプリ選択カーソル更新
            for (int i = 0; i < m_icons.Count; i++)
            {
                m_icons[i].SetSelected(i == m_select);
            }

            // アプリ選択カーソルの説明文表示の更新
            m_appDescriptionLabel.Set(m_appDescriptions[m_select]);
        }

        // ----------------------------------------

        private async UniTask updateHiddenCommand(CancellationToken cts)
        {
            // The expected sequence is Up, Up, Right, Right, Down, Down, B, B, B. The array is
            // rebuilt each frame from the current inputs, so keyInput[i] tells whether step i's
            // key was triggered this frame.
            bool[] keyInput =
            {
                GBInput.UpTriggered, GBInput.UpTriggered, GBInput.RightTriggered, GBInput.RightTriggered, GBInput.DownTriggered, GBInput.DownTriggered, GBInput.BTriggered, GBInput.BTriggered, GBInput.BTriggered
            };

            // When the expected key is missing but some other key is triggered, progress restarts
            // at 0. That press is not checked against the first step.
            if (keyInput[m_hiddenCommandProcess])
            {
                m_hiddenCommandProcess++;
                if (m_hiddenCommandProcess >= keyInput.Length)
                {
                    // On completion it plays a sound and applies the clothes override, then
                    // preloads the bar character again behind the loading icon.
                    GBSystem.Instance.PlaySE(SoundManager.SE.LikabilityUp_High);
                    GBSystem.Instance.ChangeClothesOverride();
                    m_hiddenCommandProcess = 0;

                    // 着替え更新時は、BarSceneを二重取りしない為、prefabのロードがおわっているかをフラグチェック
                    BarScene.PreloadCharacter();
                    GBSystem.Instance.ShowLoadingIcon();
                    await UniTask.WaitUntil(() => BarScene.IsPreloadCharacterDone());
                    GBSystem.Instance.HideLoadingIcon();
                }
            }
            else if (GBInput.AnyTriggered)
            {
                m_hiddenCommandProcess = 0;
            }
        }

        // ----------------------------------------
        private async UniTask enterBar(CancellationToken cts)
        {
            // m_enterBar blocks a second scene change once one has started.
            if (!m_enterBar)
            {
                if (GBSystem.Instance.RefGameData().CanEnterBar())
                {
                    m_enterBar = true;
                    // Unloads the evening env scene's character before changing from HomeScene to
                    // BarScene.
                    GBSystem.Instance.GetEnvScene(GBSystem.EnvSceneType.Evening).UnloadCharacter();
                    await GBSystem.Instance.ChangeSceneAsyncFromTo("HomeScene", "BarScene");
                }
                else
                {
                    // The cursor is hidden and the state becomes BAR_CANT_ENTER. GBUpdate leaves
                    // that state when yes is chosen.
                    setAppIconCursorActive(false);
                    m_state = State.BAR_CANT_ENTER;
                    var dialog = GBSystem.Instance.GetConfirmDialog();
                    dialog.SetYesOnly();
                    dialog.SetText(MSGID.HOME_BAR_CANNOT_ENTER);
                    dialog.Enter();
                }
            }
        }

        /// <summary>
        /// Dispatches the highlighted icon by casting m_select to HomeItem. An icon that is not
        /// selectable gets a beep and the not-available dialog instead of opening.
        /// </summary>
        private async UniTask enterIcon(CancellationToken cts)
        {
            if (m_icons[m_select].IsSelectable)
            {
                GBSystem.Instance.PlayDecideSE();
                switch ((HomeItem)m_select)
                {
                    case HomeItem.BAR:
                        {
                            await enterBar(cts);
                        }
                        break;
                    case HomeItem.SHOP:
                        {
                            enterShop();
                        }
                        break;
                    case HomeItem.CALENDAR:
                        {
                            enterCalendar();
                        }
                        break;
                    case HomeItem.GAMBLE:
                        {
                            enterGamble();
                        }
                        break;
                    case HomeItem.HOLIDAY_AFTER:
                        {
                            enterHolidayAfter();
                        }
                        break;
                    case HomeItem.WORK:
                        {
                            enterWork();
                        }
                        break;
                    case HomeItem.CHEKI:
                        {
                            enterCheki();
                        }
                        break;
                    case HomeItem.SLEEP:
                        {
                            enterSleep();
                        }
                        break;
                    case HomeItem.SAVE:
                        {
                            enterSave();
                        }
                        break;
                }
            }
            else
            {
                GBSystem.Instance.PlayBeepSE();
                // CONFIRM leaves the cursor visible, because its GBUpdate branch returns to MAIN
                // without calling backHome.
                m_state = State.CONFIRM;
                m_confirmDialog = GBSystem.Instance.GetConfirmDialog();
                m_confirmDialog.SetText(MSGID.HOME_NOT_AVAILABLE);
                m_confirmDialog.SetYesOnly();
                m_confirmDialog.Enter();
            }
        }

        private void enterShop()
        {
            setAppIconCursorActive(false);
            m_state = State.SHOP;
            m_shop.Enter();
        }

        private void enterCalendar()
        {
            setAppIconCursorActive(false);
            m_state = State.CALENDAR;
            // The money UI hidden here comes back in GBUpdate when the calendar is done.
            GBSystem.Instance.SetActiveMoneyUI(false);

            m_calendar.Enter();
        }

        private void enterGamble()
        {
            setAppIconCursorActive(false);
            m_state = State.GAMBLE;
            m_gamble.Enter();
        }

        private void enterHolidayAfter()
        {
            setAppIconCursorActive(false);
            m_state = State.HOLIDAY_AFTER;
            m_holidayAfter.Enter();
        }

        private void enterWork()
        {
            setAppIconCursorActive(false);
            m_state = State.WORK;
            // On Saturday the work screen opens. On any other day the WORK_NONE dialog is shown,
            // yet the state still becomes WORK, and GBUpdate tells the two cases apart with the
            // same test.
            if (GBSystem.Instance.RefGameData().GetGameDate().DayOfWeek == System.DayOfWeek.Saturday)
            {
                // 休日
                m_work.Enter();
            }
            else
            {
                var dialog = GBSystem.Instance.GetConfirmDialog();
                dialog.SetYesOnly();
                dialog.SetText(MSGID.WORK_NONE);
                dialog.Enter();
            }
        }

        private void enterCheki()
        {
            setAppIconCursorActive(false);
            m_state = State.CHEKI;
            // Hidden for the cheki screen; GBUpdate shows the money UI again when it is done.
            GBSystem.Instance.SetActiveMoneyUI(false);

            m_cheki.Enter();
        }

        private void enterSleep()
        {
            setAppIconCursorActive(false);
            m_state = State.SLEEP;
            m_sleep.Enter();
        }

        private void enterSave()
        {
            setAppIconCursorActive(false);
            m_state = State.SAVE;
            // GBUpdate returns home once the save menu is no longer active.
            m_save.Enter();
        }

        /// <summary>
        /// Returns to MAIN and restores the cursor on the icon that was active when it was hidden.
        /// It also clears any badge whose notice the game data now reports as off; it never turns a
        /// badge on.
        /// </summary>
        private void backHome()
        {
            m_state = State.MAIN;

            setAppIconCursorActive(true);
            if (!GBSystem.Instance.RefGameData().GetShopNoticeActive())
            {
                m_icons[(int)HomeItem.SHOP].SetNoticeIconActive(false);
            }
            if (!GBSystem.Instance.RefGameData().GetHolidayAfterNoticeActive())
            {
                m_icons[(int)HomeItem.HOLIDAY_AFTER].SetNoticeIconActive(false);
            }
        }

        /// <summary>
        /// Collects conversation pairs in a fixed order: game start date, debt, then consecutive
        /// work days. It shows them one after another in a single conversation window, and if none
        /// apply it opens no window.
        /// </summary>
        private async UniTask showDayBeginReaction(CancellationToken cts)
        {
            var sys = GBSystem.Instance;
            var data = sys.RefGameData();

            var msgGroups = new List<(MSGGROUP, MSGGROUP)>();

            // ゲーム開始日
            if (data.GetGameDate() == GameData.GAME_START_DATE)
            {
                msgGroups.Add((MSGGROUP.ACTION_1091001_0_0_BEGIN, MSGGROUP.ACTION_1091001_0_0_END));
            }

            // 主人公の借金
            if (data.GetMoney() < 0)
            {
                (MSGGROUP, MSGGROUP)[] p =
                {
                    (MSGGROUP.ACTION_1091018_0_0_BEGIN, MSGGROUP.ACTION_1091018_0_0_END),
                    (MSGGROUP.ACTION_1091019_0_0_BEGIN, MSGGROUP.ACTION_1091019_0_0_END),
                    (MSGGROUP.ACTION_1091020_0_0_BEGIN, MSGGROUP.ACTION_1091020_0_0_END),
                };
                // Unity's int Random.Range excludes the upper bound, so the index is 0, 1 or 2 and
                // picks one of the three debt lines.
                msgGroups.Add(p[Random.Range(0, p.Length)]);
            }

            // 連続出勤
            var cnt = data.GetWorkConsecutiveDays();
            // A count of 0 or less adds nothing, and every count of 3 or more shares one line.
            if (cnt == 1)
            {
                msgGroups.Add((MSGGROUP.ACTION_1091015_0_0_BEGIN, MSGGROUP.ACTION_1091015_0_0_END));
            }
            else if (cnt == 2)
            {
                msgGroups.Add((MSGGROUP.ACTION_1091016_0_0_BEGIN, MSGGROUP.ACTION_1091016_0_0_END));
            }
            else if (cnt >= 3)
            {
                msgGroups.Add((MSGGROUP.ACTION_1091017_0_0_BEGIN, MSGGROUP.ACTION_1091017_0_0_END));
            }

            if (msgGroups.Count > 0)
            {
                sys.ShowConversationWindow();
                foreach (var g in msgGroups)
                {
                    sys.SetConversationWindow(g);
                    await sys.WaitConversationDone(cts);
                }
                sys.HideConversationWindow();
            }
        }

        /// <summary>
        /// Shows an optional raise notice, then the payday dialog, and adds the money only after
        /// the player confirms.
        /// </summary>
        private async UniTask showPayDayDialog(CancellationToken cts)
        {
            var gameData = GBSystem.Instance.RefGameData();
            var dialog = GBSystem.Instance.GetConfirmDialog();

            // 昇給
            if (gameData.IsRaiseSalary())
            {
                dialog.SetText(MSGID.HOME_SALARY_RAISE);
                dialog.SetYesOnly();
                dialog.SetMoneyTag(GBSystem.Instance.RefSalaryParam().SalaryRaiseValue);
                dialog.Enter();
                await UniTask.WaitUntil(() => dialog.IsSelected(), cancellationToken: cts);
                dialog.Exit();
                // Waits until the dialog is fully closed before the same instance is reused for
                // the payday message.
                await UniTask.WaitWhile(() => dialog.IsActive(), cancellationToken: cts);
            }

            // 通常給与
            dialog.SetYesOnly();
            dialog.SetText(MSGID.HOME_PAYDAY);

            var date = gameData.GetGameDate();
            var mafiaBonus = gameData.GetPayDayBonus(date);
            if (mafiaBonus != 0)
            {
                // A positive bonus shows the good-condition icon and a negative one the
                // bad-condition icon; a zero bonus shows no icon.
                dialog.SetIcon(mafiaBonus > 0 ? IconType.GoodCondition : IconType.BadCondition);
            }

            // For example, CalcSalary 1000 with a bonus of -200 gives 800 and the bad-condition
            // icon. This one sum is both displayed and added.
            var salary = gameData.CalcSalary() + mafiaBonus;
            dialog.SetMoneyTag(salary);
            dialog.Enter();

            await UniTask.WaitUntil(() => dialog.IsSelected());

            // The money is added and the salary is marked as taken today only after the selection
            // above.
            gameData.AddMoney(salary, false);
            gameData.SetGotSalaryToday();
            dialog.Exit();
            await UniTask.WaitWhile(() => dialog.IsActive(), cancellationToken: cts);
        }

        /// <summary>
        /// Yes-only notice with the invite sound. Start continues only after the dialog has fully
        /// closed.
        /// </summary>
        private async UniTask showSwimWearDayNotice(CancellationToken cts)
        {
            var dialog = GBSystem.Instance.GetConfirmDialog();
            dialog.SetText(MSGID.SWIMWEAR_EVENT_NOTICE);
            dialog.SetYesOnly();
            dialog.Enter();

            GBSystem.Instance.PlaySE(SoundManager.SE.Invite);

            await UniTask.WaitUntil(() => dialog.IsSelected(), cancellationToken: cts);

            dialog.Exit();
            await UniTask.WaitWhile(() => dialog.IsActive(), cancellationToken: cts);
        }

        /// <summary>
        /// Pointer hover handler. It works only in MAIN, where it sets m_select to index and
        /// refreshes the icons and the description.
        /// </summary>
        public void OnEnterButton(int index)
        {
            if (m_state != State.MAIN)
            {
                return;
            }

            GBSystem.Instance.PlaySelectSE();
            m_select = index;

            updateIcons();
        }

        /// <summary>
        /// Click handler, declared async void. In MAIN it opens the currently highlighted icon;
        /// enterIcon plays the decide or beep sound.
        /// </summary>
        public async void OnClickButton()
        {
            if (m_state != State.MAIN)
            {
                return;
            }

            // 決定音は enterIcon で鳴らす
            await enterIcon(this.GetCancellationTokenOnDestroy());
        }

        /// <summary>
        /// Acts on the icon at m_select. The enterX methods hide the cursor and backHome shows it
        /// again on the same icon, because m_select changes only in MAIN.
        /// </summary>
        private void setAppIconCursorActive(bool isActive)
        {
            m_icons[m_select].SetCursorActive(isActive);
        }
    }
}
