/*
 * Runs the on-screen side of a pose-and-photo mini game and holds no game logic. Setup builds one
 * pose button per motion and shows the panel with the camera frame hidden. StartPoseSelect and
 * StartCheki then switch between the pose window and the camera frame with zoom and center icons.
 * Flash and ShowCheki play the shutter and reveal the saved photo for a slot, and Teardown fades
 * everything out and destroys the buttons. m_items is created by Setup and read by SetSelected and
 * Teardown, so Setup must run before them.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DRAVOVIA.ListSelector;
using DRAVOVIA.Scene;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using static DRAVOVIA.Scene.EnvSceneBase;

namespace DRAVOVIA.Bar.MiniGame
{
    /// <summary>
    /// チェキUI
    /// </summary>
    class ChekiUI : MonoBehaviour
    {
        [SerializeField]
        private ChekiPoseItem m_itemPrefab = null;
        [SerializeField]
        private GameObject m_itemsRoot = null;
        /// <summary>
        /// Null until Setup runs, then holds one item per motion in list order, so a list index is
        /// also the index given to SetIndex and compared in SetSelected.
        /// </summary>
        private List<ChekiPoseItem> m_items = null;

        /// <summary>
        /// 残り時間の入れ物
        /// </summary>
        [SerializeField]
        private GameObject m_restTime = null;

        /// <summary>
        /// 残り時間テキスト
        /// </summary>
        [SerializeField]
        private TextLabel m_restTimeText = null;

        /// <summary>
        /// ポーズ選択ウィンドウ
        /// </summary>
        [SerializeField]
        private CanvasGroup m_window = null;

        /// <summary>
        /// 撮影処理
        /// </summary>
        [SerializeField]
        private CanvasGroup m_frame = null;

        /// <summary>
        /// ズーム表示
        /// </summary>
        [SerializeField]
        private GameObject m_zoomGroup = null;

        /// <summary>
        /// ズームアイコン
        /// </summary>
        [SerializeField]
        private Image m_zoomIcon = null;

        /// <summary>
        /// センターアイコン
        /// </summary>
        [SerializeField]
        private Image m_centerIcon = null;

        /// <summary>
        /// 撮影フラッシュ
        /// </summary>
        [SerializeField]
        private Image m_flash = null;

        /// <summary>
        /// チェキグループ
        /// </summary>
        [SerializeField]
        private CanvasGroup m_chekiGroup = null;

        /// <summary>
        /// チェキアイテム
        /// </summary>
        [SerializeField]
        private ChekiItem m_cheki = null;

        /// <summary>
        /// フェード時間
        /// </summary>
        private const float FADE_TIME = 0.2f;

        /// <summary>
        /// セットアップ
        /// </summary>
        /// <param name="enterAction"></param>
        /// <param name="clickAction"></param>
        /// <param name="motionList"></param>
        public void Setup(Action<int> enterAction, Action clickAction, List<EnvSceneBase.MOTION> motionList)
        {
            m_items = new List<ChekiPoseItem>();

            // アイテムの位置調整
            // 全体の高さ
            float fullHeight = 450.0f - -450.0f;
            // アイコンの高さ
            float iconHeight = 60.0f;
            // 間隔(上から)
            float spacingFirst = (fullHeight - iconHeight * Cheki.ALL_POSE_COUNT) / (Cheki.ALL_POSE_COUNT + 1);
            // 間隔(それ以降のアイコン)
            float spacing = (fullHeight - spacingFirst * 2.0f) / (Cheki.ALL_POSE_COUNT - 1);
            // Slots are laid out over a 900-unit column from 450 to -450 using
            // Cheki.ALL_POSE_COUNT rather than motionList.Count, so a shorter motion list fills
            // only the top slots. For example, with a count of 5, spacingFirst = (900 - 300) / 6 =
            // 100 and spacing = (900 - 200) / 4 = 175.
            for (int i = 0; i < motionList.Count; i++)
            {
                ChekiPoseItem item = Instantiate(m_itemPrefab, m_itemsRoot.transform);
                // With that example, i = 0..4 gives y = 350, 175, 0, -175, -350, a layout that is
                // symmetric about the center.
                float height = (450.0f - spacingFirst) - (spacing * i);
                item.transform.localPosition = new Vector3(0, height, 0);
                item.Setup(motionList[i].GetText());
                item.SetIndex(i);
                // Every item gets the same two callbacks, and the index set just before is what
                // enterAction is expected to receive.
                item.SetCallBack(enterAction, clickAction);

                m_items.Add(item);
            }

            gameObject.SetActive(true);

            // The camera frame stays hidden until StartCheki turns it on.
            m_frame.gameObject.SetActive(false);
        }

        /// <summary>
        /// 後始末
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        public async UniTask Teardown(CancellationToken cts)
        {
            // Both fades run at once. If cts is cancelled first, the await throws and the steps
            // after it do not run.
            await UniTask.WhenAll(
                m_frame.DOFade(0.0f, FADE_TIME).Play().SetLink(gameObject).ToUniTask(),
                m_chekiGroup.DOFade(0.0f, FADE_TIME).SetLink(gameObject).Play().ToUniTask()
                ).AttachExternalCancellation(cts);

            // Relies on Setup having filled m_items, and clearing the list lets a later Setup
            // start from an empty set.
            m_items.ForEach(x => Destroy(x.gameObject));
            m_items.Clear();

            m_cheki.PurgeTexture();

            gameObject.SetActive(false);
        }

        /// <summary>
        /// ウィンドウフェードイン
        /// </summary>
        public void FadeInWindow()
        {
            // Resets the window to y = -50 and alpha 0 before tweening, so each fade-in slides up
            // 50 units from the spot FadeOutWindow leaves it in.
            Vector3 pos = m_window.transform.localPosition;
            pos.y = -50.0f;
            m_window.transform.localPosition = pos;
            m_window.transform.DOLocalMoveY(0.0f, FADE_TIME, false).SetLink(gameObject).Play();
            m_window.alpha = 0.0f;
            m_window.DOFade(1.0f, FADE_TIME).SetLink(gameObject).Play();
            m_window.gameObject.SetActive(true);
        }

        /// <summary>
        /// ウィンドウフェードアウト
        /// </summary>
        public void FadeOutWindow()
        {
            // Deactivation waits for the fade's OnComplete, so the window stays visible while it
            // fades. SetLink ties the tween to this object's lifetime.
            m_window.transform.DOLocalMoveY(-50.0f, FADE_TIME, false).SetLink(gameObject).Play();
            m_window.DOFade(0.0f, FADE_TIME).OnComplete(() =>
            {
                m_window.gameObject.SetActive(false);
            }).SetLink(gameObject).Play();
        }

        /// <summary>
        /// ポーズ選択開始
        /// </summary>
        public void StartPoseSelect()
        {
            FadeInWindow();
            // The frame and the photo group each turn off only after their fade finishes, so
            // leaving the shot view reads as a fade rather than a cut.
            m_frame.DOFade(0.0f, FADE_TIME).OnComplete(() =>
            {
                m_frame.gameObject.SetActive(false);
            }).SetLink(gameObject).Play();

            m_chekiGroup.DOFade(0.0f, FADE_TIME).OnComplete(() =>
            {
                m_chekiGroup.gameObject.SetActive(false);
            }).SetLink(gameObject).Play();
            // Takes the same FADE_TIME as the fades started above.
            GBSystem.Instance.SetDisableInputTime(FADE_TIME);

            // Highlights the first pose each time selection restarts.
            SetSelected(0);
        }

        /// <summary>
        /// チェキ撮影開始
        /// </summary>
        public void StartCheki()
        {
            FadeOutWindow();
            m_zoomGroup.gameObject.SetActive(true);
            m_centerIcon.gameObject.SetActive(true);
            // The frame is activated at alpha 0 so its fade-in starts from fully transparent, even
            // after an earlier fade left it partly visible.
            m_frame.gameObject.SetActive(true);
            m_frame.alpha = 0.0f;
            m_frame.DOFade(1.0f, FADE_TIME).SetLink(gameObject).Play();
            GBSystem.Instance.SetDisableInputTime(FADE_TIME);
        }

        /// <summary>
        /// 残り時間表示
        /// </summary>
        /// <param name="time"></param>
        public void SetRestTimeText(float time)
        {
            // Rounds up to whole seconds, so 2.1 seconds left shows as 3, and only reaches 0 at
            // exactly zero.
            m_restTimeText.SetStringTag(Math.Ceiling(time).ToString("0"));
            m_restTimeText.Set(MSGID.BAR_CHEKI_REST_TIME);
        }

        /// <summary>
        /// 選択ポーズ表示
        /// </summary>
        /// <param name="sel"></param>
        public void SetSelected(int sel)
        {
            // Exactly one item is highlighted when sel is in range. A sel outside 0..Count-1
            // clears every highlight.
            for (int i = 0; i < m_items.Count; i++)
            {
                m_items[i].SetSelected(i == sel);
            }
        }

        /// <summary>
        /// ズームレベル設定
        /// </summary>
        /// <param name="level"></param>
        public void SetZoomLevel(float level)
        {
            // Maps level 0 to x = 288 and 1 to x = -288, so 0.5 centers the icon. Mathf.Lerp
            // clamps level to that range.
            m_zoomIcon.transform.localPosition = new Vector3(Mathf.Lerp(288, -288, level), 0, 0);
        }

        /// <summary>
        /// ズームUI非表示
        /// </summary>
        public void HideZoomUI()
        {
            m_zoomGroup.gameObject.SetActive(false);
            m_centerIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// フラッシュ
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        public async UniTask Flash(CancellationToken cts)
        {
            GBSystem.Instance.PlaySE(SoundManager.SE.Shutter);
            // Color.white also sets alpha to 1, so each flash starts fully opaque and fades to
            // clear over FADE_TIME.
            m_flash.color = Color.white;
            await m_flash.DOFade(0.0f, FADE_TIME).SetLink(gameObject).Play().ToUniTask(cancellationToken: cts);
            // Holds 300 ms after the flash, so awaiting Flash takes about half a second in total.
            await UniTask.Delay(300, cancellationToken: cts);
        }

        /// <summary>
        /// チェキ表示場所調整
        /// </summary>
        public void ChangeChekiPos()
        {
            // Uses a different spot from ShowCheki (-600, 120 instead of -685, 0) and a uniform
            // scale that also sets z, so calling it after ShowCheki moves the photo.
            m_cheki.transform.localScale = Vector3.one * 1.6f;
            m_cheki.transform.localPosition = new Vector3(-600.0f, 120.0f, 0.0f);
        }

        /// <summary>
        /// チェキ表示
        /// </summary>
        /// <param name="slot"></param>
        public void ShowCheki(int slot)
        {
            m_frame.DOFade(0.0f, FADE_TIME).OnComplete(() =>
            {
                m_frame.gameObject.SetActive(false);
            }).SetLink(gameObject).Play();

            m_chekiGroup.gameObject.SetActive(true);
            // The group is not reset to alpha 0 here. It fades in from whatever alpha
            // StartPoseSelect or Teardown left it at.
            m_chekiGroup.DOFade(1.0f, FADE_TIME).SetLink(gameObject).Play();

            // Loads the photo for the given slot from the game data before positioning it.
            m_cheki.SetupCheki(GBSystem.Instance.RefGameData(), slot);
            m_cheki.SetNewLabelActive(false);
            m_cheki.transform.localScale = new Vector3(1.6f, 1.6f, 1.0f);
            m_cheki.transform.localPosition = new Vector3(-685.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// 画像表示
        /// </summary>
        public void ShowGraffiti()
        {
            m_cheki.ShowGraffiti();
        }

        /// <summary>
        /// 画像非表示
        /// </summary>
        public void HideGraffiti()
        {
            m_cheki.HideGraffiti();
        }
    }
}
