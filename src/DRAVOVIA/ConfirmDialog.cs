/*
 * Implements a yes/no confirmation dialog driven both by pad input in Update and by pointer
 * callbacks from its two CommonButtons. Callers configure it with text, tags, an icon, custom
 * button labels or yes-only mode, then call Enter, poll IsSelected, IsYesSelected and
 * IsNoSelected, and finally call Exit. Exit clears the yes-only and custom-label flags. m_result
 * is the shared gate: while it is NONE, input is accepted; once a result or WAIT is set, Update
 * and every button handler return immediately. The window uses one of two skins depending on
 * whether the game data says the player is in the bar.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using System.Threading;

namespace DRAVOVIA
{
    public class ConfirmDialog : MonoBehaviour
    {
        /// <summary>
        /// WAIT counts as selected for IsSelected but is neither yes nor no, so it locks input
        /// without giving an answer.
        /// </summary>
        private enum State
        {
            NONE,
            YES,
            NO,
            WAIT,
        }

        [SerializeField]
        private TextLabel m_text = default;
        [SerializeField]
        private CommonButton m_yesButton = default;
        [SerializeField]
        private CommonButton m_noButton = default;

        [SerializeField]
        private Image m_window = default;
        [SerializeField]
        private Material m_effect = default;
        [SerializeField]
        private Image m_topLine = default;

        [SerializeField]
        private Image m_icon = default;
        [SerializeField]
        private List<Sprite> m_windowSprites = default;
        [SerializeField]
        private List<Sprite> m_effortSprites = default;
        /// <summary>
        /// m_select is the highlighted choice; m_result is the committed one.
        /// </summary>
        private State m_select = State.YES;

        private const float SCALE_DURATION = 0.1f;
        /// <summary>
        /// On the first Enter, the buttons' layout positions are captured so that centring for
        /// yes-only mode can be undone on later showings.
        /// </summary>
        private bool m_first = true;
        private State m_result = State.NONE;
        private bool m_isCustomButton = false;
        private bool m_yesOnly = false;
        private Vector3 m_posYes, m_posNo;
        /// <summary>
        /// While false, Update ignores input during the system's quit confirmation; setting it true
        /// lets this dialog keep reading input then.
        /// </summary>
        private bool m_enableUpdateInQuit = false;

        public void SetEnableUpdateInQuit(bool en)
        {
            m_enableUpdateInQuit = en;
        }

        void Start()
        {
            if(m_icon == null)
            {
                return;
            }
            // Pulses the icon between its own scale and 0.8 (z set to 0) over 0.6 s each way,
            // forever; skipped when no icon is assigned.
            m_icon.transform.DOScale(new Vector3(0.8f, 0.8f, .0f), 0.6f).SetLoops(-1, LoopType.Yoyo).SetLink(gameObject);
        }

        public virtual void Enter()
        {
            if(m_first == true)
            {
                m_posYes = m_yesButton.transform.localPosition;
                m_posNo = m_noButton.transform.localPosition;
                m_first = false;
            }
            m_select = State.YES;
            m_result = State.NONE;

            // Bar skin: effect material, sprite 0 and a white top line; otherwise no material,
            // sprite 1 and a black line. m_windowSprites therefore needs at least two entries.
            bool bar = GBSystem.Instance.RefGameData().IsInBar();
            m_window.material = bar ? m_effect : null;
            m_window.sprite = m_windowSprites[bar ? 0 : 1];
            m_topLine.color = bar ? Color.white : Color.black;

            // Skipped when SetConfirmButtonText has already labelled the buttons for this showing.
            if(m_isCustomButton == false)
            {
                m_yesButton.Setup(MSGID.CONFIRM_YES);
                m_noButton.Setup(MSGID.CONFIRM_NO);
            }

            var footer = GBSystem.Instance.GetFooter();
            if(m_yesOnly == true)
            {
                Vector3 pos = m_posYes;
                // Centres the lone yes button horizontally and keeps its original height.
                pos.x = 0;
                m_yesButton.transform.localPosition = pos;
                m_yesButton.gameObject.SetActive(true);
                m_noButton.gameObject.SetActive(false);
                footer.ForceShow(FooterType.DialogOnlyYes);
            }
            else
            {
                m_yesButton.transform.localPosition = m_posYes;
                m_yesButton.gameObject.SetActive(true);
                m_noButton.transform.localPosition = m_posNo;
                m_noButton.gameObject.SetActive(true);
                footer.ForceShow(FooterType.Default);
            }

            gameObject.transform.DOKill(); // 閉じ途中のアニメーションが開いたダイアログを消さないように
            gameObject.transform.localScale = Vector3.zero;
            gameObject.SetActive(true);
            // Resetting m_result again when the 0.1 s opening ends drops anything committed during
            // that time; input is also disabled for the same duration.
            gameObject.transform.DOScale(Vector3.one, SCALE_DURATION).SetUpdate(UpdateType.Normal, true).Play().OnComplete(() => {
                m_result = State.NONE;
            });

            GBSystem.Instance.SetDisableInputTime(SCALE_DURATION);
            GBSystem.Instance.PlaySE(SoundManager.SE.Dialog);
        }

        public void Exit()
        {
            // Hides the icon, so SetIcon must be called again for each showing that wants one.
            GBSystem.Instance.GetFooter().ShowPreFooter(1);
            m_result = State.NONE;
            m_yesOnly = false;
            m_isCustomButton = false;
            m_icon?.gameObject.SetActive(false);

            // Deactivates only when the shrink finishes, so IsActive still returns true during the
            // 0.1 s close.
            gameObject.transform.DOScale(Vector3.zero, SCALE_DURATION).SetUpdate(UpdateType.Normal, true).OnComplete(() => {
                gameObject.SetActive(false);
            }).Play();

            GBSystem.Instance.SetDisableInputTime(SCALE_DURATION);
        }

        public void SetIcon(DRAVOVIA.IconType iconEffectType)
        {
            // The IconType value indexes m_effortSprites, so the list order must follow the enum.
            m_icon.sprite = m_effortSprites[(int)iconEffectType];
            m_icon.SetNativeSize();
            m_icon.gameObject.SetActive(true);
        }

        public void SetYesOnly()
        {
            m_yesOnly = true;
        }

        public void Wait()
        {
            m_result = State.WAIT;
        }

        public bool IsYesSelected()
        {
            return m_result == State.YES;
        }

        public bool IsNoSelected()
        {
            return m_result == State.NO;
        }

        public bool IsSelected()
        {
            return m_result != State.NONE;
        }

        public bool IsActive()
        {
            return gameObject.activeSelf;
        }

        public void SetText(MSGID id)
        {
            m_text.Set(id);
        }

        public void SetNumberTag(int num)
        {
            m_text.SetNumberTag(num);
        }

        public void SetMoneyTag(int money)
        {
            m_text.SetMoneyTag(money);
        }

        public virtual void SetItemSprite(Sprite sprite)
        {

        }

        public void SetConfirmButtonText(MSGID confirmYes, MSGID confirmNo)
        {
            m_isCustomButton = true;
            m_yesButton.Setup(confirmYes);
            m_noButton.Setup(confirmNo);
        }

        /// <summary>
        /// Runs as async void so awaiting the press effect does not hold up the frame. m_result is
        /// set before the await, which makes every later frame return at the first check.
        /// </summary>
        private async void Update()
        {
            if(m_result != State.NONE)
            {
                return;
            }

            if(m_enableUpdateInQuit == false && GBSystem.Instance.IsInConfirmQuit == true)
            {
                return;
            }

            var cts = this.GetCancellationTokenOnDestroy();
            if(m_yesOnly == false)
            {
                // The highlight can only be moved when both buttons are shown.
                if (GBInput.LeftTriggeredR || GBInput.RightTriggeredR)
                {
                    GBSystem.Instance.PlaySelectSE();
                    m_select = m_select == State.YES ? State.NO : State.YES;
                }
            }
            // Pushed every frame; CommonButton.SetSelected ignores unchanged states.
            m_yesButton.SetSelected(m_select == State.YES);
            m_noButton.SetSelected(m_select == State.NO);

            if(GBInput.ATriggered)
            {
                // The result is recorded before the press animation, so pollers see it at once
                // rather than after the effect.
                m_result = m_select;
                if (m_select == State.YES)
                {
                    await selectedYes(cts);
                }
                else
                {
                    await selectedNo(cts);
                }
            }
            else if (!m_yesOnly && GBInput.BTriggered)
            {
                GBSystem.Instance.PlayCancelSE();
                m_result = State.NO;
            }
        }

        private async UniTask selectedYes(CancellationToken cts)
        {
            GBSystem.Instance.PlaySE(SoundManager.SE.Decide_2);
            await m_yesButton.PlayPressedEffect(cts);
        }


        private async UniTask selectedNo(CancellationToken cts)
        {
            GBSystem.Instance.PlayCancelSE();
            await m_noButton.PlayPressedEffect(cts);
        }

        /// <summary>
        /// Only moves the highlight to yes; OnClickYesButton is what commits.
        /// </summary>
        public void OnYesButton()
        {
            if(m_result != State.NONE)
            {
                return;
            }

            GBSystem.Instance.PlaySelectSE();
            m_select = State.YES;

        }


        /// <summary>
        /// Commits yes from a pointer click, but only while nothing has been committed yet.
        /// </summary>
        public async void OnClickYesButton()
        {
            if(m_result != State.NONE)
            {
                return;
            }

            m_result = State.YES;

            await selectedYes(this.GetCancellationTokenOnDestroy());
        }

        public void OnNoButton()
        {
            if (m_result != State.NONE)
            {
                return;
            }

            GBSystem.Instance.PlaySelectSE();
            m_select = State.NO;
        }

        public async void OnClickNoButton()
        {
            if(m_result != State.NONE)
            {
                return;
            }

            m_result = State.NO;

            await selectedNo(this.GetCancellationTokenOnDestroy());
        }

        public void SetEnablePointerEventInConfirmQuit(bool enable)
        {
            m_yesButton.SetEnableInConfirmQuit(enable);
            m_noButton.SetEnableInConfirmQuit(enable);
        }
    }
}
