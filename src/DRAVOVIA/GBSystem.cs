/*
 * Acts as the game's single persistent hub: other code reaches it through the static Instance, set
 * by Setup and kept across scene loads, to get account, save, message and game data, the
 * inspector-assigned parameter assets, and the UI, sound and fade components. Start-up has two
 * phases. Setup awaits initialize, which builds the account and save objects and loads data partly
 * on the thread pool. InitializeCannotEnableAsync then sets up scene components and raises
 * m_initialized, which gates Update and the quit prompt. Scene changes fade out, load the new
 * Addressables scene before unloading the old one, reset shared UI and fade back in, while
 * environment scenes are gathered into m_envScenes by EnvSceneType and shown one at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace DRAVOVIA
{
    // GBシステムクラス
    internal class GBSystem : MonoBehaviour
    {
        //
        // インスペクタでシステムの値を設定するプロパティ
        //
        [SerializeField] private DRAVOVIA.Debug_.Debugs m_debug;
        [SerializeField] private SoundManager m_sound;
        [SerializeField] private ScreenFade m_fade;
        [SerializeField] private DRAVOVIA.PauseMenu.PauseMenu m_pauseMenu;
        [SerializeField] private DRAVOVIA.BackLog.BackLog m_backLog;
        [SerializeField] private ConfirmDialog m_confirmDialog;
        /// <summary>
        /// Kept apart from m_confirmDialog and used only by confirmQuit; m_confirmDialog is the one
        /// Save, ShowPauseMenu and GetConfirmDialog refer to.
        /// </summary>
        [SerializeField] private ConfirmDialog m_quitConfirmDialog;
        [SerializeField] private ItemConfirmDialog m_itemConfirmDialog;
        [SerializeField] private LoadingIcon m_loadingIcon;
        [SerializeField] private DRAVOVIA.Game.Params.ScheduleParams m_scheduleParams;
        [SerializeField] private DRAVOVIA.Game.Params.PurchasableParams m_purchasableParams;
        [SerializeField] private DRAVOVIA.Game.Params.AlbumParams m_albumParams;
        [SerializeField] private DRAVOVIA.Game.Params.KeyIconParams m_keyIconParams;
        [SerializeField] private DRAVOVIA.Game.Params.TutorialParams m_tutorialParams;
        [SerializeField] private DRAVOVIA.Game.Params.LikabilityParams m_likabilityParams;
        [SerializeField] private DRAVOVIA.Game.Params.ChekiGraffitiParams m_chekiGraffitiParams;
        [SerializeField] private DRAVOVIA.Game.Params.SalaryParam m_salaryParam;
        [SerializeField] private DRAVOVIA.Game.Params.PaymentParams m_paymentParams;
        [SerializeField] private EventCG m_eventCG;
        [SerializeField] private CrossFade m_crossFade;
        [SerializeField] private Footer m_footer;
        [SerializeField] private UIManager m_uiManager;
        [SerializeField] private TutorialWindow m_tutorialWindow;
        [SerializeField] private LocationUI m_locationUI;
        /// <summary>
        /// Indexed by the integer value of DRAVOVIA.Save.Language in GetFont, so its order in the
        /// inspector must follow that enum; a language past the end of the list makes GetFont
        /// throw.
        /// </summary>
        [SerializeField] private List<TMP_FontAsset> m_tmpFont;
        [SerializeField] private List<Material> m_fontMaterialKorean;

        /// <summary>
        /// Bare scene names compared with the from/to arguments of the scene-change methods; the
        /// Addressables key is built around them as "Scenes/" + name + ".unity".
        /// </summary>
        const string BAR_SCENE = "BarScene";
        const string HOME_SCENE = "HomeScene";
        const string TITLE_SCENE = "TitleScene";

        // シーン
        private List<DRAVOVIA.Scene.EnvSceneBase> m_envScenes = new List<DRAVOVIA.Scene.EnvSceneBase>();

        // 初期化完了判定用
        private ReactiveProperty<bool> m_initialized = new ReactiveProperty<bool>(false);

        // ローカル変数
        DRAVOVIA.Account.Accounts       m_account;        // アカウント情報
        /// <summary>
        /// Assigned in initialize before its first await, then set up and loaded on the thread
        /// pool; every save read and write in this class goes through it.
        /// </summary>
        DRAVOVIA.Save.Saves             m_save;           // セーブ情報
        MessageManager            m_message;        // メッセージマネージャー
        /// <summary>
        /// Created inside the thread-pool work of initializeEnableAsync, so it is null until
        /// Setup's task has finished; Update adds play time to it every frame once initialized.
        /// </summary>
        DRAVOVIA.Game.GameData          m_gameData;       // ゲームデータ

        /// <summary>
        /// Seconds left during which IsInputDisabled reports true; Update counts it down in
        /// unscaled time, so it runs out even while Time.timeScale is zero.
        /// </summary>
        float m_disableInputTime = 0.0f;

        //
        // 現在ロード中のシーンリスト
        //
        Dictionary<string, SceneInstance> m_scenes = new Dictionary<string, SceneInstance>();

        // オーバーライドする衣装種類
        public enum ClothesOverride
        {
            None,
            ForceSwimWear, // リバースで水着
            ForceCasual,   // リバースで私服
            ForceSwimWearOrCasual,  // リバースで水着または私服
            /// <summary>
            /// Num counts the real options and is the modulus in ChangeClothesOverride, so it has
            /// to stay last.
            /// </summary>
            Num
        }

        // 環境シーンの種類
        public enum EnvSceneType
        {
            /// <summary>
            /// The order must match the sceneNames array in SetupEnvScenes, because each value is
            /// used as the index of its scene in m_envScenes.
            /// </summary>
            Hole,
            VipRoom,
            GameRoom,
            Afternoon,
            Evening,
            Night,
            CampFire,
            NightPool,
            /// <summary>
            /// Num is both the number of slots in m_envScenes and the value ToEnvSceneType returns
            /// for a background with no environment scene of its own.
            /// </summary>
            Num
        }

        /// <summary>
        /// Only read through GetClothesOverride and cycled by ChangeClothesOverride; nothing in
        /// this class applies it.
        /// </summary>
        ClothesOverride m_clothesOverride = ClothesOverride.None;

        //
        private ReactiveProperty<bool> m_isIngame = new ReactiveProperty<bool>(false);


        /// <summary>
        /// Plain flags toggled by the Enter/Exit pairs below and read only through their
        /// properties; this class never checks them itself.
        /// </summary>
        bool m_isInASMR = false;
        bool m_isInEpilogue = false;
        /// <summary>
        /// Set and cleared by ReqSaveDataInvalidPopup and CancelSaveDataInvalidPopup and only
        /// reported by IsSaveDataInvalidPopupRequested; showing the popup is left to whoever polls
        /// it.
        /// </summary>
        bool m_reqSaveDataInvalidPopup = false;

        /// <summary>
        /// True only while Save is showing its failure dialog, from before Enter until after Exit.
        /// </summary>
        bool m_forcePauseGBBehaviour = false; // GBの機能を無視して強制ポーズ

        /// <summary>
        /// Guards confirmQuit so that a second quit request arriving while the prompt is on screen
        /// does not open another one.
        /// </summary>
        bool m_inConfirmQuit = false; // 終了確認をしている

        //
        public static GBSystem Instance
        {
            get
            {
                // Null until Setup has run, so anything touching Instance during start-up has to
                // come after Setup is called.
                return s_Instance;
            }
        }

        /// <summary>
        /// Exposes the UniRx ReactiveProperty read-only; a subscriber receives the current value at
        /// once and afterwards only changes, since setting the same value again does not notify.
        /// </summary>
        public IObservable<bool> OnIngame
        {
            get { return m_isIngame; }
        }

        public bool ForcePauseGBBehaviour
        {
            // Lets other code hold back its own behaviour while a save failure is being reported.
            get { return m_forcePauseGBBehaviour; }
        }

        public bool IsInConfirmQuit
        {
            get { return m_inConfirmQuit; }
        }

        //
        private static GBSystem s_Instance = null;

        public static readonly Color SUNDAY_COLOR = new Color32(198, 83, 69, 255);
        public static readonly Color SATURDAY_COLOR = new Color32(98, 133, 203, 255);

        //
        void Start()
        {
            // From here on every quit request, including closing the window, passes through
            // wantsToQuit, which cancels it and opens the prompt instead.
            Application.wantsToQuit += wantsToQuit;
        }

        bool wantsToQuit()
        {
            confirmQuit();
            // Returning false tells Unity to cancel this quit; the real quit happens later in
            // confirmQuit, only after the player agrees.
            return false;
        }

        /// <summary>
        /// Runs as async void from the quit handler, so no caller awaits it and m_inConfirmQuit is
        /// the only guard against overlapping prompts.
        /// </summary>
        async void confirmQuit()
        {
            // Before InitializeCannotEnableAsync has run, the quit is still cancelled by
            // wantsToQuit but no prompt is shown.
            if (!m_initialized.Value)
                return; // 起動時はなにもしない

            if (!m_inConfirmQuit)
            {
                m_inConfirmQuit = true;

                // Both switches are turned on for the prompt's lifetime and turned off again at
                // the end when the player declines.
                m_quitConfirmDialog.SetEnableUpdateInQuit(true);
                m_quitConfirmDialog.SetEnablePointerEventInConfirmQuit(true);
                m_quitConfirmDialog.SetText(MSGID.TITLE_QUIT_CONFIRM);
                m_quitConfirmDialog.Enter();

                // Polled every frame until the player answers; the answer is read before Exit so
                // it is kept once the dialog closes.
                await UniTask.WaitUntil(() => m_quitConfirmDialog.IsSelected());

                var quit = m_quitConfirmDialog.IsYesSelected();

                m_quitConfirmDialog.Exit();

                // Waits for the dialog to finish closing before acting on the answer.
                await UniTask.WaitUntil(() => !m_quitConfirmDialog.IsActive());

                if (quit)
                {
                    // UnityEngine.Random.Range with ints excludes the upper bound, so the id is
                    // one of 0 to NUM-1; the voice name is formatted from the enum name and the
                    // index plus one, e.g. id 2 fills in 3.
                    var id = (DRAVOVIA.Game.CharID)UnityEngine.Random.Range(0, (int)DRAVOVIA.Game.CharID.NUM);
                    PlayVoice(id, string.Format("ACTION_{0}_4{1}01121_0_0_0_TEXT", id, (int)id + 1));
                    // Restores a time scale of 1 in case it was changed elsewhere, before waiting
                    // on the black-out and the voice.
                    UnityEngine.Time.timeScale = 1.0f;
                    await BlackOutAsync();
                    // The quit waits for the voice clip to finish as well as for the fade.
                    await UniTask.WaitUntil(() => !m_sound.GetVoice().isPlaying);

                    // Unsubscribing first is required: otherwise Application.Quit would call
                    // wantsToQuit again, which returns false and cancels the quit.
                    Application.wantsToQuit -= wantsToQuit;
                    Application.Quit();
                }

                // After a "no" answer the switches are reset and the flag cleared, so the next
                // quit request opens a fresh prompt.
                m_quitConfirmDialog.SetEnableUpdateInQuit(false);
                m_quitConfirmDialog.SetEnablePointerEventInConfirmQuit(false);

                m_inConfirmQuit = false;
            }
        }

        public void EnterIngame()
        {
            // Sets the reactive value, which notifies OnIngame subscribers only when it actually
            // changes.
            m_isIngame.Value = true;
        }

        public void ExitIngame()
        {
            m_isIngame.Value = false;
        }

        public bool IsIngame
        {
            get { return m_isIngame.Value; }
        }

        public void EnterASMR() { m_isInASMR = true; }
        public void ExitASMR() { m_isInASMR = false; }
        public bool IsASMR { get { return m_isInASMR; } }

        public void EnterEpilogue() { m_isInEpilogue = true; }
        public void ExitEpilogue() { m_isInEpilogue = false; }
        public bool IsEpilogue { get { return m_isInEpilogue; } }

        //
        public DRAVOVIA.Debug_.Debugs GetDebug()
        {
            return m_debug;
        }

        //
        public IObservable<ScreenFade.FadeState> OnScreenFadeStateChanged()
        {
            return m_fade.OnStateChanged();
        }

        //
        public DRAVOVIA.Account.Accounts RefAccount()
        {
            return m_account;
        }

        //
        public DRAVOVIA.Save.SaveData RefSaveData()
        {
            // Read through m_save on every call rather than cached in this class.
            return m_save.refData();
        }

        //
        public void UpdateSaveSlot(int slot)
        {
            m_save.UpdateSaveSlot(slot);
        }

        //
        public MessageManager RefMessage()
        {
            return m_message;
        }

        //
        public DRAVOVIA.Game.GameData RefGameData()
        {
            return m_gameData;
        }

        //
        public DRAVOVIA.Game.Params.ScheduleParams RefScheduleParams()
        {
            return m_scheduleParams;
        }

        /// <summary>
        /// 本日のスケジュールを取得する
        /// </summary>
        public DRAVOVIA.Game.Params.ScheduleParam RefScheduleParamToday()
        {
            // Looks up the schedule entry for the current in-game date held by m_gameData, so it
            // only works after initialization has created that data.
            return m_scheduleParams.Get(m_gameData.GetGameDate());
        }

        //
        public DRAVOVIA.Game.Params.PurchasableParams RefPurchasableParams()
        {
            return m_purchasableParams;
        }

        //
        public DRAVOVIA.Game.Params.AlbumParams RefAlbumParams()
        {
            return m_albumParams;
        }

        //
        public DRAVOVIA.Game.Params.KeyIconParams RefKeyIconParams()
        {
            return m_keyIconParams;
        }

        public DRAVOVIA.Game.Params.TutorialParams RefTutorialParams()
        {
            return m_tutorialParams;
        }

        public DRAVOVIA.Game.Params.LikabilityParams RefLikabilityParams()
        {
            return m_likabilityParams;
        }

        public DRAVOVIA.Game.Params.ChekiGraffitiParams RefChekiGraffitiParams()
        {
            return m_chekiGraffitiParams;
        }

        public DRAVOVIA.Game.Params.SalaryParam RefSalaryParam()
        {
            return m_salaryParam;
        }

        public DRAVOVIA.Game.Params.PaymentParams RefPaymentParam()
        {
            return m_paymentParams;
        }

        public void AddBackLog(MSGID name, MSGID text)
        {
            m_backLog.Add(name, text);
        }

        /////////////////////////////////////////////////////////////
        //
        // システムセットアップ
        //
        // @param obj GBSystemをGetComponentしているGameObject
        //

        public static UniTask Setup(GameObject obj)
        {
            // Takes the GBSystem component from the given object; if it has none, s_Instance stays
            // null and the initialize call below throws.
            s_Instance = obj.GetComponent<GBSystem>();

            // Keeps the object, and with it every serialized reference above, alive across scene
            // loads and unloads.
            DontDestroyOnLoad(obj);

            // Sets the target frame rate to 60, which is what the frame-based waits in this class
            // assume, e.g. the 50 frames in Save are about 0.83 s when that rate is reached.
            Application.targetFrameRate = 60; // 60fps固定

            // Returns initialize's task; callers must await it before using the data objects, and
            // InitializeCannotEnableAsync still has to be called afterwards to set up components
            // and start Update.
            return s_Instance.initialize();
        }

        // 別スレッドで初期化するの 非アクティブのモノの初期化をする
        private void initializeEnableAsync()
        {
            // Runs on a thread-pool thread through initialize; it creates plain objects and uses
            // m_account and m_save, which initialize assigned beforehand on the calling thread.
            m_message = new MessageManager();
            m_gameData = new DRAVOVIA.Game.GameData();
            m_gameData.Initialize(false);

            m_account.Setup();
            m_save.Setup();
            m_save.Load();
        }

        public void CreateSaveDataIfFirstBoot()
        {
            // Creates new data only when the save layer reports a first boot; otherwise the data
            // loaded during initialize is kept. Needs m_save, which initialize assigns.
            if (m_save.IsFirstBoot())
            {
                m_save.CreateNewData();
            }
        }

        // アクティブなオブジェクトの初期化をする
        public void InitializeCannotEnableAsync()
        {
            // Setting m_initialized at the end lets Update run and use m_gameData, so this should
            // only be called once Setup's task has completed.
            DOTween.Init();
            // With AutoPlay.None, tweens created from now on do not start by themselves and have
            // to be played explicitly.
            DOTween.defaultAutoPlay = AutoPlay.None;

            m_footer.Setup();
            m_backLog.Setup();
            m_sound.Setup();
            m_uiManager.Setup();
            
            m_initialized.Value = true;
        }

        async UniTask initialize()
        {
            // Creates the SteamAccount and SteamSave objects and initializes input on the calling
            // thread, then moves the rest of data loading onto the thread pool.
            Debug.Log("GBSystem initialize start");

            // 各アカウント処理をインスタンス化
            m_account = new DRAVOVIA.Account.SteamAccount();

            // セーブクラス
            m_save = new DRAVOVIA.Save.Steam.SteamSave();

            // 入力初期化
            GBInput.Initialize();

            // 初期化できるもの（非アクティブ）は別タスクでやっちゃう。
            // m_messageがSetupやLoadをするのに時間がかかるため。
            await UniTask.RunOnThreadPool(() => initializeEnableAsync()); // 別スレッドで実行
            // Awaited outside the thread-pool work; m_message exists only after that work has
            // returned.
            await m_message.Setup(); // スレッド上で触っていると思われるので外に出す

            Debug.Log("GBSystem initialize done");
        }

        //
        void Update()
        {
            // Nothing runs until InitializeCannotEnableAsync sets the flag, which also keeps
            // m_gameData from being used before it exists.
            if (!m_initialized.Value)
                return;

            // 長押しのチェック
            GBInput.UpdateRepeat();
            GBInput.UpdateMouse();

            // Uses scaled deltaTime, so play time stops accumulating while Time.timeScale is zero.
            m_gameData.AddPlayTime(Time.deltaTime); // プレイ時間を累積する

            if (m_disableInputTime > 0f)
            {
                // Can go below zero on the last frame; IsInputDisabled only checks for greater
                // than zero, so a negative leftover counts as expired.
                m_disableInputTime -= Time.unscaledDeltaTime;
            }

            // フルスクリーン用の解像度がずれてきてたら補正する
            if (Screen.fullScreenMode == FullScreenMode.FullScreenWindow)
            {
                // Item1 and Item2 are the expected width and height, and Item3 says whether width
                // (true) or height (false) is the side that should match the screen.
                var targetRes = CalcFullScreenResolution();
                var ratio = (float)Screen.width / Screen.height;
                var targetRatio = 16.0f/9.0f;
                // Resets full-screen mode when the matched side differs or the aspect ratio strays
                // from 16:9 by more than 0.05, i.e. outside about 1.728 to 1.828; a 1920x1200
                // screen (1.6) triggers it.
                if ((targetRes.Item3 && targetRes.Item1 != Screen.width) || (!targetRes.Item3 && targetRes.Item2 != Screen.height) ||
                    (ratio < (targetRatio - 0.05f) || ratio > (targetRatio + 0.05f)))
                {
                    RefSaveData().SetDisplaySize(DRAVOVIA.Save.DisplaySize.FULL_SCREEN);
                }
            }
            // ウィンドウサイズが維持されない問題があるので16:9から外れてるかチェックして解像度をセットし直す
            else
            {
                var ratio = (float)Screen.width / Screen.height;
                var targetRatio = 16.0f/9.0f;
                if (ratio < (targetRatio - 0.05f) || ratio > (targetRatio + 0.05f))
                {
                    // In windowed mode the stored size is applied again when the window leaves
                    // 16:9 by the same margin, e.g. after a resize to 1600x1000 (ratio 1.6).
                    RefSaveData().SetDisplaySize(RefSaveData().GetDisplaySize());
                }
            }
        }

        //
        public static (int, int, bool) CalcFullScreenResolution()
        {
            // 解像度はHD固定で、ディスプレイサイズに対してマックスを取る
            // 設定でいじれないはずだけど
            var resX = 1920;
            // Starts from 1920x1080 and shrinks it to fit the display while keeping 16:9; fitW
            // reports which side reaches the display edge.
            var resY = 1080;
            var fitW = true;
            
            float baseRatio = resX / (float)resY;

            var curRes = Screen.currentResolution;
            var ratio = curRes.width / (float)curRes.height;

            // Wider display: the height is capped by the display and the width derived from it;
            // e.g. 2560x1080 gives 1080 high and (int)(1080*16/9) = 1920 wide, with fitW false.
            if (ratio > baseRatio)
            {
                resY = Mathf.Min(resY, curRes.height);
                resX = (int)(resY * baseRatio);
                fitW = false;
            }
            else if (ratio < baseRatio)
            {
                // Narrower display: the width is capped and the height derived; e.g. 1280x1024
                // gives 1280 wide and about 720 high, fitW true. An exact 16:9 display of any size
                // keeps 1920x1080.
                resX = Mathf.Min(resX, curRes.width);
                resY = (int)(resX / baseRatio);
            }

            return (resX, resY, fitW);
        }

        //
        public static (int, int) CalcWindowResolution(int w, int h)
        {
            // 設定を復元しても16:9に補正する
            var resX = 1920;
            // resX and resY only supply the 16:9 ratio here; the result comes from the requested
            // size clamped to the display.
            var resY = 1080;

            // 解像度補正
            int scrW = Mathf.Min(w, Screen.currentResolution.width);
            // Each side is clamped to the display first; e.g. a 2000x1000 request on a 1920x1080
            // display becomes 1920x1000.
            int scrH = Mathf.Min(h, Screen.currentResolution.height);

            float baseRatio = resX / (float)resY;
            var scrRatio = (float)scrW / scrH;
            if (scrRatio > baseRatio)
            {
                // Too wide: the width is cut to match the height, so the 1920x1000 example becomes
                // (int)(1000*16/9) = 1777 by 1000.
                scrW = (int)(scrH * baseRatio);
            }
            else if (scrRatio < baseRatio)
            {
                // Too tall: the height is cut to match the width, e.g. 1280x1000 becomes 1280 by
                // about 720.
                scrH = (int)(scrW / baseRatio);
            }

            // Both sides only ever shrink, so the result never exceeds the requested size or the
            // display on either side.
            return (scrW, scrH);
        }

        /////////////////////////////////////////////////////////////
        //
        // セーブ
        //
        public async void Save(bool isInputDisabled = true)
        {
            // async void: callers cannot await completion or see errors, since any exception from
            // m_save.Save is caught below and reported with a dialog; isInputDisabled is passed on
            // to the loading icon, which IsInputDisabled consults.
            m_loadingIcon.Show(isInputDisabled);

            try
            {
                await m_save.Save();

                // Keeps the icon up for another 50 frames after the save completes, about 0.83 s
                // at 60 fps, before the save sound plays and the icon hides.
                await UniTask.DelayFrame(50);
                PlaySE(SoundManager.SE.Save);

                m_loadingIcon.Hide();
            }
            catch
            {
                // The icon is hidden before the dialog opens, so IsInputDisabled no longer reports
                // it while the failure is shown.
                m_loadingIcon.Hide();

                // Raised from before the dialog opens until after it closes, so
                // ForcePauseGBBehaviour reads true for the whole time the failure is on screen.
                m_forcePauseGBBehaviour = true;

                // Yes-only dialog: the player can only acknowledge, and no retry of the save is
                // made.
                m_confirmDialog.SetText(MSGID.SAVEDATA_SAVE_FAILED);
                m_confirmDialog.SetYesOnly();
                m_confirmDialog.Enter();

                await UniTask.WaitUntil(() => m_confirmDialog.IsSelected());

                m_confirmDialog.Exit();

                m_forcePauseGBBehaviour = false;
            }
        }

        /////////////////////////////////////////////////////////////
        //
        // シーン操作
        //
        public async UniTask LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Additive)
        {
            // Loads additively by default, so the new scene joins those already open, and this
            // object stays through DontDestroyOnLoad.
            var scene_op = Addressables.LoadSceneAsync(name, mode);

            // ロード終わるまで待つ
            var scene = await scene_op.ToUniTask();
            // Keyed by the name passed in; Dictionary.Add throws if the name is already
            // registered, so a scene must be unloaded or taken out of m_scenes before it is loaded
            // again, as ChangeSceneReloadable does.
            m_scenes.Add(name, scene);

            // プレハブ内にありえないカメラがはいっているため、ロードしたあとに非アクティブにする
            var mainCameras = FindObjectsOfType<Camera>();
            // Any camera whose root object is one of the new scene's root objects is deactivated;
            // cameras of other scenes are left as they are.
            var rootGameObjects = scene.Scene.GetRootGameObjects();
            foreach (var obj in rootGameObjects)
            {
                foreach (var mainCamera in mainCameras)
                {
                    if (mainCamera.transform.root.gameObject == obj)
                    {
                        mainCamera.gameObject.SetActive(false);
                    }
                }
            }
    
            // ロードしたシーンのキャラクターの事前読み込みが終わるまで待つ
            foreach (var scene_ in m_envScenes)
            {
                // Waits on every registered environment scene, not only those in the new scene,
                // until each reports its character preload done.
                await UniTask.WaitUntil(() => scene_.IsPreloadCharacterDone());
            }
        }
        
        public void RegisterScene(string name, SceneInstance scene)
        {
            // Registers a scene loaded by other means so that UnloadSceneAsync can release it
            // later; a name already present throws.
            m_scenes.Add(name, scene);
        }

        public async UniTask UnloadSceneAsync(string name)
        {
            SceneInstance scene;

            // An unknown name is ignored; the entry is removed only after the unload has finished.
            if (m_scenes.TryGetValue(name, out scene))
            {
                await Addressables.UnloadSceneAsync(scene).ToUniTask();

                m_scenes.Remove(name);
            }
        }

        public async UniTask BlackOutAsync(float duration = 1.0f)
        {
            // These six wrappers just await ScreenFade; the black and white pairs default to one
            // second, the transition pair to 0.4 seconds.
            await m_fade.BlackOutAsync(duration);
        }

        public async UniTask BlackInAsync(float duration = 1.0f)
        {
            await m_fade.BlackInAsync(duration);
        }

        public async UniTask WhiteOutAsync(float duration = 1.0f)
        {
            await m_fade.WhiteOutAsync(duration);
        }

        public async UniTask WhiteInAsync(float duration = 1.0f)
        {
            await m_fade.WhiteInAsync(duration);
        }

        public async UniTask TransitionOutAsync(float duration = 0.4f)
        {
            await m_fade.TransitionOutAsync(duration);
        }

        public async UniTask TransitionInAsync(float duration = 0.4f)
        {
            await m_fade.TransitionInAsync(duration);
        }

        public bool IsScreenFadeActive()
        {
            return m_fade.IsActive();
        }

        public bool IsCrossFadeActive()
        {
            return m_crossFade.IsActive();
        }

        public bool IsLoadingActive()
        {
            return m_loadingIcon.IsActive();
        }

        bool isUseTransitionOnSceneChange(string from, string to)
        {
            // A transition effect is used only when one side is HomeScene and neither side is
            // TitleScene; e.g. BarScene to HomeScene uses it, while TitleScene to HomeScene and
            // BarScene to AfterScene use a black fade.
            if (from != HOME_SCENE && to != HOME_SCENE)
                return false;

            if (from == TITLE_SCENE || to == TITLE_SCENE)
                return false;

            return true;
        }

        public async UniTask ChangeSceneAsyncFromTo(string from, string to, Action onFadeOutDone = null)
        {
            // The out effect here and the in effect at the end are chosen by the same test on from
            // and to, so they always pair up.
            if (isUseTransitionOnSceneChange(from, to))
            {
                await TransitionOutAsync();
            }
            else
            {
                await BlackOutAsync();
            }

            GetFooter().Hide();
            HideEventCG(true);

            // The new scene is loaded before the old one is unloaded, so both are open briefly;
            // the old path has to match the key it was loaded under, or its unload is skipped
            // without error.
            await LoadSceneAsync("Scenes/"+to+".unity");
            await UnloadSceneAsync("Scenes/"+from+".unity");

            // A 100 ms pause after the swap, before the shared UI is reset and the callback runs.
            await UniTask.Delay(100);
            SetActiveChargeUI(false);
            HideLikabilityUI();
            RewindLocationUI();
            // 22000 is the value showEnvScene uses for every scene except the VIP room, so any
            // lower VIP value is cleared.
            SetBGMCutoffFreq(22000.0f);
            if (onFadeOutDone != null)
            {
                // onFadeOutDone runs while the screen is still covered, after the new scene is
                // loaded and before the fade in.
                onFadeOutDone();
            }

            // Bar entry and exit are reported to game data from the scene names, after loading and
            // before the fade in.
            if (to == BAR_SCENE)
            {
                Instance.RefGameData().EnterBar();
            }

            if (from == BAR_SCENE)
            {
                Instance.RefGameData().ExitBar();
            }

            if (isUseTransitionOnSceneChange(from, to))
            {
                await TransitionInAsync();
            }
            else
            {
                await BlackInAsync();
            }
        }

        public async UniTask ChangeSceneAsyncToAfter()
        {
            // A fixed change from BarScene to AfterScene, done with a black fade on both sides.
            var from = BAR_SCENE;
            var to = "AfterScene";

            await BlackOutAsync();

            GetFooter().Hide();
            SetActiveChargeUI(false);
            HideLikabilityUI();
            RewindLocationUI();
            SetBGMCutoffFreq(22000.0f);
            HideEventCG(true);
            // Waits for the door sound to finish before loading, and reports leaving the bar
            // before the new scene exists, unlike ChangeSceneAsyncFromTo, which reports it after
            // loading.
            await PlaySEWaitUntilDone(SoundManager.SE.EnterDoor);
            Instance.RefGameData().ExitBar();

            await LoadSceneAsync("Scenes/"+to+".unity");
            await UnloadSceneAsync("Scenes/"+from+".unity");

            await BlackInAsync();
        }

        public async UniTask ChangeSceneReloadable(string from, string to, Action onFadeOutDone = null)
        {
            if (isUseTransitionOnSceneChange(from, to))
            {
                await TransitionOutAsync();
            }
            else
            {
                await BlackOutAsync();
            }

            HideEventCG(true);
            GetFooter().Hide();
            
            // アドレサブルシーンのAssetPath取得
            var path = "Scenes/" + from + ".unity";
            // The old entry is taken out of m_scenes before loading, so from and to may be the
            // same scene: the fresh load can then register the same key without Dictionary.Add
            // throwing.
            var exist = m_scenes.TryGetValue(path, out var scene);
            if (exist)
            {
                m_scenes.Remove(path);
            }

            // If from is not registered, nothing is unloaded and this only loads the target.
            await LoadSceneAsync("Scenes/"+to+".unity");

            if (exist)
            {
                // The old instance captured above is released only after the new one is in place.
                await Addressables.UnloadSceneAsync(scene);
            }

            // Unlike ChangeSceneAsyncFromTo there is no 100 ms pause and no bar entry or exit
            // here.
            SetActiveChargeUI(false);
            HideLikabilityUI();
            RewindLocationUI();
            SetBGMCutoffFreq(22000.0f);
            if (onFadeOutDone != null)
            {
                onFadeOutDone();
            }

            if (isUseTransitionOnSceneChange(from, to))
            {
                await TransitionInAsync();
            }
            else
            {
                await BlackInAsync();
            }
        }

        /////////////////////////////////////////////////////////////
        //
        // 会話表示操作
        //

        //
        // 会話終了までにやること
        //  シーンごとにキャンセル＆Update
        //  会話終了演出
        //  フッター表示
        //
        public async UniTask ExecuteConversation(System.Threading.CancellationToken cts, (MSGGROUP, MSGGROUP) msg, bool hideOnEnd = true)
        {
            // The window is set up and shown, then polled each frame; if cts is cancelled, the
            // wait throws OperationCanceledException and the window is not hidden by this method.
            SetConversationWindow(msg);
            ShowConversationWindow();
            await WaitConversationDone(cts);
            if (hideOnEnd)
            {
                HideConversationWindow(); // 会話終了アニメーショ(SE含む)
            }
        }

        //
        public void SetConversationWindow((MSGGROUP, MSGGROUP) msg, bool ASMR = false)
        {
            m_uiManager.SetConversationWindow(msg.Item1, msg.Item2, ASMR);
        }

        //
        public void ShowConversationWindow()
        {
            m_uiManager.ShowConversationWindow();
        }

        //
        public async UniTask WaitConversationDone(System.Threading.CancellationToken cts)
        {
            // Checks once per frame through UIManager; the loop ends only when it reports done or
            // the token is cancelled.
            while(!IsConversationDone())
            {
                await UniTask.DelayFrame(1, cancellationToken: cts);
            }
        }

        //
        // PauseMenuに影響がでないか確認済み
        //
        public void HideConversationWindow()
        {
            m_uiManager.HideConversationWindow();
            // Also hides the footer, so any path that hides the conversation window this way
            // leaves the footer hidden too.
            GetFooter().Hide();
        }

        //
        public bool IsConversateChar(DRAVOVIA.Game.CharID id)
        {
            // The cast character counts first; failing that, UIManager decides whether the
            // character joined the conversation later.
            if (id == m_gameData.GetCastCharacter()) // 初期の会話相手
                return true;

            if (m_uiManager.IsConversate(id)) // 途中から会話に参加したかで会話相手を判定
                return true;

            return false;
        }

        //
        public int GetLastConversationChoice()
        {
            return m_uiManager.GetLastConversationChoice();
        }
        
        //
        public void ForceFinishConversation()
        {
            m_uiManager.ForceFinishConversation();
        }

        //
        // 会話シーケンスは終了したか
        //
        public bool IsConversationDone()
        {
            return m_uiManager.IsConversationDone();
        }

        //
        // UIマネージャにアクセス
        //
        public UIManager GetUIManager()
        {
            return m_uiManager;
        }


        /////////////////////////////////////////////////////////////
        //
        // サウンド
        //

        //
        public void PlayBGM(SoundManager.BGM bgm, bool immediate = false)
        {
            m_sound.PlayBGM(bgm, immediate);
        }

        //
        public void SetBGMCutoffFreq(float value)
        {
            m_sound.SetBGMCutoffFreq(value);
        }

        //
        public void PlaySE(SoundManager.SE se, bool loop = false)
        {
            m_sound.PlaySE(se, loop);
        }

        public async UniTask PlaySEWaitUntilDone(System.Threading.CancellationToken cts, SoundManager.SE se)
        {
            await m_sound.PlaySEWaitUntilDone(cts, se);
        }

        public async UniTask PlaySEWaitUntilDone(SoundManager.SE se)
        {
            await m_sound.PlaySEWaitUntilDone(se);
        }

        //
        public void StopSE(SoundManager.SE se)
        {
            m_sound.StopSE(se);
        }

        public void StopSEAll()
        {
            m_sound.StopSEAll();
        }

        //
        public void PlayDecideSE()
        {
            PlaySE(SoundManager.SE.Decide_1);
        }

        //
        public void PlayCancelSE()
        {
            PlaySE(SoundManager.SE.Cancel);
        }

        //
        public void PlaySelectSE()
        {
            PlaySE(SoundManager.SE.Select_1);
        }

        //
        public void PlayBeepSE()
        {
            PlaySE(SoundManager.SE.Beep);
        }

        //
        public void PlayVoice(DRAVOVIA.Game.CharID charID, MSGID id)
        {
            // The MSGID's enum name is used as the voice clip name.
            var name = id.ToString();
            m_sound.PlayVoice(name);
            // Lip sync starts only when some environment scene is active; with none active the
            // voice still plays without it.
            GetActiveEnvScene()?.StartLipSync(charID, GetVoiceAudioSource());
        }


        public void PlayVoice(DRAVOVIA.Game.CharID charID, string name)
        {
            m_sound.PlayVoice(name);
            GetActiveEnvScene()?.StartLipSync(charID, GetVoiceAudioSource());
        }
        
        public void StopVoice()
        {
            m_sound.StopVoice();
        }

        //
        // アニメーションの口の動きのために使用
        //
        public AudioSource GetVoiceAudioSource()
        {
            return m_sound.GetVoice();
        }


        /////////////////////////////////////////////////////////////
        //
        // ポーズメニュー 
        //
        // PauseMenuから戻り値で処理をえるには大きすぎるのでいったん持つ
        //

        public bool IsPauseMenuActive()
        {
            return m_pauseMenu.IsActive;
        }

        //
        public void ShowPauseMenu()
        {
            // The menu is refused while the confirm or item dialog is open, the tutorial is
            // unfinished, or a cross fade or screen fade is running; each check returns without
            // any feedback.
            if (m_confirmDialog.IsActive())
                return;

            if (m_itemConfirmDialog.IsActive())
                return;

            // チュートリアル表示しきってない時は抜けない
            if (!m_tutorialWindow.IsDone)
                return;
            
            if (m_crossFade.IsActive())
                return;

            if (IsScreenFadeActive())
                return;

            m_pauseMenu.ShowPauseMenu();
        }

        //
        public void SetPauseCallBack(Action action)
        {
            m_pauseMenu.SetCommonBackCallBack(action);
        }


        /////////////////////////////////////////////////////////////
        //
        // バックログ 
        //

        public bool IsBackLogActive()
        {
            return m_backLog.IsActive();
        }

        public void ShowBackLog()
        {
            m_backLog.Show();
        }
        
        //
        // 共通入力不可(フェードや画面の状態)
        //
        public bool IsInputDisabled()
        {
            // True while a screen fade, a cross fade, an input-blocking loading icon or the
            // m_disableInputTime countdown is active.
            if (IsScreenFadeActive()) return true;
            if (IsCrossFadeActive()) return true;
            if (m_loadingIcon.IsInputDisabled) return true;
            if (m_disableInputTime > 0f) return true;
            return false;
        }

        public void SetDisableInputTime(float time)
        {
            // Overwrites rather than adds to the remaining time; e.g. SetDisableInputTime(0.5f)
            // blocks input for about half a real second even while paused, and 0 clears it at
            // once.
            m_disableInputTime = time;
        }

        /////////////////////////////////////////////////////////////
        //
        // 確認へ
        //
        public ConfirmDialog GetConfirmDialog()
        {
            return m_confirmDialog;
        }

        public ItemConfirmDialog GetItemConfirmDialog()
        {
            return m_itemConfirmDialog;
        }

        public async UniTask SaveCheki(int slot, int graffiti)
        {
            // The capture runs as a coroutine on this object; one frame is awaited before the
            // texture is read and stored in game data for the given slot together with the
            // graffiti value.
            StartCoroutine(m_save.CaptureCheki());

            await UniTask.DelayFrame(1);

            // セーブデータにチェキをセットする
            m_gameData.SaveCheki(slot, m_save.GetChekiTexture(), graffiti);
        }

        //
        public async UniTask CrossFade(float time)
        {
            await m_crossFade.execute(time);
        }

        /////////////////////////////////////////////////////////////
        //
        // ロード中UIをだす
        //
        public void ShowLoadingIcon()
        {
            m_loadingIcon.Show(true);
        }

        /////////////////////////////////////////////////////////////
        //
        // ロード中UIをけす
        //
        public void HideLoadingIcon()
        {
            m_loadingIcon.Hide();
        }

        // 現在のメインシーン(ホールシーン、VIPシーン以外)を調べる
        public static string GetCurrentSceneName()
        {
            // Returns the first loaded scene, in SceneManager order, whose name is not one of the
            // eight environment scenes, or an empty string if there is none.
            for (int i = 0; i < SceneManager.sceneCount; ++i)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name == "HoleFix" || scene.name == "VIPRoom" || scene.name == "GamingRoom" || scene.name == "Afternoon" ||
                    scene.name == "Evening" || scene.name == "Night" || scene.name == "CampFire" || scene.name == "NightPool")
                    continue;

                return scene.name;
            }
            return string.Empty;
        }

        public void SetupEnvScenes()
        {
            // Builds a fresh list of eight null slots, one per EnvSceneType, so the indices match
            // the enum even when some scenes are not loaded.
            m_envScenes = new List<DRAVOVIA.Scene.EnvSceneBase>();

            for (int e = 0; e < (int)EnvSceneType.Num; e++)
            {
                m_envScenes.Add(null);
            }

            // Names are in EnvSceneType order, so sceneNames[e] fills slot e; e.g. "GamingRoom"
            // goes to index 2, GameRoom.
            string[] sceneNames = { "HoleFix", "VIPRoom", "GamingRoom", "Afternoon", "Evening", "Night", "CampFire", "NightPool" };
            for (int e = 0; e < sceneNames.Length; e++)
            {
                for (int i = 0; i < SceneManager.sceneCount; ++i)
                {
                    var scene = SceneManager.GetSceneAt(i);
                    if (scene.name == sceneNames[e])
                    {
                        // The scene's component has to sit under its first root object; it is set
                        // up and deactivated, and a scene that is not loaded leaves its slot null.
                        var e_ = scene.GetRootGameObjects()[0].GetComponentInChildren<DRAVOVIA.Scene.EnvSceneBase>();
                        e_.Setup(scene);
                        e_.SetActive(false);
                        m_envScenes[e] = e_;
                    }
                }
            }

            // Ends with the hole scene active; showEnvScene touches every slot, so all eight have
            // to be filled by then.
            ShowHoleScene();
        }

        public void SetupEnvScenesForScenarioCheck()
        {
            // For scenario checks the list holds one active entry, taken from scene index 0,
            // instead of eight slots indexed by EnvSceneType.
            m_envScenes = new List<DRAVOVIA.Scene.EnvSceneBase>();

            // シナリオチェック用のシーンは、0番メインシーンのみ
            var scene = SceneManager.GetSceneAt(0);
            var e_ = scene.GetRootGameObjects()[0].GetComponentInChildren<DRAVOVIA.Scene.EnvSceneBase>();
            e_.Setup(scene);
            e_.SetActive(true);
            m_envScenes.Add(e_);
        }

        // ホールシーンを取得する
        public DRAVOVIA.Scene.HoleScene GetHoleScene()
        {
            // An empty list gives null; otherwise slot 0 is cast to HoleScene, and the cast throws
            // if that slot holds another type.
            if (m_envScenes.Count == 0) return null; // 画面遷移中はシーン管理クラスが無いのでnullになる可能性がある
            return (DRAVOVIA.Scene.HoleScene)(m_envScenes[(int)EnvSceneType.Hole]);
        }

        /// <summary>
        /// 会話2Dシーンを取得する
        /// </summary>
        public DRAVOVIA.Scene.Talk2DScene GetTalk2DScene()
        {
            // どれかひとつにしか入っていないはず
            for (int e = (int)(EnvSceneType.Afternoon); e < (int) EnvSceneType.Num; e++)
            {
                // Scans slots Afternoon to NightPool and returns the first active one, cast to
                // Talk2DScene; the hole, VIP and game rooms are never returned here.
                if (m_envScenes[e].IsActive()) return (DRAVOVIA.Scene.Talk2DScene)m_envScenes[e];
            }
            return null;
        }

        // VIPシーンを取得する
        public DRAVOVIA.Scene.VipRoomScene GetVipRoomScene()
        {
            return (DRAVOVIA.Scene.VipRoomScene)(m_envScenes[(int)EnvSceneType.VipRoom]);
        }
        // ゲームルームシーンを取得する
        public DRAVOVIA.Scene.GameRoomScene GetGameRoomScene()
        {
            return (DRAVOVIA.Scene.GameRoomScene)(m_envScenes[(int)EnvSceneType.GameRoom]);
        }

        // アクティブなシーンを取得する(画面遷移中はそもそも取れない可能性があるので、nullが戻る可能性があるよ)
        public DRAVOVIA.Scene.EnvSceneBase GetActiveEnvScene()
        {
            foreach (var envScene in m_envScenes)
            {
                // Returns the first active scene in slot order, or null when none is active.
                if (envScene.IsActive()) return envScene;
            }
            return null;
        }

        public DRAVOVIA.Scene.EnvSceneBase GetEnvScene(EnvSceneType type)
        {
            return m_envScenes[(int)type];
        }

        void showEnvScene(EnvSceneType type)
        {
            for (int e = 0; e < (int)EnvSceneType.Num; e++)
            {
                // Exactly one slot is activated and every other slot deactivated.
                m_envScenes[e].SetActive(e == (int)type);
            }
            // The VIP room sets the BGM cutoff to 1000; every other scene sets it to 22000.
            SetBGMCutoffFreq(type == EnvSceneType.VipRoom ? 1000 : 22000);
        }
        
        // ホールシーンを表示する
        public void ShowHoleScene()
        {
            showEnvScene(EnvSceneType.Hole);
            // Birthday objects are refreshed each time the hole scene is shown.
            GetHoleScene().SetVisibleBirthdayObjects();
        }

        /// <summary>
        /// 会話2Dシーンの背景から環境シーンの種類を取得する
        /// </summary>
        public EnvSceneType ToEnvSceneType(DRAVOVIA.Scene.Talk2DScene.BGType bg)
        {
            // Maps each background to the environment scene that shows it; Num means the
            // background has no scene of its own.
            switch (bg)
            {
                case DRAVOVIA.Scene.Talk2DScene.BGType.Road:              return EnvSceneType.Night;
                case DRAVOVIA.Scene.Talk2DScene.BGType.BarOpen:           return EnvSceneType.Evening;
                case DRAVOVIA.Scene.Talk2DScene.BGType.BarClose:          return EnvSceneType.Num;
                case DRAVOVIA.Scene.Talk2DScene.BGType.HomeAfternoon:     return EnvSceneType.Num;
                case DRAVOVIA.Scene.Talk2DScene.BGType.HomeNight:         return EnvSceneType.Num;
                case DRAVOVIA.Scene.Talk2DScene.BGType.Restaurant:        return EnvSceneType.Evening;
                case DRAVOVIA.Scene.Talk2DScene.BGType.Karaoke:           return EnvSceneType.Night;
                case DRAVOVIA.Scene.Talk2DScene.BGType.Cinema:            return EnvSceneType.Evening;
                case DRAVOVIA.Scene.Talk2DScene.BGType.NightPool:         return EnvSceneType.NightPool;
                case DRAVOVIA.Scene.Talk2DScene.BGType.YakinikuHigh:      return EnvSceneType.Evening;
                case DRAVOVIA.Scene.Talk2DScene.BGType.RestaurantHigh:    return EnvSceneType.Evening;
                case DRAVOVIA.Scene.Talk2DScene.BGType.Station:           return EnvSceneType.Afternoon;
                case DRAVOVIA.Scene.Talk2DScene.BGType.CampAfternoon:     return EnvSceneType.Afternoon;
                case DRAVOVIA.Scene.Talk2DScene.BGType.CampNight:         return EnvSceneType.CampFire;
                case DRAVOVIA.Scene.Talk2DScene.BGType.AmusementPark:     return EnvSceneType.Afternoon;
                case DRAVOVIA.Scene.Talk2DScene.BGType.Propose:           return EnvSceneType.Night;
                case DRAVOVIA.Scene.Talk2DScene.BGType.Maguro:            return EnvSceneType.Num;
                case DRAVOVIA.Scene.Talk2DScene.BGType.Deck:              return EnvSceneType.Night;
                default:                                            return EnvSceneType.Num;
            }            
        }

        public void ShowTalk2DScene(DRAVOVIA.Scene.Talk2DScene.BGType bg)
        {
            GBSystem.EnvSceneType type = ToEnvSceneType(bg);
            // A background mapped to Num, or one not listed, falls back to Afternoon; e.g.
            // BarClose shows the Afternoon scene, which is then given the BarClose background.
            if (type == EnvSceneType.Num) type = EnvSceneType.Afternoon;

            // The target is activated first, so GetTalk2DScene on the next line finds it among the
            // active slots.
            showEnvScene(type);

            // シーンコンポーネントにセットする
            GBSystem.Instance.GetTalk2DScene().SetBG(bg);
        }

        // VIPシーンを表示する
        public void ShowVipRoomScene()
        {
            showEnvScene(EnvSceneType.VipRoom);
        }

        // ゲームルームシーンを表示する
        public void ShowGamingRoomScene()
        {
            showEnvScene(EnvSceneType.GameRoom);
        }


        /////////////////////////////////////////////////////////////
        //
        // フッター 
        //
        public Footer GetFooter()
        {
            return m_footer;
        }

        public void SetActiveFooter(bool active)
        {
            // Toggles the whole footer object, unlike GetFooter().Hide(), which the scene changes
            // use.
            m_footer.gameObject.SetActive(active);
        }

        /////////////////////////////////////////////////////////////
        //
        // 画面右下のお金UIの表示制御 
        //
        public void SetActiveMoneyUI(bool active)
        {
            m_uiManager.SetActiveMoneyUI(active);
        }
        
        /////////////////////////////////////////////////////////////
        //
        // イベントCGの制御
        // 
        public void ShowEventCG(EventCG.CGType type, int index, bool immediate)
        {
            m_eventCG.Show(type, index, immediate);
        }

        public void HideEventCG(bool immediate = false)
        {
            m_eventCG.Hide(immediate);
        }

        public DRAVOVIA.Game.Params.EventCGParams RefEventCGParams()
        {
            return m_eventCG.GetEventCGParams();
        }

        /////////////////////////////////////////////////////////////
        //
        // プラザ割引(チャージ)UIの制御 
        //
        public void SetActiveChargeUI(bool active)
        {
            m_uiManager.SetActiveChargeUI(active);
        }

        /////////////////////////////////////////////////////////////
        //
        // 好感度UIの制御 
        //
        public async UniTask ShowLikabilityUI()
        {
            await m_uiManager.ShowLikabilityUI();
        }

        public void HideLikabilityUI()
        {
            m_uiManager.HideLikabilityUI();
        }

        public void UpdateLikabilityUI(DRAVOVIA.Game.CharID id, float value)
        {
            m_uiManager.UpdateLikabilityUI(id, value);
        }

        /////////////////////////////////////////////////////////////
        //
        // チュートリアルの表示
        //
        public async UniTask ExecuteTutorial(System.Threading.CancellationToken cts, TutorialType tutorialType)
        {
            // The tutorial is shown only if the save data has not marked it complete; otherwise
            // this returns at once.
            bool isTuto = !RefSaveData().IsCompleteTutorial(tutorialType);
        
            if (isTuto)
            {
                ShowTutorial(tutorialType);
                // Cancelling cts throws OperationCanceledException and leaves the window open;
                // ForceExitTutorial is the way to close it.
                await UniTask.WaitUntil(() => IsTutorialDone(), cancellationToken: cts);
            }
        }

        public void ShowTutorial(TutorialType tutorialType)
        {
            m_tutorialWindow.Setup(tutorialType);
            m_tutorialWindow.Show();
        }

        public bool IsTutorialDone()
        {
            return m_tutorialWindow.IsDone;
        }

        public void ForceExitTutorial()
        {
            // Exit is called only for an unfinished tutorial, so calling this when none is showing
            // does nothing.
            if (!IsTutorialDone())
            {
                m_tutorialWindow.Exit();
            }
        }

        public TMP_FontAsset GetFont(DRAVOVIA.Save.Language lang)
        {
            // Throws if the language's index is past the end of the font list.
            return m_tmpFont[(int)lang];
        }
        public List<Material> GetFontMaterialKorean()
        {
            return m_fontMaterialKorean;
        }

        /////////////////////////////////////////////////////////////
        //
        // 場所表示
        //
        
        //
        public void SetActiveLocationUI(bool active)
        {
            m_locationUI.gameObject.SetActive(active);
        }

        //
        public async UniTask PlayLocationUI(MSGID msgID)
        {
            await m_locationUI.Play(msgID);
        }

        //
        // 表示したらしたで位置がずれるので戻す
        //
        public void RewindLocationUI()
        {
            // Called by every scene change, so the location UI starts each scene from its rewound
            // position.
            m_locationUI.Rewind();
        }

        /////////////////////////////////////////////////////////////
        //
        // デバッグコマンドで上書きする衣装
        //
        public ClothesOverride GetClothesOverride()
        {
            return m_clothesOverride;
        }
        public void ChangeClothesOverride()
        {
            // Steps through the values and wraps: None, ForceSwimWear, ForceCasual,
            // ForceSwimWearOrCasual, then back to None, since Num is 4.
            m_clothesOverride = (ClothesOverride)(((int)m_clothesOverride + 1) % (int)ClothesOverride.Num);
        }

        public void PlayHeartLowState()
        {
            // This and the heart and drunk-effect methods below forward to UIManager without
            // adding checks.
            m_uiManager.PlayHeartLowState();
        }
        
        public void PlayHeartMiddleState()
        {
            m_uiManager.PlayHeartMiddleState();
        }
        
        public void PlayHeartAll()
        {
            m_uiManager.PlayHeartAll();
        }

        public void RewindHeart()
        {
            m_uiManager.RewindHeart();
        }
        
        // 酔い
        public bool IsDrunkEffectActive()
        {
            return m_uiManager.IsDrunkEffectActive();
        }

        public void ShowDrunkEffect()
        {
            m_uiManager.ShowDrunkEffect();
        }

        public void HideDrunkEffect()
        {
            m_uiManager.HideDrunkEffect();
        }

        // セーブデータ不整合ポップアップ
        public void ReqSaveDataInvalidPopup()
        {
            // Only records the request; other code polls it through
            // IsSaveDataInvalidPopupRequested, and it stays set until CancelSaveDataInvalidPopup.
            m_reqSaveDataInvalidPopup = true;
        }

        public void CancelSaveDataInvalidPopup()
        {
            m_reqSaveDataInvalidPopup = false;
        }

        public bool IsSaveDataInvalidPopupRequested()
        {
            return m_reqSaveDataInvalidPopup;
        }
    }
}
