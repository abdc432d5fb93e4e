/*
 * Runs the gamble dialog, from its zoom-in and yes/no prompt through the staged reveal and payout.
 * Enter resets the visuals and picks SELECTING or TUTORIAL, and GBUpdate then polls input
 * according to m_result. Choosing yes (by key or button) runs onYesSelect, which sets DECIDED so
 * the input paths ignore further presses, plays the animation, applies the money change and
 * returns to SELECTING. Choosing no sets CANCELED and plays exit, which callers can detect through
 * IsCanceled.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Save;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA.Home
{
	/// <summary>
	/// ギャンブル機能
	/// </summary>
	public class Gamble : GBBehaviour
	{
		/// <summary>
		/// Index 0 is the yes button and index 1 is the no button, matching the values of m_select.
		/// </summary>
		[SerializeField]
		List<CommonButton> m_buttons = default;
		/// <summary>
		/// 画像
		/// </summary>
		enum Images
		{
			TOP,
			BLACK,
			SUCCESS,
			FAILED,
		}
		[SerializeField]
		List<Sprite> m_images = default;
		[SerializeField]
		Image m_image = default;
		[SerializeField]
		Image m_blind = default;
		[SerializeField]
		CanvasGroup m_resultGroup = default;
		[SerializeField]
		TextLabel m_moneyText = default;
		[SerializeField]
		TextLabel m_gambleText = default;
		[SerializeField]
		TextLabel m_totalText = default;
		[SerializeField]
		Image m_arrowUp = default;
		[SerializeField]
		Image m_arrowDown = default;
		[SerializeField]
		GameObject m_coinPrefab = default;
		[SerializeField]
		GameObject m_coinRoot = default;
		/// <summary>
		/// Filled by setupCoins and emptied by purgeCoins during a single gamble.
		/// </summary>
		List<GameObject> m_coins = default;
		[SerializeField]
		List<Sprite> m_lightnings = default;
		[SerializeField]
		Image m_lightning = default;
		[SerializeField]
		CanvasGroup m_buttonGroup = default;
		[SerializeField]
		CanvasGroup m_textGroup = default;
		[SerializeField]
		CanvasGroup m_logoGroup = default;
		[SerializeField]
		Image m_logo = default;
		[SerializeField]
		GameObject m_logoRoot = default;
		[SerializeField]
		CanvasGroup m_eyeGroupL = default;
		[SerializeField]
		CanvasGroup m_eyeGroupR = default;
		[SerializeField]
		TextLabel m_text = default;
		[SerializeField]
		Image m_darken = default;
		[SerializeField]
		Image m_base = default;
		[SerializeField]
		CanvasGroup m_canvasGroup = default;
		[SerializeField]
		GambleParams m_gambleParams = default;
		int m_select;
		enum Result
		{
			SELECTING,
			CANCELED,
			DECIDED,
			TUTORIAL,
		}
		/// <summary>
		/// DECIDED has no case in GBUpdate and fails the SELECTING checks in the button handlers,
		/// so input is ignored while the animation runs.
		/// </summary>
		Result m_result = Result.SELECTING;
		/// <summary>
		/// Point the dialog grows from on entry and shrinks back to on exit, together with a 0.1
		/// scale.
		/// </summary>
		Vector3 ICON_POS { get { return new Vector3(-720, -90, 0); } }
		const float FADE_IN_TIME = 0.2f;
		const float IMAGE_FADE_TIME = 1.5f;
		/// <summary>
		/// Same length as IMAGE_FADE_TIME, in milliseconds, so the delays wait for those fades to
		/// finish.
		/// </summary>
		const int IMAGE_FADE_TIME_MILLI_SEC = 1500;

		void Start()
		{
			GBSystem.Instance.RefSaveData().OnLanguageChanged().Subscribe(_ =>
			{
				updateText();
			}).AddTo(this);
		}

		void updateText()
		{
			var lang = GBSystem.Instance.RefSaveData().GetLanguage();
		}

		/// <summary>
		/// 開始処理
		/// </summary>
		public void Enter()
		{
			// Every visual that onYesSelect changes is reset here, so a new visit starts from the
			// same state even after an earlier gamble.
			m_result = Result.SELECTING;
			m_select = 0;
			m_buttons[0].Setup(MSGID.CONFIRM_YES);
			m_buttons[1].Setup(MSGID.CONFIRM_NO);
			m_text.Set(MSGID.GAMBLE_CONFIRM);

			m_image.sprite = m_images[(int)Images.TOP];
			m_blind.color = new Color(1, 1, 1, 0);

			m_logoGroup.alpha = 1;
			m_logo.color = new Color(1, 1, 1, 0);
			m_eyeGroupL.alpha = 0;
			m_eyeGroupR.alpha = 0;
			m_lightning.color = new Color(1, 1, 1, 0);
			m_resultGroup.gameObject.SetActive(false);

			gameObject.SetActive(true);

			m_base.transform.localPosition = ICON_POS;
			m_base.transform.DOLocalMove(Vector3.zero, FADE_IN_TIME).Play();
			m_base.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			m_base.transform.DOScale(Vector3.one, FADE_IN_TIME).Play();
			m_canvasGroup.alpha = 0.1f;
			m_canvasGroup.DOFade(1, FADE_IN_TIME).Play();
			m_darken.color = new Color(0, 0, 0, 0);
			m_darken.DOFade(0.9f, FADE_IN_TIME).Play();

			// Blocks input until the zoom-in finishes.
			GBSystem.Instance.SetDisableInputTime(FADE_IN_TIME);

			// On the first visit the tutorial is shown and selection waits in TUTORIAL until
			// GBUpdate sees it finish.
			if (!GBSystem.Instance.RefSaveData().IsCompleteTutorial(TutorialType.GAMBLE))
			{
				GBSystem.Instance.ShowTutorial(TutorialType.GAMBLE);
				m_result = Result.TUTORIAL;
			}
			else
			{
				m_result = Result.SELECTING;
			}
		}

		void fadeBlind(float alpha, float duration)
		{
			m_blind.DOFade(alpha, duration).Play();
		}

		void fadeText(float alpha, float duration) 
		{
			m_textGroup.DOFade(alpha, duration).Play();
		}

		void fadeButton(float alpha, float duration)
		{
			m_buttonGroup.DOFade(alpha, duration).Play();
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		protected override async UniTask GBUpdate()
		{
			// exit deactivates the object only after its shrink tween ends, so polling stops then.
			if (!gameObject.activeSelf) return;

			switch (m_result)
			{
				case Result.SELECTING:
					var cts = this.GetCancellationTokenOnDestroy(); // ゲームオブジェクトが破棄された時に呼ばれているトークンを取得

					if (GBInput.LeftTriggeredR || GBInput.RightTriggeredR)
					{
						GBSystem.Instance.PlaySelectSE();
						// XOR flips between 0 and 1, so either direction toggles between the two
						// buttons.
						m_select ^= 1;
					}

					for (int ii = 0; ii < m_buttons.Count; ++ii)
					{
						m_buttons[ii].SetSelected(ii == m_select);
					}

					bool cancel = false;
					if (GBInput.BTriggered || GBInput.RightClick) cancel = true;
					else if (GBInput.ATriggered)
					{
						// はいがいいえかどうか
						if (m_select == 0)
						{
							// Awaited here, so the cancel check below is reached only after the
							// whole gamble finishes, and cancel is then false.
							await onYesSelect(cts);
						}
						else
						{
							cancel = true;
						}
					}
					if (cancel) onNoSelect();
					break;
				case Result.TUTORIAL:
					if (GBSystem.Instance.IsTutorialDone()) 
					{
						m_result = Result.SELECTING;
					}
					break;
			}
		}

		void exit()
		{
			GBSystem.Instance.PlayCancelSE();

			m_base.transform.DOLocalMove(ICON_POS, FADE_IN_TIME).Play();
			// Deactivation waits for OnComplete so the shrink stays visible until it finishes.
			m_base.transform.DOScale(new Vector3(0.1f, 0.1f, 0.1f), FADE_IN_TIME).Play().OnComplete(() =>
			{
				gameObject.SetActive(false);
			});
			m_darken.DOFade(0, FADE_IN_TIME).Play();
			m_canvasGroup.DOFade(0, FADE_IN_TIME).Play();

			GBSystem.Instance.SetDisableInputTime(FADE_IN_TIME);
		}

		void setupCoins()
		{
			m_coins = new List<GameObject>();
			for (int ii = 0; ii < 10; ++ii)
			{
				var coin = Instantiate(m_coinPrefab, m_coinRoot.transform);
				var width = 700f;
				// 700 units are split into ten 70-wide slots, each with up to ±17.5 of jitter; for
				// example, ii=0 gives 70 × -4.5 = -315 ± 17.5 and ii=9 gives +315 ± 17.5.
				var x = width / 10 * (ii - 5 + 0.5f) + Random.Range(-width / 10 / 4, width / 10 / 4);
				var y = Random.Range(-250f, -350f);
				coin.GetComponent<GambleCoin>().Setup(new Vector3(x, y, 0));
				m_coins.Add(coin);
			}
		}

		void purgeCoins()
		{
			m_coins.ForEach(x => Destroy(x));
			m_coins.Clear();
		}

		void toFinish(float time)
		{
			m_logoRoot.transform.DOScale(1.2f, time).Play();
			m_logo.DOColor(new Color(1.0f, 0.5f, 0.5f, 1.0f), time).Play();
			m_eyeGroupL.DOFade(2, time * 0.5f).Play();
			m_eyeGroupR.DOFade(2, time * 0.5f).Play();
			m_lightning.DOFade(1, 0.5f).Play();
		}

		async UniTask onYesSelect(System.Threading.CancellationToken cts)
		{
			GameData gamedata = GBSystem.Instance.RefGameData();

			// Everything up to the payout display runs inside this scope, and it is disposed
			// before the gamble count and day checks below.
			using (new ScopedFastForward())
			{
				GBSystem.Instance.PlayDecideSE();

				GBSystem.Instance.PlaySE(SoundManager.SE.DevilLaugh);

				m_result = Result.DECIDED;

				// Int Range excludes the maximum, so rand is 0 to 7. Bit 0 shows the left eye, bit
				// 1 shows the right eye and bit 2 picks the flash colour; for example, rand=5
				// shows only the left eye and gives a white flash.
				var rand = Random.Range(0, 8);

				m_eyeGroupL.gameObject.SetActive((rand & 1) != 0);
				m_eyeGroupR.gameObject.SetActive((rand & 2) != 0);

				m_blind.color = new Color(0, 0, 0, 0);
				fadeBlind(1, IMAGE_FADE_TIME);
				fadeText(0, IMAGE_FADE_TIME);
				fadeButton(0, IMAGE_FADE_TIME);
				await UniTask.Delay(IMAGE_FADE_TIME_MILLI_SEC, cancellationToken: cts);

				m_logoGroup.alpha = 1;
				m_logoRoot.transform.localScale = Vector3.one;
				m_logoRoot.transform.localPosition = Vector3.zero;
				m_logo.color = Color.black;
				m_eyeGroupL.alpha = 0;
				m_eyeGroupR.alpha = 0;
				m_lightning.color = new Color(1, 1, 1, 0);
				m_resultGroup.gameObject.SetActive(false);
				await UniTask.Delay(1000, cancellationToken: cts);

				m_image.color = Color.black;
				m_blind.color = new Color(0, 0, 0, 0);

				// Two yoyo loops fade each eye in and back out, taking one second in all.
				await UniTask.WhenAll(
					m_eyeGroupL.DOFade(1, 0.5f).SetLoops(2, LoopType.Yoyo).Play().ToUniTask(),
					m_eyeGroupR.DOFade(1, 0.5f).SetLoops(2, LoopType.Yoyo).Play().ToUniTask()).AttachExternalCancellation(cts);
				await UniTask.Delay(100, cancellationToken: cts);

				GBSystem.Instance.PlaySE(SoundManager.SE.Gugogogo);

				var time_main_1 = 3.0f;

				var textpos = m_textGroup.transform.localPosition;
				m_text.Set(MSGID.GAMBLE_PLAYING);
				m_textGroup.transform.localPosition = textpos + new Vector3(0, -40, 0);
				fadeText(1, IMAGE_FADE_TIME);

				setupCoins();

				// (int)(2 × 3.0) = 6 half-second loops last 3 seconds, the same as the logo scale.
				await UniTask.WhenAll(
					m_logo.DOColor(Color.white, time_main_1 * 0.5f).Play().ToUniTask(),
					m_logoRoot.transform.DOScale(1.1f, time_main_1).SetEase(Ease.Linear).Play().ToUniTask(),
					m_eyeGroupL.DOFade(1, 0.5f).SetLoops((int)(2 * (time_main_1 / 1.0f)), LoopType.Yoyo).Play().ToUniTask(),
					m_eyeGroupR.DOFade(1, 0.5f).SetLoops((int)(2 * (time_main_1 / 1.0f)), LoopType.Yoyo).Play().ToUniTask()).AttachExternalCancellation(cts);

				var time_main_2 = 3.0f;

				toFinish(time_main_2);

				GBSystem.Instance.PlaySE(SoundManager.SE.Lightning);

				int frame = 0;

				// 3.0 × 60 = 180 frames of shaking. frame / 2 advances the lightning sprite every
				// second frame and wraps it with the modulo.
				while (frame < time_main_2 * 60)
				{
					m_lightning.sprite = m_lightnings[(frame / 2) % m_lightnings.Count];
					// Int Range gives offsets from -5 to 4.
					m_logoRoot.transform.localPosition = new Vector3(Random.Range(-5, 5), Random.Range(-5, 5), 0);
					await UniTask.DelayFrame(1, cancellationToken: cts);
					++frame;
				}

				GBSystem.Instance.PlaySE(SoundManager.SE.Light);
				fadeText(0, IMAGE_FADE_TIME);
				// White when bit 2 of rand is set, red otherwise.
				var col = (rand & 4) != 0 ? Color.white : Color.red;
				m_blind.color = new Color(col.r, col.b, col.b, 0);
				fadeBlind(1, IMAGE_FADE_TIME);

				frame = 0;

				// A further 90 frames of shaking while the flash fades in.
				while (frame < 90)
				{
					m_lightning.sprite = m_lightnings[(frame / 2) % m_lightnings.Count];
					m_logoRoot.transform.localPosition = new Vector3(Random.Range(-5, 5), Random.Range(-5, 5), 0);
					await UniTask.DelayFrame(1, cancellationToken: cts);
					++frame;
				}

				await UniTask.Delay(1000, cancellationToken: cts);

				var money = gamedata.GetMoney();

				var totalPlayCount = gamedata.GetGambleTotalPlayCount();
				// Parameter sets are used in turn by total play count; for example, with 4 sets
				// and 6 plays, set 2 is used.
				var param = totalPlayCount % m_gambleParams.Length;
				var baseAmount = m_gambleParams.Get(param).BaseAmount;
				var randAmount = m_gambleParams.Get(param).RandomAmount;
				var unit = 100;
				// The random part is whole steps of 100 with the upper bound excluded; for
				// example, RandomAmount 500 gives -5 to 4 steps, so -500 to +400 is added to
				// BaseAmount.
				var amount = baseAmount + Random.Range(-randAmount/unit, randAmount/unit)*unit;


				// These flags are taken from the money before AddMoney, so the display below can
				// show the before and after values.
				var isMinus = money < 0;
				var isSuccess = amount > 0;
				// For example, money 300 and amount -500 total -200, so the total is drawn with
				// the BORDER material.
				var isOver = money + amount < 0;

				gamedata.AddMoney(amount);

				purgeCoins();

				m_image.sprite = m_images[isSuccess ? (int)Images.SUCCESS : (int)Images.FAILED];
				m_image.color = Color.white;
				m_logoGroup.alpha = 0;

				fadeBlind(0, IMAGE_FADE_TIME);
				fadeText(1, IMAGE_FADE_TIME);
				fadeButton(1, IMAGE_FADE_TIME);
				m_text.Set(MSGID.GAMBLE_CONTINUE);
				m_textGroup.transform.localPosition = textpos;

				m_resultGroup.gameObject.SetActive(true);

				m_moneyText.SetMoneyTag(money);
				m_moneyText.Set(MSGID.CURRENCY_UNIT);
				m_moneyText.SetMaterial(isMinus ? TextLabel.TextMaterial.BORDER : TextLabel.TextMaterial.DEFAULT);
				m_gambleText.SetMoneyTag(amount);
				m_gambleText.Set(isSuccess ? MSGID.GAMBLE_PLUS : MSGID.GAMBLE_MINUS);
				m_gambleText.SetMaterial(isSuccess ? TextLabel.TextMaterial.BORDER_YELLOW : TextLabel.TextMaterial.BORDER);
				m_totalText.SetMoneyTag(money+amount);
				m_totalText.Set(MSGID.CURRENCY_UNIT);
				m_totalText.SetMaterial(isOver ? TextLabel.TextMaterial.BORDER : TextLabel.TextMaterial.DEFAULT);
				m_arrowUp.gameObject.SetActive(isSuccess);
				m_arrowDown.gameObject.SetActive(!isSuccess);

				await UniTask.Delay(IMAGE_FADE_TIME_MILLI_SEC, cancellationToken: cts);
			}

			// Ready for another round once the result is shown.
			m_result = Result.SELECTING;
			gamedata.AddGambleCount();
			// When the gamble count ends the day, the consecutive work-day count is reset before
			// advancing to the next day.
			if (gamedata.IsDayOverByGamble())
			{
				GBSystem.Instance.RefGameData().ResetWorkConsecutiveDays();
				await gamedata.ToNextDay(cts);
			}
		}

		void onNoSelect()
		{
			m_result = Result.CANCELED;
			exit();
		}

		/// <summary>
		/// ギャンブル画面を終了するか
		/// </summary>
		/// <returns>終了したら真</returns>
		public bool IsCanceled()
		{
			return m_result == Result.CANCELED;
		}

		/// <summary>
		/// ボタンクリック時
		/// </summary>
		/// <param name="select">ボタン位置</param>
		public void OnEnterButton(int select)
		{
			// Hovering changes the selection only while selecting.
			if (m_result != Result.SELECTING) return;
			GBSystem.Instance.PlaySelectSE();
			m_select = select;
		}

		public async void OnClickYesButton()
		{
			if (m_result != Result.SELECTING) return;
			GBSystem.Instance.PlayDecideSE();
			await onYesSelect(this.GetCancellationTokenOnDestroy());
		}

		public void OnClickNoButton()
		{
			if (m_result != Result.SELECTING) return;
			GBSystem.Instance.PlayCancelSE();
			onNoSelect();
		}
	}
}
