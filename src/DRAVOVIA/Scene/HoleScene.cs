/*
 * Hole environment that uses lightmap 0, sets up character eyes, and shows the balloon and bottle
 * of each character whose birthday falls on today's schedule.
 */
using DRAVOVIA.Game;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVOVIA.Scene
{
    public class HoleScene : EnvSceneBase
    {
        [SerializeField] private List<GameObject> m_birthdayBalloon;
        [SerializeField] private List<GameObject> m_birthdayBottle;

        public void SetVisibleBirthdayObjects()
        {
            var data = GBSystem.Instance.RefScheduleParamToday();
            // Both lists are indexed by CharID, so each needs at least CharID.NUM entries.
            for (int i = 0; i < (int)CharID.NUM; ++i)
            {
                m_birthdayBalloon[i].SetActive(data.IsBirthDay((CharID)i));
                m_birthdayBottle[i].SetActive(data.IsBirthDay((CharID)i));
            }
        }

        public override int getLightmapIndex() { return 0; } 


        public override void SetupCharacterEye()
        {
            m_characters.ForEach(x => {
                x.SetupEyeProperty(0.8f, Color.white, Color.white);
            });
        }
    }
}
