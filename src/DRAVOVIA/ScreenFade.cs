/*
 * Fades the whole screen by changing an Image's alpha once per frame in unscaled time, so the fade
 * runs while paused. Each fade increments a counter, and an older fade loop that sees the counter
 * changed stops silently. The newest fade therefore wins, and the old one never reports a done
 * state. State changes are pushed to subscribers, and IsActive reads the latest state.
 */
using System;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    // 画面全体のフェード (暗転・ホワイトアウト・シーン切り替え)
    public class ScreenFade : MonoBehaviour
    {
        public enum FadeState
        {
            FADEOUT,        // 画面を覆っている途中
            FADEOUT_DONE,   // 画面を覆いきった
            FADEIN,         // 覆いを外している途中
            FADEIN_DONE,    // 画面が見えている
        }

        [SerializeField] private Image m_image;

        private Subject<FadeState> m_onStateChanged = new Subject<FadeState>();
        private FadeState m_state = FadeState.FADEIN_DONE;
        private int m_fadeCount = 0;    // 新しいフェードが始まったら前のフェードは止める

        public IObservable<FadeState> OnStateChanged()
        {
            return m_onStateChanged;
        }

        // フェード中か、画面を覆っている間は true
        public bool IsActive()
        {
            return m_state != FadeState.FADEIN_DONE;
        }

        public async UniTask BlackOutAsync(float time)
        {
            await fade(Color.black, 0.0f, 1.0f, time, FadeState.FADEOUT, FadeState.FADEOUT_DONE);
        }

        public async UniTask BlackInAsync(float time)
        {
            await fade(Color.black, 1.0f, 0.0f, time, FadeState.FADEIN, FadeState.FADEIN_DONE);
        }

        public async UniTask WhiteOutAsync(float time)
        {
            await fade(Color.white, 0.0f, 1.0f, time, FadeState.FADEOUT, FadeState.FADEOUT_DONE);
        }

        public async UniTask WhiteInAsync(float time)
        {
            await fade(Color.white, 1.0f, 0.0f, time, FadeState.FADEIN, FadeState.FADEIN_DONE);
        }

        // シーン切り替え用 (黒で覆う)
        public UniTask TransitionOutAsync(float time) => BlackOutAsync(time);

        public UniTask TransitionInAsync(float time) => BlackInAsync(time);

        private async UniTask fade(Color color, float from, float to, float time, FadeState state, FadeState doneState)
        {
            // For example, a fade-in starting while a fade-out holds count 3 takes count 4. The
            // fade-out sees 4 after its next frame and returns.
            int count = ++m_fadeCount;
            setColor(color, from);
            setState(state);

            // ポーズ中も進むように unscaled の時間で
            float elapsed = 0.0f;
            while (elapsed < time)
            {
                // Alpha is interpolated linearly: from 0 to 1 over 0.5 s, 0.25 s elapsed gives
                // 0.5. A time of 0 or less skips the loop and jumps straight to the end value.
                setColor(color, Mathf.Lerp(from, to, elapsed / time));
                await UniTask.DelayFrame(1);
                if (count != m_fadeCount)
                {
                    return;
                }
                elapsed += Time.unscaledDeltaTime;
            }

            setColor(color, to);
            setState(doneState);
        }

        private void setColor(Color color, float alpha)
        {
            m_image.color = new Color(color.r, color.g, color.b, alpha);
        }

        private void setState(FadeState state)
        {
            m_state = state;
            m_onStateChanged.OnNext(state);
        }
    }
}
