/*
 * Runs the holiday ending. Start shows the cast character at the station, waits for the screen
 * fade to end, then opens the after-holiday conversation. It also adds likability, switches BGM
 * and unlocks a per-character trophy. GBUpdate then waits for that conversation to end before
 * marking the holiday gone, playing the back-home conversation and advancing the day.
 */
using Cysharp.Threading.Tasks;
using DRAVOVIA.Game;
using DRAVOVIA.Scene;
using UnityEngine;
using System.Threading;
using static DRAVOVIA.GBSystem;

namespace DRAVOVIA.Scene
{
    internal class HolidayAfterScene : GBBehaviour
    {
        /// <summary>
        /// Starts true so GBUpdate does nothing until Start has opened the conversation.
        /// </summary>
        private bool m_isDone = true;

        public static EnvSceneType SceneType(CharID id)
        {
            // Every branch, including the default, gives Afternoon.
            return id switch
            {
                CharID.KANA     => EnvSceneType.Afternoon,
                CharID.RIN      => EnvSceneType.Afternoon,
                CharID.MIUKA    => EnvSceneType.Afternoon,
                _               => EnvSceneType.Afternoon,
            };
        }

        // Start is called before the first frame update
        async void Start()
        {
            var gameData = GBSystem.Instance.RefGameData();
            var chara = gameData.GetCastCharacter();
            GBSystem.Instance.ShowTalk2DScene(Talk2DScene.BGType.Station);
            GBSystem.Instance.GetTalk2DScene().ShowCharacter();

            GBSystem.Instance.GetActiveEnvScene().PlayCharacterMotion(chara, EnvSceneBase.MOTION.IDLE);
            GBSystem.Instance.GetActiveEnvScene().PlayCharacterFacial(chara, EnvSceneBase.FACIAL.DEFAULT);

            var token = this.GetCancellationTokenOnDestroy();

            // The conversation window opens only after the fade ends; destroying the object
            // cancels the wait.
            await UniTask.WaitUntil(() => !GBSystem.Instance.IsScreenFadeActive(), cancellationToken: token);

            var convID = gameData.QueryHolidayAfterConversationIDs();
            GBSystem.Instance.SetConversationWindow(convID);
            GBSystem.Instance.ShowConversationWindow();

            // Cleared only after the window is open, so GBUpdate cannot see the previous
            // conversation as done.
            m_isDone = false;

            var likabilityTable = GBSystem.Instance.RefLikabilityParams();
            gameData.AddLikability(chara, likabilityTable.AddHolidayAfter, likabilityTable.AddHolidayAfterDayLikability, DRAVOVIA.Game.GameData.AddLikabilityEffect.High);

            GBSystem.Instance.PlayBGM(SoundManager.BGM.NormalAfter);

            var trophy = chara switch
            {
                CharID.KANA     => "TravelKana",
                CharID.RIN      => "TravelRin",
                CharID.MIUKA    => "TravelMiuka",
                _               => "",
            };
            // Characters outside the three listed get an empty trophy name.
            Trophy.Unlock(trophy);
        }

        protected override async UniTask GBUpdate()
        {
            if(m_isDone)
            {
                return;
            }

            var cts = this.GetCancellationTokenOnDestroy();

            // ONLY start pause menu

            if (GBInput.StartTriggered)
            {
                GBSystem.Instance.ShowPauseMenu();
            }

            if (GBSystem.Instance.IsConversationDone())
            {
                // Set before the awaits below, so later frames skip this block and the reaction
                // and day change run only once.
                m_isDone = true;

                var data = GBSystem.Instance.RefGameData();
                var chara = data.GetCastCharacter();

                GBSystem.Instance.RefGameData().SetHolidayAfterGone(chara);

                await holidayAfterReaction(cts);

                await goBackToHome(cts);
            }
        }

        async UniTask holidayAfterReaction(CancellationToken cts)
        {
            var sys = GBSystem.Instance;
            // Fades to black, swaps the character and background to the afternoon home, then fades
            // back in before the back-home conversation.
            await sys.BlackOutAsync(1.0f);
            sys.GetTalk2DScene().UnloadCharacter();
            sys.ShowTalk2DScene(Talk2DScene.BGType.HomeAfternoon);
            sys.HideConversationWindow();
            await sys.BlackInAsync();

            // Forget lets the location banner play while the conversation starts.
            GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_HOUSE).Forget();

            var convID = sys.RefGameData().QueryHolidayAfterBackHomeConversationIDs();
            await sys.ExecuteConversation(cts, convID, true);


            sys.HideConversationWindow();
        }

        async UniTask goBackToHome(CancellationToken cts)
        {
            // The work streak is reset before ToNextDay moves the game to the next day.
            GBSystem.Instance.RefGameData().ResetWorkConsecutiveDays();
            await GBSystem.Instance.RefGameData().ToNextDay(cts);
        }
    }
}
