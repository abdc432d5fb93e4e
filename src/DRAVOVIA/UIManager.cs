/*
 * Coordinates the in-game HUD: the conversation window, money, charge, hearts, drunk effect and
 * likability panels. GBUpdate polls input so the player can hide or restore the UI while a
 * conversation is running. While the UI is hidden, it also stops the conversation from advancing.
 * SetActive applies the visibility flag to the conversation window, and to other panels depending
 * on game state. Start records the likability container's resting position; ShowLikabilityUI
 * slides away from it and HideLikabilityUI returns to it.
 */
using UnityEngine;
using System.Collections.Generic;

using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using DRAVOVIA.Game;

namespace DRAVOVIA
{
    class UIManager : GBBehaviour
    {
        [SerializeField] ConversationWindow m_conversationWindow;
        [SerializeField] Bar.MoneyUI m_moneyUI;
        [SerializeField] Bar.ChargeUI m_chargeUI;
        [SerializeField] private HeartManager m_heartManager;
        [SerializeField] private DrunkEffect m_drunkEffect;

        [SerializeField] GameObject m_likabilityUIContainer;
        [SerializeField] private List<LikabilityUI> m_likabilityUI;

        private bool m_isUIActive;
        private Vector3 m_likabilityUIStartPos;

        void Start()
        {
            // The UI counts as visible until a toggle or SetActive changes it.
            m_isUIActive = true;
            m_likabilityUIStartPos = m_likabilityUIContainer.transform.localPosition;
        }

        public void Setup()
        {
            m_heartManager.Setup();
            
            // AddTo(this) ties the language subscription to this component's lifetime.
            GBSystem.Instance.RefSaveData().OnLanguageChanged().Subscribe(_=> 
            {
                m_conversationWindow.OnLanguageChanged();
            }).AddTo(this);

            
        }

        protected override async UniTask GBUpdate()
        {
            if(GBSystem.Instance == null)
                return;

            // While a confirm dialog is open, neither toggling nor conversation updates happen.
            if(GBSystem.Instance.GetConfirmDialog().IsActive())
                return;

            bool isChange = false;
            // Toggling only applies while a conversation is unfinished, no conjunction
            // conversation is active, and the tutorial is done.
            if (!m_conversationWindow.IsDone && !m_conversationWindow.IsConjunctionConversationActive() && GBSystem.Instance.IsTutorialDone())
            {
                // When the UI is visible, only B or Delete hides it. When it is hidden, any of A,
                // B, X, Y or Delete brings it back.
                if (m_isUIActive)
                {
                    if (GBInput.BTriggered || GBInput.DeleteTriggered)
                        isChange = true;
                }
                else
                    if (GBInput.ATriggered || GBInput.BTriggered || GBInput.XTriggered || GBInput.YTriggered || GBInput.DeleteTriggered)
                    isChange = true;

            }

            if(isChange)
                SetActive(!m_isUIActive);

            // A hidden UI freezes the conversation, because UpdateRoutine is skipped.
            if (!m_isUIActive)
                return;

            // A press that just restored the UI is not also passed to the conversation. For
            // example, pressing A while hidden shows the window without advancing the text.
            if (isChange && m_isUIActive)
                return;
            
            m_conversationWindow.UpdateRoutine();
        }

        public void SetActive(bool active)
        {
            m_isUIActive = active;

            m_conversationWindow.gameObject.SetActive(m_isUIActive);
            
            // The conversation window always follows the flag. The other panels change only in
            // game and outside the epilogue and ASMR. The charge panel changes only in the bar,
            // and likability only when a scouter is owned.
            if(!GBSystem.Instance.IsIngame)
                return;
            
            if(GBSystem.Instance.IsEpilogue)
                return;

            if (GBSystem.Instance.IsASMR)
                return;

            SetActiveMoneyUI(m_isUIActive);

            if (GBSystem.Instance.RefGameData().IsInBar())
            {
                SetActiveChargeUI(m_isUIActive);
                
                if (GBSystem.Instance.RefGameData().HasScouter())
                    setActiveLikabilityUI(m_isUIActive);
            }
        }

        /// <summary>
        /// Changes only the flag that GBUpdate checks, leaving every UI object as it is.
        /// </summary>
        public void SetActiveStateOnly(bool active)
        {
            m_isUIActive = active;
        }

        /// <summary>
        /// 대화창 설정.
        /// </summary>
        /// <param name="begin">시작 메시지그룹</param>
        /// <param name="end">끝나는 메시지그룹(끝지점도 표시함)</param>
        public void SetConversationWindow(MSGGROUP begin, MSGGROUP end, bool ASMR)
        {
            m_conversationWindow.Setup(begin, end, ASMR);
        }

        /// <summary>
        /// 대화창 표시.
        /// </summary>
        public void ShowConversationWindow()
        {
            m_conversationWindow.DisplayWindow();
        }

        /// <summary>
        /// 대화창 숨김.
        /// </summary>
        public void HideConversationWindow()
        {
            m_conversationWindow.HideWindow();
        }

        public int GetLastConversationChoice()
        {
            return m_conversationWindow.GetLastChoice();
        }

        public bool IsConversationDone()
        {
            return m_conversationWindow.IsDone;
        }

        public void ForceFinishConversation()
        {
            m_conversationWindow.ForceFinish();
        }

        public bool IsConversate(CharID id)
        {
            return m_conversationWindow.IsConversate(id);
        }

        public void SetActiveMoneyUI(bool active)
        {
            m_moneyUI.SetActive(active);
        }

        public void SetActiveChargeUI(bool active)
        {
            m_chargeUI.gameObject.SetActive(active);
        }

        public void PlayHeartLowState()
        {
            m_heartManager.PlayLowState();
        }

        public void PlayHeartMiddleState()
        {
            m_heartManager.PlayMiddleState();
        }

        public void PlayHeartAll()
        {
            m_heartManager.PlayAll();
        }

        public void RewindHeart()
        {
            m_heartManager.Rewind();
        }
        
        public bool IsDrunkEffectActive()
        {
            return m_drunkEffect.IsActive();
        }

        public void ShowDrunkEffect()
        {
            m_drunkEffect.Show();
        }

        public void HideDrunkEffect()
        {
            m_drunkEffect.Hide();
        }

        public async UniTask ShowLikabilityUI()
        {
            if (!GBSystem.Instance.RefGameData().HasScouter())
                return;

            Vector3 startPos = m_likabilityUIStartPos;
            setActiveLikabilityUI(true);
            
            // Fills the first three panels with CharID 0, 1 and 2, so m_likabilityUI needs at
            // least three entries.
            for (int i = 0; i < 3; i++)
                m_likabilityUI[i].Setup(GBSystem.Instance.RefGameData().GetLikability((CharID)i));

            // Waits one frame after activating the container before its width is read.
            await UniTask.DelayFrame(1);
            // The slide distance is the container width plus 30. A width of 200 moves it to
            // startPos.x + 230.
            float width = m_likabilityUIContainer.GetComponent<RectTransform>().rect.width + 30f;
            // Forget lets the method return without waiting for the slide to finish.
            m_likabilityUIContainer.transform.DOLocalMoveX(startPos.x + width, 0.2f).SetAutoKill(true).Play().ToUniTask().Forget();
            
        }

        public void HideLikabilityUI()
        {
            // hide 단계 생략. 곧 off 될것이므로 의미 없음
            setActiveLikabilityUI(false);
            // Stops any slide still in progress so it cannot overwrite the reset to the resting
            // position.
            m_likabilityUIContainer.transform.DOKill();
            m_likabilityUIContainer.transform.localPosition = m_likabilityUIStartPos;
        }

        private void setActiveLikabilityUI(bool active)
        {
            m_likabilityUIContainer.SetActive(active);
        }

        public void UpdateLikabilityUI(CharID id, float value)
        {
            // The panel is picked by the CharID's integer value, which matches the order
            // ShowLikabilityUI fills them in.
            m_likabilityUI[(int)id].Set(value, 0.5f);
        }

    }
}
