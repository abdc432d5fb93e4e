/*
 * Shows the player's money and the bar background from game-data streams instead of polling. The
 * first SetActive call subscribes to money and bar-location changes, tied to this object's
 * lifetime by AddTo; later calls only toggle visibility.
 */
using UnityEngine;
using UniRx;

namespace DRAVOVIA.Bar
{
    // 所持金の表示
    public class MoneyUI : MonoBehaviour
    {
        [SerializeField] TextLabel m_moneyText;	//所持金
        [SerializeField] GameObject m_barBase;	//バーにいる間の背景

        bool m_isSetup = false;

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);

            // ゲームデータができてから呼ばれるので、最初に呼ばれた時に購読する
            if (!m_isSetup)
            {
                m_isSetup = true;
                var gameData = GBSystem.Instance.RefGameData();
                gameData.OnMoneyChanged()
                    .Subscribe(x => setMoney(x))
                    .AddTo(this);
                gameData.OnBarLocationChanged()
                    .Subscribe(x => m_barBase.SetActive(x))
                    .AddTo(this);
            }
        }

        /// <summary>
        /// The amount is set as a tag before the currency-unit message is set.
        /// </summary>
        void setMoney(int money)
        {
            m_moneyText.SetMoneyTag(money);
            m_moneyText.Set(MSGID.CURRENCY_UNIT);
        }
    }
}
