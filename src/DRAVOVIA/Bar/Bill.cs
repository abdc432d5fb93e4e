/*
 * Shows a bill and charges it. ShowBill gathers drinks, food, VIP room, charge and mini-game cost
 * from the game data into merged lines, while ShowAfterBill bills one given line. Both then spawn
 * one row per line, slide the sheet down, wait for A or a left click, and slide it back up. The
 * total is spent only at the end of exit, after which the lines and rows are cleared and the
 * object is hidden. m_orders and m_billOrders are emptied nowhere else, so each showing relies on
 * the previous one having reached exit.
 */
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cysharp.Threading.Tasks;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace DRAVOVIA.Bar
{
    public class Bill : GBBehaviour
    {
        [SerializeField] private GameObject m_billOrderPrefab = null;
        [SerializeField] private GameObject m_orderRoot = null;
        [SerializeField] private TextLabel m_total = null;
        /// <summary>
        /// Vertical spacing between rows: row i sits at m_offset * i, so with the default the third
        /// row is at -87.8.
        /// </summary>
        [SerializeField] private float m_offset = -43.9f;

        private int m_totalAmount = 0;

        private List<GameObject> m_billOrders = new List<GameObject>();

        private List<Order> m_orders = new List<Order>();

        public bool IsActive() => gameObject.activeSelf;

        /// <summary>
        /// Re-applies the row layout on each update, using the same positions setupCommon gives at
        /// spawn.
        /// </summary>
        protected override UniTask GBUpdate()
        {
            for(int i = 0; i < m_billOrders.Count; i++)
            {
                m_billOrders[i].transform.localPosition = new Vector3(0.0f, m_offset * i, 0.0f);
            }
            return UniTask.CompletedTask;
        }

        public async UniTask ShowBill(System.Threading.CancellationToken cts)
        {
            setup();

            await setupCommon(cts);

            await waitInput(cts);

            await exit(cts);
        }

        public async UniTask ShowAfterBill(System.Threading.CancellationToken cts, MSGID msgid, int price)
        {
            setupAfter(msgid, price);

            await setupCommon(cts);

            await waitInput(cts);

            await exit(cts);
        }

        private void setup()
        {
            var gameData = GBSystem.Instance.RefGameData();
            var itemParams = GBSystem.Instance.RefPurchasableParams();

            m_totalAmount = 0;

            var drinkList = gameData.GetPurchasedDrink();
            // Negative entries are skipped. A purchase whose name label is already in m_orders
            // raises that line's count instead of adding a line, so two drinks priced 500 give one
            // line of count 2 and total 1000.
            drinkList.Where(x => x >= 0).ToList().ForEach(x =>
            {
                PurchasableParam param = itemParams.DrinkParams[x];

                var order = m_orders.Find(xx => xx.Label == param.NameTextLabel);
                if(order == null)
                {
                    m_orders.Add(new Order(param.NameTextLabel, param.Price));
                }
                else
                {
                    order.Add();
                }
                m_totalAmount += param.Price;
            });

            var foodList = gameData.GetPurchasedFood();
            foodList.Where(x => x >= 0).ToList().ForEach(x =>
            {
                PurchasableParam param = itemParams.FoodParams[x];
                // Searches the same list as the drinks, so a food and a drink sharing a label
                // merge into one line.
                var order = m_orders.Find(xx => xx.Label == param.NameTextLabel);
                if (order == null)
                {
                    m_orders.Add(new Order(param.NameTextLabel, param.Price));
                }
                else
                {
                    order.Add();
                }
                m_totalAmount += param.Price;
            });

            PaymentParams paymentParam = GBSystem.Instance.RefPaymentParam();

            if (gameData.GetUsedVipRoom())
            {
                m_orders.Add(new Order(MSGID.BAR_BILL_VIPROOM, paymentParam.VipRoom));
                m_totalAmount += paymentParam.VipRoom;
            }

            int count = gameData.GetBarCharge();
            if(count > 0)
            {
                // One line carrying the count, so its TotalPrice is count * Charge, matching what
                // is added to the total: three charges of 1000 make 3000.
                m_orders.Add(new Order(MSGID.BAR_BILL_CHARGE, paymentParam.Charge, count));
                m_totalAmount += count * paymentParam.Charge;
            }

            int minigamePayment = gameData.GetMiniGamePayment();
            if(minigamePayment > 0)
            {
                m_orders.Add(new Order(MSGID.BAR_BILL_MINIGAME, minigamePayment));
                m_totalAmount += minigamePayment;
            }
        }

        private void setupAfter(MSGID msgid, int price)
        {
            // Resets the total but does not clear m_orders, relying on exit having emptied it.
            m_totalAmount = 0;

            m_orders.Add(new Order(msgid, price));
            m_totalAmount += price;
        }

        private async UniTask setupCommon(System.Threading.CancellationToken cts)
        {
            // 全オーダーのUIを表示する
            for (int i = 0; i < m_orders.Count; i++)
            {
                var instance = Instantiate(m_billOrderPrefab, m_orderRoot.transform);
                var order = instance.GetComponent<BillOrder>();

                var o = m_orders[i];
                order.Setup(o.Label, o.Count, o.TotalPrice);

                // Placed before the object is activated, so the list is already laid out when it
                // first appears.
                instance.transform.localPosition = new Vector3(0.0f, m_offset * i, 0.0f);

                m_billOrders.Add(instance);
            }

            // The amount goes in as a tag first and then the currency template is applied, the
            // same order BillOrder uses.
            m_total.SetMoneyTag(m_totalAmount);
            m_total.Set(MSGID.CURRENCY_UNIT);

            // 表示
            gameObject.SetActive(true);

            GBSystem.Instance.PlaySE(SoundManager.SE.Bill_In);

            // そのあと下げる
            gameObject.transform.localPosition = new Vector3(0.0f, 1080.0f, 0.0f);

            // The sheet starts 1080 units up and tweens down to 0 over 0.5 s; SetLink ends the
            // tween if the object is destroyed, and the token cancels the await.
            await gameObject.transform.DOLocalMoveY(0.0f, 0.5f).SetEase(Ease.OutCubic).Play().SetLink(gameObject).ToUniTask(cancellationToken:cts);
            // One second passes before waitInput starts checking, so a press during the slide-in
            // cannot close the bill.
            await UniTask.Delay(1000, cancellationToken:cts);
        }

        private async UniTask exit(System.Threading.CancellationToken cts)
        {
            GBSystem.Instance.PlaySE(SoundManager.SE.Bill_Out);

            // Money is spent only after this slide-out finishes; if the token cancels here, the
            // total stays unspent and the lines stay in place.
            await gameObject.transform.DOLocalMoveY(1080.0f, 0.5f).SetEase(Ease.InQuad).Play().SetLink(gameObject).ToUniTask(cancellationToken: cts);

            // 次の人に向けてクリアしておく
            GBSystem.Instance.RefGameData().SpendMoney(m_totalAmount);

            m_orders.Clear();
            // Rows are destroyed and both lists cleared so the next showing starts empty.
            m_billOrders.ForEach(x => Destroy(x));
            m_billOrders.Clear();

            gameObject.SetActive(false);
        }

        private async UniTask waitInput(System.Threading.CancellationToken cts)
        {
            // 押されるまでそれなら
            do
            {
                // The frame wait comes before the check, so input is read on a later frame than
                // the one waitInput starts in.
                await UniTask.DelayFrame(1, cancellationToken:cts);

            } while (!GBInput.ATriggered && !GBInput.LeftClick);

            GBSystem.Instance.PlayDecideSE();
        }

        /// <summary>
        /// One bill line: a label, a unit price and a count that starts at 1 unless given;
        /// TotalPrice is price times count.
        /// </summary>
        private class Order
        {
            public Order(MSGID label, int price, int count = 1)
            {
                m_label = label;
                m_price = price;
                m_count = count;
            }

            public void Add() => ++m_count;

            MSGID m_label;
            int m_price;
            int m_count;

            public MSGID Label => m_label;
            public int Count => m_count;

            public int TotalPrice => m_price * m_count;
        }
    }
}
