/*
 * Opens the cheki album list selector. Selection is enabled at once, or, if the album tutorial is
 * incomplete, the tutorial is shown first and GBUpdate polls until it is done before enabling
 * selection. IsDone turns true once the selector's GameObject is inactive.
 */
using UnityEngine;
using DRAVOVIA.ListSelector;

namespace DRAVOVIA.Home
{
	public class Cheki : GBBehaviour
	{
		protected override Cysharp.Threading.Tasks.UniTask GBUpdate()
		{
			if ( m_state == State.TUTORIAL && GBSystem.Instance.IsTutorialDone() ) {
				m_state = State.SELECT;
				m_chekiListSelector.SetSelectActive();
			}
			return Cysharp.Threading.Tasks.UniTask.CompletedTask;
		}

		enum State
		{
			SELECT,
			TUTORIAL,
		}
		[SerializeField] ChekiListSelector m_chekiListSelector;
		State m_state;
		public void Enter()
		{
			m_chekiListSelector.gameObject.SetActive(true);
			m_chekiListSelector.Setup(GBSystem.Instance.RefGameData());
			if ( GBSystem.Instance.RefSaveData().IsCompleteTutorial(TutorialType.CHEKI_ALBUM) == false ) {
				GBSystem.Instance.ShowTutorial(TutorialType.CHEKI_ALBUM);
				m_state = State.TUTORIAL;
			}
			else {
				m_state = State.SELECT;
				m_chekiListSelector.SetSelectActive();
			}
		}

		public bool IsDone()
		{
			return !this.m_chekiListSelector.gameObject.activeSelf;
		}
	}
}
