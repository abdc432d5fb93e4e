/*
 * Plays BGM, sound effects and voice on AudioSources it creates as children, once Setup has made
 * the BGM and voice sources. Clips are looked up by enum name or voice name and cached; each is
 * created from the name alone, with no audio data loaded. A BGM change fades the old track out in
 * Update before starting the new one. Every frame, volumes are recomputed from the save data, so
 * setting changes apply at once.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace DRAVOVIA
{
    // サウンド管理クラス (BGM・SE・ボイスをクリップ名で再生する)
    public class SoundManager : MonoBehaviour
    {
        // BGMの種類 (会話タグからも名前で指定される)
        public enum BGM
        {
            /// <summary>
            /// Choosing None stops the BGM and starts nothing.
            /// </summary>
            None,
            Title,
            Home,
            Kana,
            Rin,
            Miuka,
            Birthday,
            Drunk,
            NormalAfter,
            PrePropose,
            HighClassAfter,
            Cheki,
            Handsumo,
            Gallery,
            StaffCredit,
        }

        // SEの種類 (会話タグからも名前で指定される)
        public enum SE
        {
            AddLikability,
            BarMenu,
            Beep,
            Bill_In,
            Bill_Out,
            Bottle,
            Calendar,
            CalendarWeekday,
            CameraZoomIn,
            CameraZoomOut,
            Cancel,
            CashRegister,
            Champagne,
            Cheers,
            Choice_1,
            Choice_2,
            Correct,
            CountDown,
            Curtain_Close,
            Curtain_Open,
            DayStart,
            Decide_1,
            Decide_2,
            DevilLaugh,
            Dialog,
            Dishes,
            DownLikability,
            Drunk,
            EffortBonus,
            EnterBell,
            EnterDoor,
            FallDown,
            GameStart,
            Graffiti,
            Gugogogo,
            HandSumo,
            HandSumo_Miss,
            Invite,
            Light,
            Lightning,
            LikabilityDown,
            LikabilityUp_High,
            LikabilityUp_Low,
            LikabilityUp_Middle,
            Minigame_End,
            Minigame_Start,
            Money,
            Save,
            Select_1,
            Select_2,
            Shutter,
            TwisterRoulette,
            Work,
        }

        const float BGM_FADE_TIME = 0.5f;   // BGM切り替え時のフェードアウト時間
        /// <summary>
        /// Save volumes from 0 to 10 are divided by this, so 8 becomes 0.8.
        /// </summary>
        const float VOLUME_MAX = 10.0f;     // セーブデータの音量の最大値

        private AudioSource m_bgm;
        private AudioSource m_voice;
        private Dictionary<SE, AudioSource> m_se = new Dictionary<SE, AudioSource>();   // SEごとのオーディオソース
        private Dictionary<string, AudioClip> m_clips = new Dictionary<string, AudioClip>();

        /// <summary>
        /// This is the BGM last started, even mid-fade, and PlayBGM compares against it to ignore
        /// repeats.
        /// </summary>
        private BGM m_bgmCue = BGM.None;
        private BGM? m_nextBGM = null;      // フェードアウトしてから流すBGM
        /// <summary>
        /// This multiplies the BGM volume. It is 1 at full and falls to 0 over BGM_FADE_TIME while
        /// a switch is pending.
        /// </summary>
        private float m_bgmFade = 1.0f;
        private float m_bgmCutoffFreq = 22000.0f;  // BGMのローパスのカットオフ周波数 (スタンドインにフィルタがないので値だけ持つ)
        private bool m_isSetup = false;

        public void Setup()
        {
            m_bgm = createSource("BGM");
            m_voice = createSource("Voice");
            m_isSetup = true;
        }

        void Update()
        {
            // Update can run before Setup has created the sources, and skipping keeps applyVolume
            // from using sources that don't exist yet.
            if (!m_isSetup)
            {
                return;
            }

            if (m_nextBGM.HasValue)
            {
                // For example, with a 0.5 s fade and 0.016 s frames, the value drops about 0.032
                // per frame and reaches 0 after about 31 frames. Unscaled time keeps the fade
                // going while paused or fast-forwarded.
                m_bgmFade -= Time.unscaledDeltaTime / BGM_FADE_TIME;
                if (m_bgmFade <= 0.0f)
                {
                    var next = m_nextBGM.Value;
                    m_nextBGM = null;
                    startBGM(next);
                }
            }

            applyVolume();
        }

        #region BGM

        public void PlayBGM(BGM bgm, bool immediate)
        {
            // 同じBGMは流し続ける
            if (m_nextBGM == null && bgm == m_bgmCue)
            {
                return;
            }

            // With nothing playing there is nothing to fade, so the switch happens at once.
            if (immediate || !m_bgm.isPlaying)
            {
                m_nextBGM = null;
                startBGM(bgm);
                return;
            }

            // 今のBGMをフェードアウトしてから切り替える
            m_nextBGM = bgm;
        }

        public void SetBGMCutoffFreq(float value)
        {
            m_bgmCutoffFreq = value;
        }

        private void startBGM(BGM bgm)
        {
            m_bgmCue = bgm;
            // The fade is reset so the new track starts at the full volume from settings.
            m_bgmFade = 1.0f;
            m_bgm.Stop();

            if (bgm == BGM.None)
            {
                return;
            }

            m_bgm.clip = loadClip(bgm.ToString());
            m_bgm.loop = true;
            applyVolume();
            m_bgm.Play();
        }

        #endregion

        #region SE

        public void PlaySE(SE se, bool loop)
        {
            AudioSource source;
            // Each SE gets its own source, made on first use and reused. Different effects can
            // overlap, while replaying the same one restarts it.
            if (!m_se.TryGetValue(se, out source))
            {
                source = createSource("SE");
                source.clip = loadClip(se.ToString());
                m_se.Add(se, source);
            }

            source.loop = loop;
            applyVolume();
            source.Play();
        }

        public async UniTask PlaySEWaitUntilDone(CancellationToken cts, SE se)
        {
            PlaySE(se, false);
            // PlaySE has just ensured this entry exists, so the lookup can't miss.
            var source = m_se[se];
            await UniTask.WaitUntil(() => !source.isPlaying, cancellationToken: cts);
        }

        public async UniTask PlaySEWaitUntilDone(SE se)
        {
            await PlaySEWaitUntilDone(CancellationToken.None, se);
        }

        public void StopSE(SE se)
        {
            AudioSource source;
            if (m_se.TryGetValue(se, out source))
            {
                source.Stop();
            }
        }

        public void StopSEAll()
        {
            foreach (var source in m_se.Values)
            {
                source.Stop();
            }
        }

        #endregion

        #region Voice

        public void PlayVoice(string name)
        {
            // Stopping first lets a new line cut off the previous one.
            m_voice.Stop();
            m_voice.clip = loadClip(name);
            m_voice.loop = false;
            applyVolume();
            m_voice.Play();
        }

        public void StopVoice()
        {
            m_voice.Stop();
        }

        // 口パク用にボイスのオーディオソースを返す
        public AudioSource GetVoice()
        {
            return m_voice;
        }

        #endregion

        private AudioSource createSource(string name)
        {
            var obj = new GameObject(name);
            // Passing false keeps the local transform, so the source sits at this object's
            // position.
            obj.transform.SetParent(transform, false);
            return obj.AddComponent<AudioSource>();
        }

        // クリップは名前で作って使い回す (中身のない無音のクリップ)
        private AudioClip loadClip(string name)
        {
            AudioClip clip;
            if (!m_clips.TryGetValue(name, out clip))
            {
                clip = new AudioClip { name = name };
                m_clips.Add(name, clip);
            }
            return clip;
        }

        // セーブデータの音量 (0～10) を反映する
        private void applyVolume()
        {
            var save = GBSystem.Instance.RefSaveData();

            // For example, BGM volume 8 with the fade at 0.5 gives 0.4.
            m_bgm.volume = save.GetBGMVolume() / VOLUME_MAX * m_bgmFade;
            foreach (var source in m_se.Values)
            {
                source.volume = save.GetSEVolume() / VOLUME_MAX;
            }
            m_voice.volume = save.GetVoiceVolume() / VOLUME_MAX;
        }
    }
}
