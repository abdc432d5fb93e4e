/*
 * Shows a row of button hints at the foot of the screen and keeps a short history of which hint
 * set was shown, so callers can step back to an earlier one. Setup must run first: it fills a
 * table of builder methods indexed by footer type. Show, ForceShow and Hide push the current type
 * onto the history before switching. ShowPreFooter pops from it. Each builder destroys the current
 * hint items and creates new ones under the layout group, and a language change forces the layout
 * to be recalculated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UniRx;
using DRAVOVIA.Save;
namespace DRAVOVIA
{
	public class Footer : MonoBehaviour
	{
		[SerializeField]
		KeyHelpItem m_keyHelpItem;
		[SerializeField]
		HorizontalLayoutGroup m_gridLayout;

		/// <summary>
		/// Hint items that are currently shown, kept so clear can destroy them before the next set
		/// is built.
		/// </summary>
		private List<KeyHelpItem> m_keyHelpItems = new List<KeyHelpItem>();
		/// <summary>
		/// Most history entries kept; once a sixth is pushed, the oldest is dropped.
		/// </summary>
		private const int MAX_STACK = 5;
		/// <summary>
		/// Builder table indexed by the integer value of a footer type, so its order must match the
		/// order of the footer type values.
		/// </summary>
		private List<System.Action> m_actionList = new List<System.Action>();

		/// <summary>
		/// NUM here marks the footer as hidden.
		/// </summary>
		private FooterType m_nowType;
		private List<FooterType> m_preTypeList = new List<FooterType>();

		public void Setup()
		{
			// Label text changes length with the language, so the row is laid out again; the
			// subscription ends when this component is destroyed.
			GBSystem.Instance.RefSaveData().OnLanguageChanged()
				.Subscribe(_ =>
				{
					updateGrid();
				})
				.AddTo(this);

			m_nowType = FooterType.Default;

			// 要素を並び順通りに追加していく
			m_actionList.Add(setDefault);
			m_actionList.Add(setTitleSceneFooter);
			m_actionList.Add(setConversation);
			m_actionList.Add(setConversationChoice);
			m_actionList.Add(setBarPurchase);
			m_actionList.Add(setCameraMove);
			m_actionList.Add(setBarMenu);
			m_actionList.Add(setTwister);
			m_actionList.Add(setHandSumo);
			m_actionList.Add(setCheki);
			m_actionList.Add(setChekiDrunk);
			m_actionList.Add(setPhotographing);
			m_actionList.Add(setASMR);
			m_actionList.Add(setAlbumFooter);
			m_actionList.Add(setTutorial);
			m_actionList.Add(setTutorialLastPage);
			m_actionList.Add(setDialogOnlyYes);
			m_actionList.Add(setASMRRecommend);
			m_actionList.Add(setLicense);
		}

		/// <summary>
		/// Records the type, rebuilds the hint items through the builder table and makes the footer
		/// visible.
		/// </summary>
		private void setup(FooterType footerType)
		{
			m_nowType = footerType;
			m_actionList[(int)footerType]?.Invoke();
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Unlike Show, this pushes and rebuilds even when the type is already shown.
		/// </summary>
		public void ForceShow(FooterType footerType)
		{
			setStackType();
			setup(footerType);
		}

		public void Show(FooterType footerType, bool isStackable = true)
		{
			// Asking for the footer already shown changes nothing, not even the history.
			if (m_nowType == footerType)
			{
				return;
			}

			// With isStackable false the footer is replaced without a history entry, so
			// ShowPreFooter skips over it.
			if (isStackable)
			{
				setStackType();
			}
			setup(footerType);
		}

		public void Hide()
		{
			// Pushes the visible type so ShowPreFooter can bring it back after the hide.
			setStackType();
			m_nowType = FooterType.NUM;
			gameObject.SetActive(false);
		}

		/// <summary>
		/// preIndex counts back from the newest entry, and only that entry is removed. With history
		/// [Default, Conversation, CameraMove], preIndex 2 shows Conversation and leaves [Default,
		/// CameraMove].
		/// </summary>
		public void ShowPreFooter(int preIndex = 1)
		{
			var footerType = m_preTypeList[m_preTypeList.Count - preIndex];
			m_preTypeList.RemoveAt(m_preTypeList.Count - preIndex);
			// A NUM entry means the footer was hidden when it was pushed.
			if (footerType == FooterType.NUM)
			{
				// 非表示に戻すだけ(Hideだと今のフッターを積み直してしまう)
				m_nowType = FooterType.NUM;
				gameObject.SetActive(false);
				return;
			}
			setup(footerType);
		}

		/// <summary>
		/// Appends to the end, so the newest entry is always last. With five entries, a push
		/// removes index 0 and the count stays five.
		/// </summary>
		private void setStackType()
		{
			m_preTypeList.Add(m_nowType);
			if (m_preTypeList.Count > MAX_STACK)
			{
				m_preTypeList.RemoveAt(0);
			}
		}

		/// <summary>
		/// Runs the horizontal layout pass for width and height now, so the items fit their new
		/// text.
		/// </summary>
		private void updateGrid()
		{
			m_gridLayout.CalculateLayoutInputHorizontal();
			m_gridLayout.CalculateLayoutInputVertical();
			m_gridLayout.SetLayoutHorizontal();
			m_gridLayout.SetLayoutVertical();
		}

		#region private methods
		private void createKeyHelp(KeyIcon keyIcon, MSGID msgID)
		{
			// Items are created in call order, so each builder's call order is the left-to-right
			// order on screen.
			var keyHelp = Instantiate<KeyHelpItem>(m_keyHelpItem, m_gridLayout.transform);
			keyHelp.Setup(keyIcon, msgID);
			m_keyHelpItems.Add(keyHelp);
		}

		private void setDefault()
		{
			// Every builder starts by clearing, so calling one never adds to the hints of another.
			clear();
			createKeyHelp(KeyIcon.B, MSGID.KEYHELP_BACK);
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
			createKeyHelp(KeyIcon.AllDirection, MSGID.KEYHELP_SELECT);
		}

		private void setTitleSceneFooter()
		{
			clear();
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
			createKeyHelp(KeyIcon.AllDirection, MSGID.KEYHELP_SELECT);
		}

		private void setConversation()
		{
			clear();
			createKeyHelp(KeyIcon.X, MSGID.KEYHELP_BACKLOG);
			createKeyHelp(KeyIcon.Y, MSGID.KEYHELP_SKIP);
			createKeyHelp(KeyIcon.B, MSGID.KEYHELP_HIDE);
			createKeyHelp(KeyIcon.AutoButton, MSGID.KEYHELP_AUTO);
		}

		private void setConversationChoice()
		{
			clear();
			createKeyHelp(KeyIcon.B, MSGID.KEYHELP_HIDE);
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
			createKeyHelp(KeyIcon.AllDirection, MSGID.KEYHELP_SELECT);
		}

		private void setBarPurchase()
		{
			clear();
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
			createKeyHelp(KeyIcon.AllDirection, MSGID.KEYHELP_SELECT);
		}

		private void setCameraMove()
		{
			clear();
			createKeyHelp(KeyIcon.B, MSGID.KEYHELP_CANCEL);
			createKeyHelp(KeyIcon.R, MSGID.KEYHELP_ZOOMIN);
			createKeyHelp(KeyIcon.L, MSGID.KEYHELP_ZOOMOUT);
			createKeyHelp(KeyIcon.RightStick, MSGID.KEYHELP_VIEWPOINT);
		}

		private void setBarMenu()
		{
			clear();
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
			createKeyHelp(KeyIcon.AllDirection, MSGID.KEYHELP_SELECT);
		}

		private void setTwister()
		{
			clear();
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
			createKeyHelp(KeyIcon.RightStick, MSGID.KEYHELP_VIEWPOINT);
			createKeyHelp(KeyIcon.R, MSGID.KEYHELP_ZOOMIN);
			createKeyHelp(KeyIcon.L, MSGID.KEYHELP_ZOOMOUT);
		}

		private void setHandSumo()
		{
			clear();
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
		}

		private void setCheki()
		{
			clear();
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
			createKeyHelp(KeyIcon.AllDirection, MSGID.KEYHELP_SELECT);
		}

		private void setChekiDrunk()
		{
			clear();
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
			createKeyHelp(KeyIcon.X, MSGID.KEYHELP_CHEKI);
			createKeyHelp(KeyIcon.AllDirection, MSGID.KEYHELP_SELECT);
		}

		private void setPhotographing()
		{
			clear();
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
			createKeyHelp(KeyIcon.R, MSGID.KEYHELP_ZOOMIN);
			createKeyHelp(KeyIcon.L, MSGID.KEYHELP_ZOOMOUT);
			createKeyHelp(KeyIcon.RightStick, MSGID.KEYHELP_VIEWPOINT);
			createKeyHelp(KeyIcon.LeftStick, MSGID.KEYHELP_CAMERA_MOVE);
		}

		private void setASMR()
		{
			// Reuses the conversation set, which clears first, then appends one more hint at the
			// end.
			setConversation();
			createKeyHelp(KeyIcon.L, MSGID.KEYHELP_ASMR_SKIP);
		}

		private void setAlbumFooter()
		{
			clear();
			createKeyHelp(KeyIcon.B, MSGID.KEYHELP_BACK);
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
			createKeyHelp(KeyIcon.AllDirection, MSGID.KEYHELP_SELECT);
			createKeyHelp(KeyIcon.R, MSGID.KEYHELP_TO_NEXT);
			createKeyHelp(KeyIcon.L, MSGID.KEYHELP_TO_BACK);
		}

		private void setTutorial()
		{
			clear();
			createKeyHelp(KeyIcon.RightButton, MSGID.KEYHELP_TO_NEXT);
			createKeyHelp(KeyIcon.LeftButton, MSGID.KEYHELP_TO_BACK);
		}

		private void setTutorialLastPage()
		{
			clear();
			createKeyHelp(KeyIcon.RightButton, MSGID.OPTION_EXIT);
			createKeyHelp(KeyIcon.LeftButton, MSGID.KEYHELP_TO_BACK);
		}

		private void setDialogOnlyYes()
		{
			clear();
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_DECIDE);
		}

		private void setASMRRecommend()
		{
			clear();
			createKeyHelp(KeyIcon.A, MSGID.KEYHELP_TO_NEXT);
		}

		private void setLicense()
		{
			clear();
			createKeyHelp(KeyIcon.B, MSGID.KEYHELP_BACK);
			createKeyHelp(KeyIcon.AllDirection, MSGID.KEYHELP_SELECT);
		}

		private void clear()
		{
			// Destroys the items' game objects, and clearing the list drops the now-dead
			// references.
			m_keyHelpItems.ForEach(x => Destroy(x.gameObject));
			m_keyHelpItems.Clear();
		}
		#endregion
	}
}
