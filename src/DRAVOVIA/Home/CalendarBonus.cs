/*
 * Sets up one bonus badge: a positive amount shows the plus image and label, and zero or a
 * negative amount shows the minus ones; the shown label gets the amount as its money tag plus a
 * matching message.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA.Home
{
	public class CalendarBonus : GBBehaviour
	{
		protected override Cysharp.Threading.Tasks.UniTask GBUpdate() => Cysharp.Threading.Tasks.UniTask.CompletedTask;

		[SerializeField] private UnityEngine.UI.Image m_plus;
		[SerializeField] private UnityEngine.UI.Image m_minus;
		[SerializeField] private TextLabel m_plusText;
		[SerializeField] private TextLabel m_minusText;
		public void Setup(int money)
		{
			var on = money > 0 ? m_plus : m_minus;
			var off = money > 0 ? m_minus : m_plus;
			var text = money > 0 ? m_plusText : m_minusText;

			on.gameObject.SetActive(true);
			off.gameObject.SetActive(false);
			text.SetMoneyTag(money);
			text.Set(money > 0 ? MSGID.SD_CALENDAR_BUTTON_009 : MSGID.SD_CALENDAR_BUTTON_008);
		}
	}
}
