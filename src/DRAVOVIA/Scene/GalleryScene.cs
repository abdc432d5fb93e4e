/*
 * Drives the gallery menu: it sets up the item labels in Start, then uses a small state machine in
 * Update. While in MENU, keyboard or pad input and the public UI click handlers pick an entry.
 * Each entry opens a sub-view (album, cheki selector, tutorial, license) or starts a scene change.
 * Update then polls that sub-view's IsDone flag each frame and returns to MENU when it is set.
 * ASMR and mini-game entries stay locked until the save data reports at least one cleared cast.
 */
using Cysharp.Threading.Tasks;
using DRAVOVIA;
using DRAVOVIA.Gallery;
using DRAVOVIA.Scene;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;
using System.Threading;

namespace DRAVOVIA.Scene
{
    public class GalleryScene : MonoBehaviour
    {
        /// <summary>
        /// Entries are in menu order; m_select, the m_menuItemList index and the album index passed
        /// by goAlbum are all cast to this enum, so the values must stay 0..7 in this order.
        /// </summary>
        enum MenuItem
        {
            EVENT_CG = 0,
            ASMR,
            MINI_GAME,
            CHEKI,
            TUTORIAL,
            STAFF_CREDIT,
            LICENSE,
            BACK_TO_TITLE,
        }

        /// <summary>
        /// Sub-view currently active; Update handles only the states whose sub-view exposes IsDone,
        /// and it does nothing while the state is STAFF_CREDIT or BACK_TO_TITLE.
        /// </summary>
        enum State
        {
            MENU = 0,
            EVENT_CG,
            ASMR,
            MINI_GAME,
            CHEKI,
            TUTORIAL,
            STAFF_CREDIT,
            LICENSE,
            BACK_TO_TITLE,
        }

        [SerializeField] private Album m_album = null;
        [SerializeField] private GalleryChekiSelector m_galleryChekiSelector = null;

        [SerializeField] private GameObject m_menu;
        [SerializeField] private List<TextPanel> m_menuItemList;

        [SerializeField] private License m_license = null;
        [SerializeField] private Tutorial m_tutorial = null;

        private int m_select = 0;
        /// <summary>
        /// Set once a return to the title has started, so Update stops handling input while the
        /// scene change runs.
        /// </summary>
        private bool m_returnTitle = false;
        private MenuItem m_menuItem = MenuItem.EVENT_CG;

        private State m_state = State.MENU;

        // Start is called before the first frame update
        void Start()
        {
            GBSystem.Instance.PlayBGM(SoundManager.BGM.Gallery);

            // Matched to m_menuItemList by position, so the serialized list must follow MenuItem
            // order and hold at most eight entries, or usedMsgIDs[t.index] goes out of range.
            MSGID[] usedMsgIDs = new MSGID[] {
                MSGID.EXTRA_EVENTCG
                ,MSGID.EXTRA_ASMR
                ,MSGID.EXTRA_MINIGAME
                ,MSGID.EXTRA_CHEKI
                ,MSGID.EXTRA_TUTORIAL
                ,MSGID.EXTRA_STAFFCREDIT
                ,MSGID.EXTRA_LICENSE
                ,MSGID.EXTRA_TITLE
            };


            foreach(var t in m_menuItemList.Select((item, index) => (item, index)))
            {
                t.item.Setup(usedMsgIDs[t.index]);
                // A locked entry still gets its label first and is then switched to its locked
                // look; enterAlbum separately refuses to open it.
                if (isMinigameAndASMRLock((MenuItem)t.index))
                {
                    t.item.SetupLocked();
                }
            }

            m_state = State.MENU;
            m_select = 0;
            
            GBSystem.Instance.GetFooter().Show(FooterType.Default, true);
        }

        // Update is called once per frame
        async void Update()
        {
            // Once enterBackTitle has set this flag, no further menu input is read.
            if (m_returnTitle) { return; }

            var token = this.GetCancellationTokenOnDestroy();

            // MENU
            switch (m_state)
            {
                case State.MENU:
                    // Awaited so that a scene change started by the selection finishes before this
                    // Update call returns; later frames still call Update on their own.
                    await menuRoutine(token);
                    break;

                case State.EVENT_CG:
                    // Event CG, ASMR and mini-game all share m_album, so each of these states
                    // waits on the same IsDone flag.
                    if (m_album.IsDone) { backToMenu(); }
                    break;

                case State.ASMR:
                    if (m_album.IsDone) { backToMenu(); }
                    break;

                case State.CHEKI:
                    if (m_galleryChekiSelector.IsDone) { backToMenu(); }
                    break;

                case State.MINI_GAME:
                    if (m_album.IsDone) { backToMenu(); }
                    break;

                case State.TUTORIAL:
                    if (m_tutorial.IsDone) { backToMenu(); }
                    break;

                case State.LICENSE:
                    if (m_license.IsDone) { backToMenu(); }
                    break;
                case State.BACK_TO_TITLE:
                    break;
            }
        }

        async UniTask menuRoutine(CancellationToken cts)
        {
            // A press confirms the highlighted entry; the highlight refresh at the bottom runs
            // only on frames with neither A nor B.
            if (GBInput.ATriggered)
            {
                switch ((MenuItem)m_select)
                {
                    case MenuItem.EVENT_CG:
                        enterAlbum(MenuItem.EVENT_CG);
                        break;

                    case MenuItem.ASMR:
                        enterAlbum(MenuItem.ASMR);
                        break;

                    case MenuItem.CHEKI:
                        enterCheki();
                        break;

                    case MenuItem.MINI_GAME:
                        enterAlbum(MenuItem.MINI_GAME);
                        break;

                    case MenuItem.TUTORIAL:
                        enterTutorial();
                        break;

                    case MenuItem.STAFF_CREDIT:
                        await enterStaffCredit(cts);
                        break;

                    case MenuItem.LICENSE:
                        enterLicense();
                        break;

                    case MenuItem.BACK_TO_TITLE:
                        await enterBackTitle(cts);
                        break;
                }
            }
            else if(GBInput.BTriggered)
            {
                // The first B press only moves the cursor to Back to Title; a second B press, with
                // the cursor already there, leaves for the title.
                if (m_select != (int)MenuItem.BACK_TO_TITLE)
                {
                    GBSystem.Instance.PlayCancelSE();
                    m_select = (int)MenuItem.BACK_TO_TITLE;
                }
                else
                {
                    await enterBackTitle(cts);
                }
            }
            else
            {
                if (GBInput.UpTriggeredR)
                {
                    GBSystem.Instance.PlaySelectSE();
                    // Adding Count before the modulo keeps the index non-negative: with 8 items at
                    // 0, (0 - 1 + 8) % 8 = 7, wrapping to the last entry.
                    m_select = (m_select - 1 + m_menuItemList.Count) % m_menuItemList.Count;
                }

                if (GBInput.DownTriggeredR)
                {
                    GBSystem.Instance.PlaySelectSE();
                    // With 8 items, (7 + 1) % 8 = 0 wraps from the last entry back to the first.
                    m_select = (m_select + 1) % m_menuItemList.Count;
                }

                for (int i = 0; i < m_menuItemList.Count; ++i)
                {
                    m_menuItemList[i].SetSelected(i == m_select);
                }
            }
        }

        void enterAlbum(MenuItem menuItem)
        {
            // A locked entry beeps and leaves m_state at MENU, so nothing opens.
            if(isMinigameAndASMRLock(menuItem))
            {
                GBSystem.Instance.PlayBeepSE();
                return;
            }

            GBSystem.Instance.PlayDecideSE();

            m_menuItem = menuItem;

            // Only the three album entries reach here; any other item falls back to EVENT_CG.
            m_state = menuItem switch
            {
                MenuItem.EVENT_CG   => State.EVENT_CG,
                MenuItem.ASMR       => State.ASMR,
                MenuItem.MINI_GAME  => State.MINI_GAME,
                _                   => State.EVENT_CG
            };


            // The album gets the MenuItem value as an int: 0 for event CG, 1 for ASMR, 2 for
            // mini-game.
            goAlbum(m_menuItem);
        }

        void enterCheki()
        {
            GBSystem.Instance.PlayDecideSE();

            m_state = State.CHEKI;
            m_menuItem = MenuItem.CHEKI;

            m_galleryChekiSelector.Enter();
        }

        void enterTutorial()
        {
            GBSystem.Instance.PlayDecideSE();

            m_state = State.TUTORIAL;
            m_menuItem = MenuItem.TUTORIAL;

            m_tutorial.Show();
        }

        async UniTask enterStaffCredit(CancellationToken cts)
        {
            GBSystem.Instance.PlayDecideSE();

            m_state = State.STAFF_CREDIT;
            m_menuItem = MenuItem.STAFF_CREDIT;

            // Flags the credit scene as opened from the gallery before loading it.
            StaffCreditScene.SetFromGallery();

            await GBSystem.Instance.ChangeSceneAsyncFromTo("GalleryScene", "StaffCreditScene");
        }

        void enterLicense()
        {
            GBSystem.Instance.PlayDecideSE();

            m_state = State.LICENSE;
            m_menuItem = MenuItem.LICENSE;

            m_license.Show();
        }

        async UniTask enterBackTitle(CancellationToken cts)
        {
            GBSystem.Instance.PlayDecideSE();

            m_state = State.BACK_TO_TITLE;
            m_menuItem = MenuItem.BACK_TO_TITLE;
            // Set before the awaited scene change so Update ignores input while it loads.
            m_returnTitle = true;

            await GBSystem.Instance.ChangeSceneAsyncFromTo("GalleryScene", "TitleScene");
        }

        void backToMenu()
        {
            m_state = State.MENU;
            // Briefly blocks input through SetDisableInputTime(0.2f) as the menu takes over again.
            GBSystem.Instance.SetDisableInputTime(0.2f);
        }

        void goAlbum(MenuItem menuItem)
        {
            m_album.Enter((int)menuItem);
        }

        bool isMinigameAndASMRLock(MenuItem menuItem)
        {
            // True only when no cast has been cleared and the item is ASMR or mini-game; every
            // other item is never locked.
            return !GBSystem.Instance.RefSaveData().IsAnyCastCleared() && (menuItem == MenuItem.MINI_GAME || menuItem == MenuItem.ASMR);
        }


        //
        //  UIEvent
        //

        public void OnEnterButton(int index)
        {
            GBSystem.Instance.PlaySelectSE();
            // The index comes from the UI button and is treated as a MenuItem index. This handler
            // does not check m_state.
            m_select = index;
        }

        public void OnClickEventCGButton()
        {
            // Each click handler works only in MENU, so clicks made while a sub-view is open are
            // ignored.
            if (m_state != State.MENU) { return; }

            enterAlbum(MenuItem.EVENT_CG);
        }

        public void OnClickASMRButton()
        {
            if (m_state != State.MENU) { return; }

            enterAlbum(MenuItem.ASMR);
        }

        public void OnClickChekiButton()
        {
            if (m_state != State.MENU) { return; }

            enterCheki();
        }

        public void OnClickTutorialButton()
        {
            if (m_state != State.MENU) { return; }
            
            enterTutorial();
        }

        public void OnClickMiniGameButton()
        {
            if (m_state != State.MENU) { return; }
            
            enterAlbum(MenuItem.MINI_GAME);
        }

        public async void OnClickStaffCreditButton()
        {
            if (m_state != State.MENU) { return; }
            
            await enterStaffCredit(this.GetCancellationTokenOnDestroy());
        }

        public void OnClickLicenceButton()
        {
            if (m_state != State.MENU) { return; }
            
            enterLicense();
        }

        public async void OnClickBackToTitleButton()
        {
            if (m_state != State.MENU) { return; }
            
            await enterBackTitle(this.GetCancellationTokenOnDestroy());
        }

        //
        //  UIEvent
        //
    }
}
