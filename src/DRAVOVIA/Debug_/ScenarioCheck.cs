/*
 * A test scene for reading every conversation. It loads the GBSystem prefab through Addressables,
 * pairs MSGGROUP values into conversations, and lists them as text rows that scroll twelve at a
 * time. In SELECT, input moves the selection by one or ten, jumps to either end, re-sorts the list
 * or enters READING, where only L returns; language switching and the row highlight run in both
 * states. Each move updates the conversation window, loads the matching character and sets the
 * drunk flag. m_state stays NONE until Start finishes, keeping Update idle while loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using DRAVOVIA.Game.Params;
using UnityEngine.InputSystem;
using DRAVOVIA.Game;
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using DRAVOVIA.Save;
using DG.Tweening;

namespace DRAVOVIA.Debug_
{
    public class ScenarioCheck : DRAVOVIA.Scene.EnvSceneBase
    {
        private enum State
        {
            NONE,
            SELECT,
            READING
        }
        private enum SortType
        {
            MSGGROUP,
            FILENAME,
            MAX
        }

        [SerializeField] private CanvasGroup m_canvasGroup = null;
        [SerializeField] private GameObject m_container = null;
        [SerializeField] private TextMeshProUGUI m_meshPro = null;
        [SerializeField] private TextMeshProUGUI m_indexMesh = null;

        /// <summary>
        /// Height of one row in the scroll; the container moves up this much per hidden row.
        /// </summary>
        const int MOVE_DISTANCE = 50;
        /// <summary>
        /// Rows visible at once; move keeps the selection inside this window.
        /// </summary>
        const int MAX_COUNT = 12;
        /// <summary>
        /// Number of Language values that ZR and ZL cycle through, 0 to 3.
        /// </summary>
        const int LANG_MAX = 4;

        private State m_state = State.NONE;

        private CharID m_nowDisplayChara = CharID.NUM;

        private int m_select = 0;
        private int m_langSelect = 0;

        /// <summary>
        /// Index of the first visible row.
        /// </summary>
        private int m_displayIndex = 0;

        /// <summary>
        /// True while a scroll tween runs, so playAnimation can finish it before starting the next.
        /// </summary>
        bool m_isMoving = false;

        Vector3 m_startPos;

        /// <summary>
        /// Each entry pairs two neighbouring MSGGROUP values; the first one's name labels the row
        /// and drives the character choice.
        /// </summary>
        List<(MSGGROUP, MSGGROUP)> m_conversations = new List<(MSGGROUP, MSGGROUP)>();

        List<TextMeshProUGUI> m_meshPros = new List<TextMeshProUGUI>();

        private SortType m_sortType = SortType.MSGGROUP;

        private async UniTask init(System.Threading.CancellationToken cts)
       {
            m_state = State.NONE;

            // The Completed handler only logs; the await below is what orders the setup calls.
            var GBSystemLoad = Addressables.InstantiateAsync("System/GBSystem.prefab");
            GBSystemLoad.Completed += handle =>
            {
                Debug.Log($"{ Time.realtimeSinceStartup } : GBSystem load completed!");
            };
            await GBSystemLoad.ToUniTask(cancellationToken: cts);
            await GBSystem.Setup(GBSystemLoad.Result);
            GBSystem.Instance.InitializeCannotEnableAsync();
            GBSystem.Instance.SetupEnvScenesForScenarioCheck();
        }

        /// <summary>
        /// async void, so Update runs while this awaits, which is why the state stays NONE until
        /// the end.
        /// </summary>
        private async void Start()
        {
            System.Threading.CancellationToken cts = this.GetCancellationTokenOnDestroy();
            await init(cts);
            m_select = 0;
            m_langSelect = 0;
            m_displayIndex = 0;

            m_startPos = m_container.transform.localPosition;

            // The first two MSGGROUP values are dropped. Enum.GetValues yields values in numeric
            // order, so [A, B, C, D] gives pairs (A, B) and (C, D) and two rows. The remaining
            // count must be even or v[i + 1] runs past the end.
            var v = Enum.GetValues(typeof(MSGGROUP)).Cast<MSGGROUP>().Skip(2).ToList();

            for(int i = 0; i < v.Count(); i += 2)
            {
                m_conversations.Add((v[i], v[i + 1]));

                var meshPro = Instantiate(m_meshPro, m_container.transform);
                meshPro.text = v[i].ToString();
                m_meshPros.Add(meshPro);
            }

            m_characters = new List<CharacterHandle>();
            for (var charaId = 0; charaId < CharacterRoot.Count; ++charaId)
            {
                m_characters.Add(new CharacterHandle(CharacterRoot[charaId]));
            }

            // Shows the first pair before input is allowed.
            GBSystem.Instance.SetConversationWindow(m_conversations[m_select], false);
            GBSystem.Instance.ShowConversationWindow();

            m_state = State.SELECT;

            m_nowDisplayChara = CharID.NUM;
        }

        private void Update()
        {
            if (m_state == State.NONE)
                return;

            switch (m_state)
            {
                case State.SELECT:
                    {
                        if(GBInput.DownTriggeredR)
                        {
                            m_select++;
                            m_select %= m_conversations.Count();

                            move(m_select);
                        }
                        else if(GBInput.UpTriggeredR)
                        {
                            m_select--;
                            // Adding Count keeps the wrap non-negative: from 0 with 25 entries
                            // this gives 24.
                            m_select = (m_select + m_conversations.Count()) % m_conversations.Count();

                            move(m_select);
                        }
                        else if(GBInput.RightTriggeredR)
                        {
                            m_select += 10;
                            // Jumps ten with wrap-around: with 25 entries, 20 becomes 30 % 25 = 5.
                            m_select %= m_conversations.Count();

                            move(m_select);
                        }
                        else if(GBInput.LeftTriggeredR)
                        {
                            m_select -= 10;
                            // With 25 entries, 3 becomes (-7 + 25) % 25 = 18.
                            m_select = (m_select + m_conversations.Count()) % m_conversations.Count();

                            move(m_select);
                        }
                        else if(GBInput.StartTriggered)
                        {
                            m_select = 0;
                            move(m_select);
                        }
                        else if(GBInput.SelectTriggered)
                        {
                            m_select = m_conversations.Count() - 1;
                            move(m_select);
                        }
                        else if(GBInput.RTriggered)
                        {
                            m_state = State.READING;

                            // Half alpha dims the list while reading; in READING only L is
                            // handled.
                            m_canvasGroup.alpha = 0.5f;
                        }
                        else if(Keyboard.current.spaceKey.wasPressedThisFrame)
                        {
                            // The current pair is remembered so the selection can follow it after
                            // sorting.
                            var m = m_conversations[m_select];

                            // Cycles between MSGGROUP and FILENAME; the modulo keeps MAX from ever
                            // being chosen.
                            m_sortType = (SortType)(((int)m_sortType + 1) % (int)SortType.MAX);

                            switch(m_sortType)
                            {
                                case SortType.MSGGROUP:
                                    m_conversations = m_conversations.OrderBy(x => x.Item1).ToList();
                                    break;
                                case SortType.FILENAME:
                                    m_conversations = m_conversations.OrderBy(x => x.Item1.ToString()).ToList();
                                    break;
                            }

                            // Rows keep their objects and places; only their text is rewritten to
                            // the new order.
                            for(int i = 0; i < m_conversations.Count; i++)
                            {
                                m_meshPros[i].text = m_conversations[i].Item1.ToString();
                            }

                            // Finds the remembered pair in its new place so the same conversation
                            // stays selected.
                            m_select = m_conversations.FindIndex(x =>x.Item1 == m.Item1 && x.Item2 == m.Item2);
                            
                            move(m_select);
                        }
                    }
                    break;
                case State.READING:
                    {
                        if(GBInput.LTriggered)
                        {
                            m_state = State.SELECT;
                            m_canvasGroup.alpha = 1.0f;
                        }
                    }
                    break;
            }

            // Language switching, the index text and the row colours below run in both states.
            var save = GBSystem.Instance.RefSaveData();

            if(GBInput.ZRTriggered)
            {
                m_langSelect++;
                // Wraps over LANG_MAX: 3 goes to 0 on ZR, and 0 goes to 3 on ZL. m_langSelect
                // starts at 0 in Start, not at the saved language.
                m_langSelect %= LANG_MAX;

                save.SetLanguage((Language)m_langSelect);
            }
            else if(GBInput.ZLTriggered)
            {
                m_langSelect--;
                m_langSelect = (m_langSelect + LANG_MAX) % LANG_MAX;

                save.SetLanguage((Language)m_langSelect);
            }

            // Shown one-based, e.g. 1/25 for the first entry.
            m_indexMesh.text = $"{m_select + 1}/{m_conversations.Count()}";

            for(int i = 0; i < m_meshPros.Count(); i++)
            {
                m_meshPros[i].color = i == m_select ? Color.red : Color.black;
            }
        }

        /// <summary>
        /// Scrolls the list when the selection leaves the visible window. With the window at 0,
        /// index 12 gives 12 - 11 = 1, making it the bottom row; an index above the window becomes
        /// its top row. Every caller passes m_select as index, which the window and character code
        /// below also read.
        /// </summary>
        private void move(int index)
        {
            var oldCnt = m_displayIndex;
            if(index < m_displayIndex)
            {
                m_displayIndex = index;
            }
            else if (index >= m_displayIndex + MAX_COUNT)
            {
                m_displayIndex = index - (MAX_COUNT - 1);
            }
            
            if(m_displayIndex != oldCnt)
            {
                // Tweens only when the window start actually changed.
                playAnimation(m_displayIndex);
            }

            GBSystem.Instance.SetConversationWindow(m_conversations[m_select], false);
            changeDisplayCharacter();
        }

        private void playAnimation(int nowCount)
        {
            // Finishing the running tween first snaps the container to its target, so two scroll
            // tweens never overlap.
            if (m_isMoving)
                m_container.transform.DOComplete();

            m_isMoving = true;

            // Moves up MOVE_DISTANCE per hidden row: a window start of 3 gives start y + 150, over
            // 0.1 s.
            m_container.transform.DOLocalMoveY(m_startPos.y + (MOVE_DISTANCE * nowCount), 0.1f).Play().OnComplete(() => { m_isMoving = false; });
        }

        private void changeDisplayCharacter()
        {
            // Clears the previous character before choosing, so a name with no match shows none.
            UnloadCharacter();

            CharID charId = CharID.KANA;
            bool otherTrigger = false;

            // Row text equals the name of the selected pair's first value, even after sorting.
            // Checks run in order, so a name containing both KANA and RIN counts as KANA.
            if(m_meshPros[m_select].text.Contains("KANA") || m_meshPros[m_select].text.Contains("OTHER_6100001"))
            {
                charId = CharID.KANA;
            }
            else if(m_meshPros[m_select].text.Contains("RIN") || m_meshPros[m_select].text.Contains("OTHER_6200001"))
            {
                charId = CharID.RIN;
            }
            else if(m_meshPros[m_select].text.Contains("MIUKA") || m_meshPros[m_select].text.Contains("OTHER_6300001"))
            {
                charId = CharID.MIUKA;
            }
            else if(m_meshPros[m_select].text.Contains("OTHER_5400003") || m_meshPros[m_select].text.Contains("OTHER_6400001") || m_meshPros[m_select].text.Contains("OTHER_4403001"))
            {
                // Shows all three characters in slots 0 to 2. charId keeps its KANA default, so
                // the cast and drunk check below use KANA.
                otherTrigger = true;
                PreloadCharacter(0, CharID.KANA, ClothType.Auto, false);
                PreloadCharacter(1, CharID.RIN, ClothType.Auto, false);
                PreloadCharacter(2, CharID.MIUKA, ClothType.Auto, false);
                ShowCharacter();
            }
            else
            {
                charId = CharID.NUM;
            }


            if(charId != CharID.NUM && !otherTrigger)
            {
                PreloadCharacter(0, charId, ClothType.Auto, false);
                ShowCharacter();
            }

            if(charId != CharID.NUM)
            {
                GBSystem.Instance.RefGameData().SetCastCharacter(charId);
            }

            // Slot 0 is drunk when the first name contains "_4", then charId's value plus one,
            // then "200": a value of 0 gives "_41200". For CharID.NUM the same pattern is built
            // from NUM's value.
            GBSystem.Instance.GetActiveEnvScene().SetDrunk(0, m_conversations[m_select].Item1.ToString().Contains($"_4{(int)charId + 1}200"));
        }
    }
}
