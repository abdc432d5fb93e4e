/*
 * Game-room environment: it picks lightmap 2, turns off leg rim light when characters are shown,
 * sets eye parameters, and moves the camera between per-mini-game anchor objects.
 */
using DRAVOVIA.Game;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVOVIA.Scene
{
    public class GameRoomScene : EnvSceneBase
    {
        [SerializeField] private Camera m_camera;

        [SerializeField] private List<GameObject> m_cameraRoot = new List<GameObject>();

        [SerializeField] private GameObject m_twisterMat;

        public override int getLightmapIndex() { return 2; }


        public override void ShowCharacter()
        {
            base.ShowCharacter();
            DisableLegRimLight();
        }

        public override void SetupCharacterEye()
        {
            m_characters.ForEach(x => {
                x.SetupEyeProperty(0.8f, Color.white, Color.white);
            });
        }

        public void SetCameraRoot(MiniGameType type)
        {
            if (type == MiniGameType.ASMR) { return; }
            // m_cameraRoot is indexed by the MiniGameType value. worldPositionStays false keeps
            // the camera's local pose, so it moves to the new root's position. ASMR returns early,
            // so the camera stays under its current root.
            m_camera.transform.SetParent(m_cameraRoot[(int)type].transform, false);
        }

        public Camera GetCamera() { return m_camera; }

        public void SetTwisterMatActive(bool active)
        {
            m_twisterMat.SetActive(active);
        }
    }
}
