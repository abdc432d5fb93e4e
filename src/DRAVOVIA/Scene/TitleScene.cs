/*
 * Drives the title menu: Start runs a one-time intro sequence while the state is PRE_TOP, then
 * switches to TOP, after which GBUpdate polls input each update. The state gates everything: menu
 * input runs only in TOP, the load and option menus hand back to TOP once they report inactive,
 * and NEWGAME blocks input while a scene change is under way. Directional input and the public
 * button handlers share m_select and the same enterButton dispatch. Dialogs come from the shared
 * GBSystem confirm dialog, reused one after another.
 */
using System.Linq;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DRAVOVIA.Save;
using DRAVOVIA.Title;
using DRAVOVIA.Game;
using UniRx;

namespace DRAVOVIA.Scene
{
    public class TitleScene : GBBehaviour
    {
	    enum State
	    {
		    PRE_TOP = 0,
		    TOP,
		    NEWGAME,
		    LOAD,
		    EXTRA,
		    OPTION,
	    }

	    enum TitleItem
	    {
		    NEWGAME = 0,
		    LOADGAME,
		    GALLERY,
		    OPTION,
		    QUIT,
		    MAX,
	    }

	    [SerializeField] List<TitleButton> m_menuItemList;
	    [SerializeField] OptionMenu m_optionMenu;
	    [SerializeField] LoadMenu m_loadMenu;

	    [SerializeField] Image m_titleImage;

	    [SerializeField] TextMeshProUGUI m_verText;

	    [SerializeField] List<Sprite> m_titleSprites;
	    
	    /// <summary>
	    /// Start overwrites this with PRE_TOP, so input stays ignored until the intro sequence
	    /// finishes.
	    /// </summary>
	    State m_state = State.TOP;
	    Footer m_footer;
	    /// <summary>
	    /// Set once a new game starts, so further confirm presses are ignored while the scene
	    /// changes.
	    /// </summary>
	    bool m_enterGame = false;
	    int m_select = 0;


	    bool hasSavedGameData()
	    {
		    return GBSystem.Instance.RefSaveData().HasSavedGameData();
	    }

	    /// <summary>
	    /// async void, so the engine does not wait for it; GBUpdate keeps running meanwhile but
	    /// does nothing in PRE_TOP.
	    /// </summary>
	    public async void Start()
	    {
		    m_state = State.PRE_TOP;

		    m_footer = GBSystem.Instance.GetFooter();
		    m_footer.Show(FooterType.TitleScene);
		    m_menuItemList[(int)TitleItem.QUIT].gameObject.SetActive(true);

            // 後のために保存しておく
		    GBSystem sys = GBSystem.Instance;

		    m_verText.text = $"Ver.{UnityEngine.Application.version}";
		    
		    sys.PlayBGM(SoundManager.BGM.Title);
		    
		    // セーブデータが無ければ初めから始めるを初期選択にする
		    m_select = hasSavedGameData() ? (int)TitleItem.LOADGAME : (int)TitleItem.NEWGAME;
		    
		    // 言語設定が変更された時の反映
		    sys.RefSaveData().OnLanguageChanged().Subscribe(lang =>changeTitleSprite(lang)).AddTo(this);
		    
		    // 初めから始める以外は
		    setupMenuButton();
		    
		    // タイトルの瞬き終了まで待つ
		    await UniTask.WaitUntil(
			    predicate: ()=>!GBSystem.Instance.IsScreenFadeActive(),
			    timing:PlayerLoopTiming.Update);
		    
		    // 適当に喋る
		    CharID characterID = (CharID)UnityEngine.Random.Range(0, (int)CharID.NUM);
		    // The key embeds the enum name and its value plus one; for a character with value 2
		    // the numeric part reads 7390002.
		    sys.PlayVoice(characterID, $"ACTION_{characterID}_7{(int)characterID + 1}90002_0_0_0_TEXT");

		    // セーブデータが壊れていたらダイアログを呼ぶ
		    if(GBSystem.Instance.IsSaveDataInvalidPopupRequested())
		    {
			    var dialog = sys.GetConfirmDialog();
			    dialog.SetText(MSGID.SAVEDATA_LOAD_FAILED);
			    dialog.SetYesOnly();
			    dialog.Enter();

			    await UniTask.WaitUntil(()=>dialog.IsSelected());
                
			    dialog.Exit();
			    
			    // セーブデータを作り直す
			    sys.Save();
			    
			    // ポップアップリクエスト解消
			    GBSystem.Instance.CancelSaveDataInvalidPopup();
		    }

		    // ハーレム解禁チェック
		    var clearRoutes = sys.RefSaveData().GetClearRoute();
		    EndingType[] clearTarget = {EndingType.KANA,EndingType.RIN, EndingType.MIUKA};
		    // Keeps only the entries whose index is one of the three routes and requires all of
		    // them to be true; if the list has none of those indices, All on the empty result is
		    // also true.
		    var checkResult = clearRoutes.Where((x, index) => clearTarget.Contains((EndingType) index)).All(x => x);
		    if (checkResult&&!sys.RefSaveData().IsRichModeUnlocked())
		    {
			    var dialog = sys.GetConfirmDialog();
			    dialog.SetText(MSGID.RICH_MODE_OPEN);
			    dialog.SetYesOnly();
			    dialog.Enter();

			    await UniTask.WaitUntil(()=>dialog.IsSelected());
			    
			    sys.RefSaveData().UnlockRichMode();
			    
			    dialog.Exit();
			    
			    // The same dialog is reused for the next message, so it must finish closing before
			    // it is entered again.
			    await UniTask.WaitUntil(()=>!dialog.IsActive());
			    
			    // 遅延策
			    await UniTask.DelayFrame(5);
			    
			    dialog.SetText(MSGID.HAREM_NOTIFY);
			    dialog.SetYesOnly();
			    dialog.Enter();

			    await UniTask.WaitUntil(()=>dialog.IsSelected());
			    
			    dialog.Exit();
			    
			    await UniTask.WaitUntil(()=>!dialog.IsActive());

			    // Persists the unlock done above; it runs only after both messages are
			    // acknowledged.
			    sys.Save();
		    }

		    // やっとこメインのタイトル画面
		    m_state = State.TOP;
		    
		    // 所在地がタイトル表示するのは初めての時だけ
		    GBSystem.Instance.SetActiveLocationUI(true);

	    }

	    void setupMenuButton()
	    {
		    for (int i = 0; i < (int)TitleItem.MAX; i++)
		    {
			    // Only the load entry can be disabled, when no save exists; every other entry is
			    // always enabled.
			    m_menuItemList[i].Setup(i == (int)TitleItem.LOADGAME ? hasSavedGameData() : true);
			    m_menuItemList[i].SetSelected(i == m_select);
		    }
	    }


	    protected override async UniTask GBUpdate()
	    {
		    var token = this.GetCancellationTokenOnDestroy();

		    // PRE_TOP and NEWGAME have no case, so no input is read in them.
		    switch (m_state)
		    {
			    case State.TOP:
				    await updateTitle(token);
				    break;
			    case State.LOAD:
				    if (!m_loadMenu.IsActive())
				    {
					    m_state = State.TOP;
					    m_footer.Show(FooterType.TitleScene);
				    }

				    break;
			    case State.OPTION:
				    if (!m_optionMenu.IsActive())
				    {
					    m_state = State.TOP;
					    m_footer.Show(FooterType.TitleScene);
				    }

				    break;
		    }
	    }

	    private async UniTask updateTitle(System.Threading.CancellationToken cts)
	    {
		    // Blocks further input once a new game is starting.
		    if (m_enterGame)
		    {
			    return;
		    }

		    if (GBInput.ATriggered)
		    {
			    await enterButton();
		    }
		    else
		    {
			    // セレクト位置を変更
			    if (GBInput.UpTriggeredR)
			    {
				    GBSystem.Instance.PlaySelectSE();
				    // Adds MAX before subtracting to wrap upward: with MAX 5, index 0 becomes
				    // (0+5-1)%5 = 4, the quit entry.
				    m_select = (m_select + (int)TitleItem.MAX - 1) % (int)TitleItem.MAX;
			    }

			    if (GBInput.DownTriggeredR)
			    {
				    GBSystem.Instance.PlaySelectSE();
				    // Wraps downward, so index 4 returns to 0.
				    m_select = (m_select + 1) % (int)TitleItem.MAX;
			    }

			    for (int i = 0; i < (int)TitleItem.MAX; i++)
			    {
				    m_menuItemList[i].SetSelected(i == m_select);
			    }
		    }
	    }

	    private async UniTask enterButton()
	    {
		    switch ((TitleItem)m_select)
		    {
			    case TitleItem.NEWGAME:
				    await enterGame();
				    break;
			    case TitleItem.LOADGAME:
				    enterContinue();
				    break;
			    case TitleItem.GALLERY:
				    await enterExtra();
				    break;
			    case TitleItem.OPTION:
				    enterOption();
				    break;
			    case TitleItem.QUIT:
				    enterQuit();
				    break;
		    }
	    }

	    private void onButton(int select)
	    {
		    GBSystem.Instance.PlayDecideSE();
		    m_menuItemList[select].PlayPressedEffect();
	    }

	    private async UniTask enterGame()
	    {
		    if (!m_enterGame)
		    {
			    GBSystem sys = GBSystem.Instance;
			    m_state = State.NEWGAME;
			    onButton(m_select);
			    m_enterGame = true;
			    bool richMode = false;
			    // Only when rich mode is unlocked is the player asked; otherwise the game starts
			    // with it off.
			    if(sys.RefSaveData().IsRichModeUnlocked())
			    {
				    var dialog = sys.GetConfirmDialog();
				    dialog.SetText(MSGID.RICH_MODE_CONFIRM);
				    dialog.Enter();
				
				    await UniTask.WaitUntil(()=>dialog.IsSelected());
				    
				    if(dialog.IsYesSelected())
				    {
					    richMode = true;
				    }
				    
				    dialog.Exit();
			    }

			    sys.EnterIngame();
			    sys.RefGameData().Initialize(richMode);

			    sys.PlaySE(SoundManager.SE.GameStart,false);

			    await sys.ChangeSceneAsyncFromTo("TitleScene","PrologueScene");
		    }
	    }

	    private void enterContinue()
	    {
		    // Without a save the press only beeps and the state stays TOP.
		    if (hasSavedGameData())
		    {
			    m_footer.Show(FooterType.Default);
			    onButton(m_select);
			    m_state = State.LOAD;
			    m_loadMenu.Enter();
		    }
		    else
		    {
			    GBSystem.Instance.PlayBeepSE();
		    }
	    }

	    private async UniTask enterExtra()
	    {
		    // Reuses NEWGAME purely to stop input while the gallery scene loads.
		    m_state = State.NEWGAME;
		    onButton(m_select);
		    
		    await GBSystem.Instance.ChangeSceneAsyncFromTo("TitleScene","GalleryScene");
	    }


	    private void enterOption()
	    {
		    m_footer.Show(FooterType.Default);
		    onButton(m_select);
		    m_state = State.OPTION;
		    m_optionMenu.Enter();
	    }

	    private void enterQuit()
	    {
		    onButton(m_select);
		    Application.Quit();
	    }

	    private void changeTitleSprite(Language lang)
	    {
		    // The sprite list must be ordered by Language value.
		    m_titleImage.sprite = m_titleSprites[(int) lang];
	    }

	    public void OnEnterButton(int index)
	    {
		    // Outside TOP the press is ignored, e.g. while a menu or intro dialog is open.
		    if (m_state != State.TOP)
		    {
			    return;
		    }

		    GBSystem.Instance.PlaySelectSE();
		    m_select = index;
	    }

	    /// <summary>
	    /// Confirms the current m_select through the same dispatch as the confirm input, again only
	    /// in TOP.
	    /// </summary>
	    public async void OnClickButton()
	    {
		    if (m_state != State.TOP)
		    {
			    return;
		    }

		    await enterButton();
	    }
    }
}
