/*
 * Runs a paged tutorial window for one TutorialType. Setup reads that type's entry from the
 * tutorial params and creates one TutorialItem and one page marker per description. Show fades the
 * window in. GBUpdate then polls input each tick to move between pages, and playScroll slides the
 * item strip. Exit fades the window out, destroys the created instances and saves the tutorial as
 * complete, so Setup must run again before the next Show.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;

using DRAVOVIA.Game.Params;

namespace DRAVOVIA
{
    public class TutorialWindow : GBBehaviour
    {

        [SerializeField] private CanvasGroup m_canvasGroup;
        [SerializeField] private Image m_window;
        [SerializeField] private TextLabel m_titleText;
        [SerializeField] private TutorialItem m_tutorialItem;
        [SerializeField] private Image m_page;
        [SerializeField] private GameObject m_tutorialItemContainer;
        [SerializeField] private GameObject m_pageContainer;
        [SerializeField] private GameObject m_leftArrow;
        [SerializeField] private GameObject m_rightArrow;

        /// <summary>
        /// Starts true so GBUpdate, OnRightArea and OnLeftArea ignore input until Setup has run.
        /// </summary>
        bool m_isDone = true;

        private List<TutorialItem> m_tutorialItems;
        private List<Image> m_pages;

        private bool m_isPlaying;
        private int m_select;
        private int m_selectCount;
        private float m_distance;
        public bool IsDone { get { return m_isDone; } }


        TutorialType m_tutorialType;

        private static readonly Color GRAY = new Color32(68, 68, 68, 102);
        private static readonly Color ORANGE = new Color32(210, 142, 11, 255);

        private Tweener m_exitTween;

        public void Setup(TutorialType tutorialType)
        {
            // An exit fade may still be running when a new tutorial is set up. Killing it stops
            // its OnComplete from later hiding the window and moving the strip, so the position
            // reset that callback would do is done here instead.
            if (m_exitTween != null)
            {
                m_exitTween.Kill();
                m_exitTween = null;

                m_tutorialItemContainer.transform.localPosition = Vector3.zero;
            }

            m_isDone = false;
            m_tutorialType = tutorialType;

            TutorialParam param = GBSystem.Instance.RefTutorialParams().TutorialParam[(int)tutorialType];
  
            m_isPlaying = false;
            m_select = 0;
            m_selectCount = param.DescriptionIDs.Count;
            // Pages are scrolled one template-item width apart. With a width of 800, page 2 sits
            // at x = -1600.
            m_distance = m_tutorialItem.GetComponent<RectTransform>().rect.width;

            m_titleText.Set(param.Title);

            m_tutorialItems = new List<TutorialItem>();
            m_pages = new List<Image>();

            // Runs with m_select at 0, so the left arrow is hidden, and the right arrow is hidden
            // too when there is only one page.
            showArrow();
            for (int i = 0; i < m_selectCount; i++)
            {
                TutorialItem t = Instantiate(m_tutorialItem,m_tutorialItemContainer.transform);
                // The sprite list is indexed alongside DescriptionIDs, so it needs at least as
                // many entries.
                t.Setup(param.DescriptionIDs[i], param.GetSpriteList()[i]);
                m_tutorialItems.Add(t);

                Image image = Instantiate(m_page,m_pageContainer.transform);
                image.gameObject.SetActive(true);
                m_pages.Add(image);
            }
        }

        
        void updateFooter(bool isStackable)
        {
            // The last page gets its own footer type; on any other page the normal tutorial footer
            // is shown.
            GBSystem.Instance.GetFooter().Show(m_select == m_selectCount - 1 ? FooterType.TutorialLastPage  : FooterType.Tutorial,isStackable);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            m_canvasGroup.DOFade(1f,0.5f).Play();

            GBSystem.Instance.PlaySE(SoundManager.SE.Dialog);
            updateFooter(true);
        }

        protected override async UniTask GBUpdate()
        {
            if(m_isDone)
                return;

            if (GBInput.RightTriggered || GBInput.ATriggered)
                onNext();
            else if (GBInput.LeftTriggered || GBInput.BTriggered)
                onBack();
            

            // Recolours every marker on each tick, so the current page is orange and all others
            // are gray.
            for (int i = 0; i < m_pages.Count; i++)
                m_pages[i].color = (i == m_select) ? ORANGE : GRAY;    
        }

        /// <summary>
        /// Callers change m_select before calling, so the arrows, the footer and the scroll target
        /// all reflect the new page.
        /// </summary>
        void playScroll(int direction)
        {
            GBSystem.Instance.PlaySE(SoundManager.SE.Select_2);
            showArrow();
            updateFooter(false);
            // If the previous slide or arrow punch is still playing, it jumps to its end state.
            // The new tween then starts from a settled position.
            if (m_isPlaying)
            {
                m_tutorialItemContainer.transform.DOComplete();
                m_leftArrow.transform.DOComplete();
                m_rightArrow.transform.DOComplete();
            }

            m_isPlaying = true;

            if (direction > 0)
                m_rightArrow.transform.DOPunchScale(new Vector3(0.2f,0.2f,0),0.1f).Play();
            else
                m_leftArrow.transform.DOPunchScale(new Vector3(0.2f,0.2f,0),0.1f).Play();

            m_tutorialItemContainer.transform.DOLocalMoveX(-m_distance * m_select,0.2f).Play().OnComplete(()=> 
            {
                m_isPlaying = false;
            });
        }
        

        void showArrow()
        {
            m_leftArrow.gameObject.SetActive(m_select != 0);
            m_rightArrow.gameObject.SetActive(m_select != m_selectCount - 1);
        }

        /// <summary>
        /// The guard stops a second Exit from playing the sound, restoring the footer and fading
        /// again.
        /// </summary>
        public void Exit()
        {
            if(m_isDone)
                return;

            GBSystem.Instance.PlaySE(SoundManager.SE.Cancel);
            GBSystem.Instance.GetFooter().ShowPreFooter(1);

            // Set before the fade starts, so input is ignored while the window fades out.
            m_isDone = true;

            m_exitTween = m_canvasGroup.DOFade(0f,0.5f).Play().OnComplete(()=>
            {
                gameObject.SetActive(false);
                m_tutorialItemContainer.transform.localPosition = Vector3.zero;
            });

            // The instances are destroyed at once rather than after the fade. Setup creates fresh
            // lists next time.
            m_tutorialItems.ForEach(x=>Destroy(x.gameObject));
            m_tutorialItems.Clear();

            m_pages.ForEach(x=>Destroy(x.gameObject));
            m_pages.Clear();

            GBSystem.Instance.RefSaveData().SetCompleteTutorial(m_tutorialType);
        }

        void onNext()
        {
            m_select += 1;
            // Advancing past the last page closes the window, so A or Right on the final page
            // exits.
            if (m_select >= m_selectCount)
            {
                Exit();
                return;
            }

            playScroll(1);
            
        }
        
        void onBack()
        {
            // Going back from the first page clamps to 0 and plays no sound or scroll.
            m_select -= 1;
            if (m_select < 0)
            {
                m_select = 0;
                return;
            }

            playScroll(-1);
        }

        /// <summary>
        /// Does the same as Right/A input, with the same guard against running before Setup or
        /// after Exit.
        /// </summary>
        public void OnRightArea()
        {
            if(m_isDone)
                return;
            onNext();
        }

        public void OnLeftArea()
        {
            if(m_isDone)
                return;
            onBack();
        }
    }
}
