/*
 * Fills one save/load slot from the stored game data for its index and forwards pointer events to
 * callbacks set by the owner. Setup must run before hovering, because the hover callback reports
 * the slot index it stored. Clicks count only with the left button.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRAVOVIA
{
    /// <summary>
    /// セーブ/ロード画面のスロット1個分 (LoadMenuUIのスロットのプレハブ)
    /// </summary>
    public class SaveSlot : PointerEvent
    {
        [SerializeField]
        private TextMeshProUGUI m_slotNumber = null;    // スロット番号
        [SerializeField]
        private TextMeshProUGUI m_saveDate = null;      // セーブ日時
        [SerializeField]
        private TextMeshProUGUI m_gameDate = null;      // ゲーム内の日付
        [SerializeField]
        private TextLabel m_money = null;               // 所持金
        [SerializeField]
        private GameObject m_selected = null;           // 選択中の枠

        private int m_slot;
        private Action<int> m_onEnter;
        private Action m_onClick;

        /// <summary>
        /// スロットのセーブデータを表示する
        /// </summary>
        public void Setup(int slot)
        {
            m_slot = slot;
            var data = GBSystem.Instance.RefSaveData().GetSavedGameData(slot);

            // Display numbers are 1-based and two digits: slot 0 shows No.01 and slot 9 shows
            // No.10.
            m_slotNumber.text = string.Format("No.{0:00}", slot + 1);

            bool valid = data.IsValid();
            m_gameDate.gameObject.SetActive(valid);
            m_money.gameObject.SetActive(valid);
            if (valid)
            {
                // Invariant culture keeps the separators fixed whatever the system locale is.
                m_saveDate.text = data.GetDate().ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
                m_gameDate.text = data.GetGameDate().ToString("MM/dd", CultureInfo.InvariantCulture);
                m_money.SetMoneyTag(data.GetMoney());
                m_money.Set(MSGID.CURRENCY_UNIT);
            }
            else
            {
                // For empty slots the save date stays visible with a dash placeholder, while the
                // game date and money are hidden.
                m_saveDate.text = "----/--/-- --:--";
            }
        }

        /// <summary>
        /// マウスのカーソルが重なった時(スロット番号)とクリックされた時のコールバック
        /// </summary>
        public void SetCallBack(Action<int> onEnter, Action onClick)
        {
            m_onEnter = onEnter;
            m_onClick = onClick;
        }

        public void SetSelected(bool selected)
        {
            m_selected.SetActive(selected);
        }

        protected override void OnEnter(PointerEventData eventData)
        {
            // The null-conditional call does nothing until SetCallBack has run.
            m_onEnter?.Invoke(m_slot);
        }

        protected override void OnClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_onClick?.Invoke();
            }
        }
    }
}
