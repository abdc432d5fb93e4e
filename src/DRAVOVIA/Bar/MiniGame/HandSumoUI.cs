/*
 * Drives the on-screen visuals for the hand-sumo timing minigame, all through DOTween tweens tied
 * to this GameObject's lifetime. CountDown shows a numbered countdown and a Go banner before play.
 * Play shrinks the two note circles toward zero over the timing window and reports when the left
 * one finishes; StopNote freezes them where they are and PlayPushEffect animates a press. Rewind
 * and its helpers restore the frames, notes, hearts and countdown so a round can start again,
 * using the note scale captured in Start as the reset size.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Cysharp.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using DRAVOVIA;

namespace DRAVOVIA.Bar.MiniGame
{
    internal class HandSumoUI : MonoBehaviour
    {
        /// <summary>
        /// Hand objects that PlayPushEffect pulses on each press.
        /// </summary>
        [SerializeField] private GameObject	                                    m_leftHand          = null;
        [SerializeField] private GameObject	                                    m_rightHand         = null;
                         /// <summary>
                         /// Handles to the running note-shrink tweens, kept so StopNote can pause
                         /// them; they are null until Play has run.
                         /// </summary>
                         private TweenerCore<Vector3, Vector3, VectorOptions>   m_leftTweenerCore   = null;
                         private TweenerCore<Vector3, Vector3, VectorOptions>   m_rightTweenerCore  = null;
        [SerializeField] private Image                                          m_leftHandFrame     = null;
        [SerializeField] private Image                                          m_rightHandFrame    = null;
        [SerializeField] private Image                                          m_leftNote          = null;
        [SerializeField] private Image                                          m_rightNote         = null;
        [SerializeField] private Image                                          m_leftHitEffect     = null;
        [SerializeField] private Image                                          m_rightHitEffect    = null;
        [SerializeField] private ResultEffect                                   m_goodEffect        = null;
        [SerializeField] private ResultEffect                                   m_badEffect         = null;
        [SerializeField] private Image                                          m_countDownCircle   = null;
        [SerializeField] private Image                                          m_countDownNumber   = null;
        [SerializeField] private Image                                          m_countDownGo       = null;
        /// <summary>
        /// Indexed by the countdown value, so it needs at least COUNT_DOWN_START_VALUE + 1 (three)
        /// sprites; index 2 is shown first and index 0 last.
        /// </summary>
        [SerializeField] private List<Sprite>                                   m_countDownNumberSprite;
        
        /// <summary>
        /// Scale of the left note at Start; ResetNote restores both notes to it, so both are
        /// expected to begin at the same scale.
        /// </summary>
        private Vector3  m_baseSize;
        
        /// <summary>
        /// Used as the length of most short animations and also as the x/y punch strength of the
        /// countdown digit.
        /// </summary>
        private const float BASE_DURATION            = 0.2f;
        private const float HAND_FRAME_END_SCALE     = 0.25f;
        private const float HIT_EFFECT_END_SCALE     = 2f;
        private const float HIT_EFFECT_DELAY         = 0.2f;
        /// <summary>
        /// The loop runs from this value down to 0, giving three one-second steps (2, 1, 0).
        /// </summary>
        private const int   COUNT_DOWN_START_VALUE   = 2;

        /// <summary>
        /// Initialize
        /// </summary>
        void Start()
        {
            // Captured before any Play tween has shrunk the note, so later resets have the full
            // size to return to.
            m_baseSize = m_leftNote.transform.localScale;
        }
        
        /// <summary>
        /// カウントダウン
        /// </summary>
        public async UniTask CountDown(CancellationToken cts)
        {
            int countDown = COUNT_DOWN_START_VALUE;
            GBSystem.Instance.PlaySE(SoundManager.SE.CountDown);

            while (0 <= countDown)
            {
                // Shows the digit for the current step: 2, then 1, then 0.
                m_countDownNumber.sprite = m_countDownNumberSprite[countDown];
                
                // Not awaited; the digit pulse runs alongside the one-second circle drain.
                m_countDownNumber.transform.DOPunchScale(new Vector3(BASE_DURATION, BASE_DURATION, 0f), BASE_DURATION, 10, 1f)
                                            .SetLink(gameObject)
                                            .Play()
                                            .ToUniTask(TweenCancelBehaviour.Kill, cts)
                                            .Forget();

                // Awaiting the one-second drain paces the loop; KillAndCancelAwait means a
                // cancelled token also cancels this await and stops the countdown.
                await m_countDownCircle.DOFillAmount(0f, 1f)
                                            .Play()
                                            .SetLink(gameObject)
                                            .ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, cts);

                // Refills the circle so the next step drains from full again.
                m_countDownCircle.fillAmount = 1f;

                countDown--;
            }

            // Hides the number and circle before the Go banner; RewindCountDown shows them again.
            m_countDownCircle.gameObject.SetActive(false);
            m_countDownNumber.gameObject.SetActive(false);
            GBSystem.Instance.PlaySE(SoundManager.SE.Minigame_Start);

            // Go fades in over 0.2 s with a joined punch; the joined fade-out carries a 1 s delay,
            // so it runs from about 1.0 s to 1.2 s and the await ends at about 1.2 s.
            await DOTween.Sequence()
                        .Append(m_countDownGo.DOFade(1f, BASE_DURATION))
                        .Join(m_countDownGo.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0f), BASE_DURATION, 10, 1f))
                        .Join(m_countDownGo.DOFade(0f, BASE_DURATION).SetDelay(1f))
                        .SetLink(gameObject)
                        .Play()
                        .ToUniTask(TweenCancelBehaviour.Kill, cts);
        }

        /// <summary>
        /// カウントダウンの巻き戻し
        /// </summary>
        public void RewindCountDown()
        {
            m_countDownCircle.gameObject.SetActive(true);
            m_countDownNumber.gameObject.SetActive(true);
            // Puts back the first digit and a full circle, matching the state at the start of
            // CountDown.
            m_countDownNumber.sprite = m_countDownNumberSprite[COUNT_DOWN_START_VALUE];
            m_countDownCircle.fillAmount = 1f;
        }

        /// <summary>
        /// 手の円を更新
        /// </summary>
        public void UpdateNote(Color color)
        {
            // Sets the whole colour, alpha included, so a note faded out by PlayPushEffect becomes
            // visible again only if the new colour is opaque.
            m_leftNote.color = color;
            m_rightNote.color  = color;
        }

        /// <summary>
        /// サークルの表示を操作
        /// </summary>
        private void setNoteActive(bool isActive)
        {
            m_leftNote.gameObject.SetActive(isActive);
            m_rightNote.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// サークルの再生
        /// </summary>
        public void Play(float time, System.Action action = null)
        {
            // Notes are hidden by ResetNote, so they are shown before shrinking.
            setNoteActive(true);

            // Shrinks linearly to zero over time seconds; only this left tween carries the
            // callback, so action fires once per Play even though both notes shrink.
            m_leftTweenerCore = m_leftNote.transform.DOScale(Vector3.zero, time)
                                        .SetEase(Ease.Linear)
                                        .Play()
                                        .OnComplete(() => action?.Invoke())
                                        .SetLink(gameObject);

            m_rightTweenerCore = m_rightNote.transform.DOScale(Vector3.zero, time)
                                        .SetEase(Ease.Linear)
                                        .Play()
                                        .SetLink(gameObject);
        }

        /// <summary>
        /// サークルの停止
        /// </summary>
        public void StopNote()
        {
            // Pausing rather than killing leaves each note at the size it had when the player
            // pressed.
            m_leftTweenerCore.Pause();
            m_rightTweenerCore.Pause();
        }

        /// <summary>
        /// ボタンが押された時の演出
        /// </summary>
        public void PlayPushEffect()
        {
            // Scale to 0.25 and back with two Yoyo loops takes 0.4 s; only then does the matching
            // note fade out.
            m_leftHand.transform
                .DOScale(HAND_FRAME_END_SCALE, BASE_DURATION)
                .SetLoops(2, LoopType.Yoyo)
                .Play()
                .OnComplete(() => 
                    {
                        m_leftNote.DOFade(0f, BASE_DURATION).Play().SetLink(gameObject);
                    })
                .SetLink(gameObject);

            m_rightHand.transform
                .DOScale(HAND_FRAME_END_SCALE, BASE_DURATION)
                .SetLoops(2, LoopType.Yoyo)
                .Play()
                .OnComplete(
                    () => 
                    {
                        m_rightNote.DOFade(0f, BASE_DURATION).Play().SetLink(gameObject);
                    })
                .SetLink(gameObject);

            // The hit effect grows to 2x over 0.4 s while its fade starts at 0.2 s, so it vanishes
            // as it reaches full size.
            DOTween.Sequence()
                    .Append(m_leftHitEffect.transform.DOScale(HIT_EFFECT_END_SCALE, 0.4f))
                    .Join(m_leftHitEffect.DOFade(0f, BASE_DURATION).SetDelay(HIT_EFFECT_DELAY))
                    .OnComplete(
                        () =>
                        {
                            // Returns the effect to zero scale and opaque white so the next press
                            // starts from a hidden, unfaded state.
                            m_leftHitEffect.transform.localScale = Vector3.zero;
                            m_leftHitEffect.color = Color.white;
                        }
                    )
                    .Play()
                    .SetLink(gameObject);

            DOTween.Sequence()
                    .Append(m_rightHitEffect.transform.DOScale(HIT_EFFECT_END_SCALE, 0.4f))
                    .Join(m_rightHitEffect.DOFade(0f, BASE_DURATION).SetDelay(HIT_EFFECT_DELAY))
                    .OnComplete(
                        () => 
                        {
                            m_rightHitEffect.transform.localScale = Vector3.zero;
                            m_rightHitEffect.color = Color.white;
                        }
                    )
                    .Play()
                    .SetLink(gameObject);
        }

        /// <summary>
        /// ボタン枠のフェードアウト
        /// </summary>
        public void HandFrameFade()
        {
            // Both frames fade out over 0.2 s; Rewind brings their alpha back to 1.
            m_leftHandFrame.DOFade(0f, BASE_DURATION).Play().SetAutoKill(true);
            m_rightHandFrame.DOFade(0f, BASE_DURATION).Play().SetAutoKill(true);
        }

        /// <summary>
        /// ハートのエフェクト
        /// </summary>
        public void RewindHeartEffect()
        {
            GBSystem.Instance.RewindHeart();
        }
            
        /// <summary>
        /// 成功時の演出
        /// </summary>
        public async UniTask PlaySuccessEffect(CancellationToken cts)
        {
            // Hearts are played before the good effect is awaited, so both run together.
            GBSystem.Instance.PlayHeartAll();

            await m_goodEffect.Play(cts);
        }

        /// <summary>
        /// 失敗時の演出
        /// </summary>
        public async UniTask PlayFaildEffect(CancellationToken cts)
        {
            await m_badEffect.Play(cts);
        }

        /// <summary>
        /// 円を初期化
        /// </summary>
        public void ResetNote()
        {
            // Hides both notes and restores m_baseSize; running tweens are not stopped here.
            setNoteActive(false);

            m_leftNote.transform.localScale   = m_baseSize;
            m_rightNote.transform.localScale  = m_baseSize;
        }

        /// <summary>
        /// すべての演出を巻き戻し
        /// </summary>
        public void Rewind()
        {
            // A zero-length fade sets the frame alpha straight back to 1.
            m_leftHandFrame.DOFade(1f, 0f).Play().SetAutoKill(true);
            m_rightHandFrame.DOFade(1f, 0f).Play().SetAutoKill(true);

            // Order: frames, then notes, hearts and countdown visuals, leaving everything as
            // before CountDown and Play.
            ResetNote();
            GBSystem.Instance.RewindHeart();
            RewindCountDown();
        }
    }
}
