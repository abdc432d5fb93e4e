/*
 * Loads one character prefab synchronously through Addressables under a given parent, keeps its
 * instance handle and Animator, and turns on two animator layers: a fixed laughing face and an
 * idle layer. Load has to run before Release or SetIdleMotion, because both use the handle and
 * Animator it stores. A small extension maps each character id to the message id of its name.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace DRAVOVIA.Game
{
    public class CharaController
    {
        private GameObject m_parent;
        private GameObject m_chara;
        private AsyncOperationHandle<GameObject> m_handle;
        private Animator m_animator;

        private const int LAYER_FACIAL = 1;
        private const int LAYER_IDLE = 2;

        public void Load(CharID chara, GameObject parent)
        {
            m_parent = parent;

            string[] charaAddress = {
                "Character/PC01_Kana/01_Uniform/PC01_Kana.prefab",
                "Character/PC02_Rin/01_Uniform/PC02_Rin.prefab",
                "Character/PC03_Miuka/01_Uniform/PC03_Miuka.prefab"
            };

            // With trackHandle set to true, the handle kept here is the one Release later passes
            // to ReleaseInstance.
            m_handle = Addressables.InstantiateAsync(charaAddress[(int)chara], m_parent.transform, false, trackHandle:true);
            // Waits on this call until the prefab is instantiated, so the Animator lookup below
            // always sees a loaded object.
            m_chara = m_handle.WaitForCompletion();
            m_animator = m_chara.GetComponent<Animator>();

            m_animator.Play("facial_laugh", LAYER_FACIAL); // 表情
            m_animator.SetLayerWeight(LAYER_FACIAL, 1);

            m_animator.SetLayerWeight(LAYER_IDLE, 1);
        }

        public void Release()
        {
            Addressables.ReleaseInstance(m_handle);
        }

        public void SetIdleMotion(string name)
        {
            // 他の待機モーション再生
            m_animator.Play(name, LAYER_IDLE);
            m_animator.SetLayerWeight(LAYER_IDLE, 1);
        }
    }

    public static class CharacterExtensions
    {
        public static MSGID GetMSGID(this CharID id)
        {
            switch (id)
            {
                case CharID.KANA: return MSGID.CHARNAME_KANA;
                case CharID.RIN: return MSGID.CHARNAME_RIN;
                case CharID.MIUKA: return MSGID.CHARNAME_MIUKA;

                // Any id with no name entry maps to NONE.
                default: return MSGID.NONE;
            }
        }
    }
}
