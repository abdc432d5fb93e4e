/*
 * Runs a gallery screen with three menus: event CGs, ASMR and mini games. It reads unlock states
 * from the save data, splits them into fixed-size chunks, one per tab, and spawns an item object
 * for each entry of the current tab. Enter must be called first to build the lists and fade the
 * screen in. After that, Update drives a state machine: SELECTING moves the cursor, changes tabs,
 * confirms or cancels; SELECTED pages through a zoomed CG; DIALOG picks the mini game mode; NONE
 * ignores input while transitions run. Exit fades out, clears every list, deactivates the object
 * and saves one frame later, and the public UI callbacks reuse the same routines behind state
 * checks.
 */
using System.Collections.Generic;
using DRAVOVIA.Game.Params;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using DRAVOVIA.Game;
using DRAVOVIA.Save;
using Cysharp.Threading.Tasks;

namespace DRAVOVIA.Gallery
{
    public class Album : MonoBehaviour
    {
        /// <summary>
        /// Enter casts its int argument to this enum. NUM is the starting value of m_menuItem,
        /// before any menu has been set up.
        /// </summary>
        public enum MenuItem
        {
            /// <summary>
            /// イベントCG
            /// </summary>
            EVENTCG,

            /// <summary>
            /// ASMR
            /// </summary>
            ASMR,

            /// <summary>
            /// ミニゲーム
            /// </summary>
            MINI_GAME,

            NUM
        }

        /// <summary>
        /// The values 0 and 1 double as indexes into m_twoChoicesTextPanels, and XOR with DRUNK
        /// switches between them.
        /// </summary>
        enum MiniGameMode
        {
            UNDRUNK,
            DRUNK,
        }

        /// <summary>
        /// Update reads this every frame to pick a routine. NONE makes Update do nothing while
        /// fades and scene transitions are awaited.
        /// </summary>
        enum State
        {
            SELECTING,
            SELECTED,
            DIALOG,
            NONE,
        }

        Footer Footer => GBSystem.Instance.GetFooter();
        /// <summary>
        /// Exit deactivates the object at its end, so this becomes true once the screen has fully
        /// closed.
        /// </summary>
        public bool IsDone => !gameObject.activeSelf;

        /// <summary>
        /// Used for the screen fade, the zoomed image fade and the matching input-disable time.
        /// </summary>
        [SerializeField, Range(0.1f, 5f)] float m_duration = 0.2f;
        [SerializeField] CanvasGroup m_canvasGroup;
        [SerializeField] TextLabel m_title;
        [SerializeField] GameObject m_item;
        [SerializeField] GameObject m_itemFrame;
        [SerializeField] GameObject m_itemContainer;
        [SerializeField] Image m_zoomedImage;
        [SerializeField] Image m_tabEntry;
        [SerializeField] LRButton m_leftButton;
        [SerializeField] LRButton m_rightButton;
        /// <summary>
        /// Indexed by m_tabIndex, so it needs at least as many sprites as the largest tab count,
        /// which is four for event CGs.
        /// </summary>
        [SerializeField] Sprite[] m_tabEntrys;
        /// <summary>
        /// One object per tab. changeCharacterBG activates only the one whose index matches the
        /// current tab.
        /// </summary>
        [SerializeField] List<GameObject> m_charaImg;
        [SerializeField] GalleryMiniGame m_miniGame; 
        [SerializeField] GameObject m_mainCanvas;
        [SerializeField] CanvasGroup m_twoChoicesWindow;
        /// <summary>
        /// Index 0 is the normal option and index 1 the drunk option, so at least two panels are
        /// required.
        /// </summary>
        [SerializeField] List<TextPanel> m_twoChoicesTextPanels;

        const int DISPLAY_MAX_SIZE = 8;

        /// <summary>
        /// The tab index is later cast to CharID, so each tab stands for one character.
        /// </summary>
        const int EVENTCG_MAX_TAB = 4;
        const int DEFAULT_MAX_TAB = 3;

        /// <summary>
        /// Items per tab. For example, with 7 per tab, save entry 15 lands in tab 15/7 = 2 at
        /// position 15%7 = 1.
        /// </summary>
        const int CG_CHUNK_SIZE = 7;
        const int ASMR_CHUNK_SIZE = 8;
        const int MINI_GAME_CHUNK_SIZE = 6;

        // 横に並ぶアイテムの数
        const int ITEM_NUM_PER_ROW = 4;
        /// <summary>
        /// With 4 items per row and 2 rows, the cursor grid covers at most 8 slots.
        /// </summary>
        const int ROW_MAX = 2;

        /// <summary>
        /// m_items is the flat save list. m_chunkItems splits it per tab, m_itemIndex holds the
        /// matching original indexes, and m_displayedItem holds the spawned objects of the current
        /// tab.
        /// </summary>
        List<GalleryUnlockState> m_items = new List<GalleryUnlockState>();
        List<List<GalleryUnlockState>> m_chunkItems = new List<List<GalleryUnlockState>>();
        List<AlbumItem> m_displayedItem = new List<AlbumItem>();
        List<List<int>> m_itemIndex = new List<List<int>>();

        int m_maxTab = 0;
        int m_tabIndex = 0;
        int m_select = 0;
        /// <summary>
        /// Page within the current CG's sprite list. It is reset to 0 by Enter and by backToAlbum.
        /// </summary>
        int m_imageIndex = 0;
        State m_state = State.SELECTING;
        MenuItem m_menuItem = MenuItem.NUM;
        MiniGameMode m_mode = MiniGameMode.UNDRUNK;

        /// <summary>
        /// イベントに入る
        /// </summary>
        /// <param name="menuIndex"></param>
        public void Enter(int menuIndex)
        {
            // Each entry starts on the first tab and first page. m_select is reset later, inside
            // createAlbumItem.
            m_tabIndex = 0;
            m_imageIndex = 0;

            // Any value outside the three menus skips setup, so no item objects are rebuilt.
            switch ((MenuItem)menuIndex)
            {
                case MenuItem.EVENTCG:
                    setup(
                        MenuItem.EVENTCG,
                        MSGID.EXTRA_EVENTCG,
                        GBSystem.Instance.RefSaveData().GetEventCGArray().ToList()
                        );
                    break;

                case MenuItem.ASMR:
                    setup(
                        MenuItem.ASMR,
                        MSGID.EXTRA_ASMR,
                        GBSystem.Instance.RefSaveData().GetASMRArray().ToList()
                        );
                    break;

                case MenuItem.MINI_GAME:
                    setup(
                        MenuItem.MINI_GAME,
                        MSGID.EXTRA_MINIGAME,
                        GBSystem.Instance.RefSaveData().GetMiniGameArray().ToList()
                        );
                    break;
            }

            // Runs after setup so the background and tab sprite match tab 0.
            changeCharacterBG(m_tabIndex);
            m_tabEntry.sprite = m_tabEntrys[m_tabIndex];
            gameObject.SetActive(true);
            m_canvasGroup.DOFade(1, m_duration).Play();
            // Input stays blocked for exactly as long as the fade-in takes.
            GBSystem.Instance.SetDisableInputTime(m_duration);
            Footer.Show(FooterType.Album, true);
        }

        /// <summary>
        /// イベント終了
        /// </summary>
        async UniTask Exit()
        {
            // Set before the first await, because the async Update would otherwise keep reading
            // input during the fade-out.
            m_state = State.NONE;

            await m_canvasGroup.DOFade(0, m_duration).Play();

            // Destroys the spawned items and empties the data lists, so the next Enter rebuilds
            // everything from the save data.
            clearContainerItem();
            m_items.Clear();
            m_chunkItems.Clear();
            m_itemIndex.Clear();

            gameObject.SetActive(false);
            Footer.Show(FooterType.Default, true);

            // ギャラリー画面を抜けた際に、Update関数をすぐ呼び出すと、親ウィンドウ"Extra"にキャンセルボタンを送ってしまう。
            // +1frame待つことで、キャンセルボタン処理を回避できる。
            await UniTask.Delay(1, cancellationToken:this.GetCancellationTokenOnDestroy());

            // 左右ボタンでセーブを開いていた場合を考慮して 画面に戻ったタイミングでセーブを行う
            GBSystem.Instance.Save();
        }

        // Update is called once per frame
        async void Update()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            // Update is async void, so the next frame calls it again without waiting for the
            // routine to finish. Routines that await therefore change m_state first to stop their
            // input from being handled twice.
            switch (m_state)
            {
                // タブ、ギャラリー項目を選ぶ
                case State.SELECTING:
                    await selectingRoutine();
                    break;

                // 選んだ項目を拡大表示
                case State.SELECTED:
                    await selectedRoutine();
                    break;

                // 二者択一
                case State.DIALOG:
                    await dialogRoutine();
                    break;

                // 演出中
                case State.NONE:
                    break;
            }
        }

        async UniTask selectingRoutine()
        {
            // Returns right after confirming, so no cursor movement is applied in the same frame.
            if (GBInput.ATriggered)
            {
                await onSelectedItem();
                return;
            }

            if (GBInput.BTriggered || GBInput.RightClick)
            {
                GBSystem.Instance.PlayCancelSE();
                await Exit();
                return;
            }

            // A tab change rebuilds m_displayedItem and resets m_select to 0, and the cursor code
            // below then works on the new list.
            if (GBInput.RTriggered || GBInput.ZRTriggered)
            {
                onRightButton();
            }

            if (GBInput.LTriggered || GBInput.ZLTriggered)
            {
                onLeftButton();
            }

            // Turns the flat selection into grid coordinates. For example, m_select 6 gives column
            // 2, row 1.
            var col_idx = m_select % ITEM_NUM_PER_ROW;
            var row_idx = m_select / ITEM_NUM_PER_ROW;

            var col_max_idx = ITEM_NUM_PER_ROW;

            // 最終行はアイテムが十分に並んでないとき
            if (m_select >= (m_displayedItem.Count - 1) / ITEM_NUM_PER_ROW * ITEM_NUM_PER_ROW)
            {
                col_max_idx = m_displayedItem.Count - (m_displayedItem.Count - 1) / ITEM_NUM_PER_ROW * ITEM_NUM_PER_ROW;
            }

            if (GBInput.RightTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Wraps within the row: on a full row, column 3 moves right to column 0.
                col_idx = (col_idx + 1) % col_max_idx;
            }
            else if (GBInput.LeftTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                col_idx = (col_idx - 1 + col_max_idx) % col_max_idx;
            }
            else if (GBInput.UpTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Rows always wrap between 0 and 1, whatever the item count. The clamp below then
                // pulls a position past the end back onto the last item.
                row_idx = (row_idx - 1 + ROW_MAX) % ROW_MAX;
            }
            else if (GBInput.DownTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                row_idx = (row_idx + 1) % ROW_MAX;
            }

            // For example, with 6 items, moving down from index 3 gives 7, which is clamped to 5.
            m_select = Mathf.Clamp(col_idx + row_idx * ITEM_NUM_PER_ROW, 0, m_displayedItem.Count - 1);

            // Runs every frame, so a selection set by OnItemButton is highlighted on the next
            // frame as well.
            updateItem(m_select);
        }

        /// <summary>
        /// Highlights only the item at index and clears the highlight on every other item.
        /// </summary>
        void updateItem(int index)
        {
            for (int i = 0; i < m_displayedItem.Count; ++i)
            {
                m_displayedItem[i].SetSelected(i == index, m_menuItem);
            }
        }

        void onLeftButton()
        {
            GBSystem.Instance.PlaySelectSE();
            m_leftButton.PlayEffect();

            // Adding m_maxTab keeps the value positive: with 3 tabs, tab 0 wraps to (0 - 1 + 3) %
            // 3 = 2.
            m_tabIndex = (m_tabIndex - 1 + m_maxTab) % m_maxTab;
            createAlbumItem(m_tabIndex);
            changeCharacterBG(m_tabIndex);
            m_tabEntry.sprite = m_tabEntrys[m_tabIndex];
        }

        void onRightButton()
        {
            GBSystem.Instance.PlaySelectSE();
            m_rightButton.PlayEffect();

            // With 4 tabs, tab 3 wraps to (3 + 1) % 4 = 0.
            m_tabIndex = (m_tabIndex + 1) % m_maxTab;
            createAlbumItem(m_tabIndex);
            changeCharacterBG(m_tabIndex);
            m_tabEntry.sprite = m_tabEntrys[m_tabIndex];
        }

        /// <summary>
        /// Event CG and ASMR open their content directly. Mini game opens the mode dialog first.
        /// </summary>
        async UniTask onSelectedItem()
        {
            switch (m_menuItem)
            {
                case MenuItem.EVENTCG:
                    await enterEventCG();
                    break;

                case MenuItem.ASMR:
                    await enterASMR();
                    break;

                case MenuItem.MINI_GAME:
                    enterDrunkSelect();
                    break;
            }
        }

        /// <summary>
        /// Only event CG viewing sets SELECTED in this class, so the other cases do nothing.
        /// </summary>
        async UniTask selectedRoutine()
        {
            switch (m_menuItem)
            {
                case MenuItem.EVENTCG:
                    await eventCGUpdate();
                    break;

                case MenuItem.ASMR:
                    break;

                case MenuItem.MINI_GAME:
                    break;
            }
        }

        /// <summary>
        /// Only the mini game sets DIALOG, through enterDrunkSelect.
        /// </summary>
        async UniTask dialogRoutine()
        {
            switch (m_menuItem)
            {
                case MenuItem.MINI_GAME:
                    await miniGameDialogRoutine();
                    break;

                case MenuItem.EVENTCG:
                    break;

                case MenuItem.ASMR:
                    break;
            }
        }

        void setup(MenuItem menuItem, MSGID titleID, List<GalleryUnlockState> galleryUnlockStates)
        {
            // Set first, because updateData below and createAlbumItem both branch on m_menuItem.
            m_menuItem = menuItem;

            switch (m_menuItem)
            {
                case MenuItem.EVENTCG:
                    updateData(galleryUnlockStates, CG_CHUNK_SIZE);
                    break;

                case MenuItem.ASMR:
                    updateData(galleryUnlockStates, ASMR_CHUNK_SIZE);
                    break;

                case MenuItem.MINI_GAME:
                    updateData(galleryUnlockStates, MINI_GAME_CHUNK_SIZE);
                    break;
            }

            // Event CGs have four tabs and the other menus have three. Tab wrapping uses this
            // value.
            m_maxTab = m_menuItem == MenuItem.EVENTCG ? EVENTCG_MAX_TAB : DEFAULT_MAX_TAB;

            createAlbumItem(m_tabIndex);
            m_title.Set(titleID);
        }

        void updateData(List<GalleryUnlockState> galleryUnlockStates, int chunkSize)
        {
            m_items = galleryUnlockStates;
            setupItemList(chunkSize);
        }

        /// <summary>
        /// For example, 10 mini game items with a chunk size of 6 give m_chunkItems with 6 and 4
        /// entries and m_itemIndex [[0..5],[6..9]]. createAlbumItem indexes both by tab, so every
        /// tab it shows needs a chunk.
        /// </summary>
        private void setupItemList(int chunkSize)
        {
            // 指定した数毎に分割した配列から成る配列。
            m_chunkItems = m_items
                .Select((v, i) => new { v, i })
                .GroupBy(x => x.i / chunkSize)
                .Select(g => g.Select(x => x.v).ToList())
                .ToList();

            m_itemIndex = Enumerable.Range(0, m_items.Count)
                .GroupBy(x => x / chunkSize)
                .Select(g => g.Select(x => x).ToList())
                .ToList();
        }

        /// <summary>
        /// Re-reads the save data on every build, so tab changes show the latest unlock states. The
        /// state is NONE while the old items are replaced.
        /// </summary>
        void createAlbumItem(int tabIndex)
        {
            m_state = State.NONE;

            clearContainerItem();

            switch (m_menuItem)
            {
                case MenuItem.EVENTCG:
                    updateData(
                        GBSystem.Instance.RefSaveData().GetEventCGArray().ToList(),
                        CG_CHUNK_SIZE
                        );
                    break;

                case MenuItem.ASMR:
                    updateData(
                        GBSystem.Instance.RefSaveData().GetASMRArray().ToList(),
                        ASMR_CHUNK_SIZE
                        );
                    break;

                case MenuItem.MINI_GAME:
                    updateData(
                        GBSystem.Instance.RefSaveData().GetMiniGameArray().ToList(),
                        MINI_GAME_CHUNK_SIZE
                        );
                    break;
            }

            for (int i = 0; i < m_chunkItems[tabIndex].Count; ++i)
            {
                // Each item gets its unlock state, its index in the whole save list and its slot
                // on the tab. It also gets the hover and click callbacks of this class.
                var albumItem = Instantiate(m_item, m_itemContainer.transform)
                    .GetComponent<AlbumItem>();
                
                albumItem.Setup(m_menuItem, m_chunkItems[tabIndex][i], m_itemIndex[tabIndex][i], i);
                albumItem.SetCallBack(OnItemButton, OnClickItemButton);
                m_displayedItem.Add(albumItem);
            }

            // Every rebuild puts the cursor back on the first item.
            m_select = 0;
            
            m_state = State.SELECTING;
        }

        void changeCharacterBG(int index)
        {
            for (int i = 0; i < m_charaImg.Count; ++i)
            {
                m_charaImg[i].SetActive(index == i);
            }
        }

        /// <summary>
        /// Clears each highlight before destroying the object. The list is emptied right away
        /// because Unity only destroys the objects at the end of the frame.
        /// </summary>
        void clearContainerItem()
        {
            foreach (var item in m_displayedItem)
            {
                item.SetSelected(false, m_menuItem);
                Destroy(item.gameObject);
            }

            m_displayedItem.Clear();
        }

        /// <summary>
        /// Locked items only beep. Otherwise the item's global index selects the CG entry, and the
        /// current page (0 after entering) selects its sprite.
        /// </summary>
        async UniTask enterEventCG()
        {
            if (m_displayedItem[m_select].GalleryUnlockState == GalleryUnlockState.LOCKED)
            {
                GBSystem.Instance.PlayBeepSE();
                return;
            }

            // Footer非表示
            Footer.Hide();

            // Set before the fade is awaited, so from the next frame Update runs eventCGUpdate
            // instead of the selection routine.
            m_state = State.SELECTED;
            GBSystem.Instance.PlayDecideSE();

            var eventCGIndex = m_displayedItem[m_select].ItemIndex;

            m_zoomedImage.sprite = GBSystem.Instance.RefEventCGParams().Params[eventCGIndex].Sprites[m_imageIndex];
            m_zoomedImage.gameObject.SetActive(true);
            await m_zoomedImage.DOFade(1, m_duration).Play();

            GBSystem.Instance.SetDisableInputTime(m_duration);
        }

        /// <summary>
        /// Pages through the sprites of the chosen CG. For example, with 3 sprites, confirming on
        /// page 2 makes the index 3, which is not below 3, so the view returns to the album.
        /// </summary>
        async UniTask eventCGUpdate()
        {

            // ギャラリー項目をインデックス番号に変換
            var eventCGIndex = m_displayedItem[m_select].ItemIndex;

            if (GBInput.BTriggered || GBInput.RightClick)
            {
                backToAlbum();
                return;
            }
            
            if (GBInput.RightTriggered || GBInput.LeftClick || GBInput.ATriggered)
            {
                m_imageIndex++;
                
                if (m_imageIndex < GBSystem.Instance.RefEventCGParams().Params[eventCGIndex].Sprites.Count())
                {
                    // ページ送り
                    await GBSystem.Instance.CrossFade(0.5f);
                    m_zoomedImage.sprite = GBSystem.Instance.RefEventCGParams().Params[eventCGIndex].Sprites[m_imageIndex];
                }
                else
                {
                    backToAlbum();
                }
            }
            else if (GBInput.LeftTriggered || GBInput.RightClick)
            {
                m_imageIndex--;

                // Going back from the first page closes the view instead of wrapping around.
                if (m_imageIndex < 0)
                {
                    backToAlbum();
                }
                else
                {
                    await GBSystem.Instance.CrossFade(0.5f);
                    m_zoomedImage.sprite = GBSystem.Instance.RefEventCGParams().Params[eventCGIndex].Sprites[m_imageIndex];
                }
            }
        }

        /// <summary>
        /// The state and page reset wait for the fade's OnComplete, after the zoomed image has been
        /// hidden.
        /// </summary>
        void backToAlbum()
        {
            // Footer再表示
            GBSystem.Instance.PlayCancelSE();
            Footer.ForceShow(FooterType.Album);

            m_zoomedImage.DOFade(0, m_duration).Play().OnComplete(() =>
            {
                m_zoomedImage.gameObject.SetActive(false);
                m_state = State.SELECTING;
                m_imageIndex = 0;
            });
        }

        /// <summary>
        /// Each panel is highlighted when its index equals the numeric value of m_mode.
        /// </summary>
        void updateTextPanelButton()
        {
            for (int i = 0; i < m_twoChoicesTextPanels.Count; i++)
            {
                m_twoChoicesTextPanels[i].SetSelected((int)m_mode == i);
            }
        }

        /// <summary>
        /// Locked items beep. Otherwise the dialog opens with UNDRUNK chosen and panel 0
        /// highlighted.
        /// </summary>
        void enterDrunkSelect()
        {
            if (m_displayedItem[m_select].GalleryUnlockState == GalleryUnlockState.LOCKED)
            {
                GBSystem.Instance.PlayBeepSE();
                return;
            }

            GBSystem.Instance.PlayDecideSE();

            m_state = State.DIALOG;
            m_twoChoicesWindow.gameObject.SetActive(true);
            m_twoChoicesWindow.DOFade(1, 0.2f).SetAutoKill().Play();
            m_mode = MiniGameMode.UNDRUNK;
            m_twoChoicesTextPanels[0].Setup(MSGID.MINIGAME_SITUATION_NORMAL);
            m_twoChoicesTextPanels[0].SetSelected(true);
            m_twoChoicesTextPanels[1].Setup(MSGID.MINIGAME_SITUATION_DRUNK);
            m_twoChoicesTextPanels[1].SetSelected(false);
        }

        async UniTask miniGameDialogRoutine()
        {
            if (GBInput.UpTriggeredR || GBInput.DownTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // With only two values, XOR with DRUNK (1) toggles: 0 ^ 1 = 1 and 1 ^ 1 = 0. Up
                // and down therefore do the same thing.
                m_mode ^= MiniGameMode.DRUNK;
                updateTextPanelButton();
            }

            if (GBInput.ATriggered)
            {
                GBSystem.Instance.PlayDecideSE();
                await enterMiniGame();
            }

            if (GBInput.BTriggered || GBInput.RightClick)
            {
                GBSystem.Instance.PlayCancelSE();

                // Selection resumes at once, while the window is still fading out and is
                // deactivated in OnComplete.
                m_state = State.SELECTING;

                await m_twoChoicesWindow.DOFade(0, 0.2f).SetAutoKill().OnComplete(() =>
                {
                    m_twoChoicesWindow.gameObject.SetActive(false);
                }).Play();
            }
        }

        /// <summary>
        /// The state is NONE during the whole transition. The order is blackout, hide the footer
        /// and main canvas, close the dialog, then enter the game room and fade back in. The
        /// current tab is passed as the character.
        /// </summary>
        async UniTask enterMiniGame()
        {
            m_state = State.NONE;

            var paramIndex = m_displayedItem[m_select].ItemIndex;

            var albumParam = GBSystem.Instance.RefAlbumParams().MiniGameParams[paramIndex];

            m_miniGame.SetGameRoomInfo(albumParam.MiniGameType, (CharID)m_tabIndex, albumParam.IsSwimwear, m_mode == MiniGameMode.DRUNK);
            Debug.Log($"Start Mini Game : {albumParam.MiniGameType}, Chara : {(CharID)m_tabIndex}, IsSwimwear : {albumParam.IsSwimwear}, IsDrunk : {m_mode == MiniGameMode.DRUNK}");

            await GBSystem.Instance.BlackOutAsync(1.0f);

            GBSystem.Instance.GetFooter().Hide();

            m_mainCanvas.SetActive(false);

            await m_twoChoicesWindow.DOFade(0, 0.2f).SetAutoKill().OnComplete(() =>
            {
                m_twoChoicesWindow.gameObject.SetActive(false);
            }).Play();

            m_state = State.SELECTING;

            m_miniGame.EnterGameRoom();

            await GBSystem.Instance.BlackInAsync(1.0f);
        }

        async UniTask enterASMR()
        {
            if (m_displayedItem[m_select].GalleryUnlockState == GalleryUnlockState.LOCKED)
            {
                GBSystem.Instance.PlayBeepSE();
                return;
            }

            m_state = State.SELECTING;
            GBSystem.Instance.PlayDecideSE();
            // Two values come from the slot on the tab: whether m_select is odd, and m_select / 2.
            // For example, slot 5 gives true and 2.
            m_miniGame.SetASMRInfo(MiniGameType.ASMR, (CharID)m_tabIndex, m_select % 2 != 0, m_select / 2);

            await GBSystem.Instance.BlackOutAsync(1.0f);

            m_mainCanvas.SetActive(false);

            m_miniGame.EnterASMR();

            await GBSystem.Instance.BlackInAsync(1.0f);
        }

        // UIボタンの反応
        public void OnClickLeftButton()
        {
            if (m_state == State.SELECTING)
            {
                onLeftButton();
            }
        }

        public void OnClickRightButton()
        {
            if (m_state == State.SELECTING)
            {
                onRightButton();
            }
        }

        /// <summary>
        /// Changes the cursor only while selecting. The highlight follows in the next
        /// selectingRoutine.
        /// </summary>
        public void OnItemButton(int index)
        {
            if (m_state == State.SELECTING)
            {
                m_select = index;
                GBSystem.Instance.PlaySelectSE();
            }
        }

        /// <summary>
        /// Confirms the item held in m_select, through the same path as the A button.
        /// </summary>
        public async void OnClickItemButton()
        {
            if (m_state == State.SELECTING)
            {
                await onSelectedItem();
            }
        }

        /// <summary>
        /// Sets the mode directly, without checking m_state, and refreshes both panel highlights.
        /// </summary>
        public void OnEnterUnDrunkButton()
        {
            GBSystem.Instance.PlaySelectSE();
            m_mode = MiniGameMode.UNDRUNK;
            updateTextPanelButton();
        }

        public void OnEnterDrunkButton()
        {
            GBSystem.Instance.PlaySelectSE();
            m_mode = MiniGameMode.DRUNK;
            updateTextPanelButton();
        }

        /// <summary>
        /// Ignored unless the mode dialog is open, so a stray click cannot start a mini game.
        /// </summary>
        public async void OnClickDrunkSelectButton()
        {
            if (m_state != State.DIALOG)
            {
                return;
            }

            GBSystem.Instance.PlayDecideSE();
            await enterMiniGame();
        }

    }
}
