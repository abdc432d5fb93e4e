/*
 * Loads, places and animates the characters in an environment scene, and applies that scene's
 * lightmap and light probe settings. Start creates one CharacterHandle for each serialized root.
 * PreloadCharacter resolves the cloth type and a material path, moves the handle for the requested
 * id into the requested slot, and starts its Addressables loads. IsPreloadCharacterDone is polled
 * until no handle is still loading, then ShowCharacter activates them. LateUpdate drives each
 * handle's lip sync, blinking, blush, drink glass and timed sound effects, and OnDestroy unloads
 * every handle.
 */
using System.Linq;
using UnityEngine;
using Cysharp.Threading.Tasks;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace DRAVOVIA.Scene
{
    /// <summary>
    /// Setup(scene) should run before SetActive(true), because SetActive makes the stored scene
    /// active and installs the light probes that Setup loaded.
    /// </summary>
    public class EnvSceneBase : GBBehaviour
    {
        /// <summary>
        /// Each value indexes MOTION_NAME, so both lists must stay in the same order and length (50
        /// entries each). For example, HAND_SUMO_IDLE is index 24, which is "Push_Sumo_Idle", and
        /// TWISTER_DRUNK is index 36, which is "Twister_Short".
        /// </summary>
        public enum MOTION
        {
            IDLE,
            BOW,
            BYEBYE,
            DRINK_START,
            DRINK,
            DRINK_END,
            CRY,
            FIDGET,
            GOOD_GRIEF,
            HMM,
            KNEEL_DOWN_START,
            KNEEL_DOWN_END,
            PLEASE_01,
            PLEASE_02,
            REMEMBER,
            SHY,
            SCRATCH_HEAD,
            SMILE,
            SURPRISED,
            THINK,
            TURN,
            WALK,
            TALK_REACTION,
            KNEEL_DOWN_LP,

            HAND_SUMO_IDLE,
            HAND_SUMO_DRAW,
            HAND_SUMO_FALL_DOWN,
            HAND_SUMO_PUSH,
            HAND_SUMO_MISS,
            TWISTER_IDLE,
            TWISTER_01,
            TWISTER_02,
            TWISTER_03,
            TWISTER_04,
            TWISTER_05,
            TWISTER_06,
            TWISTER_DRUNK,
            TAKE_CHEAP_BOTTLE,
            TAKE_EXPENSIVE_BOTTLE,

            INSTAX_01,
            INSTAX_02,
            INSTAX_03,
            INSTAX_04,
            INSTAX_05,
            INSTAX_06,
            INSTAX_07,
            INSTAX_08,
            INSTAX_09,
            INSTAX_10,
            INSTAX_11,
        }

        /// <summary>
        /// Each value indexes EYE_NAME (11 entries each), so the order of the two lists must match.
        /// </summary>
        public enum EYE
        {
            DEFAULT,
            LEFT_UP,
            UP,
            RIGHT_UP,
            LEFT,
            RIGHT,
            LEFT_DOWN,
            DOWN,
            RIGHT_DOWN,
            SMALL,
            VERY_SMALL,
        }

        /// <summary>
        /// Each value indexes FACIAL_NAME (21 entries each), so inserting a value here needs the
        /// same insertion there.
        /// </summary>
        public enum FACIAL
        {
            DEFAULT,
            AMAZED,
            ANGRY,
            CONPLAIN,
            CRY,
            HORRIBLE,
            LAUGH,
            SAD,
            SHY_01,
            SMILE,
            VERYSHY,
            BOAST,
            DEPRESSION,
            DIVERT,
            HMM,
            HO,
            MUMUMU,
            SHY_02,
            SIGH,
            THINK,
            BITTER_SMILE,
        }

        /// <summary>
        /// Animator state names on the facial layer. isSameAnimation also accepts the same name
        /// with "_LP" appended.
        /// </summary>
        public static readonly string[] FACIAL_NAME =
        {
            "Facial_Default",
            "Facial_Amazed",
            "Facial_Angry",
            "Facial_Conplain",
            "Facial_Cry",
            "Facial_Horrible",
            "Facial_Laugh",
            "Facial_Sad",
            "Facial_Shy_01",
            "Facial_Smile",
            "Facial_Veryshy",
            "Facial_Boast",
            "Facial_Depression",
            "Facial_Divert",
            "Facial_Hmm",
            "Facial_Ho",
            "Facial_Mumumu",
            "Facial_Shy_02",
            "Facial_Sigh",
            "Facial_Think",
            "Facial_Bitter_Smile"

        };

        public static readonly string[] EYE_NAME =
        {
            "Eye_Default",
            "Eye_Left_Up",
            "Eye_Up",
            "Eye_Right_Up",
            "Eye_Left",
            "Eye_Right",
            "Eye_Left_Down",
            "Eye_Down",
            "Eye_Right_Down",
            "Eye_Small",
            "Eye_Verysmall"
        };

        /// <summary>
        /// Base-layer state names. In the VIP room PlayMotion appends "_Sit", so the animator needs
        /// a state under that name too.
        /// </summary>
        public static readonly string[] MOTION_NAME =
        {
            "Idle",
            "Bow",
            "Byebye",
            "Drink_Start",
            "Drink",
            "Drink_End",
            "Cry",
            "Fidget",
            "Good_Grief",
            "Hmm",
            "Kneel_Down_Start",
            "Kneel_Down_End",
            "Please_01",
            "Please_02",
            "Remember",
            "Shy",
            "Scratch_Head",
            "Smile",
            "Surprised",
            "Think",
            "Turn",
            "Walk",
            "Talk_Reaction",
            "Kneel_Down_LP",

            "Push_Sumo_Idle",
            "Push_Sumo_Draw",
            "Push_Sumo_Fall_Down",
            "Push_Sumo_Push",
            "Push_Sumo_Miss",
            "Twister_Idle",
            "Twister_001",
            "Twister_002",
            "Twister_003",
            "Twister_004",
            "Twister_005",
            "Twister_006",
            "Twister_Short",
            "Take_The_Bottle_High",
            "Take_The_Bottle_Low",


            "Instax_01",
            "Instax_02",
            "Instax_03",
            "Instax_04",
            "Instax_05",
            "Instax_06",
            "Instax_07",
            "Instax_08",
            "Instax_09",
            "Instax_10",
            "Instax_11",
        };

        /// <summary>
        /// Owns one character instance in one root slot, together with its Addressables handles and
        /// per-frame face, glass and sound logic. Update must be called every frame for lip sync
        /// and blinking to advance.
        /// </summary>
        protected class CharacterHandle
        {
            /// <summary>
            /// Values are used directly as Animator layer indices: facial is 0, eye is 1, base is
            /// 2.
            /// </summary>
            enum Layer
            {
                LAYER_FACIAL,
                LAYER_EYE,
                LAYER_BASE,
            }

            /// <summary>
            /// Preload sets LOADING, and setup or setupPantiesOnly set LOAD_DONE. Unload returns to
            /// UNLOAD only when an instance existed.
            /// </summary>
            enum LoadState
            {
                UNLOAD,
                LOADING,
                LOAD_DONE,
            }

            /// <summary>
            /// Indexed by (int)CharID in PreloadCharacter, so the order must follow that enum.
            /// </summary>
            public static readonly string[] MODEL_FILE_PATH_ARRAY =
            {
                "PC01_Kana",
                "PC02_Rin",
                "PC03_Miuka",
            };

            /// <summary>
            /// Indexed by (int)ClothType in PreloadCharacter, so the order must follow that enum.
            /// </summary>
            public static readonly string[] CLOTH_FILE_PATH_ARRAY =
            {
                "01_Uniform",
                "02_Casual",
                "03_Swimwear",
            };

            private GameObject m_parent;
            private GameObject m_chara;
            private Material m_pantiesMaterial;
            private Animator m_animator;
            /// <summary>
            /// Clip frame reached on the previous updateSE call. Comparing it with the current
            /// frame detects the crossing of a sound cue.
            /// </summary>
            private float m_lastFrame;
            /// <summary>
            /// Seconds accumulated toward the next talk reaction. It advances only while
            /// updateTalkReactionMotion's conditions allow.
            /// </summary>
            private float m_talkReactionMotionTimer;
            private float m_talkReactionMotionResetTime;
            /// <summary>
            /// NUM marks a free slot. PreloadCharacter searches for it, and Unload restores it.
            /// </summary>
            private DRAVOVIA.Game.CharID m_id = DRAVOVIA.Game.CharID.NUM;
            private bool m_enableTalkReactionMotion = true;

            /// <summary>
            /// Bounds, in seconds, of the random delay between talk reactions.
            /// </summary>
            private const float RESET_MIN_TIME = 7.0f;
            private const float RESET_MAX_TIME = 15.0f;
            private const string DRINK_MOTION_NAME = "Drink";
            /// <summary>
            /// Appended to motion names in the VIP room.
            /// </summary>
            private const string SIT_MOTION_KEY = "_Sit";

            // face
            private SkinnedMeshRenderer m_face;
            /// <summary>
            /// Index of the mouth-open blend shape, set in setup. Update writes the lip-sync weight
            /// to it.
            /// </summary>
            private int m_lipSyncBlendShapeIndex;
            private AudioSource m_voice;
            /// <summary>
            /// Whole clip as interleaved samples (samples × channels), filled by StartLipSync.
            /// </summary>
            private float[] m_voiceWaveData;
            /// <summary>
            /// Smoothed mouth weight carried between frames.
            /// </summary>
            private float m_lipSyncWeight;

            // eye
            private SkinnedMeshRenderer m_eye;
            /// <summary>
            /// Blend shape indices on the face mesh. GetBlendShapeIndex returns -1 when the mesh
            /// lacks the shape.
            /// </summary>
            private int m_eyeCloseBlendShapeIndex;
            private int m_eyeLaughBlendShapeIndex;
            private int m_eyeCryBlendShapeIndex;
            private int m_eyeAmazedBlendShapeIndex;

            // blush
            private SkinnedMeshRenderer m_blushHigh;
            /// <summary>
            /// Enables the high blush renderer in Update. Every Preload resets it to false.
            /// </summary>
            private bool m_isDrunk;

            // drink
            private SkinnedMeshRenderer m_glass;

            public GameObject Parent { get { return m_parent; } }
            public GameObject Chara { get { return m_chara; } }

            // stocking
            private bool m_forceRandomStockings;

            private string m_path;
            private string m_pantiesPath;
            private AsyncOperationHandle<GameObject> m_loadHandle;
            private AsyncOperationHandle<Material> m_pantiesMaterialHandle;
            /// <summary>
            /// Separate handle for a material-only reload. The previous material stays held until
            /// the new one completes, and setupPantiesOnly then releases it.
            /// </summary>
            private AsyncOperationHandle<Material> m_pantiesMaterialHandleForReload;
            private LoadState m_loadState;

            /// <summary>
            /// The handle starts empty. Nothing loads until Preload.
            /// </summary>
            public CharacterHandle(GameObject parent)
            {
                m_parent = parent;
                m_loadState = LoadState.UNLOAD;
            }

            /// <summary>
            /// worldPositionStays is false, so the instance keeps its local pose under the new
            /// root.
            /// </summary>
            public void ChangeParent(GameObject parent)
            {
                m_parent = parent;
                if (m_chara != null)
                {
                    m_chara.transform.SetParent(parent.transform, false);
                }
            }

            /// <summary>
            /// Reuses the instance when the path matches and the load is done; only a changed
            /// material path then loads the material alone. A new model path unloads everything and
            /// chains two loads: instance, then material, then setup. IsPreloadDone stays false
            /// until that chain finishes.
            /// </summary>
            public void Preload(string path, string pantiesPath, DRAVOVIA.Game.CharID id, bool randomStockings)
            {
                var isLoaded = m_loadHandle.IsDone && m_chara != null && path == m_path;
                var isLoadedPanties = m_pantiesMaterialHandle.IsDone && m_pantiesMaterial != null && pantiesPath == m_pantiesPath;

                // Runs before the early return, so even a fully cached preload clears the drunk
                // state.
                m_isDrunk = false;

                if (isLoaded && isLoadedPanties)
                {
                    Debug.Log($"Already loaded !! [{path}], [{pantiesPath}]");
                    return;
                }

                m_path = path;
                m_pantiesPath = pantiesPath;
                m_forceRandomStockings = randomStockings;

                if (!isLoaded)
                {
                    // モデルを再ロード
                    Unload();
                    // The instance is parented to the current root with local coordinates.
                    // trackHandle is true, so ReleaseInstance can release it through m_loadHandle.
                    m_loadHandle = Addressables.InstantiateAsync(m_path, m_parent.transform, false, true);
                    m_loadHandle.Completed += handle =>
                    {
                        m_chara = m_loadHandle.Result;
                        // The instance stays hidden until SetActive(true), even if setup runs
                        // first.
                        m_chara.SetActive(false);
                        // The material load starts only after the instance exists, so setup always
                        // has both results.
                        m_pantiesMaterialHandle = Addressables.LoadAssetAsync<Material>(pantiesPath);
                        m_pantiesMaterialHandle.Completed += materialHandle => { setup(); };
                    };
                }
                else
                {
                    // モデルをロード済み。パンティのマテリアルだけロード
                    Debug.Log($"Model is loaded. Load Panties only, [{m_pantiesPath}]");
                    // The old material stays on the renderer until setupPantiesOnly swaps in the
                    // new one.
                    m_pantiesMaterialHandleForReload = Addressables.LoadAssetAsync<Material>(pantiesPath);
                    m_pantiesMaterialHandleForReload.Completed += handle => { setupPantiesOnly(); };
                }
                m_loadState = LoadState.LOADING;
                m_id = id;
            }

            /// <summary>
            /// Blocks on every unfinished handle first, so that each can be released. The release
            /// branch runs only when an instance exists; otherwise only the id is cleared.
            /// </summary>
            public void Unload()
            {
                // ロード完了していなかったら同期的に待つ
                if (!m_loadHandle.IsDone)
                {
                    m_loadHandle.WaitForCompletion();
                }
                if (!m_pantiesMaterialHandle.IsDone)
                {
                    m_pantiesMaterialHandle.WaitForCompletion();
                }
                if (!m_pantiesMaterialHandleForReload.IsDone)
                {
                    m_pantiesMaterialHandleForReload.WaitForCompletion();
                }

                if (m_chara != null)
                {
                    Debug.Log($"Unload [{m_id}] ({m_path}, {m_pantiesPath})");
                    if (m_loadHandle.IsValid())
                    {
                        Addressables.ReleaseInstance(m_loadHandle);
                    }

                    if (m_pantiesMaterialHandle.IsValid())
                    {
                        Addressables.Release<Material>(m_pantiesMaterialHandle);
                    }

                    if (m_pantiesMaterialHandleForReload.IsValid())
                    {
                        Addressables.Release<Material>(m_pantiesMaterialHandleForReload);
                    }
                    m_chara = null;
                    m_pantiesMaterial = null;
                    m_animator = null;
                    m_face = null;
                    m_loadState = LoadState.UNLOAD;
                }
                // Always cleared, so this slot counts as free for the next PreloadCharacter.
                m_id = DRAVOVIA.Game.CharID.NUM;
            }

            /// <summary>
            /// True for UNLOAD as well as LOAD_DONE, so never-loaded slots do not hold up
            /// IsPreloadCharacterDone.
            /// </summary>
            public bool IsPreloadDone()
            {
                return m_loadState != LoadState.LOADING;
            }

            public bool IsUnloaded()
            {
                return m_loadState == LoadState.UNLOAD;
            }

            /// <summary>
            /// Chooses stockings or socks for this day and character, shows the matching mesh, and
            /// bends the lower skin with blend shapes to fit it. A missing mesh or blend shape is
            /// skipped.
            /// </summary>
            private void applyStocking()
            {
                var smrArray = m_chara.GetComponentsInChildren<SkinnedMeshRenderer>(true);

                var isStocking = GBSystem.Instance.RefGameData().QueryIsStockingWearDay(m_id);

                // ガチャで呼ばれたときは、強制的にランダムにする
                if (m_forceRandomStockings)
                {
                    // The integer Range excludes its maximum, so this gives 0 or 1, an even chance
                    // of stockings.
                    isStocking = UnityEngine.Random.Range(0, 2) == 0;
                }

                var stocking = smrArray.Where(x => x.name == "mesh_stockings").FirstOrDefault();
                var socks = smrArray.Where(x => x.name == "mesh_socks").FirstOrDefault();
                var skin = smrArray.Where(x => x.name == "mesh_skin_lower").FirstOrDefault();

                // ストッキングとして表示するか
                if (stocking != null)
                {
                    stocking.gameObject.SetActive(isStocking);
                }

                // ソックスとして表示するか
                if (socks != null)
                {
                    socks.gameObject.SetActive(!isStocking);
                }

                // スキン側の下半身を、指定したポーズへ切り替える
                if (skin != null)
                {
                    var skin_stocking_idx = skin.sharedMesh.GetBlendShapeIndex("blendShape_skin.skin_stocking");
                    var skin_socks_idx = skin.sharedMesh.GetBlendShapeIndex("blendShape_skin.skin_socks");

                    if (skin_stocking_idx != -1)
                    {
                        // Weights of 100 and 0 select one leg shape fully and clear the other.
                        skin.SetBlendShapeWeight(skin_stocking_idx, isStocking ? 100 : 0);
                    }
                    if (skin_socks_idx != -1)
                    {
                        skin.SetBlendShapeWeight(skin_socks_idx, isStocking ? 0 : 100);
                    }
                }
            }

            /// <summary>
            /// Runs from the material load's completion callback. The prefab must contain a
            /// renderer named mesh_face, because its mesh is read without a check. The glass and
            /// eye renderers may be absent.
            /// </summary>
            private void setup()
            {
                m_loadState = LoadState.LOAD_DONE;
                m_chara = m_loadHandle.Result;
                m_pantiesMaterial = m_pantiesMaterialHandle.Result;
                m_animator = m_chara.GetComponent<Animator>();

                // スキン設定
                var smrArray = m_chara.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                m_face = smrArray.Where(x => x.name == "mesh_face").FirstOrDefault();
                m_eye = smrArray.Where(x => x.name == "mesh_eye").FirstOrDefault();
                m_glass = smrArray.Where(x => x.name == "Glass06_rig:Glass6_LOD_5").FirstOrDefault();

                m_lipSyncBlendShapeIndex = m_face.sharedMesh.GetBlendShapeIndex("blendShape_face.mouth_open");
                m_voice = null;
                m_lipSyncWeight = 0.0f;

                m_eyeCloseBlendShapeIndex = m_face.sharedMesh.GetBlendShapeIndex("blendShape_face.eye_close");
                m_eyeLaughBlendShapeIndex = m_face.sharedMesh.GetBlendShapeIndex("blendShape_face.eye_laugh");
                m_eyeCryBlendShapeIndex = m_face.sharedMesh.GetBlendShapeIndex("blendShape_face.eye_cry");
                m_eyeAmazedBlendShapeIndex = m_face.sharedMesh.GetBlendShapeIndex("blendShape_face.eye_amazed");

                m_blushHigh = smrArray.Where(x => x.name == "mesh_face_blush_high").FirstOrDefault();

                var skin = smrArray.Where(x => x.name == "mesh_skin_lower").FirstOrDefault();
                if (skin != null)
                {
                    // Renderer.materials returns a copy of the array, so the replaced entry takes
                    // effect only when the array is assigned back.
                    var materialList = skin.materials;
                    var list = materialList.ToList();
                    // Matches by substring, so a material name with a suffix such as " (Instance)"
                    // still matches.
                    var index = list.FindIndex(x => x.name.Contains("m_panties"));
                    if (index >= 0)
                    {
                        materialList[index] = m_pantiesMaterial;
                        skin.materials = materialList;
                    }
                }
                applyStocking();

                m_chara.SetActive(false);
                Debug.Log($"[{m_path}] preload done.");
            }

            /// <summary>
            /// Swaps only the material on the existing instance. It then releases the old material
            /// handle and keeps the reload handle as the current one, so the next comparison in
            /// Preload and Unload's release both see the new material.
            /// </summary>
            private void setupPantiesOnly()
            {
                m_loadState = LoadState.LOAD_DONE;
                m_pantiesMaterial = m_pantiesMaterialHandleForReload.Result;

                var smrArray = m_chara.GetComponentsInChildren<SkinnedMeshRenderer>(true);

                var skin = smrArray.Where(x => x.name == "mesh_skin_lower").FirstOrDefault();
                if (skin != null)
                {
                    var materialList = skin.materials;
                    var list = materialList.ToList();
                    var index = list.FindIndex(x => x.name.Contains("m_panties"));
                    if (index >= 0)
                    {
                        materialList[index] = m_pantiesMaterial;
                        skin.materials = materialList;
                    }
                }
                if (m_pantiesMaterialHandle.IsValid())
                {
                    Addressables.Release<Material>(m_pantiesMaterialHandle);
                }

                m_pantiesMaterialHandle = m_pantiesMaterialHandleForReload;
                applyStocking();
                Debug.Log($"[{m_path}] preload done.");
            }

            /// <summary>
            /// Does nothing for an empty slot. A slot still loading blocks until its handles
            /// finish. Each activation picks a fresh talk-reaction delay and snaps the face to
            /// LAUGH (duration 0).
            /// </summary>
            public void SetActive(bool active)
            {
                if (m_loadState == LoadState.UNLOAD)
                {
                    return;
                }

                if (m_loadState == LoadState.LOADING)
                {
                    m_loadHandle.WaitForCompletion();
                    m_pantiesMaterialHandle.WaitForCompletion();
                    m_pantiesMaterialHandleForReload.WaitForCompletion();
                }
                m_chara.SetActive(active);
                m_talkReactionMotionResetTime = Random.Range(RESET_MIN_TIME, RESET_MAX_TIME);

                // reset facial
                PlayFacial(EnvSceneBase.FACIAL.LAUGH, 0.0f);
            }

            /// <summary>
            /// Also accepts the "_LP" loop variant. Requesting a motion whose loop part is already
            /// playing therefore does not restart it.
            /// </summary>
            private bool isSameAnimation(Layer layer, string name)
            {
                if (m_animator.GetCurrentAnimatorStateInfo((int)layer).IsName(name))
                {
                    return true;
                }

                if (m_animator.GetCurrentAnimatorStateInfo((int)layer).IsName(name + "_LP"))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The duration is in seconds (fixed time). Facial changes are skipped when the state
            /// or its loop is already current.
            /// </summary>
            public void PlayFacial(FACIAL id, float duration)
            {
                if (!isSameAnimation(Layer.LAYER_FACIAL, FACIAL_NAME[(int)id]))
                {
                    m_animator.CrossFadeInFixedTime(FACIAL_NAME[(int)id], duration, (int)Layer.LAYER_FACIAL);
                }
            }

            public void PlayEye(EYE id, float duration)
            {
                if (!isSameAnimation(Layer.LAYER_EYE, EYE_NAME[(int)id]))
                {
                    m_animator.CrossFadeInFixedTime(EYE_NAME[(int)id], duration, (int)Layer.LAYER_EYE);
                }
            }

            /// <summary>
            /// For example, DRINK plays "Drink" normally and "Drink_Sit" in the VIP room.
            /// </summary>
            public void PlayMotion(MOTION id, float duration)
            {
                var motionName = GBSystem.Instance.RefGameData().IsInVipRoom() ?
                    MOTION_NAME[(int)id] + SIT_MOTION_KEY :
                    MOTION_NAME[(int)id];

                if (!isSameAnimation(Layer.LAYER_BASE, motionName))
                {
                    m_animator.CrossFadeInFixedTime(motionName, duration, (int)Layer.LAYER_BASE);
                }
            }

            /// <summary>
            /// normalizedTime reaches 1 at the end of the first play. For looping states it keeps
            /// growing, so this stays true after the first loop.
            /// </summary>
            public bool IsEndMotion()
            {
                return m_animator.GetCurrentAnimatorStateInfo((int)Layer.LAYER_BASE).normalizedTime >= 1.0f;
            }

            /// <summary>
            /// The next clip count is non-zero only while the base layer is crossfading.
            /// </summary>
            public bool IsInMotionTransition()
            {
                return m_animator.GetNextAnimatorClipInfoCount((int)Layer.LAYER_BASE) > 0;
            }

            /// <summary>
            /// Copies the whole clip once, so Update can read the amplitude at the current play
            /// position without calling GetData each frame.
            /// </summary>
            public void StartLipSync(AudioSource voice)
            {
                m_voice = voice;
                m_voiceWaveData = new float[m_voice.clip.samples * m_voice.clip.channels];
                m_voice.clip.GetData(m_voiceWaveData, 0);
            }

            public SkinnedMeshRenderer Face { get { return m_face; } }

            public void FinishLipSync()
            {
                m_voice = null;
                m_voiceWaveData = null;
            }

            public void SetDrunk(bool drunk)
            {
                m_isDrunk = drunk;
            }

            public void SetEnableTalkReactionMotion(bool enable)
            {
                m_enableTalkReactionMotion = enable;
            }

            /// <summary>
            /// The timer advances only while the character is visible, not in an event
            /// conversation, not walking, and the reaction is enabled. For example, with a delay of
            /// 10 s, TALK_REACTION crossfades in over 0.4 s after 10 eligible seconds, then the
            /// timer restarts with a new delay between 7 and 15 s.
            /// </summary>
            private void updateTalkReactionMotion()
            {
                // characters not shown
                if (!m_chara.activeSelf)
                {
                    return;
                }

                // event talk definition
                if (GBSystem.Instance.IsConversateChar(m_id))
                {
                    return;
                }

                // animation condition
                var state = m_animator.GetCurrentAnimatorStateInfo((int)Layer.LAYER_BASE);
                if (state.IsName(MOTION_NAME[(int)MOTION.WALK]))
                {
                    return;
                }

                // game definition
                if (!m_enableTalkReactionMotion)
                {
                    return;
                }

                // main
                m_talkReactionMotionTimer += Time.deltaTime;
                if (m_talkReactionMotionTimer >= m_talkReactionMotionResetTime)
                {
                    PlayMotion(MOTION.TALK_REACTION, 0.4f);
                    m_talkReactionMotionTimer = 0;
                    m_talkReactionMotionResetTime = Random.Range(RESET_MIN_TIME, RESET_MAX_TIME);
                }
            }

            /// <summary>
            /// Does nothing until setup has found the face mesh. The owner calls this from
            /// LateUpdate, so these weights are written after the Animator has evaluated the frame.
            /// </summary>
            public void Update()
            {
                if (m_face == null)
                {
                    return;
                }

                var weight = 0.0f;
                if (m_voice != null)
                {
                    var volume = 0.0f;
                    var count = 0;
                    // The window holds frequency/60 samples, about one 60 fps frame; at 44100 Hz
                    // that is 735 samples from timeSamples onward.
                    for (var i = 0; i < m_voice.clip.frequency / 60; ++i)
                    {
                        var idx = m_voice.timeSamples + i;
                        // Running past the end of the buffer ends lip sync; the average uses the
                        // samples read up to that point.
                        if (idx >= m_voiceWaveData.Length)
                        {
                            FinishLipSync();
                            break;
                        }
                        volume += Mathf.Abs(m_voiceWaveData[idx]);
                        count++;
                    }
                    if (count > 0)
                    {
                        volume /= count;
                    }
                    // Mean amplitude × 1000, clamped to 0–100, then cut down to a multiple of 10.
                    // For example, a mean of 0.037 gives 37, which becomes 30.
                    weight = Mathf.Clamp(volume * 1000.0f, 0.0f, 100.0f);
                    weight = ((int)weight / 10) * 10;
                }
                // Moves 35% of the way toward the target each frame. With no voice the target is
                // 0, so the mouth eases shut.
                m_lipSyncWeight = Mathf.Lerp(m_lipSyncWeight, weight, 0.35f);
                m_face.SetBlendShapeWeight(m_lipSyncBlendShapeIndex, m_lipSyncWeight);

                // blush
                m_blushHigh.enabled = m_isDrunk;

                // Skipped when the face mesh has no eye-close shape.
                if (m_eyeCloseBlendShapeIndex != -1)
                {
                    var totalTime = 5.0f;
                    // 0.1 の二倍
                    var closeTime = 0.2f;
                    // 2回まばたきする(1/3)
                    var closeCount = (int)(Time.realtimeSinceStartup / totalTime) % 3 == 0 ? 2 : 1;
                    // range of [0.0f... 1.0f]
                    var time = Mathf.Min(Time.realtimeSinceStartup % totalTime, closeTime * closeCount) / closeTime;
                    // [1... 0... 1...](0.0-0.2s)
                    var closeWeight = (1 - Mathf.Cos(2 * Mathf.PI * time)) * 0.5f;

                    // Laugh, cry or amazed eye shapes already shape the eye, so the blink is
                    // suppressed while any of them has weight.
                    if (m_face.GetBlendShapeWeight(m_eyeLaughBlendShapeIndex) > 0.0f || m_face.GetBlendShapeWeight(m_eyeCryBlendShapeIndex) > 0.0f || m_face.GetBlendShapeWeight(m_eyeAmazedBlendShapeIndex) > 0.0f)
                    {
                        closeWeight = 0.0f;
                    }

                    var prevWeight = m_face.GetBlendShapeWeight(m_eyeCloseBlendShapeIndex);
                    // Blends from this frame's existing weight toward fully closed (100) by
                    // closeWeight. At 0 the existing weight is left as it is.
                    m_face.SetBlendShapeWeight(m_eyeCloseBlendShapeIndex, Mathf.Lerp(prevWeight, 100, closeWeight));
                }

                updateTalkReactionMotion();

                // glass
                if (m_glass != null)
                {
                    // Shows the glass only while the base layer is settled in Drink or Drink_Sit.
                    // It is hidden during any transition.
                    bool isTrans = m_animator.IsInTransition((int)Layer.LAYER_BASE);
                    m_glass.gameObject.SetActive(
                        !isTrans &&
                        (m_animator.GetCurrentAnimatorStateInfo((int)Layer.LAYER_BASE).IsName(DRINK_MOTION_NAME)
                            ||
                        m_animator.GetCurrentAnimatorStateInfo((int)Layer.LAYER_BASE).IsName("Drink_Sit")
                        )
                    );
                }

                updateSE();
            }

            /// <summary>
            /// Renderer.material makes a per-renderer material instance, so these values affect
            /// only this character's eyes.
            /// </summary>
            public void SetupEyeProperty(float lightMaxLimit, Color mainColor, Color shadowColor)
            {
                if (m_eye == null)
                {
                    return;
                }

                var material = m_eye.material;
                material.SetFloat("_LightMaxLimit", lightMaxLimit);
                material.SetColor("_Color", mainColor);
                material.SetColor("_ShadowColor", shadowColor);
            }

            public DRAVOVIA.Game.CharID GetCharID()
            {
                return m_id;
            }

            /// <summary>
            /// Clears _RimLight on every material of the skin renderers. The search omits inactive
            /// children, and returns early when none match.
            /// </summary>
            public void DisableLegRimLight()
            {
                if (m_chara == null)
                {
                    return;
                }

                var smrArray = m_chara.GetComponentsInChildren<SkinnedMeshRenderer>()
                    .Where(x => (x.name == "mesh_skin_lower" || x.name == "mesh_skin" || x.name == "mesh_skin_upper"));

                if (smrArray.Count() == 0)
                {
                    return;
                }

                foreach (var smr in smrArray)
                {
                    foreach (var material in smr.materials)
                    {
                        material.SetFloat("_RimLight", 0.0f);
                    }
                }
            }

            /// <summary>
            /// The intensity is 2^3 = 8. For example, (0.5, 0.25, 0) becomes an HDR emission of (4,
            /// 2, 0). The target is the liquid renderer, found even when it is inactive.
            /// </summary>
            public void ChangeDrinkColor(Color color)
            {
                if (m_chara == null)
                {
                    return;
                }

                var gl = m_chara.GetComponentsInChildren<SkinnedMeshRenderer>(true)
                    .Where(x => (x.name == "Glass06_rig:Liquid7")).FirstOrDefault();

                if (gl != null)
                {
                    const float power = 3f;
                    var intensity = Mathf.Pow(2f, power);
                    var r = color.r * intensity;
                    var g = color.g * intensity;
                    var b = color.b * intensity;
                    gl.material.SetColor("_EmissionColor", new Color(r, g, b));
                }
            }

            /// <summary>
            /// Turns the base clip's normalized time into a frame number, then plays each sound
            /// once when that frame crosses its cue. For example, a 2 s clip at 30 fps with
            /// normalizedTime 0.75 is at frame 45, so a cue at 45 fires on this call.
            /// </summary>
            private void updateSE()
            {
                var states = m_animator.GetCurrentAnimatorStateInfo((int)Layer.LAYER_BASE);
                var clips = m_animator.GetCurrentAnimatorClipInfo((int)Layer.LAYER_BASE);

                // The early return leaves m_lastFrame unchanged.
                if (clips.Length == 0 || clips[0].clip == null)
                {
                    return;
                }

                var name = clips[0].clip.name;
                var frame = clips[0].clip.length * clips[0].clip.frameRate * states.normalizedTime;

                // Fires only when the previous frame is below the cue and the current one is at or
                // past it. Staying at or past the cue does not fire again.
                bool isPassed(float chk)
                {
                    return (m_lastFrame < chk && frame >= chk);
                }

                // 乾杯
                if (name.EndsWith("_Drink") || name.EndsWith("_Drink_Sit"))
                {
                    if (isPassed(45.0f))
                    {
                        GBSystem.Instance.PlaySE(SoundManager.SE.Cheers, false);
                    }
                }

                // 転倒
                if (name.EndsWith("_Sumo_Fall_Down"))
                {
                    // is fall
                    if (isPassed(33.0f))
                    {
                        GBSystem.Instance.PlaySE(SoundManager.SE.FallDown, false);
                    }
                }

                if (name.EndsWith("Twister_006"))
                {                // is fall
                    if (isPassed(35.0f))
                    {
                        GBSystem.Instance.PlaySE(SoundManager.SE.FallDown, false);
                        // The voice key is built from the character id's name and its numeric
                        // value plus one.
                        GBSystem.Instance.PlayVoice(m_id, $"ACTION_{m_id}_4{(int)m_id + 1}01067_0_0_0_TEXT");
                    }
                }

                if (name.EndsWith("Twister_Short"))
                {                // is fall
                    if (isPassed(138.0f))
                    {
                        GBSystem.Instance.PlaySE(SoundManager.SE.FallDown, false);
                        GBSystem.Instance.PlayVoice(m_id, $"ACTION_{m_id}_4{(int)m_id + 1}01067_0_0_0_TEXT");
                    }
                }


                if (name.Contains("Take_The_Bottle_Low"))
                {
                    if (isPassed(75.0f))
                    {
                        GBSystem.Instance.PlaySE(SoundManager.SE.Bottle, false);
                    }
                }

                if (name.Contains("Take_The_Bottle_High"))
                {
                    if (isPassed(100.0f))
                    {
                        GBSystem.Instance.PlaySE(SoundManager.SE.Bottle, false);
                    }
                }

                // Stored only after every cue check, so each check compares the same pair of
                // frames.
                m_lastFrame = frame;
            }
        }

        /// <summary>
        /// One entry per character slot. Start builds the handle list in this order, and
        /// ResetCharacterPosition restores these roots by the same index.
        /// </summary>
        [SerializeField] private System.Collections.Generic.List<GameObject> m_characterRoot = null;

        public System.Collections.Generic.List<GameObject> CharacterRoot
        {
            get { return m_characterRoot; }
        }

        [SerializeField] private string m_lightProbePath = null;
        /// <summary>
        /// Local pose of each root captured in Start, and restored by ResetCharacterPosition.
        /// </summary>
        private System.Collections.Generic.List<(Vector3 pos, Vector3 eulerAngle)> m_initialCharacterRootTransform;
        private UnityEngine.SceneManagement.Scene m_scene;
        private AsyncOperationHandle<LightProbes> m_lightProbeLoadTask;
        private LightProbes m_lightProbe;
        /// <summary>
        /// Slot-ordered handles. A handle's index is the slot it fills, and its Parent is that
        /// slot's root after every swap.
        /// </summary>
        protected System.Collections.Generic.List<CharacterHandle> m_characters;

        private void Start()
        {
            // The handle list and the saved poses are filled in the same loop, so their indices
            // match the roots.
            m_characters = new System.Collections.Generic.List<CharacterHandle>();
            m_initialCharacterRootTransform = new System.Collections.Generic.List<(Vector3 pos, Vector3 eulerAngle)>();
            for (var i = 0; i < m_characterRoot.Count; ++i)
            {
                m_characters.Add(new CharacterHandle(m_characterRoot[i]));
                m_initialCharacterRootTransform.Add((m_characterRoot[i].transform.localPosition, m_characterRoot[i].transform.localEulerAngles));
            }
        }

        // キャラクターの解放はシーン破棄時に(ファイナライザはメインスレッド外で動くため)
        private void OnDestroy()
        {
            // Uses ?. because Start may not have run before destruction.
            m_characters?.ForEach(x => x.Unload());
        }

        /// <summary>
        /// This and the following lookups find the handle by id. They do nothing, or return a
        /// default, when no slot holds that id.
        /// </summary>
        public void PlayCharacterFacial(DRAVOVIA.Game.CharID id, FACIAL facialID, float duration = 0.2f)
        {
            var chara = m_characters.Find(x => x.GetCharID() == id);
            chara?.PlayFacial(facialID, duration);
        }

        public void PlayCharacterEye(DRAVOVIA.Game.CharID id, EYE eyeID, float duration = 0.2f)
        {
            var chara = m_characters.Find(x => x.GetCharID() == id);
            chara?.PlayEye(eyeID, duration);
        }

        public void PlayCharacterMotion(DRAVOVIA.Game.CharID id, MOTION motionID, float duration = 0.2f)
        {
            var chara = m_characters.Find(x => x.GetCharID() == id);
            chara?.PlayMotion(motionID, duration);
        }

        public GameObject FindCharacterRootByCharID(DRAVOVIA.Game.CharID id)
        {
            var chara = m_characters.Find(x => x.GetCharID() == id);
            return chara?.Parent;
        }

        /// <summary>
        /// Reports true when the id is absent, so a caller waiting for a motion to end is not
        /// blocked.
        /// </summary>
        public bool IsEndMotion(DRAVOVIA.Game.CharID id)
        {
            var chara = m_characters.Find(x => x.GetCharID() == id);
            if (chara == null)
            {
                return true;
            }
            return chara.IsEndMotion();
        }

        /// <summary>
        /// Reports false when the id is absent, so no transition is awaited.
        /// </summary>
        public bool IsInMotionTransition(DRAVOVIA.Game.CharID id)
        {
            var chara = m_characters.Find(x => x.GetCharID() == id);
            if (chara == null)
            {
                return false;
            }
            return chara.IsInMotionTransition();
        }

        /// <summary>
        /// Returning -1 skips the lightmap setup in Setup.
        /// </summary>
        public virtual int getLightmapIndex() { return -1; }

        /// <summary>
        /// Stores the scene. Any probe path other than the empty string starts a load, and
        /// m_lightProbe stays null until it completes, so SetActive installs probes only if they
        /// arrived first.
        /// </summary>
        public void Setup(UnityEngine.SceneManagement.Scene scene)
        {
            m_scene = scene;
            m_lightProbe = null;
            if (m_lightProbePath != string.Empty)
            {
                m_lightProbeLoadTask = Addressables.LoadAssetAsync<LightProbes>(m_lightProbePath);
                m_lightProbeLoadTask.Completed += handle => { m_lightProbe = m_lightProbeLoadTask.Result; };
            }

            var lightmapIndex = getLightmapIndex();
            if (lightmapIndex != -1)
            {
                // ライトマップの設定は一旦 MeshRenderer で行う
                var renderers = GetComponentsInChildren<MeshRenderer>();
                // Renderers with LightmapUV get the lightmap index and their own scale and offset;
                // the rest fall back to blended light probes.
                foreach (var renderer in renderers)
                {
                    if (renderer.gameObject.TryGetComponent(out LightmapUV lightmapUV))
                    {
                        renderer.lightmapIndex = lightmapIndex;
                        renderer.lightmapScaleOffset = lightmapUV.ScaleOffset;
                    }
                    else
                    {
                        renderer.lightProbeUsage = LightProbeUsage.BlendProbes;
                    }
                }
            }
        }

        public UnityEngine.SceneManagement.Scene GetScene()
        {
            return m_scene;
        }

        /// <summary>
        /// Swaps two handles and their parents together. Each list index keeps its original root
        /// while the instances trade roots. For example, with slot 0 on root A and slot 1 on root
        /// B, after the swap slot 0 holds the former slot 1 handle, now under A.
        /// </summary>
        private void changeCharacterByIdx(int lhs, int rhs)
        {
            var lhsChara = m_characters[lhs];
            var rhsChara = m_characters[rhs];
            var lhsParent = lhsChara.Parent;

            lhsChara.ChangeParent(rhsChara.Parent);
            rhsChara.ChangeParent(lhsParent);

            m_characters[lhs] = m_characters[rhs];
            m_characters[rhs] = lhsChara;
        }

        /// <summary>
        /// Both ids must be present; FindIndex gives -1 for a missing id, and the list indexer then
        /// throws.
        /// </summary>
        public void ChangeCharacter(DRAVOVIA.Game.CharID lhs, DRAVOVIA.Game.CharID rhs)
        {
            var lhsIdx = m_characters.FindIndex(x => x.GetCharID() == lhs);
            var rhsIdx = m_characters.FindIndex(x => x.GetCharID() == rhs);

            changeCharacterByIdx(lhsIdx, rhsIdx);
        }

        /// <summary>
        /// Swimwear on a schedule day that reports it, otherwise uniform. Subclasses may override.
        /// </summary>
        protected virtual DRAVOVIA.Game.ClothType getClothType()
        {
            var today = GBSystem.Instance.RefScheduleParamToday();
            if (today != null && today.IsSwimwearDay())
            {
                return DRAVOVIA.Game.ClothType.SwimWear;
            }
            return DRAVOVIA.Game.ClothType.Uniform;
        }

        /// <summary>
        /// Resolves the cloth type, applies any global clothes override, builds the model and
        /// material paths, moves the handle for this id into slot index, and starts that handle's
        /// Preload.
        /// </summary>
        public void PreloadCharacter(int index, DRAVOVIA.Game.CharID id, DRAVOVIA.Game.ClothType clothType = DRAVOVIA.Game.ClothType.Auto, bool isRandomPanties = false, bool isRandomStockings = false)
        {
            // Auto is always replaced here, so the cloth index into CLOTH_FILE_PATH_ARRAY is never
            // Auto.
            var clt = (clothType == DRAVOVIA.Game.ClothType.Auto) ? getClothType() : clothType;

            // 着せ替え
            var clothesOverride = GBSystem.Instance.GetClothesOverride();
            switch (clothesOverride)
            {
                case GBSystem.ClothesOverride.ForceSwimWear:
                    {
                        clt = DRAVOVIA.Game.ClothType.SwimWear;
                        break;
                    }

                case GBSystem.ClothesOverride.ForceCasual:
                    {
                        clt = DRAVOVIA.Game.ClothType.Casual;
                        break;
                    }

                case GBSystem.ClothesOverride.ForceSwimWearOrCasual:
                    {
                        var day = GBSystem.Instance.RefGameData().GetGameDate();
                        var daysFromStart = (day - DRAVOVIA.Game.GameData.GAME_START_DATE).Days;
                        // Tests bit id of the day count. For example, for id 1, day 5 (binary 101)
                        // has bit 1 clear, giving swimwear, and day 6 (110) has it set, giving
                        // casual. Each id therefore alternates every 2^id days.
                        var isShiftTarget = ((daysFromStart & (1 << (int)id)) == 0);
                        clt = isShiftTarget ? DRAVOVIA.Game.ClothType.SwimWear : DRAVOVIA.Game.ClothType.Casual;
                        break;
                    }

                default: break;
            }

            // model path
            var modelFilePath = $"Character/{CharacterHandle.MODEL_FILE_PATH_ARRAY[(int)id]}/{CharacterHandle.CLOTH_FILE_PATH_ARRAY[(int)clt]}/{CharacterHandle.MODEL_FILE_PATH_ARRAY[(int)id]}.prefab";

            // panties
            var pantiesType = GBSystem.Instance.RefGameData().QueryPantiesType(id);

            if (isRandomPanties)
            {
                var randomTypeCount = 4;
                // The Range calls exclude their maximum, so the type is 0–3 and the variant is
                // 0–4.
                pantiesType = ((Game.Params.OnlyOncePresentType)UnityEngine.Random.Range(0, randomTypeCount), UnityEngine.Random.Range(0, 5));
            }

            var pantiesParentPath = $"Character/{CharacterHandle.MODEL_FILE_PATH_ARRAY[(int)id]}/00_Common/Materials/panties";
            // For example, type 2 with variant 3 builds ".../panties/m_panties_c_03.mat".
            var pantiesFilePath = $"{pantiesParentPath}/m_panties_{(char)('a' + (int)pantiesType.Item1)}_{pantiesType.Item2:00}.mat";

            // If no slot holds this id, a free slot is swapped into index. If none is free, index
            // is preloaded in place, which unloads its old model when the path differs. If the id
            // sits in another slot, that handle is swapped in, so its loaded model can be reused.
            int prevLoadIndex = m_characters.FindIndex(x => x.GetCharID() == id);
            if (prevLoadIndex == -1)
            {
                // ロード済みでないなら、move
                var emptyIndex = m_characters.FindIndex(x => x.GetCharID() == DRAVOVIA.Game.CharID.NUM);
                if (emptyIndex != -1)
                {
                    changeCharacterByIdx(index, emptyIndex);
                }
            }
            else if (index != prevLoadIndex)
            {
                // 同じキャラでロード順序が違ったら、交換する
                changeCharacterByIdx(index, prevLoadIndex);
            }

            Debug.Log($"PreloadCharacter [{m_scene.name}] ({index}) => {modelFilePath}");
            m_characters[index].Preload(modelFilePath, pantiesFilePath, id, isRandomStockings);
        }

        /// <summary>
        /// All() is true for an empty list.
        /// </summary>
        public bool IsPreloadCharacterDone()
        {
            return m_characters.All(x => x.IsPreloadDone());
        }

        /// <summary>
        /// The eye setup hook runs after every handle is active.
        /// </summary>
        public virtual void ShowCharacter()
        {
            m_characters.ForEach(x =>
            {
                x.SetActive(true);
            });
            SetupCharacterEye();
        }

        public void DisableLegRimLight()
        {
            m_characters.ForEach(x =>
            {
                x.DisableLegRimLight();
            });
        }

        public void ChangeDrinkColor(Color color)
        {
            m_characters.ForEach(x =>
            {
                x.ChangeDrinkColor(color);
            });
        }

        public void SetEnableTalkReactionMotion(bool enable)
        {
            m_characters.ForEach(x =>
            {
                x.SetEnableTalkReactionMotion(enable);
            });
        }

        /// <summary>
        /// Unload also waits synchronously for any handle still loading.
        /// </summary>
        public void UnloadCharacter()
        {
            Debug.Log($"UnloadCharacter All [{m_scene.name}]");
            m_characters.ForEach(x =>
            {
                x.Unload();
            });
        }

        public void UnloadCharacter(int index)
        {
            Debug.Log($"UnloadCharacter ({index}) [{m_scene.name}]");
            m_characters[index].Unload();
        }

        /// <summary>
        /// Toggles the parent of this component's GameObject. Only activation also makes the stored
        /// scene active and installs the loaded light probes globally.
        /// </summary>
        public void SetActive(bool active)
        {
            var parent = transform.parent.gameObject;
            if (active)
            {
                parent.SetActive(active);
                SceneManager.SetActiveScene(m_scene);
                if (m_lightProbe != null)
                {
                    LightmapSettings.lightProbes = m_lightProbe;
                }
            }
            else
            {
                parent.SetActive(active);
            }
        }

        /// <summary>
        /// Reports the parent's own active flag, which SetActive toggles.
        /// </summary>
        public bool IsActive()
        {
            var parent = transform.parent.gameObject;
            return parent.activeSelf;
        }

        protected override async UniTask GBUpdate()
        {
            await UniTask.CompletedTask;
        }

        public void StartLipSync(DRAVOVIA.Game.CharID id, AudioSource voice)
        {
            var chara = m_characters.Find(x => x.GetCharID() == id);
            chara?.StartLipSync(voice);
        }

        /// <summary>
        /// Only handles whose face was found by setup are cleared. The null check covers calls
        /// before Start.
        /// </summary>
        public void FinishLipSync()
        {
            if (m_characters == null)
            {
                return;
            }
            m_characters.FindAll(x => x.Face != null).ForEach(x =>
            {
                x.FinishLipSync();
            });
        }

        public void SetDrunk(int index, bool drunk)
        {
            m_characters[index].SetDrunk(drunk);
        }

        /// <summary>
        /// LateUpdate runs after the Animator has evaluated, so the blend shapes and visibility set
        /// in each Update are applied on top of the animated pose.
        /// </summary>
        private void LateUpdate()
        {
            if (m_characters != null)
            {
                foreach (var character in m_characters)
                {
                    character.Update();
                }
            }
        }
        /// <summary>
        /// Restores each root by slot index from the poses captured in Start.
        /// </summary>
        public void ResetCharacterPosition()
        {
            for (var i = 0; i < m_characterRoot.Count; ++i)
            {
                m_characterRoot[i].transform.localPosition = m_initialCharacterRootTransform[i].pos;
                m_characterRoot[i].transform.localEulerAngles = m_initialCharacterRootTransform[i].eulerAngle;
            }
        }

        /// <summary>
        /// Called by ShowCharacter. The base version does nothing.
        /// </summary>
        public virtual void SetupCharacterEye()
        {
        }
    }
}
