/*
 * Runs two home-screen actions and their decoration. Sleep asks the player to confirm going to
 * bed, showing the sleep tutorial first if it isn't complete; Yes resets the consecutive work-day
 * count and moves to the next day, and No closes the dialog and marks the action as canceled. Work
 * zooms a panel in from an icon position, lets the player pick Yes or No with keys, clicks or
 * hover, and on Yes plays a timed working sequence, shows old money, salary and total, adds the
 * salary, waits for a confirm input, counts a work day and moves to the next day. Each class keeps
 * its progress in a private Result value that GBUpdate polls every update. WorkRabbit moves rocks,
 * sliding images and a jittering image on each physics step.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DRAVOVIA.Game;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA.Home
{
    public class Sleep : GBBehaviour
    {
        private enum Result
        {
            NONE,

            SELECT,

            CANCELED,

            TUTORIAL, // チュートリアル表示中

            WAIT, // 確認ウインドウ消去待ち

            DONE,
        }

        private ConfirmDialog m_dialog;
        /// <summary>
        /// GBUpdate returns at once when this is DONE. CANCELED is exposed to callers only through
        /// IsCanceled.
        /// </summary>
        private Result m_result;

        /// <summary>
        /// When the sleep tutorial is unfinished, only the tutorial is shown here. GBUpdate opens
        /// the same confirm dialog once the tutorial reports done.
        /// </summary>
        public void Enter()
        {
            if (!GBSystem.Instance.RefSaveData().IsCompleteTutorial(TutorialType.SLEEP))
            {
                GBSystem.Instance.ShowTutorial(TutorialType.SLEEP);
                m_result = Result.TUTORIAL;
                return;
            }

            // 寝る確認ウインドウを表示
            m_result = Result.SELECT;
            m_dialog = GBSystem.Instance.GetConfirmDialog();
            m_dialog.SetText(MSGID.SLEEP_CONFIRM);
            m_dialog.Enter();
        }

        protected override async UniTask GBUpdate()
        {
            if (isDone())
            {
                return;
            }

            // NONE, WAIT, CANCELED and DONE do nothing here. WAIT stops the Yes/No checks from
            // running again while cancelDialog waits for the dialog to hide.
            switch (m_result)
            {
                case Result.SELECT:
                    {
                        var cts = this.GetCancellationTokenOnDestroy();
                        if (m_dialog.IsYesSelected())
                        {
                            // DONE is set before any await, so any later GBUpdate call returns
                            // early while the day change is still running.
                            m_result = Result.DONE;
                            m_dialog.Exit();

                            GBSystem.Instance.GetFooter().Hide();// 時間など消す

                            m_dialog = null;

                            GBSystem.Instance.RefGameData().ResetWorkConsecutiveDays();

                            // 次の日
                            await GBSystem.Instance.RefGameData().ToNextDay(cts);

                            return;
                        }
                        if (m_dialog.IsNoSelected())
                        {
                            await cancelDialog();
                        }

                        break;
                    }

                case Result.TUTORIAL:
                    if (GBSystem.Instance.IsTutorialDone())
                    {
                        // チュートリアル終わったらSELECTへ
                        m_result = Result.SELECT;
                        m_dialog = GBSystem.Instance.GetConfirmDialog();
                        m_dialog.SetText(MSGID.SLEEP_CONFIRM);
                        m_dialog.Enter();
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets WAIT first so the SELECT branch is not re-entered. It then waits until the dialog
        /// is no longer active before dropping it and reporting CANCELED.
        /// </summary>
        private async UniTask cancelDialog()
        {
            m_result = Result.WAIT;
            m_dialog.Exit();
            await UniTask.WaitUntil(() => !m_dialog.IsActive());

            m_dialog = null;

            m_result = Result.CANCELED;
        }

        public bool IsCanceled()
        {
            return m_result == Result.CANCELED;
        }

        private bool isDone()
        {
            return m_result == Result.DONE;
        }
    }

    public class Work : GBBehaviour
    {
        private enum Result
        {
            NONE,

            SELECTING,

            CANCELED,

            DECIDED,

            TUTORIAL, // チュートリアル表示中

            DONE,
        }

        /// <summary>
        /// One duration drives every open, close and cross-fade, and the matching input lock in
        /// Enter and exit.
        /// </summary>
        private const float FADE_IN_TIME = 0.2f;

        [SerializeField] private CanvasGroup m_baseGroup;
        [SerializeField] private TextLabel m_money;
        [SerializeField] private List<CommonButton> m_buttons;
        [SerializeField] private CanvasGroup m_workingGroup;
        [SerializeField] private Image m_workingText;

        [SerializeField] private CanvasGroup m_resultGroup;
        [SerializeField] private TextLabel m_resultMoney;
        [SerializeField] private TextLabel m_resultSalary;
        [SerializeField] private TextLabel m_resultTotal;

        [SerializeField] private GameObject m_sunMoonGroup;
        [SerializeField] private Image m_blind;

        [SerializeField] private GameObject m_root;
        [SerializeField] private CanvasGroup m_canvasGroup;
        [SerializeField] private Image m_darken;

        [SerializeField] private WorkRabbit m_rabbit;

        private Result m_result;

        /// <summary>
        /// 0 picks the Yes button and 1 picks No, matching the order set up in Enter.
        /// </summary>
        private int m_select;

        /// <summary>
        /// The panel grows out of this local position on open and shrinks back into it on cancel.
        /// </summary>
        private Vector3 ICON_POS => new Vector3(-278, -92, 0);

        private int getSalary()
        {
            return GBSystem.Instance.RefScheduleParamToday().GetSalary();
        }

        public void Enter()
        {
            m_result = Result.SELECTING;

            m_select = 0;

            int haveMoney = GBSystem.Instance.RefGameData().GetMoney();
            int salary = getSalary();

            // All result labels are filled before any money changes. For example, holding 1000
            // with a salary of 300 shows 1000, 300 and 1300; the 300 is only added after the
            // result window fades in.
            m_money.SetMoneyTag(salary);

            m_resultSalary.SetMoneyTag(salary);

            m_resultMoney.SetMoneyTag(haveMoney);

            m_resultTotal.SetMoneyTag(haveMoney + salary);

            m_buttons[0].Setup(MSGID.CONFIRM_YES);
            m_buttons[1].Setup(MSGID.CONFIRM_NO);
            gameObject.SetActive(true);

            // 初期表示
            {
                m_baseGroup.alpha = 1;
                m_baseGroup.gameObject.SetActive(true);

                m_workingGroup.alpha = 0;

                m_blind.color = new Color(1, 1, 1, 0);

                m_resultGroup.alpha = 0;
                m_resultGroup.gameObject.SetActive(false);
            }

            {
                m_root.transform.localPosition = ICON_POS;
                m_root.transform.DOLocalMove(Vector3.zero, FADE_IN_TIME).Play();

                m_root.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                // The panel starts at one tenth of full size at ICON_POS and moves, scales and
                // fades to full over FADE_IN_TIME while the dark overlay rises to 0.9 alpha.
                m_root.transform.DOScale(Vector3.one, FADE_IN_TIME).Play();

                m_canvasGroup.alpha = 0.1f;
                m_canvasGroup.DOFade(1, FADE_IN_TIME).Play();

                m_darken.color = new Color(0, 0, 0, 0);
                m_darken.DOFade(0.9f, FADE_IN_TIME).Play();
            }

            m_rabbit.Setup();

            // Input is locked for the length of the zoom-in.
            GBSystem.Instance.SetDisableInputTime(FADE_IN_TIME);


            // Even with the tutorial showing, the panel is already open; the TUTORIAL case in
            // GBUpdate switches to SELECTING once the tutorial is done.
            if (!GBSystem.Instance.RefSaveData().IsCompleteTutorial(TutorialType.WORK))
            {
                GBSystem.Instance.ShowTutorial(TutorialType.WORK);
                m_result = Result.TUTORIAL;
                return;
            }

            m_result = Result.SELECTING;
        }

        protected override async UniTask GBUpdate()
        {
            // After exit or the finished work sequence deactivate the object, GBUpdate does
            // nothing more.
            if (!gameObject.activeSelf)
            {
                return;
            }

            switch (m_result)
            {
                case Result.SELECTING:
                    {
                        var cts = this.GetCancellationTokenOnDestroy();

                        if (GBInput.LeftTriggeredR || GBInput.RightTriggeredR)
                        {
                            GBSystem.Instance.PlaySelectSE();
                            // With exactly two buttons, XOR flips 0 and 1, so Left and Right both
                            // just toggle.
                            m_select ^= 1;
                        }

                        // The highlight is refreshed every update, so a selection changed by mouse
                        // hover in OnEnterButton shows up here too.
                        for (int i = 0; i < m_buttons.Count; ++i)
                        {
                            m_buttons[i].SetSelected(i == m_select);
                        }

                        bool cancel = false;

                        // B or right-click cancels whatever is selected. A cancels only when No is
                        // selected.
                        if (GBInput.BTriggered || GBInput.RightClick)
                        {
                            cancel = true;
                        }
                        else if (GBInput.ATriggered)
                        {
                            if (m_select == 0)
                            {
                                await onYesSelected(cts);
                            }
                            else
                            {
                                cancel = true;
                            }
                        }

                        if (cancel)
                        {
                            m_result = Result.CANCELED;
                            await exit(cts);
                        }
                        break;
                    }


                case Result.TUTORIAL:
                    if (GBSystem.Instance.IsTutorialDone())
                    {
                        m_result = Result.SELECTING;
                    }
                    break;
            }
        }

        /// <summary>
        /// Proceeds only from SELECTING, so a Yes click during the tutorial or a second trigger
        /// during the sequence is ignored. DECIDED is set before the first await.
        /// </summary>
        private async UniTask onYesSelected(System.Threading.CancellationToken cts)
        {
            if (m_result != Result.SELECTING)
            {
                return;
            }

            // The using scope ends before the work sound is stopped and before the input wait, so
            // it covers only the animation steps and the money update.
            using (new ScopedFastForward())
            {
                GBSystem.Instance.PlaySE(SoundManager.SE.Work);
                GBSystem.Instance.PlayDecideSE();

                m_result = Result.DECIDED;
                await UniTask.WhenAll(
                    m_baseGroup.DOFade(0, FADE_IN_TIME).Play().OnComplete(() =>
                    {
                        m_baseGroup.gameObject.SetActive(false);
                    }).ToUniTask(),
                    m_workingGroup.DOFade(1, FADE_IN_TIME).Play().ToUniTask()
                ).AttachExternalCancellation(cts);

                // The sun and moon group is reset to the origin on every run and then moves
                // linearly to (-1600, -1000) over the full working time.
                m_sunMoonGroup.transform.localPosition = new Vector3(0, 0, 0);
                float time = 6.0f;
                float blinkTime = 0.5f;

                // The text blinks (int)(6.0 / 0.5) = 12 yoyo loops of 0.5 seconds each, which
                // alternate fading out and back in and finish together with the 6-second move.
                await UniTask.WhenAll(
                    m_workingText.DOFade(0, blinkTime).SetEase(Ease.Linear).SetLoops((int)(time / blinkTime), LoopType.Yoyo).SetLink(gameObject).Play().ToUniTask(),
                    m_sunMoonGroup.transform.DOLocalMove(new Vector3(-1600, -1000, 0), time).SetEase(Ease.Linear).SetLink(gameObject).Play().ToUniTask()
                ).AttachExternalCancellation(cts);

                await UniTask.WhenAll(
                    m_workingGroup.DOFade(0, FADE_IN_TIME).Play().ToUniTask(),
                    m_blind.DOFade(1, FADE_IN_TIME).Play().ToUniTask()
                ).AttachExternalCancellation(cts);

                // Holds the fully faded blind for one second before the result window appears.
                await UniTask.Delay(1000, cancellationToken: cts);

                m_resultGroup.gameObject.SetActive(true);

                await UniTask.WhenAll(
                    m_blind.DOFade(0, FADE_IN_TIME).Play().ToUniTask(),
                    m_resultGroup.DOFade(1, FADE_IN_TIME).Play().ToUniTask()
                ).AttachExternalCancellation(cts);

                // 給料システムへ
                GBSystem.Instance.RefGameData().AddMoney(getSalary(), false);
            }

            GBSystem.Instance.StopSE(SoundManager.SE.Work);

            // Only an A press or left-click counts, and only while the pause menu is closed. The
            // destroy token ends the wait if the object goes away.
            await UniTask.WaitUntil(()=>!GBSystem.Instance.IsPauseMenuActive() && (GBInput.ATriggered || GBInput.LeftClick), cancellationToken: cts);

            // 結果Window終了
            GBSystem.Instance.PlayDecideSE();
            await UniTask.WhenAll(
                m_resultGroup.DOFade(0, FADE_IN_TIME).Play().ToUniTask(),
                m_darken.DOFade(0, FADE_IN_TIME).Play().ToUniTask()
                ).AttachExternalCancellation(cts);

            // Deactivating first makes GBUpdate return early. DONE is then set before the day
            // change is awaited.
            gameObject.SetActive(false);
            m_result = Result.DONE;

            GBSystem.Instance.RefGameData().AddWorkConsecutiveDays();

            // 次の日へ
            await GBSystem.Instance.RefGameData().ToNextDay(cts);
        }

        /// <summary>
        /// Plays the reverse of the Enter zoom with input locked. Both callers set CANCELED before
        /// calling, so the state is already final when the panel hides.
        /// </summary>
        private async UniTask exit(System.Threading.CancellationToken cts)
        {
            GBSystem.Instance.PlayCancelSE();
            GBSystem.Instance.SetDisableInputTime(FADE_IN_TIME);

            await UniTask.WhenAll(
                m_root.transform.DOLocalMove(ICON_POS, FADE_IN_TIME).Play().ToUniTask(),
                m_root.transform.DOScale(new Vector3(0.1f, 0.1f, 0.1f), FADE_IN_TIME).Play().ToUniTask(),
                m_canvasGroup.DOFade(0, FADE_IN_TIME).Play().ToUniTask(),
                m_darken.DOFade(0, FADE_IN_TIME).Play().ToUniTask()
            ).AttachExternalCancellation(cts);

            gameObject.SetActive(false);
        }

        public bool IsCanceled()
        {
            return m_result == Result.CANCELED;
        }

        /// <summary>
        /// Pointer hover passes the button index, which follows the same 0 = Yes, 1 = No order as
        /// m_select.
        /// </summary>
        public void OnEnterButton(int select)
        {
            GBSystem.Instance.PlaySelectSE();
            m_select = select;
        }

        /// <summary>
        /// A click goes through the same SELECTING check as the A button, so it has no effect once
        /// the sequence has started.
        /// </summary>
        async public void OnClickYesButton()
        {
            await onYesSelected(this.GetCancellationTokenOnDestroy());
        }

        async public void OnClickNoButton()
        {
            m_result = Result.CANCELED;
            await exit(this.GetCancellationTokenOnDestroy());
        }
    }

    public class WorkRabbit : GBBehaviour
    {
        // 岩
        [SerializeField] private List<Image> m_rocks;
        /// <summary>
        /// Speeds and gravity are in local units per physics step and are not scaled by time. For
        /// example, a rock launched straight up at 7 gains 7, 6.5, and so on down to 0.5 over 14
        /// steps and peaks at 52.5 before falling.
        /// </summary>
        [SerializeField] private Vector3 m_initSpeed = new Vector3(0, 7, 0);
        [SerializeField] private float m_gravity = -0.5f;
        /// <summary>
        /// These lists are created in Setup, parallel to m_rocks, so Setup has to run before
        /// FixedUpdate can use them.
        /// </summary>
        private List<Vector3> m_rockSpeeds;
        private List<float> m_rockWait;

        // D
        [SerializeField] private float m_DSpeeds = -10;
        [SerializeField] private float m_distance = 60;
        [SerializeField] private List<Image> m_Ds;

        // 機械音
        [SerializeField] private Image m_machine;

        public void Setup()
        {
            setupRock();
            setupD();
        }

        /// <summary>
        /// All motion here runs in FixedUpdate, so this update has nothing to do.
        /// </summary>
        protected override UniTask GBUpdate()
        {
            return UniTask.CompletedTask;
        }

        private void FixedUpdate()
        {
            updateRock();
            updateD();
            updateMachine();
        }

        private void setupRock()
        {
            m_rockSpeeds = new List<Vector3>();
            m_rockWait = new List<float>();

            const float time = 0.3f;

            for (int i = 0; i < m_rocks.Count; ++i)
            {
                m_rockSpeeds.Add(Vector3.zero);
                // Starts are staggered by 0.3 seconds per index; for example, rock 2 waits 0.6
                // seconds. Time.deltaTime read inside FixedUpdate gives the fixed step.
                m_rockWait.Add(i * time);

                startRock(i);
            }
        }

        private void startRock(int index)
        {
            m_rocks[index].transform.localPosition = Vector3.zero;
            // Each launch turns the initial speed by a random angle of up to 45 degrees either way
            // around the Z axis.
            m_rockSpeeds[index] = Quaternion.AngleAxis(Random.Range(-45f, 45f), new Vector3(0, 0, 1)) * (m_initSpeed);
        }

        private void updateRock()
        {
            for (int i = 0; i < m_rocks.Count; ++i)
            {
                if(m_rockWait[i] > 0)
                {
                    m_rockWait[i] -= Time.deltaTime;
                }
                else
                {
                    m_rocks[i].transform.localPosition += m_rockSpeeds[i];
                    m_rockSpeeds[i] += new Vector3(0, m_gravity, 0);

                    // A rock that falls below y = -50 goes back to the origin with a new random
                    // direction.
                    if (m_rocks[i].transform.localPosition.y < -50)
                    {
                        startRock(i);
                    }
                }
            }
        }

        private float getDWidth()
        {
            // The width of the first image is used for every image in the row.
            return m_Ds[0].rectTransform.rect.width;
        }

        private void setupD()
        {
            for (int i = 0; i < m_Ds.Count; ++i)
            {
                m_Ds[i].color = new Color(1, 1, 1, 0);
                // The images start transparent and are spaced m_distance apart from -width. For
                // example, with width 40 and distance 60 they start at x = -40, 20 and 80.
                m_Ds[i].transform.localPosition = new Vector3(-getDWidth() + m_distance * i, 20, 0);
            }
        }
        private void updateD()
        {
            for (int i = 0; i < m_Ds.Count; ++i)
            {
                var width = getDWidth();

                m_Ds[i].transform.localPosition += new Vector3(m_DSpeeds, 0, 0);

                // キリが良いところで透明化、開始位置に戻す
                float destroyLine = -width - m_distance * m_Ds.Count;

                // Opacity grows over two widths past destroyLine and is capped at 0.6. With width
                // 40, distance 60 and three images, destroyLine is -220, x = -180 gives 40 / 80 =
                // 0.5, and x = -140 or more gives 0.6.
                float alpha = Mathf.Clamp(((m_Ds[i].transform.localPosition.x - destroyLine) / (width * 2)), 0, 0.6f);

                m_Ds[i].color = new Color(1, 1, 1, alpha);

                // An image at or past destroyLine is fully transparent at that moment, so it is
                // moved back to -width without a visible jump.
                if (alpha <= 0)
                {
                    m_Ds[i].transform.localPosition = new Vector3(-width, 20, 0);
                }
            }
        }

        private void updateMachine()
        {
            var pos = m_machine.transform.localPosition;
            // Only y is replaced, with a new random offset between -5 and 5 on each physics step,
            // so the image shakes vertically in place.
            pos.y = Random.Range(-5f, 5f);

            m_machine.transform.localPosition = pos;
        }
    }
}
