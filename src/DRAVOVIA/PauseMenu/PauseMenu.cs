/*
 * A pause menu that freezes game time, fades in a panel and a darkening overlay, and moves a
 * selection over three entries: continue, options and back. Input comes from GBInput each frame in
 * Update, or from button hooks. ShowPauseMenu opens the menu. hidePauseMenu fades it out and, when
 * the fade ends, restores time and resets the selection and active flag. The back entry works in
 * two ways. In game it asks a confirm dialog and loads TitleScene; otherwise it runs a callback
 * registered with SetCommonBackCallBack. m_isDone blocks input from the moment closing starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA.PauseMenu
{
    public class PauseMenu : MonoBehaviour
    {
        [SerializeField] private List<TextPanel> m_textPanels;
        [SerializeField] private CanvasGroup m_canvasGroup;
        [SerializeField] private Image m_darken;
        [SerializeField] private OptionMenu m_settingMenu;


        private bool m_isDone;
        private bool m_isActive;
        /// <summary>
        /// Index into m_textPanels whose values match State: 0 continue, 1 setting, 2 back.
        /// </summary>
        private int m_select = 0;

        /// <summary>
        /// One-shot callback for the back entry outside the game; onCallBack clears it after use.
        /// </summary>
        private Action m_commonBackCallBack = null;

        private const float FADE_DURATION = 0.2f;

        /// <summary>
        /// ポーズメニューが表示されている場合はTrue
        /// </summary>
        public bool IsActive => m_isActive; 

        private Footer m_footer => GBSystem.Instance.GetFooter();

        /// <summary>
        /// The order must match textMessages in Start and the casts in Update's switch.
        /// </summary>
        private enum State
        {
            CONTINUE,
            SETTING,
            BACK
        }


        void Start()
        {
            // Labels are assigned by index, so m_textPanels needs at least three entries; the last
            // one is relabelled whenever OnIngame emits.
            MSGID[] textMessages = new[] { MSGID.PAUSEMENU_CONTINUE, MSGID.TITLE_OPTION, MSGID.PAUSEMENU_BACK_TO_TITLE };
            for (int i = 0; i < textMessages.Length; ++i)
            {
                m_textPanels[i].Setup(textMessages[i]);
            }

            // AddTo(this) disposes the subscription when this component is destroyed.
            GBSystem.Instance.OnIngame.Subscribe(x =>
            {
                setLastTextPanelsID(x);
            }).AddTo(this);
        }

        /// <summary>
        /// ポーズメニューを開いた時常に動かすかもしれないから共通化している
        /// </summary>
        private void showMenu()
        {
            enter();
            m_footer.ForceShow(FooterType.Default);
        }

        private void enter()
        {
            m_isDone = false;

            // Sibling index 0 puts the overlay behind the other children; enterTitle raises it
            // while the confirm dialog is open.
            m_darken.transform.SetSiblingIndex(0);

            // With timeScale at 0, every tween here uses SetUpdate(true) to run on unscaled time;
            // otherwise none would advance.
            Time.timeScale = 0f;
            m_canvasGroup.gameObject.SetActive(true);
            // The panel starts at 0.1 alpha and 50 units low, then fades in and slides up over 0.2
            // s.
            m_canvasGroup.alpha = 0.1f;
            m_canvasGroup.DOFade(1f, FADE_DURATION).SetUpdate(true).Play();
            m_canvasGroup.transform.localPosition = new Vector3(0f, -50f, 0f);
            m_canvasGroup.transform.DOLocalMoveY(0, FADE_DURATION).SetUpdate(true).Play();

            GBSystem.Instance.SetDisableInputTime(FADE_DURATION);
        }

        public void ShowPauseMenu()
        {
            showMenu();
            
            // The overlay fades from fully transparent to 0.9 alpha black.
            m_darken.color = new Color(0f, 0f, 0f, 0f);
            m_darken.DOFade(0.9f, FADE_DURATION).SetUpdate(true).Play();

            GBSystem.Instance.PlayDecideSE();
            gameObject.SetActive(true);
            m_isActive = true;
        }

        private void hideMenu()
        {
            m_canvasGroup.DOFade(0f, FADE_DURATION).SetUpdate(true).Play();

            // Deactivating in OnComplete leaves alpha at 0, which Update uses to tell that the
            // panel is hidden.
            m_canvasGroup.transform.DOLocalMoveY(-50, FADE_DURATION)
                                .SetUpdate(true).Play()
                                .OnComplete(() => {m_canvasGroup.gameObject.SetActive(false); });
        }

        private void hidePauseMenu()
        {
            m_isDone = true;
            GBSystem.Instance.PlayCancelSE();

            hideMenu();

            m_footer.ShowPreFooter(1);
            // Cleanup waits for the overlay fade, so time stays frozen and IsActive stays true
            // until it finishes.
            m_darken.DOFade(0f, FADE_DURATION).SetUpdate(true).Play().OnComplete(
                () =>
                {
                    gameObject.SetActive(false);
                    m_select = 0;
                    m_isActive = false;
                    Time.timeScale = 1f;
                }
            );
        }

        async void Update()
        {
            // This token is cancelled when the object is destroyed and is passed down the back
            // path.
            var ct = this.GetCancellationTokenOnDestroy();
            // 設定から戻ってきた時のポーズメニューの動きで
            // エラーが出るというから。
            if (m_canvasGroup.alpha <= 0f && !m_settingMenu.IsActive())
            {
                // Re-opens the panel after the options menu closes, because enterOption faded the
                // panel to alpha 0 while leaving the menu active.
                enter();
            }

            if (m_isDone) { return; }
            if (!m_isActive) { return; }
            // ポーズメニューと設定画面が同時にアクティブになるのを防ぐ
            if (m_settingMenu.IsActive()) { return; }
            if (GBSystem.Instance.GetConfirmDialog().IsActive()) { return; }

            if (GBInput.ATriggered)
            {
                GBSystem.Instance.PlayDecideSE();
                // Update is async void, so awaiting backFunction hands control back to Unity; the
                // highlight loop below runs only once that awaited work completes.
                switch (m_select)
                {
                    case (int)State.CONTINUE:
                        enterContinue();
                        break;

                    case (int)State.SETTING:
                        enterOption();
                        break;

                    case (int)State.BACK:
                        await backFunction(ct);
                        break;

                    default:
                        break;
                }
            }
            else if (GBInput.BTriggered || GBInput.RightClick)
            {
                hidePauseMenu();
            }
            else if (GBInput.StartTriggered)
            {
                hidePauseMenu();
            }
            else if (GBInput.UpTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Wraps around, e.g. with 3 panels, up from 0 gives (0 - 1 + 3) % 3 = 2, and down
                // from 2 gives (2 + 1) % 3 = 0.
                m_select = (m_select - 1 + m_textPanels.Count) % m_textPanels.Count;
            }
            else if (GBInput.DownTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                m_select = (m_select + 1) % m_textPanels.Count;
            }

            // Highlights are rewritten every frame, so selections made through OnPanelButton show
            // up here too.
            for (int i = 0; i < m_textPanels.Count; i++)
            {
                m_textPanels[i].SetSelected(i == m_select);
            }
        }

        private void enterContinue()
        {
            hidePauseMenu();
        }

        private void enterOption()
        {
            m_settingMenu.Enter();
            // Only the panel is hidden; time stays frozen, the overlay stays up and m_isActive
            // stays true.
            hideMenu();
        }

        //LastTextPanelsは「戻る」か「ホームに戻る」かのテキスト
        private void setLastTextPanelsID(bool ingame)
        {
            // In game the last entry reads back-to-title, otherwise plain back.
            m_textPanels.Last().Setup(ingame ? MSGID.PAUSEMENU_BACK_TO_TITLE : MSGID.PAUSEMENU_BACK);
        }

        private async UniTask backFunction(CancellationToken cts)
        {
            if (GBSystem.Instance.IsIngame)
            {
                await enterTitle(cts);
            }
            else
            {
                onCallBack();
            }
        }

        private async UniTask enterTitle(CancellationToken cts)
        {
            var sys = GBSystem.Instance;
            // Moves the overlay to sibling index 2 while the dialog is open; a No answer puts it
            // back at 0.
            m_darken.transform.SetSiblingIndex(2);
            var dialog = sys.GetConfirmDialog();
            dialog.SetText(MSGID.PAUSEMENU_BACK_TO_TITLE_CONFIRM);
            dialog.Enter();
            await UniTask.WaitUntil(() => dialog.IsSelected());
            // The answer is read before Exit closes the dialog.
            var isNoSelected = dialog.IsNoSelected();
            dialog.Exit();
            if (isNoSelected)
            {
                m_darken.transform.SetSiblingIndex(0);
            }
            else
            {
                // On Yes the menu closes first; the lambda passed to the scene change then resets
                // in-game systems, including bar, tutorial, drunk effect, ASMR, epilogue and VIP
                // room.
                hidePauseMenu();
                if (!sys.IsConversationDone())
                {
                    sys.HideConversationWindow();
                }
                await sys.ChangeSceneAsyncFromTo(GBSystem.GetCurrentSceneName(), "TitleScene", () => 
                {
                    sys.SetActiveMoneyUI(false);
                    sys.RewindLocationUI();
                    sys.RefGameData().ExitBar();
                    sys.ExitIngame();
                    sys.ForceFinishConversation();
                    sys.GetUIManager().SetActiveStateOnly(true);
                    sys.StopSEAll();
                    sys.ForceExitTutorial();
                    if (sys.IsDrunkEffectActive()) { sys.HideDrunkEffect(); }
                    if (sys.IsASMR) { sys.ExitASMR(); }
                    if (sys.IsEpilogue) { sys.ExitEpilogue(); }
                    if (sys.RefGameData().IsInVipRoom()) { sys.RefGameData().ExitVipRoom(); }
                });
            }
        }

        private void onCallBack()
        {
            hidePauseMenu();
            // Runs the registered callback once and clears it, so a later back needs a new
            // registration.
            m_commonBackCallBack.Invoke();
            m_commonBackCallBack = null;
        }

        // Unity上で使用することを目的とした関数郡================================
        public void SetCommonBackCallBack(Action action)
        {
            m_commonBackCallBack = action;
        }

        public void OnPanelButton(int index)
        {
            // Only stores the index; Update applies the highlight.
            m_select = index;
        }

        public void OnEnterContinueButton()
        {
            // Ignored while the menu is closing, so a second press cannot start another close.
            if (m_isDone) { return; }
            enterContinue();
        }

        public void OnEnterOptionButton()
        {
            if (m_isDone) { return; }
            if (m_settingMenu.IsActive()) { return; }
            enterOption();
        }

        public async void OnEnterTitleButton()
        {
            if (m_isDone) { return; }
            await backFunction(this.GetCancellationTokenOnDestroy());
        }
    }
}
