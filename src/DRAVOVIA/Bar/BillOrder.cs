/*
 * Fills one bill row with the item's name, its count through the number template and its summed
 * price through the currency template, setting each tag before its template.
 */
using DRAVOVIA.Game;
using UnityEngine;

namespace DRAVOVIA.Bar
{
    public class BillOrder : MonoBehaviour
    {
        [SerializeField] private TextLabel m_name = null;
        [SerializeField] private TextLabel m_count = null;
        [SerializeField] private TextLabel m_sum = null;

        public void Setup(MSGID name, int count, int sum)
        {
            m_name.Set(name);

            m_count.SetNumberTag(count);
            m_count.Set(MSGID.NUMBER);

            m_sum.SetMoneyTag(sum);
            m_sum.Set(MSGID.CURRENCY_UNIT);
        }
    }
}
