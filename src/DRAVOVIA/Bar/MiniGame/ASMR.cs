/*
 * Runs the ASMR session as a bar mini-game on the shared GBSystem. doSetup enters ASMR mode and
 * shows a guide prefab loaded through Addressables. It then waits for the fade and an A press or
 * left click, and cross-fades into a conversation chosen by getASMRIDs. While m_inSetup is set,
 * Update ignores input, IsDone stays false and the pause menu is blocked. After that, L opens a
 * skip dialog, and IsDone turns true once the conversation ends or a skip is confirmed; doRelease
 * then undoes the setup and releases the guide instance.
 */
using System;
using System.Threading;
using DRAVOVIA.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem;

namespace DRAVOVIA.Bar.MiniGame
{
    /// <summary>
    /// ASMRプレイ
    /// </summary>
    class ASMR : MiniGameBase
    {
        (MSGGROUP selectID, MSGGROUP checkID) m_ASMRIDs;                // 2回目以降に使う会話ID
        /// <summary>
        /// Handle kept so doRelease can pass it to Addressables.ReleaseInstance, which needs
        /// doSetup to have assigned it first.
        /// </summary>
        AsyncOperationHandle<GameObject> m_recommend;                   // ASMR案内のプレハブリソース
        bool m_inSetup;                                                 // セットアップ中か
        bool m_forceFinish;                                             // 強制的に終了させる

        protected override async UniTask doSetup(CancellationToken cts)
        {
            // Set first so Update, IsDone and IsPauseMenuDisabled treat the whole async setup as
            // busy, including the waits for fade and input.
            m_inSetup = true;

            var gb = GBSystem.Instance;

            // MONEY UI非表示
            gb.SetActiveMoneyUI(false);

            // ASMRカウント増やしとく
            gb.RefGameData().AddASMRCount(m_cast);

            // フッター表示
            gb.GetFooter().Show(FooterType.ASMRRecommend);

            // ASMR開始
            gb.EnterASMR();

            // ASMR案内プレハブを生成
            m_recommend = Addressables.InstantiateAsync("System/ASMRUI.prefab", m_parent.transform);

            // プレハブのインスタンス化終了まで待つ
            m_recommend.WaitForCompletion();

            // フェードインが終了したら「ASMR」へ
            await UniTask.WaitWhile(() => gb.IsScreenFadeActive());

            // -----------------
            // 「ASMR」へ (Aしか受けつけない。マウスクリックも)
            // -----------------
            Func<bool> waitJoyKeyDown = () => (GBInput.ATriggered || GBInput.LeftClick);
            // Polled every frame; setup stays here until the A button or a left click is seen,
            // since nothing else moves past the guide screen.
            await UniTask.WaitUntil(waitJoyKeyDown);

            // フェードアウト
            await gb.CrossFade(1.0f);

            // ASMR案内を非表示
            m_recommend.Result.SetActive(false);

            // ASMR情報の取得
            var ASMRIDs = getASMRIDs(m_isFromExtra);

            gb.SetConversationWindow(ASMRIDs, true);

            gb.ShowConversationWindow();

            // フッター表示
            gb.GetFooter().Show(FooterType.ASMR);

            // ASMR場所UI表示（初回以降は表示なし）
            if (!m_isFromExtra)
            {
                gb.PlayLocationUI(MSGID.LOCATION_PLAYROOM).Forget();
            }

            // Cleared only after the new conversation is shown, so IsDone cannot read conversation
            // state left from before setup.
            m_inSetup = false;
        }

        public override bool IsDone()
        {
            // 強制終了
            if (m_forceFinish)
            {
                // A confirmed skip ends the game even if the conversation system hasn't reported
                // done yet.
                return true;
            }

            //　会話が終了したか
            return (m_inSetup == false && GBSystem.Instance.IsConversationDone());
        }

        public override async UniTask Update(CancellationToken cts)
        {
            if( m_inSetup )
            {
                return;
            }

            // スキップ確認
            if (m_dialog.IsActive() == false)
            {
                // Skip is offered only when no dialog is open, no skip was confirmed yet and the
                // conversation is still running; an L press then awaits confirmSkip.
                if (m_forceFinish == false)
                {
                    //　会話終了後はスキップ不可
                    if (GBSystem.Instance.IsConversationDone() == false)
                    {
                        // スキップ確認
                        if (GBInput.LTriggered)
                        {
                            await confirmSkip();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// スキップ確認
        /// </summary>
        /// <returns></returns>
        async UniTask confirmSkip()
        {
            // スキップ確認
            m_dialog.SetText(MSGID.BAR_ASMR_SKIP_CONFIRM);
            m_dialog.Enter();

            // Waits until either choice is made; both answers fall through to Exit below.
            await UniTask.WaitUntil(() => m_dialog.IsSelected());

            // On Yes the voice stops before the forced finish, and m_forceFinish makes IsDone
            // return true on its next check.
            if (m_dialog.IsYesSelected())
            {
                // すぐに音声を止ませるために先に処理する
                GBSystem.Instance.StopVoice();

                // 会話終了
                GBSystem.Instance.ForceFinishConversation();

                m_forceFinish = true;
            }

            m_dialog.Exit();
        }

        public override int CalcPayment()
        {
            // Flat fee from the payment parameters; unlike Cheki it does not depend on what
            // happened in the session.
            return GBSystem.Instance.RefPaymentParam().ASMR;
        }

        protected override void doRelease()
        {
            // Undoes doSetup; the money UI comes back on only after a first, non-extra play, while
            // extra plays leave it hidden.
            var gb = GBSystem.Instance;

            // 会話を非表示へ
            gb.HideConversationWindow();

            // イベントCGを非表示へ
            gb.HideEventCG();

            // 初回の場合はMONEY表示をONにする。それ以外はOFF
            gb.SetActiveMoneyUI(m_isFromExtra ? false : true);

            // ASMR終了
            gb.ExitASMR();

            // ASMR案内リソースの破棄
            Addressables.ReleaseInstance(m_recommend);

        }

        public override SoundManager.BGM GetBGM()
        {
            return SoundManager.BGM.None;
        }

        protected override string getTrophyString()
        {
            return "";
        }

        public override void SetMSGIDs((MSGGROUP, MSGGROUP) msgids)
        {
            // Stored for getASMRIDs, which reads it only when the play comes from extra.
            m_ASMRIDs = msgids;
        }


        /// <summary>
        /// ASMR情報の取得
        /// </summary>
        /// <param name="isFromExtra"></param>
        /// <returns></returns>
        (MSGGROUP selectID, MSGGROUP checkID) getASMRIDs(bool isFromExtra)
        {
            // 最初の場合
            if( isFromExtra == false)
            {
                // A first play asks the game data for the conversation pair and ignores m_ASMRIDs.
                return GBSystem.Instance.RefGameData().QueryASMRConversationIDs();
            }

            return m_ASMRIDs;
        }

        /// <summary>
        /// ポーズメニューが使用不可か
        /// </summary>
        /// <returns></returns>
        public override bool IsPauseMenuDisabled()
        {
            // セットアップ中は、使用不可
            if (m_inSetup)
            {
                // Blocked only during setup; once the conversation runs, the pause menu is
                // allowed.
                return true;
            }

            return false;
        }

    }
}
