/*
 * Shows one shop tile: picture, name, price, owning character's icon, a "new" badge and a sold-out
 * overlay. ShopSelector creates one tile per lineup entry and fills it with SetInfo. It marks
 * owned presents with SetNotSelectable and sets the highlight with SetSelected each frame. While
 * highlighted, Update bobs the picture up and down around its starting position. Pointer hover and
 * left clicks are forwarded through the callbacks given to SetCallBack, and hover passes the
 * tile's order number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using UniRx;
using Cysharp.Threading.Tasks;

using DRAVOVIA.Game.Params;

namespace DRAVOVIA.Home
{
    /// <summary>
    /// ショップアイテム
    /// </summary>
    public class ShopItem : PointerEvent
    {
        /// <summary>
        /// 選択状態のアイテムパネル
        /// </summary>
        [SerializeField] private GameObject m_activePanel;

        /// <summary>
        /// 未選択状態のアイテムパネル
        /// </summary>
        [SerializeField] private GameObject m_inactivePanel;

        /// <summary>
        /// 売り切れ画像
        /// </summary>
        [SerializeField] private GameObject m_soldOut;
        
        /// <summary>
        /// アイテム画像
        /// </summary>
        [SerializeField] private Image m_itemImg;
        
        /// <summary>
        /// アイテム価格
        /// </summary>
        [SerializeField] private TextLabel m_value;
        
        /// <summary>
        /// アイテム名
        /// </summary>
        [SerializeField] private TextLabel m_name;

        /// <summary>
        /// キャラクター画像
        /// </summary>
        [SerializeField] private Image m_charaIcon;

        /// <summary>
        /// new画像
        /// </summary>
        [SerializeField] private Image m_newImage;

        /// <summary>
        /// キャラクターの画像
        /// </summary>
        [SerializeField] private List<Sprite> m_charaIcons;

        /// <summary>
        /// 選ばれたらアイテムが上下に動く速さ
        /// </summary>
        [SerializeField, Range(1, 10)] private float m_speed = 5f;

        /// <summary>
        /// 選ばれたらアイテムが上下に動く幅
        /// </summary>
        [SerializeField, Range(1, 10)] private float m_width = 1f;

        /// <summary>
        /// カーソルが当たった時のナンバリング
        /// </summary>
        private Action<int> m_onEnterAction;
        
        /// <summary>
        /// クリック時に実行されるデリゲート
        /// </summary>
        private Action m_onClickAction;

        /// <summary>
        /// アイテムの画像の初期座標
        /// </summary>
        private Vector3 m_itemPos;

        /// <summary>
        /// 並び順のナンバーズ番号
        /// </summary>
        private int m_itemNumber;

        /// <summary>
        /// PresentParamsの添字
        /// </summary>
        private int m_itemIndex;

        /// <summary>
        /// 売り切れ状態のフラグ
        /// </summary>
        private bool m_isSoldOut;

        /// <summary>
        /// 添字のアクセサ
        /// </summary>
        public int ItemIndex => m_itemIndex;

        /// <summary>
        /// アイテムを選択することのできるフラグ
        /// </summary>
        public bool IsSelectable => !m_isSoldOut;

        /// <summary>
        /// アイテム情報をセットする
        /// </summary>
        /// <param name="purchasableParam">アイテム情報</param>
        /// <param name="indexNumber">ナンバーズ番号</param>
        /// <param name="itemIndex">PresentParamsの添字</param>
        public void SetInfo(PurchasableParam purchasableParam, int indexNumber, int itemIndex)
        {
            m_itemImg.sprite = purchasableParam.Sprite;
            m_name.Set(purchasableParam.NameTextLabel);
            m_value.SetMoneyTag(purchasableParam.Price);
            m_itemNumber = indexNumber;
            m_itemIndex = itemIndex;
            // Stored as the rest position for the float effect; Update both bobs around it and
            // returns the picture to it.
            m_itemPos = m_itemImg.transform.localPosition;

            // The badge starts visible only for items that game data still flags as new.
            m_newImage.gameObject.SetActive(GBSystem.Instance.RefGameData().GetNewItemState(itemIndex));

            // キャラクターのイベントアイテムか
            if ((int)purchasableParam.WhoseItems() < 0)
            {
                // A negative WhoseItems value means the item belongs to no character, so the icon
                // is hidden. Otherwise the value indexes m_charaIcons, which needs a sprite at
                // every such index.
                m_charaIcon.gameObject.SetActive(false);
                return;
            }
            m_charaIcon.sprite = m_charaIcons[(int)purchasableParam.WhoseItems()];
        }

        /// <summary>
        /// ぷれぜんとが存在しないことを設定する
        /// </summary>
        public void SetNotSelectable(bool isOwn)
        {
            // 所持フラグがなければ何もしない
            if (isOwn)
            {
                // Only ever sets the sold-out state: passing false leaves the tile as it is, and
                // nothing in this class resets m_isSoldOut, which IsSelectable reads.
                m_soldOut.SetActive(true);
                m_itemImg.color = Color.gray;
                m_isSoldOut = true;
            }
        }

        /// <summary>
        /// 選択中のアイテムにする
        /// </summary>
        /// <param name="selected">選択しているかのフラグ</param>
        public void SetSelected(bool selected)
        {
            // Returning when nothing changed lets the selector call this on every tile each frame,
            // and limits the panel swap and badge logic below to real changes.
            if (m_activePanel.activeSelf == selected) return;
            m_activePanel.SetActive(selected);
            m_inactivePanel.SetActive(!selected);
            // The new badge is dismissed when the tile loses the highlight, that is, after the
            // player has moved off it, and SetNewItemState records this for the tile's present
            // index.
            if (m_newImage.gameObject.activeSelf && !selected)
            {
                m_newImage.gameObject.SetActive(false);
                GBSystem.Instance.RefGameData().SetNewItemState(m_itemIndex);
            }
        }

        private void Update()
        {
            if (m_activePanel.activeSelf)
            {
                // 浮遊演出をする
                var y = Mathf.Sin(Time.time * m_speed) * m_width + m_itemPos.y;
                // With the default speed 5 and width 1, the picture moves up to 1 unit above and
                // below its rest y, completing one cycle about every 1.26 seconds (2π / 5).
                m_itemImg.transform.localPosition = new Vector3(m_itemPos.x, y, m_itemPos.z);
            }
            else
            {
                // Tiles without the highlight are set back to the rest position each frame, so
                // bobbing stops as soon as the highlight moves away.
                m_itemImg.transform.localPosition = m_itemPos;
            }
        }

        /// <summary>
        /// マウスカーソルが当たった時、クリックされた時に実行するコールバックを登録する
        /// </summary>
        /// <param name="onEnter">Enter時実行</param>
        /// <param name="onClick">クリック時実行</param>
        public void SetCallBack(Action<int> onEnter, Action onClick)
        {
            setOnEnterCallBack(onEnter);
            setOnClickCallBack(onClick);
        }

        /// <summary>
        /// マウスカーソルが当たった時に実行するコールバックを登録する
        /// </summary>
        /// <param name="action"></param>
        private void setOnEnterCallBack(Action<int> action)
        {
            m_onEnterAction = action;
        }

        /// <summary>
        /// クリック時に実行するコールバックを登録する
        /// </summary>
        /// <param name="action"></param>
        private void setOnClickCallBack(Action action)
        {
            m_onClickAction = action;
        }

        /// <summary>
        /// マウスカーソルが当たった時
        /// </summary>
        /// <param name="eventData">抽象クラスから引き継いだ変数</param>
        protected override void OnEnter(PointerEventData eventData)
        {
            // Passes the order number, not the present index; ShopSelector uses it directly as an
            // index into its tile list.
            m_onEnterAction?.Invoke(m_itemNumber);
        }

        /// <summary>
        /// クリックされた時
        /// </summary>
        /// <param name="eventData">抽象クラスから引き継いだ変数</param>
        protected override void OnClick(PointerEventData eventData)
        {
            // Other buttons are ignored here; the selector reads right click as cancel through its
            // own input check.
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_onClickAction?.Invoke();
        }
    }
}
