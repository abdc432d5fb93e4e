/*
 * Lays out the shop lineup as a scrolling grid of five tiles per row with two rows visible.
 * Keyboard or pointer input moves the selection and can set a decided or cancelled state. Tiles
 * are created once in Start from the game's lineup and destroyed with the component; Enter and
 * Exit only animate the panel in and out. Shop drives it: it calls SetStateSelect to begin, polls
 * IsDecided or IsCancelled, reads GetCurrentItem and calls BackToSelecting to resume. m_shownArea
 * is the top visible row, and the container moves 400 units per row scrolled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;

using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;
using System.Linq;
namespace DRAVOVIA.Home
{
    /// <summary>
    /// ショップセレクター
    /// </summary>
    public class ShopSelector : GBBehaviour
    {
        /// <summary>
        /// ステート
        /// </summary>
        private enum State
        {
            /// <summary>
            /// 選択中
            /// </summary>
            SELECTING,

            /// <summary>
            /// 確定
            /// </summary>
            DECIDED,

            /// <summary>
            /// キャンセル
            /// </summary>
            CANCELLED,

            /// <summary>
            /// 待機
            /// </summary>
            WAIT
        }

        /// <summary>
        /// アイテム
        /// </summary>
        [SerializeField] private ShopItem m_shopItem;

        /// <summary>
        /// アイテムコンテナ
        /// </summary>
        [SerializeField] private GameObject m_itemContainer;

        /// <summary>
        /// 暗幕
        /// </summary>
        [SerializeField] private Image m_darken;

        /// <summary>
        /// ベース
        /// </summary>
        [SerializeField] private Image m_base;

        /// <summary>
        /// キャンパスグループ
        /// </summary>
        [SerializeField] private CanvasGroup m_canvasGroup;

        /// <summary>
        /// 1行
        /// </summary>
        private const int ICON_NUM_PER_ROW = 5;

        /// <summary>
        /// 1列
        /// </summary>
        private const int ICON_NUM_PER_COLUMN = 5;

        /// <summary>
        /// 表示される定数
        /// </summary>
        private const int SHOWN_ROW = 2;

        /// <summary>
        /// 移動ピクセル量
        /// </summary>
        private const int DISTANCE = 400;

        /// <summary>
        /// Length of the open and close animations; input is disabled for the same time.
        /// </summary>
        private const float FADE_DURATION = 0.2f;

        /// <summary>
        /// 画面に描画されるアイテム
        /// </summary>
        private int m_shownArea;

        /// <summary>
        /// 現在選択されているアイテムのナンバーズ番号
        /// </summary>
        private int m_select;

        /// <summary>
        /// 状態
        /// </summary>
        private State m_state;

        /// <summary>
        /// 商品一覧
        /// </summary>
        private PurchasableParams purchasableParams
            => GBSystem.Instance.RefPurchasableParams();

        /// <summary>
        /// 行数 (表示される行数より少なければ表示される行数)
        /// </summary>
        private int rowNum
            => Mathf.Max((m_items.Count - 1) / ICON_NUM_PER_ROW + 1, SHOWN_ROW);

        void Start()
        {
            // The lineup is an array of PresentParams indices in display order.
            createShopItem(GBSystem.Instance.RefGameData().GetShopLineup());
        }

        private void OnDestroy()
        {
           // Destroys the created tiles along with the selector.
           purge();
        }

        /// <summary>
        /// 決定ステートかを判定する
        /// </summary>
        /// <returns>判定値</returns>
        public bool IsDecided()
        {
            return m_state == State.DECIDED;
        }

        /// <summary>
        /// キャンセル状態か判定する
        /// </summary>
        /// <returns>判定値</returns>
        public bool IsCancelled()
        {
            return m_state == State.CANCELLED;
        }

        /// <summary>
        /// プレゼント選択ステートに変更する
        /// </summary>
        public void SetStateSelect()
        {
            m_state = State.SELECTING;
        }

        /// <summary>
        /// 開始
        /// </summary>
        public void Enter()
        {
            // WAIT blocks input until Shop calls SetStateSelect, after the tutorial if one is
            // shown.
            m_state = State.WAIT;

            // Each visit starts at the first tile with the grid scrolled to the top.
            m_select = 0;
            m_shownArea = 0;
            m_itemContainer.transform.localPosition = Vector3.zero;
            gameObject.SetActive(true);
            // The panel flies in from an offset of (-440, 175) at a tenth of its size to the
            // centre at full size. Meanwhile its contents fade in and the backdrop darkens to 90%
            // opacity, all over FADE_DURATION.
            m_base.transform.localPosition = new Vector3(-440, 175, 0);
            m_base.transform.DOLocalMove(Vector3.zero, FADE_DURATION).Play();
            m_base.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            m_base.transform.DOScale(Vector3.one, FADE_DURATION).Play();
            m_canvasGroup.alpha = 0.1f;
            m_canvasGroup.DOFade(1, FADE_DURATION).Play();
            m_darken.color = new Color(0f, 0f, 0f, 0f);
            m_darken.DOFade(0.9f, FADE_DURATION).Play();
            
            // 入力無効時間
            GBSystem.Instance.SetDisableInputTime(FADE_DURATION);
        }

        /// <summary>
        /// プレゼントリストのプレゼントアイテムを作成する
        /// </summary>
        /// <param name="shopLineup">アイテムの並び順</param>
        private void createShopItem(int[] shopLineup)
        {
            // Pairs each present index with its position in the lineup. The position becomes the
            // tile's number and equals its index in m_items, because tiles are added in the same
            // order.
            var zipLineup = shopLineup.Select((itemIndex, orderIndex) => new { itemIndex, orderIndex });
            foreach (var lineup in zipLineup)
            {
                var item = Instantiate(m_shopItem, m_itemContainer.transform);
                var param = purchasableParams.PresentParams[lineup.itemIndex];

                item.SetInfo(param, lineup.orderIndex, lineup.itemIndex);
                // Presents already owned are shown as sold out from the start.
                item.SetNotSelectable(GBSystem.Instance.RefGameData().HasPresent(lineup.itemIndex));
                item.SetCallBack(OnItemButton, OnClickItemButton);
                m_items.Add(item);
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        protected override UniTask GBUpdate()
        {
            // Returns a completed task and handles no input unless selecting.
            if (m_state != State.SELECTING) return default;

            if (GBInput.ATriggered)
            {
                // A and B only change the state; the arrow handling below still runs during this
                // frame.
                m_state = State.DECIDED;
            }
            else if (GBInput.BTriggered ||
                     GBInput.RightClick)
            {
                m_state = State.CANCELLED;
            }

            // Column and row of the current tile in a grid of ICON_NUM_PER_ROW columns.
            int x = m_select % ICON_NUM_PER_ROW;
            int y = m_select / ICON_NUM_PER_ROW;
            int lastLineLength = ICON_NUM_PER_ROW;
            //5*5
            if(m_select >= (m_items.Count-1)/ICON_NUM_PER_ROW * ICON_NUM_PER_ROW)
            {
                // In the last row, horizontal wrapping uses only the tiles that row has. With 12
                // tiles the last row starts at 11 / 5 * 5 = 10, so its length is 12 - 10 = 2, and
                // Right from column 1 wraps to column 0.
                lastLineLength = m_items.Count - (m_items.Count-1)/ICON_NUM_PER_ROW * ICON_NUM_PER_ROW;
            }

            if (GBInput.RightTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Columns wrap: x + 1 modulo the row length.
                x = (x + 1) % lastLineLength;
            }
            else if (GBInput.LeftTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                x = (x - 1 + lastLineLength) % lastLineLength;
            }
            else if (GBInput.UpTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Rows wrap through rowNum, the number of rows the tiles need, (count - 1) / 5 +
                // 1, but never fewer than SHOWN_ROW: 12 tiles give 3 rows, and 3 tiles still give
                // 2.
                y = ((y - 1) + rowNum) % rowNum;
                if (y < m_shownArea)
                {
                    // Moving above the visible band scrolls up by one row.
                    m_shownArea = m_shownArea - 1;
                    m_itemContainer.transform.DOMoveY(m_itemContainer.transform.position.y - DISTANCE, 0.1f).Play();
                }
                else if(isBottomRow(y))
                {
                    // Wrapping from the top to the last row scrolls so the last two rows show.
                    // With 3 rows, y = 2 gives m_shownArea = 1 and moves the container by 400 * 1.
                    m_shownArea = y - 1;
                    m_itemContainer.transform.DOMoveY(m_itemContainer.transform.position.y + DISTANCE * (y-1), 0.1f).Play();
                }
            }
            else if (GBInput.DownTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                y = (y + 1) % rowNum;
                if (y >= m_shownArea + SHOWN_ROW)
                {
                    // Moving below the visible band scrolls down by one row.
                    m_shownArea = m_shownArea + 1;
                    m_itemContainer.transform.DOMoveY(m_itemContainer.transform.position.y + DISTANCE, 0.1f).Play();
                }
                else if(isTopRow(y))
                {
                    // Wrapping from the last row back to row 0 resets the scroll to the top.
                    m_shownArea = 0;
                    m_itemContainer.transform.DOLocalMove(Vector3.zero, 0.1f).Play();
                }
            }
            // When the last row is short, the new column and row can point past the last tile, and
            // the clamp puts the selection on the last tile. With 12 tiles, column 3 in row 2
            // gives 13, which is clamped to 11.
            m_select = Mathf.Clamp(x + (y * ICON_NUM_PER_ROW), 0, m_items.Count - 1);

            for(int i = 0; i < m_items.Count; ++i)
            {
                // Runs every frame; ShopItem.SetSelected returns early when nothing changed.
                m_items[i].SetSelected(i == m_select);
            }
            return default;
        }

        /// <summary>
        /// 何行目が一番上か
        /// </summary>
        /// <param name="row">行</param>
        /// <returns>判定値</returns>
        private bool isTopRow(int row)
        {
            return row == 0;
        }

        /// <summary>
        /// 何行目が一番下か
        /// </summary>
        /// <param name="row">行</param>
        /// <returns>判定値</returns>
        private bool isBottomRow(int row)
        {
            // Follows rowNum, so with three or fewer tiles the bottom row is row 1 even though it
            // is empty.
            return row == rowNum-1;
        }

        /// <summary>
        /// 選択状態に戻す
        /// </summary>
        public void BackToSelecting()
        {
            // Shop calls this after a refused or finished confirmation to resume input handling.
            m_state = State.SELECTING;
        }

        /// <summary>
        /// 削除
        /// </summary>
        private void purge()
        {
            m_items.ForEach(x => Destroy(x.gameObject));
            m_items.Clear();
        }

        /// <summary>
        /// 終了
        /// </summary>
        public void Exit()
        {
            // Reverses Enter's animation; the object is deactivated only when the content fade
            // completes.
            m_base.transform.DOLocalMove(new Vector3(-440, 175, 0), FADE_DURATION).Play();
            m_base.transform.DOScale(new Vector3(0.1f, 0.1f, 0.1f), FADE_DURATION).Play();
            m_canvasGroup.DOFade(0, FADE_DURATION).OnComplete(() =>
            {
                gameObject.SetActive(false);
            }).Play();
            m_darken.DOFade(0, FADE_DURATION).Play();
            // 非選択にしておく
            GBSystem.Instance.SetDisableInputTime(FADE_DURATION);
            // Deselecting every tile also dismisses the new badge of the tile that was
            // highlighted.
            m_items.ForEach(x => x.SetSelected(false));
        }

        /// <summary>
        /// 選択中アイテムを取得する
        /// </summary>
        /// <returns></returns>
        public ShopItem GetCurrentItem() => m_items[m_select];

        /// <summary>
        /// アイテムにカーソルを合わせた時
        /// </summary>
        /// <param name="index"></param>
        public void OnItemButton(int index)
        {
            // Hover is ignored outside SELECTING, and the sound plays only when the hovered tile
            // differs from the current one.
            if (m_state != State.SELECTING) return;
            if (m_select != index)
            {
                GBSystem.Instance.PlaySelectSE();
                m_select = index;
            }
        }

        /// <summary>
        /// アイテムをクリックした時
        /// </summary>
        public void OnClickItemButton()
        {
            if (m_state != State.SELECTING) return;
            // Same effect as pressing A; Shop picks it up through IsDecided.
            m_state = State.DECIDED;
        }

        /// <summary>
        /// Holds the tiles in lineup order, so each tile's number equals its index here.
        /// </summary>
        private List<ShopItem> m_items = new List<ShopItem>();
    }
}
