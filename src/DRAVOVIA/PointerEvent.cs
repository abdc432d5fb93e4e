/*
 * Forwards Unity pointer enter and click events to the subclass's OnEnter and OnClick. Both events
 * are ignored while a quit confirmation is open unless this element was enabled for it. Clicks
 * during a screen fade are dropped. Pointer enter instead waits until the fade ends and marks
 * mouse input as in use before OnEnter runs.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using Cursor = UnityEngine.Cursor;
using Input = UnityEngine.Input;

namespace DRAVOVIA
{
    public abstract class PointerEvent : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        protected abstract void OnClick(PointerEventData eventData);
        protected abstract void OnEnter(PointerEventData eventData);

        // エリアルート離脱確認中は「いいえ」ボタン以外は反応させない（選択状態にさせない）
        private bool m_enableInConfirmQuit = false;

        // エリアルート離脱確認中の「はい」ボタンと「いいえ」ボタンは、専用メソッドでactive状態に
        public void SetEnableInConfirmQuit(bool enable) => m_enableInConfirmQuit = enable;

        // クリックされた後
        public void OnPointerClick(PointerEventData eventData)
        {
            // 画面フェード中、エリアルート離脱確認中は反応させない
            if (GBSystem.Instance.IsScreenFadeActive()) { return; }
            if (GBSystem.Instance.IsInConfirmQuit && !m_enableInConfirmQuit) { return; }

            OnClick(eventData);
        }

        // カーソル重なった瞬間
        public async void OnPointerEnter(PointerEventData eventData)
        {
            // エリアルート離脱確認中は「いいえ」ボタン以外は反応させない（選択状態にさせない）
            if (GBSystem.Instance.IsInConfirmQuit && !m_enableInConfirmQuit) { return; }
            await UniTask.WaitUntil(() => !GBSystem.Instance.IsScreenFadeActive(), PlayerLoopTiming.Update);
            // Unity's overloaded equality reports a destroyed object as null, so this stops if the
            // element was destroyed during the wait.
            if (null == this) {
               return;
            }
            GBInput.UsingMouse();
            OnEnter(eventData);
        }
    }
}
