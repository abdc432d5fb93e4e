/*
 * Sets up the opening road scene: money display, road backdrop, a preloaded character, a location
 * banner, the first conversation and no background music. Start waits for the screen fade to end
 * before showing the conversation, and only then clears m_isDone. GBUpdate does nothing until that
 * point. After that it either moves to the home scene once the conversation is done, or opens the
 * pause menu on the start input.
 */
using DRAVOVIA;
using DRAVOVIA.Scene;
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DRAVOVIA.Game;

namespace BG.Scene
{
    //beginning
    // 最初のシーン　プロローグシーン
    public class PrologueScene : GBBehaviour
    {
        /// <summary>
        /// Starts true so GBUpdate stays idle until Start has finished its setup and its awaited
        /// fade.
        /// </summary>
        private bool m_isDone = true;

        // Use this for initialization
        private async void Start()
        {
            GBSystem sys = GBSystem.Instance;
            sys.SetActiveMoneyUI(true);
            sys.ShowTalk2DScene(Talk2DScene.BGType.Road);
            sys.GetActiveEnvScene().UnloadCharacter();
            sys.GetTalk2DScene().PreloadCharacter(0, CharID.KANA, ClothType.Auto, false);
            var cts = this.GetCancellationTokenOnDestroy();
            // Checks the condition every Update until the fade is over; the token ends the wait if
            // this object is destroyed first.
            await UniTask.WaitUntil(()=> sys.IsScreenFadeActive() == false, PlayerLoopTiming.Update, cts);

            sys.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();

            sys.SetConversationWindow((MSGGROUP.OTHER_0000001_0_0_BEGIN, MSGGROUP.OTHER_0000001_0_0_END), false);
            sys.ShowConversationWindow();
            sys.PlayBGM(SoundManager.BGM.None);
            m_isDone = false;

        }

        protected async override UniTask GBUpdate()
        {
            if(m_isDone == true)
            {
                return;
            }

            var cts = this.GetCancellationTokenOnDestroy();
            if(GBSystem.Instance.IsConversationDone())
            {
                await enterHomeScene(cts);
                return;
            }
            else if(GBInput.StartTriggered == true)
            {
                GBSystem.Instance.ShowPauseMenu();
            }
        }

        private async UniTask enterHomeScene(CancellationToken cts)
        {
            // Set before awaiting the scene change so later GBUpdate calls return early instead of
            // starting a second change.
            m_isDone = true;
            GBSystem.Instance.HideConversationWindow();
            await GBSystem.Instance.ChangeSceneAsyncFromTo("PrologueScene", "HomeScene");
        }
    }
}
