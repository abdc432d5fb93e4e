/*
 * Base class whose per-frame update is skipped while the global system reports a pause menu, back
 * log, quit confirmation or forced pause. If no system instance exists, the update still runs.
 * Subclasses implement GBUpdate instead of Update.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace DRAVOVIA
{
	// この挙動を継承する場合はUpdateではなく、GBUpdateをオーバーライドしてください
	public abstract class GBBehaviour : MonoBehaviour
	{
		private async void Update()
		{
			if (GBSystem.Instance != null)
			{
				// ポーズメニュー開いている場合はreturn
				if (GBSystem.Instance.IsPauseMenuActive())
				{
					return;
				}

				// バックログがアクティブの場合はreturn
				if (GBSystem.Instance.IsBackLogActive())
				{
					return;
				}

				// 確認用ダイアログ確認中の場合はreturn
				if (GBSystem.Instance.IsInConfirmQuit)
				{
					return;
				}

				if (GBSystem.Instance.ForcePauseGBBehaviour)
				{
					return;
				}
			}

			// Cancellation of the returned task is swallowed rather than thrown.
			await GBUpdate().SuppressCancellationThrow();
		}

		protected abstract UniTask GBUpdate();
	}
}
