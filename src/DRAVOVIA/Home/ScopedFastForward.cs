/*
 * While alive, this polls input every frame and sets the time scale to 5 while A or Y is held,
 * then back to 1 on release. It only switches between 1 and 5, so a paused scale of 0 is left
 * alone. Dispose stops polling and restores 1 if the scale is still fast.
 */
using System;
using UniRx;
using UnityEngine;

namespace DRAVOVIA.Home
{
	/// <summary>
	/// 生きている間、AかYを押している間は演出を早送りする (DateWindowのA/Y長押しと同じ)
	/// Disposeで通常の速さに戻す
	/// </summary>
	public class ScopedFastForward : IDisposable
	{
		const float FAST_TIME_SCALE = 5.0f;		// DateWindowの BASE_DURATION / SKIP_DURATION と同じ倍率

		IDisposable m_update;

		public ScopedFastForward()
		{
			m_update = Observable.EveryUpdate().Subscribe(_ => update());
		}

		public void Dispose()
		{
			m_update.Dispose();
			if (Time.timeScale == FAST_TIME_SCALE)
			{
				Time.timeScale = 1.0f;
			}
		}

		// ポーズメニューの止めた時間(0)には触らない
		void update()
		{
			bool pressing = GBInput.APressing || GBInput.YPressing;
			if (pressing && Time.timeScale == 1.0f)
			{
				Time.timeScale = FAST_TIME_SCALE;
			}
			else if (!pressing && Time.timeScale == FAST_TIME_SCALE)
			{
				Time.timeScale = 1.0f;
			}
		}
	}
}
