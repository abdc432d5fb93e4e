/*
 * Runs the conjunction minigame: three rows of three choices that the player answers one row at a
 * time. A sliding mask bar marks the current row, and the chosen column for each row is recorded.
 * Enter builds the items and reads the offsets and answers from message text. UpdateRoutine is
 * then called each frame until the last row is confirmed. At that point showDecision plays the
 * correct or wrong effect, applies likability, and waits for input before setting IsDone. Exit or
 * ForceExit must then destroy the items before Enter is called again, because Enter appends to the
 * item list without clearing it.
 */
using System.Collections.Generic;
using System.Linq;
using DRAVOVIA.Game;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using System.Threading;

namespace DRAVOVIA
{
	/// <summary>
	/// 接続詞ミニゲーム
	/// </summary>
	public class ConjunctionConversation : MonoBehaviour
	{
		// 見出し
		[SerializeField] private TextLabel m_title;
		// 選択肢原型
		[SerializeField] private GameObject m_choiceItem;
		// 正解エフェクト
		[SerializeField] private GameObject m_correct;
		[SerializeField] private Image m_correctEffect;
		// 不正解エフェクト
		[SerializeField] private GameObject m_wrong;
		[SerializeField] private Image m_wrongEffect;
		// ウィンドウ
		[SerializeField] private List<GameObject> m_windowLists;
		/// <summary>
		/// Mask bar per window, indexed the same way as m_windowLists.
		/// </summary>
		[SerializeField] private List<GameObject> m_masckLists;
		/// <summary>
		/// One parent per row; item row i is created under element i, so at least three are
		/// required.
		/// </summary>
		[SerializeField] private List<GameObject> m_choiceContainer;


		// 色々な面での横の項目数
		private const int ROW_MAX = 3, COLUMN_MAX = 3;
		/// <summary>
		/// Distance below the centre from which the panel slides in on Enter.
		/// </summary>
		private const int ANIMATION_DISTANCE = 700;

		// マスクの移動距離、アニメーション時間
		private const int MASCK_DISTANCE = 490;
		/// <summary>
		/// Each row step moves the mask 490 units; the slide-in and all decision tweens use 0.2
		/// seconds.
		/// </summary>
		private const float ANIMATION_DURATION = 0.2f;
		private const float DECISION_END_SCALE = 0.9f;
		private const float DECISION_EFFECT_END_SCALE = 2.5f;

		// 選択肢階層行列
		private List<List<ConjunctionChoiceItem>> m_conjunctionChoiceItems = new List<List<ConjunctionChoiceItem>>();
		// 終了フラグ
		private bool m_isDone = false;
		/// <summary>
		/// Set only after the result has been shown and the player has pressed A or left-clicked.
		/// ForceExit clears it.
		/// </summary>
		public bool IsDone => m_isDone;

		// 回答番号
		private int m_columnIndex = 0, m_rowIndex = 0;
		// すべての選択肢の移動が完了したか
		private bool m_isChoiceEnd = false;
		// 選択肢表示バー内を移動中か
		private bool m_isMoving = false;
		// 選択肢ウィンドウオブジェクト
		private GameObject m_windowObj, m_maskObj;
		// フッター
		Footer m_footer;

		// 正解番号
		private int[] m_correctChoice;
		// プレイヤー番号
		private int[] m_ownChoice;
		// 文字列取得補正
		private int[] m_offset;
		// 判定後の入力待ち (強制終了で止める)
		private CancellationTokenSource m_waitCts;


		/// <summary>
		/// Index 0 is used inside the bar and index 1 elsewhere, for both the window and the mask
		/// lists.
		/// </summary>
		public void Enter(MSGID baseid, MSGID title)
		{
			m_title.Set(title);
			// バー内かどうかで使うウィンドウを切り替える
			int barIndex = (GBSystem.Instance.RefGameData().IsInBar() ?
				0 : 1);

			m_windowObj = m_windowLists[barIndex];
			m_maskObj = m_masckLists[barIndex];
			m_windowObj.SetActive(true);

			// lstのまま、arrayにいれると、ForweachループでListに戻すのが大変なのでこのようにする
			MSGID getItem(int offset) => (MSGID)((int)baseid + ((offset + 2) * 2 + 1));
			// Element [i,j] reads getItem(i + 3*j), whose text is baseid + (i+3j+2)*2+1. For
			// example, row 0 gives baseid+5, +11 and +17, and row 1, column 2 gives offset 7,
			// which is baseid+19.
			MSGID[,] lst = {
			{getItem(0),getItem(3),getItem(6)},
			{getItem(1),getItem(4),getItem(7)},
			{getItem(2),getItem(5),getItem(8)}
			};

			// 表示項目を生成
			m_columnIndex = m_rowIndex = 0;
			// Only row 0 starts active; later rows stay greyed until the player reaches them.
			for (int i = 0; i < ROW_MAX; i++)
			{
				List<ConjunctionChoiceItem> items = new List<ConjunctionChoiceItem>();
				for (int j = 0; j < COLUMN_MAX; j++)
				{
					var item = Instantiate(m_choiceItem, m_choiceContainer[i].transform).GetComponent<ConjunctionChoiceItem>();
					item.Setup(lst[i, j], i, j);
					item.SetCallBack(onEnterItemButton, onClickItemButton);
					item.SetActive(i == m_rowIndex);
					items.Add(item);
				}
				m_conjunctionChoiceItems.Add(items);
			}
			// オブジェクトを生成して所定位置に移動
			gameObject.SetActive(true);
			// The panel starts 700 units below its place and slides up in 0.2 seconds. Input is
			// blocked for the same time.
			gameObject.transform.localPosition = new Vector3(0, -ANIMATION_DISTANCE, 0);
			gameObject.transform.DOLocalMove(Vector3.zero, ANIMATION_DURATION).Play();
			// 入力無効時間をセット
			GBSystem.Instance.SetDisableInputTime(ANIMATION_DURATION);

			// データの取得
			m_ownChoice = new int[3];
			m_isDone = false;
			m_isChoiceEnd = false;

			// ミニゲームの設定文字列から、前半３つのオフセットと後半３つの正解番号を取得
			List<int> ary = GBSystem.Instance.RefMessage().RefText((MSGID)((int)baseid + 1)).Split(';').Select(x => int.Parse(x)).ToList();
			// string型に変換されたRefTextを分解して数を元に戻す
			m_offset = new int[] { ary[0], ary[1], ary[2] };
			// 正解番号
			m_correctChoice = new int[] { ary[3], ary[4], ary[5] };

			// 選択肢表示のSEを鳴らす
			GBSystem.Instance.PlaySE(SoundManager.SE.Choice_2);

			m_footer = GBSystem.Instance.GetFooter();
			m_footer.Show(FooterType.Default, true);
		}

		/// <summary>
		/// Selection wraps within the row. Pressing up from column 0 with three items gives
		/// (0-1+3)%3 = 2.
		/// </summary>
		public void UpdateRoutine()
		{
			if (m_isChoiceEnd) return;

			if (GBInput.UpTriggeredR)
			{
				GBSystem.Instance.PlaySelectSE();
				m_columnIndex = (m_columnIndex - 1 + m_conjunctionChoiceItems[m_rowIndex].Count) % m_conjunctionChoiceItems[m_rowIndex].Count;
			}
			if (GBInput.DownTriggeredR)
			{
				GBSystem.Instance.PlaySelectSE();
				m_columnIndex = (m_columnIndex + 1) % m_conjunctionChoiceItems[m_rowIndex].Count;
			}
			if (GBInput.ATriggered)
			{
				onSelected();
			}
			else if (GBInput.BTriggered || GBInput.RightClick)
			{
				onCanceled();
			}

			// After the third confirm, m_rowIndex is 3, and this guard keeps the highlight loop
			// from indexing past the rows.
			if (m_rowIndex < ROW_MAX)
				for (int i = 0; i < m_conjunctionChoiceItems[m_rowIndex].Count; i++)
					m_conjunctionChoiceItems[m_rowIndex][i].SetSelected(i == m_columnIndex);
		}

		/// <summary>
		/// 選択肢を決定したとき
		/// </summary>
		private void onSelected()
		{
			GBSystem.Instance.PlayDecideSE();
			// 表示してる選択肢をConfirmの状態にする
			for (int i = 0; i < m_conjunctionChoiceItems[m_rowIndex].Count; i++)
				m_conjunctionChoiceItems[m_rowIndex][i].SetConfirmed(i == m_columnIndex);

			// それまでの回答を保存
			m_ownChoice[m_rowIndex] = m_columnIndex;

			// 選択肢の列を復帰
			m_columnIndex = 0;
			// 選択肢行を次の行に進める
			m_rowIndex++;
			// Confirming row 2 ends input and shows the result; otherwise the next row is enabled
			// and the mask moves one step.
			if (m_rowIndex >= ROW_MAX)
			{
				// 選択行の移動が終わったら、選択入力ができなくなる
				m_isChoiceEnd = true;
				// 所定処理を呼ぶ
				showDecision();
			}
			else
			{
				// 次の選択肢を出す
				m_conjunctionChoiceItems[m_rowIndex].ForEach(x => x.SetActive(true));
				// 選択肢表示バーを次の行へ移動
				playAnimation(1);
			}
		}

		/// <summary>
		/// キャンセルしたとき
		/// </summary>
		private void onCanceled()
		{
			// Going back is refused with a beep on the first row. Otherwise the current row is
			// greyed out and the previous row is reopened, which undoes its confirmed look. Its
			// stored answer is reset to 0.
			if (m_rowIndex > 0)
			{
				GBSystem.Instance.PlayCancelSE();
				// 選択肢の列を復帰
				m_columnIndex = 0;
				// 選択肢行を前の行に戻す
				m_conjunctionChoiceItems[m_rowIndex].ForEach(x => x.SetActive(false));
				m_rowIndex--;
				m_conjunctionChoiceItems[m_rowIndex].ForEach(x => x.SetActive(true));
				// 選択肢を表示してるフレームを戻す
				playAnimation(-1);

				// 選択してきたものを初期化
				m_ownChoice[m_rowIndex] = 0;
			}
			else
			{
				GBSystem.Instance.PlayBeepSE();
			}
		}

		/// <summary>
		/// ポインタがボタンに入った時のコールバック
		/// </summary>
		/// <param name="rowIndex"></param>
		/// <param name="columnIndex"></param>
		private void onEnterItemButton(int rowIndex, int columnIndex)
		{
			// The column check comes before the row check, so hovering the same column in another
			// row also returns here.
			if (m_columnIndex == columnIndex) return;

			// 選択のリセットもあるので仕方なく入れてる
			if (m_rowIndex == rowIndex)
			{
				GBSystem.Instance.PlaySelectSE();
				m_columnIndex = columnIndex;
			}
		}

		/// <summary>
		/// 選択肢がクリックされたときのコールバック
		/// </summary>
		/// <param name="rowIndex"></param>
		public void onClickItemButton(int rowIndex)
		{
			if (m_rowIndex == rowIndex) onSelected();
		}

		/// <summary>
		/// 選択肢表示バーを移動するアニメーション
		/// </summary>
		/// <param name="direction"></param>
		private void playAnimation(int direction)
		{
			// If a move is still running, it is finished first so the new target is measured from
			// its end. Otherwise a quick second input would add 490 to a mid-tween x and leave the
			// bar off its grid.
			if (m_isMoving)
			{
				m_maskObj.transform.DOComplete();
			}
			m_isMoving = true;
			m_maskObj.transform.DOLocalMoveX(
				m_maskObj.transform.localPosition.x + (MASCK_DISTANCE * direction), ANIMATION_DURATION
			).Play().OnComplete(() =>
			{
				m_isMoving = false;
			});
		}

		/// <summary>
		/// 正解判定
		/// </summary>
		/// <returns></returns>
		private bool isCorrect()
		{
			// Every one of the three rows must match its answer, compared in order.
			return m_correctChoice.SequenceEqual(m_ownChoice);
		}

		/// <summary>
		/// 判定エフェクト等の表示・好感度計算
		/// </summary>
		private void showDecision()
		{
			// The correct or wrong visuals grow to full size over 0.2 seconds. SetUpdate(...,
			// true) keeps these tweens running when the time scale is changed.
			var baseObj = isCorrect() ? m_correct : m_wrong;
			var eff = isCorrect() ? m_correctEffect : m_wrongEffect;
			baseObj.SetActive(true);
			// 正解不正解エフェクトのサウンドを鳴らす
			GBSystem.Instance.PlaySE(isCorrect() ? SoundManager.SE.AddLikability : SoundManager.SE.DownLikability);


			// 下の演出が終わった時の処理をしたい→正誤判定したときの演出
			baseObj.transform.DOScale(new Vector3(1f, 1f, 0f), ANIMATION_DURATION)
			.SetUpdate(UpdateType.Normal, true)
			.OnComplete(async () =>
			{
				// The three follow-up tweens are started without being awaited. The effect bursts
				// to 2.5 and fades, while the base pulses between 1 and 0.9 every second until
				// resetDecision kills it.
				var token = this.GetCancellationTokenOnDestroy();

				eff.transform.DOScale(new Vector3(DECISION_EFFECT_END_SCALE, DECISION_EFFECT_END_SCALE), ANIMATION_DURATION)
				.SetUpdate(UpdateType.Normal, true)
				.Play()
				.ToUniTask(cancellationToken: token);
				eff.DOFade(0f, ANIMATION_DURATION)
				.SetUpdate(UpdateType.Normal, true)
				.Play()
				.ToUniTask(cancellationToken: token);
				baseObj.transform.DOScale(new Vector3(DECISION_END_SCALE, DECISION_END_SCALE, 0f), 1f)
				.SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear)
				.SetUpdate(UpdateType.Normal, true)
				.Play()
				.ToUniTask(cancellationToken: token);

				// 入力を待つ
				m_waitCts?.Dispose();
				// Linked to the destroy token so that either ForceExit or destroying this object
				// stops the wait. A cancelled wait returns true and leaves IsDone false.
				m_waitCts = CancellationTokenSource.CreateLinkedTokenSource(token);
				if (await waitInput(m_waitCts.Token).SuppressCancellationThrow()) return;
				m_isDone = true;

			}).Play().SetAutoKill(true);



			// 正誤に応じて好感度を加減する
			GameData data = GBSystem.Instance.RefGameData();
			DRAVOVIA.Game.Params.LikabilityParams likabilityParams = GBSystem.Instance.RefLikabilityParams();
			// Likability is applied at once when the result is shown, not after the player presses
			// to continue.
			var likabilityValue = isCorrect() ? likabilityParams.AddConversationConjunction : likabilityParams.DownConversationConjunction;
			var dayLikability = isCorrect() ? likabilityParams.AddConversationConjunctionDayLikability : likabilityParams.DownConversationConjunctionDayLikability;
			var effectType = isCorrect() ? GameData.AddLikabilityEffect.AddNumberNoFlag : GameData.AddLikabilityEffect.Down;
			data.AddLikability(data.GetCastCharacter(), likabilityValue, dayLikability, effectType);
		}

		/// <summary>
		/// ミニゲームの終了処理
		/// </summary>
		public void Exit()
		{
			GameObject baseObj;
			Image eff;
			// Only the shown result needs resetting, which is chosen again with isCorrect.
			if (isCorrect()) { baseObj = m_correct; eff = m_correctEffect; }
			else { baseObj = m_wrong; eff = m_wrongEffect; }
			resetDecision(baseObj, eff);

			m_conjunctionChoiceItems.ForEach(list =>
			{
				list.ForEach(item => { Destroy(item.gameObject); });
			});
			m_conjunctionChoiceItems.Clear();
			gameObject.SetActive(false);
			m_windowObj.SetActive(false);
			// The mask returns to its start so the next game begins on the first row.
			m_maskObj.transform.localPosition = Vector3.zero;

			m_footer.Show(FooterType.Conversation, true);
		}

		/// <summary>
		/// ミニゲンームの強制終了処理
		/// </summary>
		public void ForceExit()
		{
			// Unlike Exit, both result visuals are reset. The null check lets this run even if
			// Enter never set a window.
			m_waitCts?.Cancel();
			m_isDone = false;
			resetDecision(m_correct, m_correctEffect);
			resetDecision(m_wrong, m_wrongEffect);

			m_conjunctionChoiceItems.ForEach(list =>
			{
				list.ForEach(item => { Destroy(item.gameObject); });
			});
			m_conjunctionChoiceItems.Clear();
			gameObject.SetActive(false);
			if (m_windowObj != null)
			{
				m_windowObj.SetActive(false);
				m_maskObj.transform.localPosition = Vector3.zero;
			}
		}


		/// <summary>
		/// 判定表示、判定効果、判定基礎表示のDotweenのリセット
		/// </summary>
		/// <param name="baseObject"></param>
		/// <param name="effect"></param>
		private void resetDecision(GameObject baseObject, Image effect)
		{
			baseObject.SetActive(false);
			// Kills the endless yoyo pulse without completing it. Both scales go to zero so the
			// next result grows from nothing, and the alpha lost by the fade is restored.
			baseObject.transform.DOKill(false);
			baseObject.transform.localScale = new Vector3(0f, 0f, 0f);
			effect.transform.localScale = new Vector3(0f, 0f, 0f);
			effect.color = new Color(1f, 1f, 1f, 1f);
		}


		/// <summary>
		/// 入力待ち処理
		/// </summary>
		/// <param name="cts"></param>
		/// <returns></returns>
		private async UniTask waitInput(CancellationToken cts)
		{
			// Input pressed while the pause menu is open is ignored.
			await UniTask.WaitUntil(() => !GBSystem.Instance.IsPauseMenuActive() &&
				(GBInput.ATriggered || GBInput.LeftClick), cancellationToken: cts);
			GBSystem.Instance.PlayDecideSE();
		}


		/// <summary>
		/// 接続詞ミニゲームのジャンプインデックスを取得
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public List<int> CalcTextJumpIndex(int index)
		{
			// The first two offsets swap roles depending on the result. For example, with index
			// 100 and offsets 3, 7, 12, a correct answer gives [103, 106, 112] and a wrong one
			// gives [107, 102, 112]. Enter must have run so that m_offset is set.
			bool isCorrectFlag = isCorrect();
			int notCorrect = index + m_offset[isCorrectFlag ? 0 : 1];
			int correct = index + m_offset[isCorrectFlag ? 1 : 0] - 1;
			int correctEnd = index + m_offset[m_offset.Length - 1];
			List<int> list = new List<int> { notCorrect, correct, correctEnd };
			return list;
		}
	}
}
