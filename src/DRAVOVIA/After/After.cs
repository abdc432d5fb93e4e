/*
 * Runs the after-hours evening scene and a separate leave screen. After.Enter picks the
 * background, queues one or two conversation pairs (a sober-up talk first when the cast character
 * is drunk, then the main talk), chooses the music and unlocks a trophy. GBUpdate then starts one
 * queued conversation each time the previous one is done, with a black-out between them. When the
 * queue is empty, finishConversation settles any proposal, may play a holiday invitation, and
 * either ends at once or shows the bill before raising IsDone. Leave only clears the drunk effect
 * and plays a bonus fade.
 */
using Cysharp.Threading.Tasks;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using DRAVOVIA.Scene;
using DG.Tweening;
namespace DRAVOVIA.After
{
    class After : GBBehaviour
    {
        /// <summary>
        /// Phase of GBUpdate. Only AFTER does any work, so while an async step has set another
        /// value, any update call falls through the empty cases.
        /// </summary>
        private enum State
        {
            AFTER,
            INVITE,
            BILL,
            BLACK_OUT,
        }

        [SerializeField] private DRAVOVIA.Bar.Bill m_bill;

        private State m_state;
        /// <summary>
        /// Conversation ID pairs filled by Enter and consumed in order by GBUpdate through
        /// m_scenarioIndex.
        /// </summary>
        private List<(MSGGROUP, MSGGROUP)> m_scenarios;
        private int m_scenarioIndex;
        /// <summary>
        /// Starts true so IsDone reports finished before Enter. Enter clears it and
        /// finishConversation sets it again, after which GBUpdate returns immediately.
        /// </summary>
        private bool m_isDone = true;

        public bool IsDone { get { return m_isDone; } }
        /// <summary>
        /// Reads the cast character from game data on every access instead of caching it.
        /// </summary>
        private CharID character
        {
            get 
            {
                return GBSystem.Instance.RefGameData().GetCastCharacter();
            }
        }

        /// <summary>
        /// Resets the queue, index and state, so calling it again restarts the scene from the first
        /// conversation.
        /// </summary>
        public void Enter()
        {
            GBSystem system = GBSystem.Instance;
            var gamedata = system.RefGameData();

            m_scenarios = new List<(MSGGROUP, MSGGROUP)>(); 
            m_scenarioIndex = 0;
            m_state = State.AFTER;
            m_isDone = false;

            system.ShowTalk2DScene(gamedata.QueryAfterBGType());
            system.GetTalk2DScene().ShowCharacter();
            // When drunk, the sober-up pair goes in first so it plays before the normal talk. The
            // drunk screen effect is hidden and the environment is set with SetDrunk(0, false).
            if (gamedata.IsDrunk(character))
            {
                m_scenarios.Add(gamedata.QueryAfterSoberUpConversationIDs());
                system.HideDrunkEffect();
                system.GetActiveEnvScene().SetDrunk(0, false);
            }

            m_scenarios.Add(gamedata.QueryAfterConversationIDs());

            this.gameObject.SetActive(true);

            // Hidden here; GBUpdate shows the window again when it starts the first queued
            // conversation.
            system.HideConversationWindow();

            var bgmCue = SoundManager.BGM.NormalAfter;
            // Proposal or birthday music outranks high-class music, so a birthday on a high-class
            // evening still plays PrePropose.
            if (gamedata.IsProposeAfter(character) || gamedata.IsBirthday(character))
            {
                bgmCue = SoundManager.BGM.PrePropose;
            }
            else if (gamedata.IsEnableHighClassAfter(character))
            {
                bgmCue = SoundManager.BGM.HighClassAfter;
            }
            system.PlayBGM(bgmCue);

            Trophy.Unlock("FirstAfter");
        }

        protected async override UniTask GBUpdate()
        {
            // Returns at once when finished or while a screen fade runs, so no conversation starts
            // in the middle of a fade.
            if(m_isDone)
            {
                return;
            }
            if (GBSystem.Instance.IsScreenFadeActive())
            {
                return;
            }

            CancellationToken cts = this.GetCancellationTokenOnDestroy();
            switch (m_state)
            {
                case State.AFTER:
                    // With two entries, index 0 shows the sober-up talk and index 1 black-outs and
                    // then shows the main talk. The next pass finds index 2 equal to Count and
                    // calls finishConversation.
                    if (GBSystem.Instance.IsConversationDone())
                    {
                        if (m_scenarioIndex < m_scenarios.Count)
                        {
                            if(m_scenarioIndex > 0)
                            {
                                await blackOutIn(cts);
                            }
                            (MSGGROUP, MSGGROUP) scenario = m_scenarios[m_scenarioIndex];
                            GBSystem.Instance.ShowConversationWindow();
                            GBSystem.Instance.SetConversationWindow(scenario, false);
                            // Advanced after the window is set, so the next finished conversation
                            // moves on to the following entry or to the finish branch.
                            m_scenarioIndex++;
                        }
                        else
                        {
                            await finishConversation(cts);
                        }
                    }
                    break;
                case State.INVITE:
                    break;
                case State.BILL:
                    break;
                case State.BLACK_OUT:
                    break;
            }
        }

        /// <summary>
        /// Fades to black over 1 second, then hides the window and resets the character to idle
        /// motion, default face and default eyes while the screen is dark. It waits 300 ms, fades
        /// back over 1 second and returns to AFTER so the next conversation can start.
        /// </summary>
        private async UniTask blackOutIn(CancellationToken cts)
        {
            m_state = State.BLACK_OUT;
            await GBSystem.Instance.BlackOutAsync(1.0f);

            GBSystem.Instance.HideConversationWindow();

            EnvSceneBase env = GBSystem.Instance.GetActiveEnvScene();
            CharID character = GBSystem.Instance.RefGameData().GetCastCharacter();
            env.PlayCharacterMotion(character, EnvSceneBase.MOTION.IDLE, 0.1f);
            env.PlayCharacterFacial(character, EnvSceneBase.FACIAL.DEFAULT, 0.1f);
            env.PlayCharacterEye(character, EnvSceneBase.EYE.DEFAULT, 0.1f);

            await UniTask.Delay(300, cancellationToken: cts);

            await GBSystem.Instance.BlackInAsync(1.0f);

            m_state = State.AFTER;
        }
        /// <summary>
        /// A first high-class evening plays the holiday invitation first. A proposal answered with
        /// choice 0 is confirmed and ends with no bill, and a birthday also ends with no bill.
        /// Otherwise any proposal is declined and the bill is shown before IsDone is set.
        /// </summary>
        private async UniTask finishConversation(CancellationToken cts)
        {   
            GBSystem.Instance.HideConversationWindow();
            var gamedata = GBSystem.Instance.RefGameData();
            if (gamedata.IsFirstHighClassAfter(character))
            {
                await enterHolidayAfterInvite(cts);
            }

            if (gamedata.IsProposeAfter(character) &&
                GBSystem.Instance.GetLastConversationChoice() == 0)
            {
                if (gamedata.IsHaremProposeAfter())
                {
                    // Confirms CharID 0, 1 and 2, not only the cast character.
                    for (int i = 0; i < 3; i++)
                    {
                        //ハーレムモードの告白は３人全てに脈あり。ヘヘ・・
                        gamedata.ConfirmPropose((CharID)i);
                    }
                }
                else
                {
                    gamedata.ConfirmPropose(character);
                }
                m_isDone = true;
            }
            else if (gamedata.IsBirthday(character))
            {
                m_isDone = true;
            }
            else
            {
                // Also reached when a proposal was answered with any choice other than 0, which
                // counts as a decline.
                if (gamedata.IsProposeAfter(character))
                {
                    if (gamedata.IsHaremProposeAfter())
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            gamedata.DeclinePropose((CharID)i);
                        }
                    }
                    else
                    {
                        gamedata.DeclinePropose(character);
                    }
                }
                await enterBill(cts);
                m_isDone = true;
                GBSystem.Instance.HideConversationWindow();
            }
        }

        /// <summary>
        /// Plays the invitation conversation to its end, marks holiday evenings available for the
        /// cast character, then runs the invitation tutorial.
        /// </summary>
        private async UniTask enterHolidayAfterInvite(CancellationToken cts)
        {
            m_state = State.INVITE;

            (MSGGROUP, MSGGROUP) scenario = GBSystem.Instance.RefGameData().QueryHolidayAfterInviteConversationIDs();
            await GBSystem.Instance.ExecuteConversation(cts, scenario);
            GBSystem.Instance.RefGameData().SetHolidayAfterAvailable(character);
            await GBSystem.Instance.ExecuteTutorial(cts, TutorialType.HOLIDAY_AFTER_INVITE);
        }

        /// <summary>
        /// Awaits the bill display. Its text and price both follow the same high-class check.
        /// </summary>
        private async UniTask enterBill(CancellationToken cts)
        {
            m_state = State.BILL;

            GBSystem.Instance.HideConversationWindow();
            m_bill.gameObject.SetActive(true);
            await m_bill.ShowAfterBill(cts, getBillText(), calcPrice());
        }

        /// <summary>
        /// Uses the high-class price only when high-class evenings are enabled for the cast
        /// character; otherwise it uses the normal price.
        /// </summary>
        private int calcPrice()
        {
            PaymentParams paymentParam = GBSystem.Instance.RefPaymentParam();
            if(!GBSystem.Instance.RefGameData().IsEnableHighClassAfter(character))
            {
                return paymentParam.NormalAfter;
            }
                    
            return paymentParam.HighClassAfter;
        }

        private MSGID getBillText()
        {
            if (!GBSystem.Instance.RefGameData().IsEnableHighClassAfter(character))
            {
                return MSGID.BAR_BILL_AFTER;
            }

            return MSGID.BAR_BILL_AFTER_HIGH_CLASS;
        }

        /// <summary>
        /// Maps the evening's background to a location caption, and any background not listed maps
        /// to MSGID.NUM. The caption is started without being awaited.
        /// </summary>
        public void PlayLocationUI()
        {
            MSGID msgID = GBSystem.Instance.RefGameData().QueryAfterBGType() switch
            {
                DRAVOVIA.Scene.Talk2DScene.BGType.Restaurant => MSGID.LOCATION_PUB,
                DRAVOVIA.Scene.Talk2DScene.BGType.Karaoke => MSGID.LOCATION_KARAOKE,
                DRAVOVIA.Scene.Talk2DScene.BGType.NightPool => MSGID.LOCATION_NIGHT_POOL,
                DRAVOVIA.Scene.Talk2DScene.BGType.Cinema => MSGID.LOCATION_CINEMA,
                DRAVOVIA.Scene.Talk2DScene.BGType.RestaurantHigh => MSGID.LOCATION_FANCY_RESTAURANT,
                DRAVOVIA.Scene.Talk2DScene.BGType.YakinikuHigh => MSGID.LOCATION_FANCY_YAKINIKU,
                DRAVOVIA.Scene.Talk2DScene.BGType.Propose => MSGID.LOCATION_PARK,
                DRAVOVIA.Scene.Talk2DScene.BGType.Deck => MSGID.LOCATION_OBSERVATION_DECK,
                _ => MSGID.NUM,
            };

            GBSystem.Instance.PlayLocationUI(msgID).Forget();
        }
    }

    public class Leave : GBBehaviour
    {
        [SerializeField] private UnityEngine.UI.Image m_exitImage;
        [SerializeField] private UnityEngine.UI.Image m_effortEffect;

        /// <summary>
        /// No shown method clears this, so IsDone reports true.
        /// </summary>
        private bool m_isDone = true;

        public bool IsDone { get { return m_isDone; } }

        /// <summary>
        /// Hides the drunk effect only when it is active, then activates the screen.
        /// </summary>
        public void Enter()
        {
            if(GBSystem.Instance.IsDrunkEffectActive())
            {
                GBSystem.Instance.HideDrunkEffect();
            }
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Fades the effect in over 1 second while moving it to local y 0 over 0.5 seconds. The
        /// await ends when both tweens are done, after about 1 second, or earlier when the token is
        /// cancelled.
        /// </summary>
        public async UniTask ShowEffortBonus(CancellationToken cts)
        {
            GBSystem.Instance.PlaySE(SoundManager.SE.EffortBonus);

            //直後に暗転を挟むので消える際の演出は不要
            await UniTask.WhenAll
                (
                    m_effortEffect.DOFade(1.0f, 1.0f)
                        .SetAutoKill()
                        .Play()
                        .ToUniTask(),
                    m_effortEffect.transform.DOLocalMoveY(0.0f, 0.5f, false)
                        .SetAutoKill()
                        .Play()
                        .ToUniTask()
                )
                .AttachExternalCancellation(cts);
        }

        /// <summary>
        /// Fades the effect out over 0.05 seconds, and the await is tied to the given token.
        /// </summary>
        public async UniTask HideEffortBonus(CancellationToken cts)
        {
            await m_effortEffect.DOFade(0.0f, 0.05f)
                .SetAutoKill()
                .Play()
                .ToUniTask(cancellationToken: cts);
        }
        protected override UniTask GBUpdate()
        {
            //演出が終わってからしかどこかへ飛ばないからか処理なし
            return UniTask.CompletedTask;
        }
    }
}
