/*
 * Runs the bar's top menu as a small state machine. Enter resets the cursor, shows the menu and
 * footer, and may wait on the menu tutorial before input opens. Each UpdateMenu call either moves
 * a wrapping cursor or turns an A press into one of three choices, and the click handlers reach
 * the same choices directly. A choice only changes m_state, which GetState exposes, and only Enter
 * and BackToSelect set it back to SELECTING. All drawing goes through BarMainMenuUI.
 */
using UnityEngine;
using DRAVOVIA.ListSelector;
using DRAVOVIA.Game;
using DRAVOVIA.Save;
using Cysharp.Threading.Tasks;

namespace DRAVOVIA.Bar
{
    public class BarMainMenu : MonoBehaviour
    {
        [SerializeField] private BarMainMenuUI m_barMainMenuUI = null;

        /// <summary>
        /// Index into MenuButtonList of the highlighted button; an A press dispatches on the entry
        /// at this index.
        /// </summary>
        private int m_select = 0;
        public enum State
        {
            SELECTING,
            TUTORIAL,
            CONVERSATION,
            PRESENT,
            FOOD
        }
        private State m_state = State.SELECTING;

        public async UniTask Enter()
        {
            m_select = 0;
            m_barMainMenuUI.UpdateMenuUI(m_select);

            GBSystem.Instance.GetFooter().Show(FooterType.BarMenu);
            m_barMainMenuUI.SetSelected();
            m_barMainMenuUI.Show();
            m_barMainMenuUI.RestartAnimation();

            // チュートリアルやっていなかったらやらせる
            if (!GBSystem.Instance.RefSaveData().IsCompleteTutorial(TutorialType.BAR_MENU))
            {
                GBSystem.Instance.ShowTutorial(TutorialType.BAR_MENU);

                // Any state other than SELECTING makes UpdateMenu and the click handlers return
                // early, so the menu takes no input until the tutorial reports done.
                m_state = State.TUTORIAL;
                await UniTask.WaitUntil(GBSystem.Instance.IsTutorialDone);
            }

            // Reached with or without a tutorial, so the menu always ends Enter ready for input.
            m_state = State.SELECTING;
        }

        public void UpdateMenu()
        {
            // Only SELECTING accepts input; after a choice the owner must call BackToSelect or
            // Enter before the cursor moves again.
            if (m_state != State.SELECTING)
            {
                return;
            }

            // 決定ボタンが押されたか
            if (GBInput.ATriggered)
            {
                GBSystem.Instance.PlayDecideSE();

                // Dispatch goes by the button's own type, not its position in the list; a type
                // other than these three leaves the state unchanged.
                switch (m_barMainMenuUI.MenuButtonList[m_select].MenuButtonType)
                {
                    case MenuButtonType.CONVERSTION:
                        selectConversation();
                        break;
                    case MenuButtonType.PRESENT:
                        selectPresent();
                        break;
                    case MenuButtonType.FOOD:
                        selectFood();
                        break;
                }
            }
            else if (GBInput.UpTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Adding Count before the modulo keeps the result non-negative when wrapping up:
                // with three buttons, 0 becomes (0 - 1 + 3) % 3 = 2, and going down from 2 gives 3
                // % 3 = 0.
                m_select = (m_select - 1 + m_barMainMenuUI.MenuButtonList.Count) % m_barMainMenuUI.MenuButtonList.Count;
            }
            else if (GBInput.DownTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                m_select = (m_select + 1) % m_barMainMenuUI.MenuButtonList.Count;
            }

            // Runs on every SELECTING call, input or not, so the highlight always matches
            // m_select.
            m_barMainMenuUI.UpdateMenuUI(m_select);
        }

        public State GetState() { return m_state; }
        public void ShowUI() { m_barMainMenuUI.Show(); }
        public void HideUI() { m_barMainMenuUI.Hide(); }
        public void SetUIActive() { m_barMainMenuUI.SetSelected(); }
        public void SetUIDeactive() { m_barMainMenuUI.SetUnselected(); }

        private void selectConversation()
        {
            m_state = State.CONVERSATION;
        }

        private void selectPresent()
        {
            m_state = State.PRESENT;
        }

        private void selectFood()
        {
            m_state = State.FOOD;
        }

        public void BackToSelect()
        {
            m_state = State.SELECTING;
        }

        #region ButtonClick

        /// <summary>
        /// Pointer hover path: uses the caller's index as given and only moves the highlight,
        /// without choosing anything.
        /// </summary>
        public void OnEnterButton(int index)
        {
            if (m_state != State.SELECTING)
            {
                return;
            }

            GBSystem.Instance.PlaySelectSE();

            m_select = index;
            m_barMainMenuUI.UpdateMenuUI(m_select);
        }

        /// <summary>
        /// The click handlers skip the MenuButtonType dispatch and leave m_select unchanged, but
        /// share the SELECTING guard with UpdateMenu.
        /// </summary>
        public void OnClickConversationButton()
        {
            if (m_state != State.SELECTING)
            {
                return;
            }

            GBSystem.Instance.PlayDecideSE();
            selectConversation();
        }

        public void OnClickPresentButton()
        {
            if (m_state != State.SELECTING)
            {
                return;
            }

            GBSystem.Instance.PlayDecideSE();
            selectPresent();
        }

        public void OnClickFoodButton()
        {
            if (m_state != State.SELECTING)
            {
                return;
            }

            GBSystem.Instance.PlayDecideSE();
            selectFood();
        }
        #endregion
    }
}
