/*
 * Runs a scripted conversation as a list of (name, text) message IDs: Setup loads the list and its
 * per-line character parameters, and the host calls UpdateRoutine every frame to reveal text, take
 * input and advance. textRoutine prepares each line; when the speaker name holds one of the
 * CONVERSATION_TAGS, the line is a command (choice, event, sound, fade, CG, tutorial) instead of
 * dialogue. Index, display count and the choice jump list are shared across all of these methods.
 * After a choice or conjunction UI finishes, m_jumpIndex steers ToNextText through the chosen
 * branch and back to the main line.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DRAVOVIA.Game;
using DRAVOVIA.Save;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Scene;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace DRAVOVIA
{
    public class ConversationWindow : MonoBehaviour
    {
        [SerializeField] private ConversationWindowPanel m_window = default!;
        [SerializeField] private ConversationChoice m_choice = default!;
        [SerializeField] private NextIcon m_nextIcon = default!;
        [SerializeField] private ConjunctionConversation m_conjunctionConversation = default!;
        [SerializeField] private CanvasGroup m_canvasGroup = default!;
        [SerializeField] private Image m_effectItem = default!;

        /// <summary>
        /// Read lines are tinted gray only when the save data's read-color option is on; names
        /// always stay white.
        /// </summary>
        private static readonly Color COLOR_UNREAD = Color.white;
        private static readonly Color COLOR_READ = new Color(0.7f, 0.7f, 0.7f, 1f);
        private const float FADE_DURATION = 0.05f;

        /// <summary>
        /// Matched in this order against the speaker name text; each entry's index must line up
        /// with the handler array built in textRoutine, so adding a tag means adding a handler at
        /// the same position.
        /// </summary>
        public static readonly string[] CONVERSATION_TAGS = { "<SELECT>", "<SELECT2>", "<EVENT>", "@EVENTCG", "@BGM", "@SENOLOOP", "@SELOOP", "@SESTOP", "@SEWAIT", "@LIKABILITY", "@TUTORIAL", "@BLACKOUT", "@BLACKIN", "@2DBG", "@BIRTHDAY" };
        private MSGID m_text = MSGID.NONE;
        private MSGID m_name = MSGID.NONE;
        private bool m_isDone = true;
        /// <summary>
        /// Real time of the last typewriter step; the next character appears once the save's text
        /// interval has passed since this.
        /// </summary>
        private float m_lastTime = 0f;
        private float m_timeAllTextShown = 0f;
        /// <summary>
        /// Seconds left before auto mode advances; 0 means the countdown has not started yet, so
        /// autoUpdate loads a fresh duration.
        /// </summary>
        private float m_restTime = 0f;
        /// <summary>
        /// Number of characters of the current text shown; the line counts as fully shown once this
        /// reaches TextLength.
        /// </summary>
        private int m_dispCount = 0;
        private int m_index = 0;
        private bool m_isSkipped = false;
        /// <summary>
        /// True while a tag handler awaits an event, sound or tutorial; UpdateRoutine ignores all
        /// input until it clears.
        /// </summary>
        private bool m_isWaitingTag = false;
        private bool m_isAuto = false;
        private bool m_isASMR = false;
        private List<(MSGID name, MSGID text)> m_actionText = new();
        private List<CharID> m_conversateChars = new List<CharID>();
        private Color m_textColor = Color.white;
        private Color m_nameColor = Color.white;
        /// <summary>
        /// Set after a choice: [0] is the first index of the chosen branch, [1] its last index, and
        /// [2] where the conversation resumes after it.
        /// </summary>
        private List<int> m_jumpIndex = null;

        private const float FACIAL_DURATION = 0.2f;
        private const float EYE_DURATION = 0.2f;
        private const float MOTION_DURATION = 0.4f;

        private AsyncOperationHandle m_paramLoadHandle;
        private ConversationParams m_params = null;

        /// <summary>
        /// Looks up the localized text on every access, so it follows language changes.
        /// </summary>
        private int TextLength => GBSystem.Instance.RefMessage().RefText(m_text).Length;
        public bool IsDone => m_isDone;

        private void OnDestroy()
        {
            // m_params is only assigned by the load's Completed callback, so the handle is
            // released only once a load has finished.
            if (m_params != null)
            {
                Addressables.Release(m_paramLoadHandle);
                m_params = null;
            }
        }

        public void UpdateRoutine()
        {
            // Nothing runs after the conversation ends or while a tag handler awaits, so input
            // cannot advance past an unfinished command.
            if (m_isDone || m_isWaitingTag)
            {
                return;
            }

            if (!GBSystem.Instance.IsTutorialDone())
            {
                return;
            }

            if (GBSystem.Instance.IsScreenFadeActive())
            {
                return;
            }

            // Token ends when this object is destroyed, cancelling any line routines started
            // below.
            var cts = this.GetCancellationTokenOnDestroy();

            if (m_choice.IsActive())
            {
                if (m_choice.IsDone())
                {
                    // The choice UI maps the current index to the branch jump list; m_index moves
                    // to the branch start before textRoutine reads the new line.
                    m_jumpIndex = m_choice.CalcTextJumpIndex(m_index);
                    m_index = m_jumpIndex[0];

                    // Drunk conversations swap in the higher likability amounts and the High
                    // effect; otherwise the Middle effect and the normal amounts go to the cast
                    // character.
                    if (m_choice.IsLikabilityUpChoice())
                    {
                        var gamedata = GBSystem.Instance.RefGameData();
                        var effect = GameData.AddLikabilityEffect.Middle;

                        var likabilityParam = GBSystem.Instance.RefLikabilityParams();
                        var addLikability = likabilityParam.AddConversation;
                        var addDayLikability = likabilityParam.AddConversationDayLikability;
                        if (gamedata.IsDrunkConversation())
                        {
                            effect = GameData.AddLikabilityEffect.High;

                            addLikability = likabilityParam.AddConversationDrunk;
                            addDayLikability = likabilityParam.AddConversationDrunkDayLikability;
                        }
                        gamedata.AddLikability(gamedata.GetCastCharacter(), addLikability, addDayLikability, effect);
                    }

                    // The next line is prepared before the choice UI is closed.
                    textRoutine(cts);
                    m_choice.Exit();
                }
                else
                {
                    m_choice.UpdateRoutine();
                }
                return;
            }
            else if (IsConjunctionConversationActive())
            {
                if (m_conjunctionConversation.IsDone)
                {
                    m_jumpIndex = m_conjunctionConversation.CalcTextJumpIndex(m_index);
                    m_index = m_jumpIndex[0];
                    // The window was hidden when the conjunction UI opened in procSelect2Tag, so
                    // it is shown again before the branch text is drawn.
                    m_window.gameObject.SetActive(true);
                    textRoutine(cts);
                    m_conjunctionConversation.Exit();
                }
                else
                {
                    m_conjunctionConversation.UpdateRoutine();
                }
                return;
            }

            // Confirm, left click or scrolling down: a fully shown line advances or finishes the
            // conversation, a partly shown one is revealed at once.
            if (GBInput.ATriggered || GBInput.LeftClick || GBInput.ScrollAxis < 0f)
            {
                //AUTOモードが有効ならautoをオフ
                if (isShown())
                {
                    // Any manual advance turns auto mode off.
                    if (m_isAuto)
                    {
                        m_isAuto = false;
                        m_window.SetAutoIconActive(m_isAuto);
                    }
                }


                if (isShown())
                {
                    if (isLastSentence())
                    {
                        GBSystem.Instance.RefSaveData().SetTextRead(m_text);
                        GBSystem.Instance.GetActiveEnvScene().FinishLipSync();
                        GBSystem.Instance.StopVoice();
                        m_isDone = true;
                    }
                    else
                    {
                        ToNextText();
                    }
                }
                else
                {
                    showAllText();
                }
            }
            else if (isSkippable() && GBInput.YPressing)
            {
                m_isSkipped = true;
                skipText();
            }
            else if (GBInput.XTriggered || GBInput.ScrollAxis > 0f)
            {
                GBSystem.Instance.ShowBackLog();
            }
            else if (GBInput.AutoTriggered)
            {
                // Toggling auto resets the countdown so it starts fresh from the save's auto
                // duration.
                m_restTime = 0f;
                m_isAuto = !m_isAuto;
                m_window.SetAutoIconActive(m_isAuto);
            }
            else if (isAutoActive())
            {
                autoUpdate();
            }

            // Typewriter reveal: one character per call at most, so with an interval of 0.05 s a
            // 20-character line takes about 1 s, and intervals shorter than a frame cannot go
            // faster than the frame rate.
            if (!isShown())
            {
                var interval = GBSystem.Instance.RefSaveData().GetTextSpeedDuration();
                if (interval <= 0)
                {
                    // instant.
                    showAllText();
                }
                else if (Time.realtimeSinceStartup > m_lastTime + interval)
                {
                    m_dispCount++;
                    updateText();
                }
            }

            // The next-line icon appears only when the line is fully shown and no tag is awaiting.
            m_nextIcon.SetActive(isShown() && !m_isWaitingTag);
        }

        /// <summary>
        /// Marks the current line read, stops its lip sync and voice, then moves the index: inside
        /// a chosen branch, reaching m_jumpIndex[1] jumps to m_jumpIndex[2] and clears the jump
        /// list so later lines advance by one.
        /// </summary>
        public void ToNextText()
        {
            GBSystem.Instance.RefSaveData().SetTextRead(m_text);
            GBSystem.Instance.GetActiveEnvScene().FinishLipSync();
            GBSystem.Instance.StopVoice();
            if (m_jumpIndex == null)
            {
                m_index++;
            }
            else if (m_index == m_jumpIndex[1])
            {
                m_index = m_jumpIndex[2];
                m_jumpIndex = null;
            }
            else
            {
                m_index++;
            }

            // When the next entry is one of these two message IDs, it is passed over.
            if (m_actionText[m_index].text == MSGID.MIUKA_4300025_0_1_16_TEXT || m_actionText[m_index].text == MSGID.MIUKA_4310025_1_1_15_TEXT)
            {
                m_index++;
            }

            textRoutine(this.GetCancellationTokenOnDestroy());
        }

        /// <summary>
        /// Starts a conversation over the message groups begin to end; ASMR selects the panel
        /// style. All progress state is reset and any open choice or conjunction UI is closed
        /// before the first line is prepared.
        /// </summary>
        public void Setup(MSGGROUP begin, MSGGROUP end, bool ASMR)
        {
            m_actionText.Clear();
            m_actionText = GBSystem.Instance.RefMessage().GetTextGroup(begin, end);
            // Speakers are collected once per conversation for IsConversate; names that do not map
            // to a character (CharID.NUM) are left out.
            m_conversateChars = m_actionText.Select(x => x.name).Distinct().Select(x => GBSystem.Instance.RefMessage().MSGIDToCharId(x)).Where(x => x != CharID.NUM).ToList();
            GBSystem.Instance.GetFooter().Show(FooterType.Conversation, true);
            m_isDone = false;
            m_index = 0;
            m_isSkipped = false;
            m_isASMR = ASMR;
            m_jumpIndex = null;
            m_choice.ForceExit();
            m_conjunctionConversation.ForceExit();
            m_window.gameObject.SetActive(true);

            // The parameter asset is named after the begin group with "_BEGIN" removed, e.g.
            // FOO_BEGIN loads ConversationParams/FOO.asset.
            var paramPath = $"ConversationParams/{begin.ToString().Replace("_BEGIN", "")}.asset";
            // The load must start before textRoutine, which waits on this handle when the asset
            // has not arrived yet.
            reloadConversationParam(paramPath);

            textRoutine(this.GetCancellationTokenOnDestroy());

            Debug.Log($"Conversation start [{m_actionText[0].text}] ({GBSystem.Instance.RefMessage().RefText(m_actionText[0].text)})");
        }

        /// <summary>
        /// Redraws the panel with the current display count and stamps the time used by the
        /// typewriter interval.
        /// </summary>
        private void updateText()
        {
            var type = m_isASMR ? ConversationWindowPanel.PanelType.ASMR : ConversationWindowPanel.PanelType.Normal;
            m_window.Set(m_name, m_text, m_dispCount, m_textColor, m_nameColor, type);
            m_lastTime = Time.realtimeSinceStartup;
            if (isShown())
            {
                m_timeAllTextShown = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Reveals the current line, then either ends the conversation or advances and reveals the
        /// next line in full, so holding skip moves one line per frame.
        /// </summary>
        private void skipText()
        {
            showAllText();
            if (isLastSentence())
            {
                GBSystem.Instance.RefSaveData().SetTextRead(m_text);
                GBSystem.Instance.GetActiveEnvScene().FinishLipSync();
                GBSystem.Instance.StopVoice();
                m_isDone = true;
            }
            else
            {
                ToNextText();
                showAllText();
            }
        }

        /// <summary>
        /// Tells textRoutine what to do after a tag: Return stops with no further work, Next
        /// advances at once, Continue keeps the window as is but still plays character parameters,
        /// None treats the line as normal dialogue.
        /// </summary>
        private enum ProcTagResult
        {
            None,
            Continue,
            Return,
            Next,
        }

        //-------------Tags-----------
        private async UniTask<ProcTagResult> procSelectTag(string text)
        {
            // The choice UI takes the tag line's own name and text; the full display count keeps
            // the next icon and reveal logic from acting on this line.
            m_choice.Enter(m_actionText[m_index].name, m_actionText[m_index].text);
            m_dispCount = TextLength;

            if (GBSystem.Instance.RefSaveData().IsCompleteTutorial(TutorialType.SELECT_CONVERSTION) == false)
            {
                GBSystem.Instance.ShowTutorial(TutorialType.SELECT_CONVERSTION);
            }

            await Task.CompletedTask;

            return ProcTagResult.Continue;
        }

        private async UniTask<ProcTagResult> procSelect2Tag(string text)
        {
            // The conjunction UI shows the entry after the tag line, under the current speaker
            // name, while the main window is hidden.
            var text2 = m_actionText[m_index + 1].text;
            m_conjunctionConversation.Enter(m_name, text2);
            m_window.gameObject.SetActive(false);
            m_dispCount = TextLength;

            if (GBSystem.Instance.RefSaveData().IsCompleteTutorial(TutorialType.CONJUNCTION_CONVERSTION) == false)
            {
                GBSystem.Instance.ShowTutorial(TutorialType.CONJUNCTION_CONVERSTION);
            }

            await Task.CompletedTask;

            return ProcTagResult.Continue;
        }

        private async UniTask<ProcTagResult> procEventTag(string text)
        {
            m_dispCount = TextLength;
            // The waiting flag holds UpdateRoutine off while the scenario event runs; Return
            // leaves advancing to the event.
            m_isWaitingTag = true;
            await ScenarioEventHandler.TriggerScenarioEvent(this, m_text);
            m_isWaitingTag = false;
            return ProcTagResult.Return;
        }

        private async UniTask<ProcTagResult> procEventCGTag(string text)
        {
            m_dispCount = TextLength;

            // Text is comma separated: when the first field parses as a CG type, the second is the
            // CG number and an optional third the loop flag, e.g. "type,3,true" shows CG 3
            // looping. Otherwise the CG is hidden, with an optional second field marking it as a
            // movie.
            var param = text.Split(",");
            if (Enum.TryParse(param[0], out EventCG.CGType type))
            {
                var loop = false;
                if (param.Length > 2)
                {
                    loop = bool.Parse(param[2]);
                }
                GBSystem.Instance.ShowEventCG(type, int.Parse(param[1]), loop);
            }
            else
            {
                var isMovie = false;
                if (param.Length > 1)
                {
                    isMovie = bool.Parse(param[1]);
                }
                GBSystem.Instance.HideEventCG(isMovie);
            }

            await Task.CompletedTask;

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> procBGMTag(string text)
        {
            // Text that does not parse as a BGM name plays nothing, and the line still advances.
            if (Enum.TryParse(text, out SoundManager.BGM bgm))
            {
                GBSystem.Instance.PlayBGM(bgm, false);
            }

            await Task.CompletedTask;

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> procSENoLoopTag(string text)
        {
            if (Enum.TryParse(text, out SoundManager.SE se))
            {
                GBSystem.Instance.PlaySE(se, false);
            }

            await Task.CompletedTask;

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> procSELoopTag(string text)
        {
            if (Enum.TryParse(text, out SoundManager.SE se))
            {
                GBSystem.Instance.PlaySE(se, true);
            }

            await Task.CompletedTask;

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> procSEStopTag(string text)
        {
            if (Enum.TryParse(text, out SoundManager.SE se))
            {
                GBSystem.Instance.StopSE(se);
            }

            await Task.CompletedTask;

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> procSEWaitTag(string text)
        {
            if (Enum.TryParse(text, out SoundManager.SE se))
            {
                // Only a valid sound effect name blocks; the next icon is hidden while the sound
                // plays to its end.
                m_isWaitingTag = true;
                m_nextIcon.SetActive(false);
                await GBSystem.Instance.PlaySEWaitUntilDone(se);
                m_isWaitingTag = false;
            }

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> procLikabilityTag(string text)
        {
            var gameData = GBSystem.Instance.RefGameData();
            gameData.DoAddLikability();

            await Task.CompletedTask;

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> procTutorialTag(string text)
        {
            var gamedata = GBSystem.Instance.RefGameData();

            if (Enum.TryParse(text, out TutorialType type))
            {
                // The tutorial runs to completion before the conversation moves on; the token ends
                // it if this object is destroyed.
                m_isWaitingTag = true;
                await GBSystem.Instance.ExecuteTutorial(this.GetCancellationTokenOnDestroy(), type);

                // 聞いた後に確認画面を挿入
                if (type == TutorialType.AFTER)
                {
                    // After the AFTER tutorial, a yes-only dialog shows the high-class or normal
                    // price, icon and message depending on whether the cast character allows the
                    // high-class option, and the routine waits until it is answered.
                    var dialog = GBSystem.Instance.GetConfirmDialog();

                    var paymentParam = GBSystem.Instance.RefPaymentParam();
                    var isHighClass = gamedata.IsEnableHighClassAfter(gamedata.GetCastCharacter());

                    dialog.SetYesOnly();
                    dialog.SetMoneyTag(isHighClass ? paymentParam.HighClassAfter : paymentParam.NormalAfter);
                    dialog.SetIcon(isHighClass ? IconType.Bell : IconType.Date);
                    dialog.SetText(isHighClass ? MSGID.POPUP_251 : MSGID.POPUP_250);
                    dialog.Enter();

                    await UniTask.WaitUntil(() => dialog.IsSelected());

                    dialog.Exit();
                }

                m_isWaitingTag = false;
            }

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> procBlackOutTag(string text)
        {
            // Text "true" waits for the 1 s fade before advancing; "false" starts it and advances
            // at once. Any other text makes bool.Parse throw.
            if (bool.Parse(text))
            {
                await GBSystem.Instance.BlackOutAsync(1f);
            }
            else
            {
                GBSystem.Instance.BlackOutAsync(1f).Forget();
            }

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> procBlackInTag(string text)
        {
            if (bool.Parse(text))
            {
                await GBSystem.Instance.BlackInAsync(1f);
            }
            else
            {
                GBSystem.Instance.BlackInAsync(1f).Forget();
            }

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> proc2DBGTag(string text)
        {
            // Only the first comma field is read as the background type.
            if (Enum.TryParse(text.Split(",")[0], out Talk2DScene.BGType type))
            {
                GBSystem.Instance.ShowTalk2DScene(type);
            }

            await Task.CompletedTask;

            return ProcTagResult.Next;
        }

        private async UniTask<ProcTagResult> procBirthdayTag(string text)
        {
            // The three tweens run together: fade in over 1 s, rise to y 0 over 0.5 s, and fade
            // out over 1 s after a 3 s delay, so the wait lasts about 4 s. The item is then moved
            // back to y -900 for the next use.
            m_effectItem.SetNativeSize();
            await UniTask.WhenAll(
                m_effectItem.DOFade(1f, 1f).Play().SetAutoKill(true).ToUniTask(),
                m_effectItem.transform.DOLocalMoveY(0f, 0.5f).Play().SetAutoKill(true).ToUniTask(),
                m_effectItem.DOFade(0f, 1f).Play().SetDelay(3f).SetAutoKill(true).ToUniTask());
            m_effectItem.transform.localPosition = new Vector3(0f, -900f, 0f);
            return ProcTagResult.Return;
        }

        //----------------------------

        private async void textRoutine(System.Threading.CancellationToken cts)
        {
            var savedata = GBSystem.Instance.RefSaveData();
            var msgMgr = GBSystem.Instance.RefMessage();
            m_name = m_actionText[m_index].name;
            m_text = m_actionText[m_index].text;

            var name = msgMgr.RefText(m_name);
            var text = msgMgr.RefText(m_text);

            var tags = new Func<string, UniTask<ProcTagResult>>[]
            {
                procSelectTag,
                procSelect2Tag,
                procEventTag,
                procEventCGTag,
                procBGMTag,
                procSENoLoopTag,
                procSELoopTag,
                procSEStopTag,
                procSEWaitTag,
                procLikabilityTag,
                procTutorialTag,
                procBlackOutTag,
                procBlackInTag,
                proc2DBGTag,
                procBirthdayTag,
            };

            var i = 0;
            var result = ProcTagResult.None;

            // Only the first matching tag runs; a name without any marker leaves the result at
            // None.
            while (i< CONVERSATION_TAGS.Length)
            {
                if (name.Contains(CONVERSATION_TAGS[i]))
                {
                    result = await tags[i](text);
                    break;
                }

                i++;
            }

            switch (result)
            {
                case ProcTagResult.Return:
                    return;

                case ProcTagResult.Next:
                    {
                        // Command lines end the conversation when last, else move straight on to
                        // the next line.
                        if (isLastSentence())
                        {
                            GBSystem.Instance.RefSaveData().SetTextRead(m_text);
                            GBSystem.Instance.GetActiveEnvScene().FinishLipSync();
                            m_isDone = true;
                        }
                        else
                        {
                            ToNextText();
                        }
                        return;
                    }

                default:
                    break;
            }

            if (result != ProcTagResult.Continue)
            {
                m_dispCount = 0;
                m_textColor = COLOR_UNREAD;
                m_nameColor = COLOR_UNREAD;
                if (savedata.GetReadTextColorChange() == ReadTextColorChange.ON && savedata.IsTextRead(m_text))
                {
                    m_textColor = COLOR_READ;
                }
                var type = m_isASMR ? ConversationWindowPanel.PanelType.ASMR : ConversationWindowPanel.PanelType.Normal;
                m_window.Set(m_name, m_text, m_dispCount, m_textColor, m_nameColor, type);
                GBSystem.Instance.AddBackLog(m_name, m_text);
            }

            // Blocks until the parameter asset has loaded, so m_params is set before Find.
            if (m_params == null)
            {
                m_paramLoadHandle.WaitForCompletion();
            }

            // Lines with no entry in the asset get no facial, motion, eye, voice or lip sync.
            var data = m_params.Find(m_text);
            if (data != null)
            {
                var scene = GBSystem.Instance.GetActiveEnvScene();
                {
                    // A skipped line applies facial, motion and eye changes with zero duration so
                    // they keep pace with skipping.
                    var speed = m_isSkipped ? 0f : FACIAL_DURATION;
                    scene.PlayCharacterFacial(data.CharID, data.Facial, speed);

                }
                {
                    var speed = m_isSkipped ? 0f : MOTION_DURATION;
                    scene.PlayCharacterMotion(data.CharID, data.Motion, speed);
                }
                {
                    var speed = m_isSkipped ? 0f : FACIAL_DURATION;
                    scene.PlayCharacterEye(data.CharID, data.Eye, speed);
                }

                GBSystem.Instance.PlayVoice(data.CharID, m_text);
                scene.StartLipSync(data.CharID, GBSystem.Instance.GetVoiceAudioSource());
            }

            // The skip flag applies to one line only.
            m_isSkipped = false;
        }

        /// <summary>
        /// Shows the whole current line; it does nothing while a choice is open or when the speaker
        /// name holds a tag, so command lines are never drawn as text.
        /// </summary>
        private void showAllText()
        {
            if (m_choice.IsActive())
            {
                return;
            }

            //タグ打ち下はゴリ押しで対応
            var name = GBSystem.Instance.RefMessage().RefText(m_name);
            if (CONVERSATION_TAGS.Any(x => name.Contains(x)))
            {
                return;
            }

            m_dispCount = TextLength;
            updateText();
            m_timeAllTextShown = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Redraws after a language switch: with a choice open, the entry before the current index
        /// is redrawn in full, and otherwise the current line is shown in full.
        /// </summary>
        public void OnLanguageChanged()
        {
            if (m_choice.IsActive())
            {
                var choiceIndex = m_index - 1;
                var name = m_actionText[choiceIndex].name;
                var text = m_actionText[choiceIndex].text;
                var type = m_isASMR ? ConversationWindowPanel.PanelType.ASMR : ConversationWindowPanel.PanelType.Normal;
                m_window.Set(name, text, GBSystem.Instance.RefMessage().RefText(text).Length, m_textColor, m_nameColor, type);
                return;
            }
            showAllText();
        }

        private bool isSkippable()
        {
            var savedata = GBSystem.Instance.RefSaveData();
            var isSkippable = true;
            // In read-only skip mode an unread line stops skipping; every other mode allows it.
            if (savedata.GetTextSkipMode() == TextSkipMode.ALREADY_READ_ONLY && savedata.IsTextRead(m_text) == false)
            {
                isSkippable = false;
            }
            return isSkippable;
        }

        private bool isShown()
        {
            // 現在表示されている文字数が全文字数以上
            return m_dispCount >= TextLength;
        }

        /// <summary>
        /// True at the final index, or at the end of a chosen branch whose resume index is already
        /// the last entry or beyond it.
        /// </summary>
        private bool isLastSentence()
        {
            if (m_index >= m_actionText.Count - 1)
            {
                return true;
            }

            if (m_jumpIndex != null && m_index == m_jumpIndex[1] && m_jumpIndex[2] >= m_actionText.Count - 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// First call loads the auto duration; later calls count it down by scaled frame time, e.g.
        /// a 2 s duration advances about 2 s after the line qualified.
        /// </summary>
        private void autoUpdate()
        {
            if (m_restTime != 0f)
            {
                m_restTime = Mathf.Max(m_restTime - Time.deltaTime, 0f);
                if (m_restTime <= 0f)
                {
                    m_restTime = 0f;
                    if (isLastSentence())
                    {
                        GBSystem.Instance.RefSaveData().SetTextRead(m_text);
                        GBSystem.Instance.GetActiveEnvScene().FinishLipSync();
                        m_isDone = true;
                    }
                    else
                    {
                        ToNextText();
                    }
                }
            }
            else
            {
                m_restTime = GBSystem.Instance.RefSaveData().GetTextAutoSpeedDuration();
            }
        }

        private bool isAutoActive()
        {
            if (!m_isAuto)
            {
                return false;
            }

            // Lines without voice advance once fully shown; voiced lines wait until the voice
            // source stops playing.
            if (!GBSystem.Instance.RefMessage().HasVoice(m_name))
            {
                return isShown();
            }
            else
            {
                return !GBSystem.Instance.GetVoiceAudioSource().isPlaying;
            }
        }

        public void DisplayWindow()
        {
            // Kills a running fade-out first, so its completion callback cannot deactivate the
            // window after it is shown again.
            m_canvasGroup.DOKill();
            gameObject.SetActive(true);
            m_canvasGroup.DOFade(1f, FADE_DURATION).Play();
        }

        public void HideWindow()
        {
            // The object is deactivated only after the fade-out finishes.
            m_canvasGroup.DOFade(0f, FADE_DURATION).Play().OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }

        public int GetLastChoice()
        {
            return m_choice.GetChoice();
        }

        private void reloadConversationParam(string path)
        {

            if (m_params != null)
            {
                Addressables.Release(m_paramLoadHandle);
                m_params = null;
            }
            m_paramLoadHandle = Addressables.LoadAssetAsync<ConversationParams>(path);
            m_paramLoadHandle.Completed += (AsyncOperationHandle handle) =>
            {
                m_params = (ConversationParams)m_paramLoadHandle.Result;
            };
        }

        /// <summary>
        /// The conjunction UI counts as active while its game object is active.
        /// </summary>
        public bool IsConjunctionConversationActive()
        {
            return m_conjunctionConversation.gameObject.activeSelf;
        }

        public void ForceFinish()
        {
            m_isDone = true;
            // Moving to the last index makes isLastSentence true for any code that checks it
            // afterwards.
            m_index = m_actionText.Count - 1;
            HideWindow();
            GBSystem.Instance.StopVoice();
        }

        public bool IsConversate(CharID id)
        {
            return m_conversateChars.Contains(id);
        }
    }
}
