/*
 * Runs the bar's drink order as a state machine that GBUpdate polls every frame. Enter plays the
 * opening conversation, shows the footer and item selector, starts the drink tutorial if it has
 * not been seen, and records the active camera's starting rotation and field of view. A decided
 * drink opens the confirm dialog. Yes either loops back for another order or commits the order,
 * which leads to a cast-change sequence or to free camera look, the bottle fetch and the toast.
 * IsDone stays false from Enter until a committed order finishes, and m_cts lets the player cut
 * the bottle-fetch phase short.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace DRAVOVIA.Bar
{
    using Game;
    using Game.Params;
    using Scene;

    public class DrinkPurchase : GBBehaviour
    {
        [SerializeField]
        PurchasableItemSelector m_purchasableItemSelector;

        ConfirmDialog m_confirmDialog;
        Camera m_camera;
        /// <summary>
        /// Indexed by m_castChangeCount in changeCastCharacter. SetChargeCastList keeps the
        /// caller's list object, so ClearChargeCastList empties that same list.
        /// </summary>
        List<CharID> m_chargeCastList = new List<CharID>();

        /// <summary>
        /// Degree limit on both the pitch and yaw offsets during the camera phase, so each offset
        /// stays within -10..10 of the base rotation.
        /// </summary>
        const float ANGLE = 10;

        bool m_isStickActive = false;
        /// <summary>
        /// 0 means no zoom input, 1 means zooming out and 2 means zooming in. A zoom sound plays
        /// only when this changes into 1 or 2, so holding a button does not retrigger it every
        /// frame.
        /// </summary>
        int m_sePlaying = 0;
        /// <summary>
        /// Incremented before it is used as an index, so the first cast change reads element 1 of
        /// m_chargeCastList.
        /// </summary>
        int m_castChangeCount = 0;

        /// <summary>
        /// m_camFOV is the base field of view captured in Enter. m_zoom blends from 0 to 1 toward
        /// that base minus 15. m_rotx and m_roty are accumulated stick offsets.
        /// </summary>
        float m_camFOV = 0;
        float m_zoom = 0;
        float m_rotx = 0;
        float m_roty = 0;
        public static readonly Vector3 VIP_ROOM_CAMERA_ROTATION = new Vector3(-6f, -170f, 0f);
        /// <summary>
        /// Overwritten for each cast drink processed in selectYes, then read by playFindBottle to
        /// pick the bottle motion and by selectYes to decide on the champagne sound.
        /// </summary>
        ExpensiveRank m_expensiveRank;

        /// <summary>
        /// m_camRotate is the base rotation that stick offsets are applied to. m_camOrigenRotate is
        /// the rotation captured in Enter, which resetCamera restores.
        /// </summary>
        Quaternion m_camRotate = Quaternion.identity;
        Quaternion m_camOrigenRotate = Quaternion.identity;

        Footer m_footer;
        CancellationTokenSource m_cts;
        /// <summary>
        /// Starts true so GBUpdate does nothing until Enter runs.
        /// </summary>
        bool m_isDone = true;
        enum State
        {
            NONE,
            SELECT,     //ドリンクセレクト中
            CONFIRM,    //ダイアログで注文確定
            CAMERA,     //カメラ操作中
            TUTORIAL,   //チュートリアル中
            WAIT,       //待機中
        }
        State m_state = State.NONE;

        public bool IsDone => m_isDone;
        //現在のチャージNoを取得
        int nowBarCharge => GBSystem.Instance.RefGameData().GetBarCharge();

        public void SetChargeCastList(List<CharID> list)
        {
            m_chargeCastList = list;
        }
        public void ClearChargeCastList()
        {
            m_chargeCastList.Clear();
            // Resetting the counter means the next cast change starts reading from index 1 again.
            m_castChangeCount = 0;
        }

        public async UniTask Enter(CancellationToken cts)
        {

            // Polling starts here, but the state is still NONE or TUTORIAL while the conversation
            // plays, so no selection input is acted on yet.
            m_isDone = false;

            // The selector is given the NUM slot alongside the current cast character.
            CharID[] charIDs = { CharID.NUM,  GBSystem.Instance.RefGameData().GetCastCharacter() };
            m_purchasableItemSelector.SetupDrink(charIDs);

            //ドリンク会話開始
            var msgPage = GBSystem.Instance.RefGameData().DrinkOrderConversationIDs();
            await GBSystem.Instance.ExecuteConversation(cts, msgPage);

            m_footer = GBSystem.Instance.GetFooter();
            m_footer.Show(FooterType.BarPurchase);


            var tutorialType = TutorialType.DRINK;
            bool seenTutorial = GBSystem.Instance.RefSaveData().IsCompleteTutorial(tutorialType);
            // When the tutorial is shown, the state becomes TUTORIAL, and GBUpdate moves to SELECT
            // once IsTutorialDone reports true instead of the block below doing it.
            if (!seenTutorial)
            {
                drinkTutorial(tutorialType);
            }

            m_purchasableItemSelector.gameObject.SetActive(true);
            //会話終了した後にUI表示
            await m_purchasableItemSelector.Show(cts);

            //チュートリアル表示が無ければ飛ばす
            if (seenTutorial)
            {
                m_state = State.SELECT;
                m_purchasableItemSelector.BackToSelect();
            }


            // Takes the camera from the VIP room scene or the hall scene. Its rotation and FOV are
            // captured here for resetCamera and for the zoom base.
            m_camera = GBSystem.Instance.RefGameData().IsInVipRoom() ?
                GBSystem.Instance.GetVipRoomScene().GetComponentInChildren<Camera>() : GBSystem.Instance.GetHoleScene().GetComponentInChildren<Camera>();
            m_camOrigenRotate = m_camera.transform.localRotation;

            m_camFOV = m_camera.fieldOfView;

        }

        protected override async UniTask GBUpdate()
        {
            if (m_isDone)
            {
                return;
            }

            // This token is tied to this component's destruction and is passed to the awaited
            // steps. It is separate from m_cts, which only covers the bottle fetch.
            var cts = this.GetCancellationTokenOnDestroy();
            // goConfirm and selectYes set WAIT before their first await, and WAIT matches no case,
            // so frames polled during those awaits do nothing.
            switch (m_state)
            {
                case State.TUTORIAL:
                    if (GBSystem.Instance.IsTutorialDone())
                    {
                        m_state = State.SELECT;
                        m_purchasableItemSelector.BackToSelect();
                    }
                    break;
                case State.SELECT:
                    if (m_purchasableItemSelector.IsDecided())
                    {
                        await goConfirm(cts);
                    }
                    break;
                case State.CONFIRM:
                    if (m_confirmDialog.IsYesSelected())
                    {
                        await selectYes(cts);
                    }
                    else if (m_confirmDialog.IsNoSelected())
                    {
                        selectNo();
                    }
                    break;
                case State.CAMERA:
                    // B or right click cancels m_cts, which ends playFindBottle early. selectYes
                    // suppresses that cancellation and continues straight to the toast.
                    if (GBInput.BTriggered || GBInput.RightClick)
                    {
                        m_cts?.Cancel();
                    }
                    //カメラを回転とズーム
                    {
                        // The stick stays off until a base rotation has been captured. In the hall
                        // that happens on entering CAMERA, and in the VIP room only after the
                        // rotation tween in playFindBottle.
                        if (!m_isStickActive)
                        {
                            return;
                        }

                        if (GBInput.LPressing || GBInput.ScrollAxis < 0)
                        {
                            if (m_sePlaying != 1)
                            {
                                GBSystem.Instance.PlaySE(SoundManager.SE.CameraZoomOut);
                            }
                            // Zoom moves 0.05 per frame, so going from 0 to full zoom takes 20
                            // frames of holding.
                            m_zoom = Mathf.Clamp01(m_zoom - 0.05f);
                            m_sePlaying = 1;
                        }
                        else if (GBInput.RPressing || GBInput.ScrollAxis > 0)
                        {
                            if (m_sePlaying != 2)
                            {
                                GBSystem.Instance.PlaySE(SoundManager.SE.CameraZoomIn);
                            }
                            m_zoom = Mathf.Clamp01(m_zoom + 0.05f);
                            m_sePlaying = 2;
                            if (m_zoom >= 1.0f)
                            {
                                // The trophy call repeats every frame that zoom-in is held at the
                                // maximum.
                                Trophy.Unlock("MaxCameraZoom");
                            }
                        }
                        else
                        {
                            m_sePlaying = 0;
                        }
                        // For example, a base FOV of 60 with zoom 0.5 gives 52.5, and full zoom
                        // gives 45.
                        m_camera.fieldOfView = Mathf.Lerp(m_camFOV, m_camFOV - 15, m_zoom);
                        // Vertical input is subtracted and horizontal input added. Each offset is
                        // clamped to plus or minus ANGLE as it accumulates.
                        m_rotx = Mathf.Clamp(m_rotx - GBInput.CameraControll().y, -ANGLE, ANGLE);
                        m_roty = Mathf.Clamp(m_roty + GBInput.CameraControll().x, -ANGLE, ANGLE);
                        // Offsets are applied on top of m_camRotate rather than to the current
                        // rotation, so the clamp always holds relative to the base.
                        m_camera.transform.localRotation = m_camRotate * Quaternion.Euler(m_rotx, m_roty, 0);
                    }

                    break;
            }
        }

        void drinkTutorial(TutorialType tutorialType)
        {
            m_state = State.TUTORIAL;
            GBSystem.Instance.ShowTutorial(tutorialType);
        }

        /// <summary>
        /// Switching to WAIT and then waiting 10 frames keeps the same press that decided the
        /// bottle from also answering the dialog.
        /// </summary>
        async UniTask goConfirm(CancellationToken cts)
        {
            m_state = State.WAIT;

            //ボトル更新時にボタンが押されたことが判定されないように待つ
            await UniTask.DelayFrame(10, cancellationToken: cts);

            m_confirmDialog = GBSystem.Instance.GetConfirmDialog();
            // The purchase message is used when a drink index is selected (not -1). Otherwise the
            // order message is used.
            m_confirmDialog.SetText(m_purchasableItemSelector.GetSelectedDrinkIndex() != -1 ? MSGID.DRINK_PURCHASE_CONFIRM : MSGID.DRINK_ORDER_CONFIRM);
            m_confirmDialog.Enter();

            m_state = State.CONFIRM;
        }

        async UniTask selectYes(CancellationToken cts)
        {
            // Any earlier source is disposed before a new one is created for this order.
            m_cts?.Dispose();
            m_cts = new CancellationTokenSource();
            m_state = State.WAIT;
            m_confirmDialog.Exit();
            m_confirmDialog = null;
            m_purchasableItemSelector.gameObject.SetActive(false);
            m_footer.Hide();

            // GetLastPurchasedDrink returns -1 when there is nothing to check for the champagne
            // trophies.
            var drinkIndex = m_purchasableItemSelector.GetLastPurchasedDrink();
            if (drinkIndex != -1)
            {
                var param = GBSystem.Instance.RefPurchasableParams().DrinkParams[drinkIndex];
                if (param.IsOriginalChampagne(CharID.KANA))
                {
                    Trophy.Unlock("OriginalChampagneKana");
                }
                if (param.IsOriginalChampagne(CharID.RIN))
                {
                    Trophy.Unlock("OriginalChampagneRin");
                }
                if (param.IsOriginalChampagne(CharID.MIUKA))
                {
                    Trophy.Unlock("OriginalChampagneMiuka");
                }
            }


            // This branch plays the begging conversation and returns to selection, and IsDone
            // stays false. The tutorial handling mirrors Enter's, using DRINK_CAST.
            if (m_purchasableItemSelector.IsStillOrder())
            {
                //「また来ますね」会話開始
                var msgPage = GBSystem.Instance.RefGameData().DrinkBeggingConversationIDs();
                await GBSystem.Instance.ExecuteConversation(cts, msgPage);

                m_footer.Show(FooterType.BarPurchase);

                var tutorialType = TutorialType.DRINK_CAST;
                var seenTutorial = GBSystem.Instance.RefSaveData().IsCompleteTutorial(tutorialType);
                if (!seenTutorial)
                {
                    drinkTutorial(tutorialType);
                }

                m_purchasableItemSelector.BackToDrinkPurchase();
                m_purchasableItemSelector.gameObject.SetActive(true);
                //会話終了した後にUI表示
                await m_purchasableItemSelector.Show(cts);

                //チュートリアル表示が無ければ飛ばす
                if (seenTutorial)
                {
                    m_state = State.SELECT;
                    m_purchasableItemSelector.BackToSelect();
                }
            }
            else
            {
                bool castDetermined = false;
                var gameData = GBSystem.Instance.RefGameData();

                //注文が確定した場合、キャラを転換し、ドリンクの結果をもとに台詞を喋る
                gameData.AddBarCharge();

                var drinkList = m_purchasableItemSelector.GetPurchasedDrinks();
                foreach (KeyValuePair<CharID, int> kv in drinkList)
                {
                    gameData.SetPurchasedDrink(nowBarCharge, kv.Key, kv.Value);

                    //黍の注文なら、キャスト以外推してあることになるので、キャストに推し度を黍分加算
                    if (kv.Key == CharID.NUM)
                    {
                        var drinkParam = GBSystem.Instance.RefPurchasableParams().DrinkParams[kv.Value];
                        var ratio = GBSystem.Instance.RefLikabilityParams().AddDrinkHaitoRatio;
                        gameData.AddLikability(gameData.GetCastCharacter(), drinkParam.AddLikability * ratio, drinkParam.AddDayLikability * ratio, GameData.AddLikabilityEffect.None);
                    }
                    else if (kv.Value != -1)
                    {
                        var drinkParam = GBSystem.Instance.RefPurchasableParams().DrinkParams[kv.Value];
                        m_expensiveRank = drinkParam.ExpensiveRank;

                        gameData.AddLikability(kv.Key, drinkParam.AddLikability + drinkParam.AddFavoriteLikability(kv.Key), drinkParam.AddDayLikability + drinkParam.AddFavoriteDayLikability(kv.Key), drinkParam.AddFavoriteLikability(kv.Key) > 0 ? GameData.AddLikabilityEffect.FavoriteOffer : GameData.AddLikabilityEffect.OfferDrink);

                        GBSystem.Instance.GetActiveEnvScene().ChangeDrinkColor(drinkParam.Color);

                        //推しが出て飲んだときの会話
                        var msgPage = gameData.QueryDrinkReactionConversationIDs(kv.Value);
                        await GBSystem.Instance.ExecuteConversation(cts, msgPage);
                    }
                    else
                    {
                        // A -1 drink on a non-NUM key marks this order as a cast change.
                        castDetermined = true;
                    }
                }

                // The cast-change path skips the camera phase and the toast entirely.
                if (castDetermined)
                {
                    //会話を受けてキャスト交代を演出する
                    await changeCastCharacter(cts);
                }
                else
                {
                    SetCastCharacter();
                    m_state = State.CAMERA;
                    m_footer.Show(FooterType.CameraMove);
                    // In the hall the stick is enabled at once from the current rotation. In the
                    // VIP room, playFindBottle enables it after its tween.
                    if (!GBSystem.Instance.RefGameData().IsInVipRoom())
                    {
                        m_camRotate = m_camera.transform.localRotation;
                        m_isStickActive = true;
                    }

                    // SuppressCancellationThrow lets a back press that cancels m_cts fall through
                    // to stopping the bottle sound and playing the toast.
                    await playFindBottle().SuppressCancellationThrow();
                    GBSystem.Instance.StopSE(SoundManager.SE.Bottle);

                    //キャスト以外飲んでたらスルーさせる
                    var cast = drinkList.Where(x => x.Key != CharID.NUM).FirstOrDefault();
                    // The champagne sound plays when the first non-NUM entry has a drink and the
                    // last recorded rank is High or above.
                    if (cast.Value != -1 && m_expensiveRank >= ExpensiveRank.High)
                    {
                        GBSystem.Instance.PlaySE(SoundManager.SE.Champagne);
                    }

                    //結果に基づいて乾杯の演出
                    await playCheers(cts);
                }
                // Both paths end here: the order source is released, the selector is purged, and
                // IsDone turns true for the caller.
                m_cts.Dispose();
                m_cts = null;
                m_purchasableItemSelector.Purge(cts);
                m_isDone = true;
                m_footer.Hide();
            }
        }

        /// <summary>
        /// Picks the cheap-bottle motion only for the Low rank. Every await here uses m_cts, so a
        /// back press cancels whichever step is running.
        /// </summary>
        async UniTask playFindBottle()
        {
            var id = GBSystem.Instance.RefGameData().GetCastCharacter();
            var holeScene = GBSystem.Instance.GetActiveEnvScene();

            holeScene.PlayCharacterFacial(id, EnvSceneBase.FACIAL.LAUGH, 0.2f);
            holeScene.PlayCharacterMotion(id, m_expensiveRank == ExpensiveRank.Low ? EnvSceneBase.MOTION.TAKE_CHEAP_BOTTLE : EnvSceneBase.MOTION.TAKE_EXPENSIVE_BOTTLE, 0.2f);

            if (GBSystem.Instance.RefGameData().IsInVipRoom())
            {
                // In the VIP room the camera turns to VIP_ROOM_CAMERA_ROTATION over 4 seconds, and
                // that end rotation becomes the base for stick offsets.
                await m_camera.transform.DOLocalRotate(VIP_ROOM_CAMERA_ROTATION, 4f).Play()
                    .SetAutoKill()
                    .ToUniTask(cancellationToken: m_cts.Token);
                m_camRotate = m_camera.transform.localRotation;
                m_isStickActive = true;
            }

            // After a 0.2 second delay, the method waits until the scene reports that the cast's
            // motion has ended.
            await UniTask.Delay(System.TimeSpan.FromSeconds(0.2f), ignoreTimeScale: false, cancellationToken: m_cts.Token);
            await UniTask.WaitUntil(() => holeScene.IsEndMotion(id), cancellationToken: m_cts.Token);

        }

        async UniTask playCheers(CancellationToken cts)
        {
            var id = GBSystem.Instance.RefGameData().GetCastCharacter();
            var holeScene = GBSystem.Instance.GetActiveEnvScene();

            holeScene.PlayCharacterFacial(id, EnvSceneBase.FACIAL.LAUGH, 0.2f);
            // The cross-fade runs before resetCamera, so the snap back to the original rotation
            // and FOV happens during the fade.
            await GBSystem.Instance.CrossFade(0.8f);
            // resetCamera also sets WAIT, which stops GBUpdate handling camera input.
            resetCamera();
            holeScene.PlayCharacterMotion(id, EnvSceneBase.MOTION.DRINK, 0f);
            holeScene.PlayCharacterFacial(id, EnvSceneBase.FACIAL.SMILE, 0.2f);
            holeScene.PlayCharacterEye(id, EnvSceneBase.EYE.DEFAULT, 0.2f);

            GBSystem.Instance.RewindHeart();

            // The voice key uses the cast's enum name and its numeric value plus one. For a value
            // of 2, the middle part becomes "4301120".
            GBSystem.Instance.PlayVoice(id, $"ACTION_{id}_4{(int)id + 1}01120_0_0_0_TEXT");
        }
        void resetCamera()
        {
            m_state = State.WAIT;
            m_camera.transform.localRotation = m_camOrigenRotate;
            m_camera.fieldOfView = m_camFOV;
            m_rotx = 0;
            m_roty = 0;
            m_zoom = 0;

            m_isStickActive = false;

        }
        void onBack()
        {
            m_state = State.SELECT;
        }
        /// <summary>
        /// The dialog closes and the decided drink is cleared, so IsDecided is false on the next
        /// SELECT poll.
        /// </summary>
        void selectNo()
        {
            m_confirmDialog.Exit();
            m_confirmDialog = null;
            m_purchasableItemSelector.gameObject.SetActive(true);
            m_purchasableItemSelector.CancelDecidedDrink();
            m_purchasableItemSelector.BackToSelect();
            onBack();
        }
        void SetCastCharacter()
        {
            var gameData = GBSystem.Instance.RefGameData();
            var cast = gameData.GetCastCharacter();
            // Records the current cast against the current charge number.
            gameData.SetChargeCast(cast, nowBarCharge);
        }
        /// <summary>
        /// Because the counter is incremented before indexing, m_chargeCastList needs an element at
        /// the new count. If it does not, the List indexer throws.
        /// </summary>
        async UniTask changeCastCharacter(CancellationToken cts)
        {
            var sys = GBSystem.Instance;
            //京香さんがまた来ますね的な感じの会話
            var msgPage = sys.RefGameData().QueryChangeCastConversationIDs();
            await sys.ExecuteConversation(cts, msgPage);
            //会話設定終了
            m_castChangeCount++;
            var gameData = sys.RefGameData();

            CharID lastCastID = gameData.GetCastCharacter();
            CharID newCastID;


            newCastID = m_chargeCastList[m_castChangeCount];
            gameData.SetCastCharacter(newCastID);
            gameData.SetChargeCast(newCastID, nowBarCharge);

            await sys.CrossFade(0.5f);

            // This uses the hall scene specifically for the walk-off and the character swap.
            var holeScene = sys.GetHoleScene();
            holeScene.PlayCharacterMotion(lastCastID, EnvSceneBase.MOTION.WALK, 0.2f);

            var lastCast = holeScene.FindCharacterRootByCharID(lastCastID);
            var newCast = holeScene.FindCharacterRootByCharID(newCastID);

            //演出
            Vector3 orgpos = lastCast.transform.localPosition;
            Vector3 orgrot = lastCast.transform.localEulerAngles;
            float totalTime = 3.0f;
            float time = 0f;
            // The walk-off animates for up to 3 seconds of deltaTime, or until B is pressed after
            // a frame.
            while (time < totalTime)
            {
                float destRotY = newCast.transform.localEulerAngles.y;
                // The target angle is unwrapped so the arc takes the shorter way. For example,
                // with a start of 10 and a target of 250, the difference is 240, so the target
                // becomes -110.
                bool isUnderFlow = ((destRotY - orgrot.y) >= 180.0f);
                if (isUnderFlow)
                {
                    destRotY -= 360.0f;
                }

                // t only ramps from 0.2 to 0.6, so over the loop the character covers the 20% to
                // 60% stretch of the angle between start and target.
                float t = Mathf.Lerp(0.2f, 0.6f, time / totalTime);

                float dy = Mathf.Lerp(orgrot.y, destRotY, t);
                // Puts the character on a circle around the parent origin at 0.7 times the length
                // of its original local position, keeping its height, rotated by dy.
                lastCast.transform.localPosition = Quaternion.Euler(0, dy, 0) * new Vector3(0, orgpos.y, orgpos.magnitude * 0.7f);
                // Turning 90 degrees from dy (or -90 when unwrapped) makes the character face
                // along the circle.
                lastCast.transform.localEulerAngles = new Vector3(0, dy + (isUnderFlow ? -90 : 90), 0);
                await UniTask.DelayFrame(1);
                if (GBInput.BTriggered)
                {
                    break;
                }
                time += Time.deltaTime;
            }

            // The blackout hides the position reset and the character swap below.
            await sys.BlackOutAsync(1.0f);

            BarScene.PlayBGM();

            holeScene.PlayCharacterMotion(lastCastID, EnvSceneBase.MOTION.IDLE, 0.2f);
            holeScene.PlayCharacterMotion(newCastID, EnvSceneBase.MOTION.IDLE, 0f);

            lastCast.transform.localPosition = orgpos;
            lastCast.transform.localEulerAngles = orgrot;

            //キャストが代わってるので戻すのに待ちます
            if (sys.GetActiveEnvScene() != null)
            {
                //キャラ入れ替え処理
                GBSystem.Instance.GetHoleScene().ChangeCharacter(lastCastID, newCastID);
                sys.GetActiveEnvScene().ShowCharacter();
            }

            await sys.BlackInAsync(1.0f);
        }

        public bool IsDecided()
        {
            return m_purchasableItemSelector.IsDecided();
        }
    }
}
