/*
 * Keeps a newest-first history of up to 100 name/text message ID pairs and shows it through four
 * reused item objects stacked from bottom to top. Add can record entries at any time. Setup must
 * run once to create the items and fetch the footer before Show opens the panel. While the panel
 * is open, Update turns button, cursor and wheel input into changes of m_showIndex (the log index
 * in the bottom slot) and m_selectIndex (the selected log index). updateLog then rewrites the item
 * contents and updateSelect moves the highlight. Pressing A replays the selected entry's voice and
 * tracks the playing slot until the voice audio stops.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

//自己完結クラス
namespace DRAVOVIA.BackLog
{
	class BackLog : MonoBehaviour
	{
		//いっぱん
		private const int LOG_MAX = 100;//バックログを何件まで保存しておくか

		private const int DISPLAY_COUNT = 4;//表示数
		private const int SCREEN_HEIGHT = 1080;//画面縦サイズ
		private const float FADE_TIME = 0.2f;//非表示移行時間

		[SerializeField] private GameObject m_obj;
		[SerializeField] private GameObject m_root;
		[SerializeField] private Image m_darken;
		[SerializeField] private CanvasGroup m_canvasGroup;
		/// <summary>
		/// Newest entry sits at index 0; each pair is (name, text).
		/// </summary>
		List<(MSGID, MSGID)> m_log = new List<(MSGID, MSGID)>();
		[SerializeField] private ScrollBar m_scrollbar;

		private List<BackLogItem> m_backLogItems = new List<BackLogItem>();
		private bool m_isDone;//完了フラグ
		private int m_showIndex;//表示部分との差
		private int m_selectIndex;//選択中のインデックス

		/// <summary>
		/// This is a slot index into m_backLogItems, not a log index.
		/// </summary>
		private int m_voicePlayingIndex = -1;//ボイス再生中のインデックス

		private Footer m_footer;//画面下のボタンガイド

		public void Setup()
		{
			for (int i = 0; i < DISPLAY_COUNT; i++)
			{
				var log = Instantiate(m_obj, m_root.transform);

				// Slots are spread evenly from the bottom: 1080 / 4 gives 270-unit bands, so slot
				// 0 sits at -405 and slot 3 at 405, which puts the newest shown entry lowest.
				var p = -SCREEN_HEIGHT / 2 + (SCREEN_HEIGHT / DISPLAY_COUNT) * (i + 0.5f);
				log.transform.localPosition = new(0, p, 0);

				var item = log.GetComponent<BackLogItem>();
				item.Init();
				item.SetCallBack(OnEnterButton, OnClickButton);

				m_backLogItems.Add(item);
			}

			m_showIndex = 0;
			m_selectIndex = 0;
			m_footer = GBSystem.Instance.GetFooter();

		}

		public void Purge()
		{
			m_backLogItems.ForEach(x => Destroy(x.gameObject));
			m_backLogItems.Clear();
		}

		//バックログ更新用関数。ここに新たなログを追加するとともに足りなくなった分がそげとぶ
		public void Add(MSGID name, MSGID text)
		{
			// Inserting at the front keeps newest first; once the count passes 100, the entry at
			// index 100 (the oldest) is dropped.
			m_log.Insert(0, (name, text));
			if (m_log.Count > LOG_MAX)
			{
				m_log.RemoveAt(LOG_MAX);
			}
		}

		//表示
		public void Show()
		{
			m_isDone = false;
			gameObject.SetActive(true);

			//演出や表示の確定を初期化
			m_showIndex = 0;
			m_selectIndex = 0;
			// The bar size is the visible fraction, e.g. 10 entries give 4 / 10 = 0.4.
			m_scrollbar.gameObject.SetActive(m_log.Count > DISPLAY_COUNT);
			if (m_log.Count > DISPLAY_COUNT)
			{
				m_scrollbar.SetBarSize((float)DISPLAY_COUNT / m_log.Count);
			}
			// Passing true makes the scroll bar jump to its position instead of animating.
			updateLog(true);
			GBSystem.Instance.PlayDecideSE();

			//演出用アルファ計算を0に初期化
			m_darken.color = new Color(0, 0, 0, 0);
			m_darken.DOFade(0.9f, FADE_TIME).Play();
			m_canvasGroup.alpha = 0.1f;
			m_canvasGroup.DOFade(1.0f, FADE_TIME).Play();

			//演出を入れ込む
			m_canvasGroup.transform.localPosition = new(0, -50, 0);
			m_canvasGroup.transform.DOLocalMoveY(0, FADE_TIME).Play();

			//フッター表示
			m_footer.Show(FooterType.Default, true);
		}

		//非表示
		private void hide()
		{
			//演出や表示終了の確定
			m_isDone = true;
			//キャンセル音を流す
			GBSystem.Instance.PlayCancelSE();

			//フェードアウト開始
			m_darken.DOFade(0, FADE_TIME).Play();
			m_canvasGroup.DOFade(0, FADE_TIME).Play();

			//演出を入れ込む
			m_canvasGroup.transform.DOLocalMoveY(-50, FADE_TIME).Play().OnComplete(() => gameObject.SetActive(false));

			// フッター表示
			m_footer.ShowPreFooter();
		}

		//アクティブかどうか
		public bool IsActive()
		{
			return gameObject.activeSelf;
		}

		//入力処理
		public void Update()
		{
			//演出完了フラグがたっているとき
			if (m_isDone) return;

			//戻る入力があった場合は非表示
			if (GBInput.BTriggered || GBInput.RightClick || (m_showIndex == 0 && GBInput.ScrollAxis < 0f))
			{
				hide();
			}
			else if (GBInput.ATriggered)
			{
				enterAButton();
			}
			else
			{
				//十字ボタンの入力に対する処理
				switch (m_selectIndex)
				{
					// The guards ignore the switch value, so Up wins over Down, and a frame with
					// neither just refreshes the highlight. Up moves toward older entries; if
					// wheel scrolling left the cursor off view, it snaps to the top slot instead.
					case int n when GBInput.UpTriggeredR:
						{
							if (isOutOfRange(m_selectIndex)) m_selectIndex = correctToDisplayArea(-1);
							else
							{
								m_selectIndex = Mathf.Clamp(m_selectIndex + 1, 0, Mathf.Max(m_log.Count - 1, 0));
								move(m_selectIndex);
							}
							break;
						}
					case int n when GBInput.DownTriggeredR:
						{
							// Down moves toward newer entries, snapping to the bottom slot when
							// the cursor is off view.
							if (isOutOfRange(m_selectIndex)) m_selectIndex = correctToDisplayArea(1);
							else
							{
								m_selectIndex = Mathf.Clamp(m_selectIndex - 1, 0, m_log.Count - 1);
								move(m_selectIndex);
							}
							break;
						}
					default:
						updateSelect();
						break;
				}

				//もしスクロール入力があった場合もバックログを表示していく
				if (GBInput.ScrollAxis < 0f)
				{
					mouseScroll(-1);
				}
				else if (GBInput.ScrollAxis > 0f)
				{
					mouseScroll(1);
				}
			}

			// ボイスが終了していたらアイコンのアニメーションを止める
			if (m_voicePlayingIndex != -1 && !GBSystem.Instance.GetVoiceAudioSource().isPlaying)
			{
				// アニメーションを巻き戻す
				m_backLogItems[m_voicePlayingIndex].RewindSoundIconAnim();
				m_voicePlayingIndex = -1;
			}
		}

		//mouseを使った処理一括わけ
		private void mouseScroll(int direction)
		{
			//取り急ぎ値を保存
			var oldShowIndex = m_showIndex;
			//計算処理
			m_showIndex = Mathf.Clamp(m_showIndex + direction, 0, Mathf.Max(m_log.Count - DISPLAY_COUNT, 0));
			//本当に変わっていたら
			if (oldShowIndex != m_showIndex)
			{
				//ログを更新
				updateLog(false);
				//カーソルの位置も変更したログに合わせて動かす
				m_selectIndex += m_showIndex - oldShowIndex;
				//カーソル移動
				updateSelect();
			}
		}

		//設定された示位置に応じて選ばれているバックログの位置を移動させる
		private void move(int index)
		{
			// The view shifts only as far as needed to keep index visible, e.g. index 7 with a
			// view at 3 moves the view to 4.
			var oldIndex = m_showIndex;
			//表示範囲外なら表示位置をずらす
			if (index >= m_showIndex + DISPLAY_COUNT)
				m_showIndex = index - (DISPLAY_COUNT - 1);
			else if (index < m_showIndex)
				m_showIndex = index;

			//実際に示位置が変わったときだけ更新
			if (m_showIndex != oldIndex)
			{
				updateLog(false);
			}
			//カーソル部移動
			updateSelect();
		}

		/// <summary>
		/// The parameter is not read; the check uses m_selectIndex.
		/// </summary>
		private bool isOutOfRange(int index) => m_selectIndex < m_showIndex || m_selectIndex > m_showIndex + DISPLAY_COUNT - 1;

		//画面外となった場合に再配置。上方向であればtopを入れる
		private int correctToDisplayArea(int direction)
		{
			// Down (non-negative) picks the bottom slot's log index, up picks the top slot's.
			if (direction >= 0) return m_showIndex;
			else return m_showIndex + (DISPLAY_COUNT - 1);
		}

		//描画用
		private void updateLog(bool immediate)
		{
			for (int i = 0; i < DISPLAY_COUNT; i++)
			{
				var itemIndex = m_showIndex + i;
				var item = m_backLogItems[i];
				if (itemIndex < m_log.Count)
				{
					// ログを上書きする
					item.Set(m_log[itemIndex].Item1, m_log[itemIndex].Item2, itemIndex);
					item.Show();
				}
				else
				{
					// 範囲外は非表示
					item.Hide();
				}
			}
			// 進捗バーの更新は扱っているログが最大表示数より多いときのみ
			if (m_log.Count > DISPLAY_COUNT)
			{
				// Position 1 means the newest view: with 10 entries and a view at 3, the position
				// is 1 - 3/6 = 0.5.
				var scrollTarget = 1.0f - (float)m_showIndex / (m_log.Count - DISPLAY_COUNT);
				m_scrollbar.SetBarPosition(scrollTarget, immediate);
			}
		}

		//選択状態を更新
		private void updateSelect()
		{
			for (int i = 0; i < DISPLAY_COUNT; i++)
			{
				var itemIndex = m_showIndex + i;
				m_backLogItems[i].SetSelected(itemIndex == m_selectIndex);
			}
		}

		//Aボタン押されたとき
		private void enterAButton()
		{
			// The slot is the selection minus the view, so this relies on the selection being on
			// screen.
			var selectItem = m_backLogItems[m_selectIndex - m_showIndex];

			if (!selectItem.HasVoice()) return;
			// 別のボタンが再生中ならアニメーションを戻す
			if (m_voicePlayingIndex != -1)
			{
				m_backLogItems[m_voicePlayingIndex].RewindSoundIconAnim();
			}

			// このボタンのアニメーションの再生とボイス再生
			selectItem.PlaySoundIconAnim();
			GBSystem.Instance.PlayVoice(selectItem.GetCharID(), selectItem.GetTextID());
			// インデックスを記録
			m_voicePlayingIndex = m_selectIndex - m_showIndex;
		}

		/// <summary>
		/// Item callback; the given index is stored as a log index.
		/// </summary>
		public void OnEnterButton(int index)
		{
			m_selectIndex = index;
			updateSelect();
		}

		public void OnClickButton()
		{
			enterAButton();
		}
	}
}
