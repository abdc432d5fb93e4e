/*
 * Holds the whole mutable state of one playthrough: calendar, money, per-cast affection and gift
 * records, the current bar visit, salary bookkeeping, shop contents and instant-camera photos.
 * Gameplay code records each bar visit through setters, such as casts per charge, food, drinks and
 * affection requests. ToNextDay then turns that day's record into affection decay, after counts,
 * payday bonuses or cuts and debt tracking. It then advances the date, rebuilds the shop and picks
 * the next scene from QueryEndingType. The many Query*IDs methods build message-group enum names
 * from the same state and resolve them through ParseConversationID. CopyFrom writes into arrays
 * that already exist, so Initialize must have run on the receiving instance first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using DRAVOVIA.Scene;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Save;

namespace DRAVOVIA.Game
{
    /// <summary>
    /// The attribute lets serializers that honour [Serializable] write the private fields; the
    /// nested record classes carry the same attribute so the object graph they form stays
    /// serializable as well.
    /// </summary>
    [Serializable]
    public class GameData
    {
        /// <summary>
        /// IsDayOverByGamble compares the day counter against this limit with &gt;=, so the tenth
        /// game ends the day; ToNextDay resets only the daily counter, never the running total.
        /// </summary>
        private const int GAMBLE_COUNT_MAX_PER_DAY = 10;
        /// <summary>
        /// Three charges fill the bar: IsCloseBar and QueryInvitedMiniGameType test against it. The
        /// per-charge arrays below are sized BAR_CHARGE_MAX + 1 = 4 slots, so charge indices 0 to 3
        /// are all writable.
        /// </summary>
        private const int BAR_CHARGE_MAX = 3;
        /// <summary>
        /// Each photo slot preallocates CHEKI_WIDTH * CHEKI_HEIGHT * 4 = 300 * 400 * 4 = 480,000
        /// bytes. With 12 slots, Initialize reserves 5,760,000 bytes of raw pixel data up front,
        /// whether or not any photo is taken.
        /// </summary>
        public const int CHEKI_COUNT = 12;
        public const int CHEKI_WIDTH = 300;
        public const int CHEKI_HEIGHT = 400;

        /// <summary>
        /// GAME_START_DATE is day index 0 for every per-day array, which is indexed as (date -
        /// GAME_START_DATE).Days. The other date constants are compared against m_gameDate with
        /// &lt;, &gt;= or == to gate seasons and endings.
        /// </summary>
        public static readonly DateTime GAME_START_DATE = new DateTime(2023, 5, 6);
        public static readonly DateTime GAME_FINISH_DATE = new DateTime(2023, 9, 29);
        public static readonly DateTime PROPOSE_SEASON_DATE = new DateTime(2023, 9, 16);
        /// <summary>
        /// After this day GetTodayCastOrderList returns the fixed three-cast order, and
        /// QueryEndingType can return BAD_LONELY when nobody has confirmed.
        /// </summary>
        public static readonly DateTime LAST_BAR_DATE = new DateTime(2023, 9, 24);
        // ショップに水着推しを出して水着のお誘いの報酬を出すための日
        public static readonly DateTime SWIMWEAR_NOTICE_DATE = new DateTime(2023, 7, 1); 
        /// <summary>
        /// setShopLineup pads the lineup with plain item indices until it holds this many entries.
        /// When special items already reach or pass this count, no padding is added.
        /// </summary>
        public const int SHOP_MAX_COUNT = 10; 
        // 借金額
        private const int DEBT_AMOUNT = -100000; 
        // 借金までの期間（ヶ月）
        private const int DEBT_LIMIT_MONTHS = 2;
        /// <summary>
        /// Read from the purchasable parameters on every access. m_present and m_shopNewItemState
        /// are sized with it only once, in Initialize, so their lengths stay fixed for this game
        /// afterwards.
        /// </summary>
        public int PRESENT_MAX => GBSystem.Instance.RefPurchasableParams().PresentParams.Length;

        /// <summary>
        /// These properties fetch parameter objects from GBSystem on each use rather than caching
        /// them, so GBSystem must be set up before any method that reads thresholds runs.
        /// </summary>
        private DRAVOVIA.Game.Params.LikabilityParams LikabilityParams => GBSystem.Instance.RefLikabilityParams();
        private DRAVOVIA.Game.Params.SalaryParam      SalaryParam      => GBSystem.Instance.RefSalaryParam();

        // プレイ時間
        private float m_playTime;

        // ゲーム日付
        private DateTime        m_gamePreviousDate;
        /// <summary>
        /// Besides date comparisons, m_gameDate also supplies the day index into m_paydayBonus,
        /// m_gotPayDay and m_isSendOff. It must stay between GAME_START_DATE and GAME_FINISH_DATE
        /// for those indices to be valid.
        /// </summary>
        private DateTime        m_gameDate;

        // 女の子別データ
        private PerCharacterData[] m_perCharacterDatas;

        // プレゼントを持っているか
        private bool[] m_present;

        // 購入した食べ物/飲み物のお値段
        private int[] m_purchasedFood;
        /// <summary>
        /// Drinks use 16 slots: slot barCharge * 4 + (int)chara, one group of four per charge. A
        /// value of -1 marks an empty slot, as for m_purchasedFood, whose slot is the charge index
        /// alone.
        /// </summary>
        private int[] m_purchasedDrink;

        // キャスト
        private CharID m_chara;

        /// <summary>
        /// m_money changes at once, while this display copy is tweened toward it by changeMoney.
        /// OnMoneyChanged exposes this value, not m_money, so UI listeners see the animated figure.
        /// </summary>
        private ReactiveProperty<int> m_moneyForUI = new ReactiveProperty<int>();

        // 所持金
        private int m_money;

        // 今日ゲームをプレイした数
        private int m_gamblePlayed;
        // 通算でゲームした回数
        private int m_gamblePlayedTotal;

        /// <summary> バーのチャージ数(遊んだ回数) </summary>
        private ReactiveProperty<int> m_barCharge = new ReactiveProperty<int>(0);
        // 今日のバーの参加女性
        private CharID[] m_chargeCast;

        // VIPルーム
        private bool m_isUsedVipRoom;
        /// <summary>
        /// m_isInVipRoom is toggled by EnterVipRoom and ExitVipRoom and scales affection gains in
        /// DoAddLikability. m_isUsedVipRoom stays set for the rest of the day once entered;
        /// ToNextDay clears both.
        /// </summary>
        private bool m_isInVipRoom;

        // VIPルームに初めて入る
        private bool m_isFirstUseVipRoom;
        // アフター
        private bool m_isAfter;
        // アフター後
        private bool m_isAfterPrev;

        // 休日後
        private bool m_isHolidayAfter;

        // バーの中にいる
        private ReactiveProperty<bool> m_isInBar = new ReactiveProperty<bool>(false);

        // ミニゲームで稼いだ金額
        private int m_miniGamePayment;

        // 借金開始日
        private DateTime m_debtStartDate;
        
        // 給料関連
        private int[] m_paydayBonus;
        /// <summary>
        /// m_gotPayDay and m_isSendOff have one entry per season day from Initialize. m_gotPayDay
        /// stops a Saturday salary being claimed twice; m_isSendOff marks days that count toward
        /// salary raises in calcSalaryRaiseCount.
        /// </summary>
        private bool[] m_gotPayDay;
        private bool[] m_isSendOff;
        /// <summary>
        /// m_workConsecutiveDays is changed only through AddWorkConsecutiveDays and
        /// ResetWorkConsecutiveDays. ToNextDay reads it for the pay-cut chance and to jump a full
        /// week.
        /// </summary>
        private int m_workConsecutiveDays;

        // チェキカメラの写真データ
        private ChekiData[] m_chekiData;

        // ショップの陳列商品
        private int[] m_shopLineup;
        // ショップに新商品表示が有効か
        private bool[] m_shopNewItemState;

        // 休日後のアフターに新商品表示が有効か
        private bool[] m_holidayAfterNewState;

        // 要請された好感度の加算情報
        private (CharID chara, float value, float value_day, AddLikabilityEffect eff) m_likabilityWork;

        // スカウターを持っているか(古道具屋) 
        private bool m_hasScounter;

        // ミニゲーム回数カウント
        private int m_minigameInvitedCount;
        /// <summary>
        /// Rotation cursors for QueryInvitedMiniGameType: each returned invitation advances the
        /// matching counter, and the counter modulo the rotation length picks the next game.
        /// </summary>
        private int m_minigameInvitedCountVip;

        private int[] m_reserve = new int[16];

        /// <summary>
        /// NotInvited is the enum default, so new PerCharacterData starts there;
        /// SetHolidayAfterAvailable moves it to Invited and SetHolidayAfterGone to Gone.
        /// </summary>
        public enum HolidayAfterState
        {
            NotInvited,
            Invited,
            Gone,
        }

        /// <summary>
        /// Confirmed is what QueryEndingType counts. Declined makes IsAfterAvailable false and
        /// drops the cast from come-close lists, and moves her to the end of GetTodayCastOrderList
        /// unless a birthday cast is found first.
        /// </summary>
        private enum ProposeState
        {
            None,
            Confirmed,
            Declined,
        }

        /// <summary>
        /// None makes AddLikability apply the change at once. Any other value defers it until
        /// DoAddLikability, where the value chooses the sound and heart effect. AddNumberNoFlag
        /// matches no case in that switch, so it applies silently.
        /// </summary>
        public enum AddLikabilityEffect
        {
            None,
            Down,
            Low,
            Middle,
            High,
            FavoriteOffer,
            OfferDrink,
            PresentSpecialFavorite,
            PresentNormalFavorite,
            AddNumberNoFlag,
        }

        // 写真(1個分)：メモリは約480KB (PhotoWidth * PhotoHeight * 4byte)
        [Serializable]
        private class ChekiData
        {
            // 画像
            private byte[] m_rawData;
            // グラフィティ画像の選択番号
            private int m_graffiti;
            // 写真の未読状態
            private GalleryUnlockState m_unlockState;

            private int[] m_reserve = new int[16];

            /// <summary>
            /// Every slot owns its full pixel buffer from construction. A graffiti number of -1 is
            /// the "empty slot" marker that IsValid and FindEmptyChekiSlot rely on.
            /// </summary>
            public ChekiData()
            {
                m_rawData = new byte[GameData.CHEKI_WIDTH * GameData.CHEKI_HEIGHT * 4];
                m_graffiti = -1;
                m_unlockState = GalleryUnlockState.LOCKED;
            }

            /// <summary> 写真が有効な状態か(撮った状態ならtrue) </summary>
            public bool IsValid() { return m_graffiti != -1; }
            /// <summary> 写真のバイナリデータを読む </summary>
            public byte[] GetRawData() { return m_rawData; }
            /// <summary> グラフィティ番号を読む </summary>
            public int GetGraffiti() { return m_graffiti; }
            /// <summary> Texture2Dから写真状態にする </summary>
            public void Set(Texture2D tex, int graffiti) 
            {
                // Marking UNLOCKED_NEW flags the photo as unseen for the gallery. The copy moves
                // work.Length bytes into the fixed 480,000-byte buffer, so the texture's raw data
                // must not be longer; Array.Copy throws ArgumentException if it is. An RGBA32
                // texture of 300x400 fills the buffer exactly.
                m_unlockState = GalleryUnlockState.UNLOCKED_NEW;
                m_graffiti = graffiti;
                var work = tex.GetRawTextureData();
                // Texture2Dの内部メモリからChekiDataへコピーする
                Array.Copy(work, m_rawData, work.Length);
            }
            /// <summary> 写真の未読状態を読む </summary>
            public GalleryUnlockState GetUnlockState() { return m_unlockState; }
            /// <summary> 写真の未読状態を設定 </summary>
            public void SetUnlockState(GalleryUnlockState galleryUnlockState) { m_unlockState = galleryUnlockState; }

            /// <summary> 別のコピー </summary>
            public void Copy(ChekiData rhs)
            {
                // 内部バイナリ情報のバイト配列なのでそのままコピーする
                Array.Copy(rhs.m_rawData, m_rawData, m_rawData.Length);
                // The byte copy above uses this slot's buffer length, which works because every
                // ChekiData buffer has the same size.
                m_graffiti = rhs.m_graffiti;
                m_unlockState = rhs.m_unlockState;
            }
        }

        public enum PresentState
        {
            NotPurchased,
            Purchased,
            Presented
        }

        [Serializable]
        public class Present
        {
            /// <summary>
            /// A single gift record: its state plus the game date it was given, which the underwear
            /// and stockings schedules compare against.
            /// </summary>
            private PresentState m_presentState;
            /// <summary> プレゼントした状態か，未購入なら未購入 </summary>
            public PresentState GetPresentState => m_presentState;
            public void SetPresentState(PresentState presentState) => m_presentState = presentState;

            /// <summary> プレゼントした日時 </summary>
            private DateTime m_dateTime;
            /// <summary> プレゼントした日時 </summary>
            public DateTime GetDateTime => m_dateTime;
            public void SetDateTime(DateTime dateTime) => m_dateTime = dateTime;

            private int[] m_reserve = new int[16];

            /// <summary>
            /// The parameterless constructor builds an already Presented record dated
            /// GAME_START_DATE; Presents uses it for the gift types that start out given.
            /// </summary>
            public Present()
            {
                m_presentState = PresentState.Presented;
                m_dateTime = GAME_START_DATE;
            }

            /// <summary>
            /// Used for gift types that have to be bought first; Presents passes NotPurchased with
            /// GAME_START_DATE.
            /// </summary>
            public Present(PresentState presentState, DateTime dateTime)
            {
                m_presentState = presentState;
                m_dateTime = dateTime;
            }

            /// <summary> 別のコピー </summary>
            public void Copy(Present rhs)
            {
                m_presentState = rhs.GetPresentState;
                m_dateTime = rhs.GetDateTime;
            }
        }

        [Serializable]
        public class Presents
        {
            private const int PANTIES_TYPE_NUM = 5;
            /// <summary>
            /// Slots are indexed by (int)OnlyOncePresentType, so an enum value of 6 or more makes
            /// GetPresent and the setters throw IndexOutOfRangeException.
            /// </summary>
            private const int ALL_PRESENT = 6;
            private Present[] m_presents;

            /// <summary> プレゼント情報を取得 </summary>
            /// <param name="itemIndex">プレゼントの種類</param>
            public Present GetPresent(OnlyOncePresentType itemIndex)
            { return m_presents[(int)itemIndex]; }

            /// <summary> プレゼントの状態を設定 </summary>
            /// <param name="itemIndex">プレゼントの種類</param>
            /// <param name="presentState">プレゼントの状態</param>
            public void SetPresentState(OnlyOncePresentType itemIndex, PresentState presentState)
            {
                m_presents[(int)itemIndex].SetPresentState(presentState);
            }

            public void SetPresentDateTime(OnlyOncePresentType itemIndex, DateTime dateTime)
            {
                m_presents[(int)itemIndex].SetDateTime(dateTime);
            }

            private int[] m_reserve = new int[16];

            /// <summary>
            /// Slots 0 to 2 start Presented and slots 3 to 5 start NotPurchased. Only the latter
            /// can later be offered by setShopLineup and moved on through SetPresentState.
            /// </summary>
            public Presents()
            {
                m_presents = new Present[ALL_PRESENT];
                m_presents[0] = new Present();
                m_presents[1] = new Present();
                m_presents[2] = new Present();
                m_presents[3] = new Present(PresentState.NotPurchased, GAME_START_DATE);
                m_presents[4] = new Present(PresentState.NotPurchased, GAME_START_DATE);
                m_presents[5] = new Present(PresentState.NotPurchased, GAME_START_DATE);
            }

            /// <summary> 別のコピー </summary>
            public void Copy(Presents rhs)
            {
                // Both sides always hold six records from the constructor. Each record is copied
                // into the existing Present, so no references are shared between the two GameData
                // instances.
                for (int a = 0; a < m_presents.Length; a++)
                {
                    m_presents[a].Copy(rhs.m_presents[a]);
                }
            }
        }

        /// <summary> 女の子別のデータ </summary>
        [Serializable]
        private class PerCharacterData
        {
            /// <summary> 好感度 </summary>
            public float Likability { get; set; }
            /// <summary> その日の好感度 </summary>
            public float DayLikability { get; set; }
            /// <summary> トーク回数 </summary>
            public int AdvNo { get; set; }

            /// <summary>
            /// Counts consecutive working days on which this cast was not seated. ToNextDay resets
            /// it to 0 when she is seated and otherwise uses it, capped, as the index into the
            /// decay table.
            /// </summary>
            public int NoConversationDays { get; set; }
            /// <summary> アフター回数 </summary>
            public int AfterAdvNo { get; set; }
            /// <summary> 高級アフター回数 </summary>
            public int HighClassAfterAdvNo { get; set; }
            /// <summary> ASMR回数 </summary>
            public int ASMRCount { get; set; }
            /// <summary> 休日アフター誘われ状態 </summary>
            public HolidayAfterState HolidayAfterState { get; set; }
            /// <summary> お酒を飲んでいる </summary>
            public float Drunk { get; set; }
            /// <summary> 告白済み </summary>
            public ProposeState ProposeState { get; set; }
            /// <summary> プレゼントを渡せる </summary>
            public bool IsPresentGiveable { get; set; }
            /// <summary> 誕生日に誘われてる </summary>
            public bool IsInvitedBirthday { get; set; }
            /// <summary> 誕生日プレゼントを購入してる </summary>
            public bool IsPurchasedBirthdayPresent { get; set; }
            /// <summary> 渡したプレゼントの状態 </summary>
            public Presents PresentState { get; set; }

            private int[] m_reserve = new int[16];

            /// <summary>
            /// Numeric properties start at 0 and HolidayAfterState at NotInvited by default. The
            /// nested Presents object is created here because Copy writes into it and never
            /// replaces it.
            /// </summary>
            public PerCharacterData()
            {
                ProposeState = ProposeState.None;

                IsInvitedBirthday = false;
                IsPurchasedBirthdayPresent = false;

                IsPresentGiveable = true;

                PresentState = new Presents();
                ASMRCount = 0;
            }

            /// <summary>
            /// Called for every cast by ToNextDay after the payday-bonus check, because that check
            /// reads DayLikability before it is cleared.
            /// </summary>
            public void ResetPerDay()
            {
                Drunk = 0;
                IsPresentGiveable = true;
                DayLikability = 0;
            }

            /// <summary> 別のコピー </summary>
            public void Copy(PerCharacterData rhs)
            {
                // Every property is copied, including the nested gift records, so the target ends
                // up equal to rhs without sharing any objects.
                Likability = rhs.Likability;
                DayLikability = rhs.DayLikability;
                AdvNo = rhs.AdvNo;
                NoConversationDays = rhs.NoConversationDays;
                AfterAdvNo = rhs.AfterAdvNo;
                HighClassAfterAdvNo = rhs.HighClassAfterAdvNo;
                ASMRCount = rhs.ASMRCount;
                HolidayAfterState = rhs.HolidayAfterState;
                Drunk = rhs.Drunk;
                ProposeState = rhs.ProposeState;
                IsPresentGiveable = rhs.IsPresentGiveable;
                IsInvitedBirthday = rhs.IsInvitedBirthday;
                IsPurchasedBirthdayPresent = rhs.IsPurchasedBirthdayPresent;
                PresentState.Copy(rhs.PresentState);
            }
        }

        /// <summary> 新規ゲームの状態にする(richMode: 成金モードの初期所持金) </summary>
        public void Initialize(bool richMode)
        {
            // The day count is inclusive: one is added so the finish date gets its own slot.
            // Indices (date - GAME_START_DATE).Days therefore run from 0 to seasonDays - 1.
            int seasonDays = (GAME_FINISH_DATE - GAME_START_DATE).Days + 1;

            m_playTime = 0;

            // 初日は前日からめくる
            m_gameDate = GAME_START_DATE;
            m_gamePreviousDate = GAME_START_DATE.AddDays(-1);
            // The debt start begins at day one. ToNextDay moves it forward every day the money is
            // above DEBT_AMOUNT, so it only falls behind while the player is deep in debt.
            m_debtStartDate = GAME_START_DATE;

            m_perCharacterDatas = new PerCharacterData[(int)CharID.NUM];
            for (int i = 0; i < m_perCharacterDatas.Length; i++)
            {
                m_perCharacterDatas[i] = new PerCharacterData();
            }

            // Gift-possession flags start false. The shop "New" flags start true, one per
            // purchasable item, and the holiday-after flags start true, one per cast.
            m_present = new bool[PRESENT_MAX];
            m_shopNewItemState = Enumerable.Repeat(true, PRESENT_MAX).ToArray();
            m_holidayAfterNewState = Enumerable.Repeat(true, (int)CharID.NUM).ToArray();

            // チャージ0～3の枠: 食べ物・キャスト、飲み物は(キャラ3人＋自分用1)
            m_purchasedFood = Enumerable.Repeat(-1, BAR_CHARGE_MAX + 1).ToArray();
            m_purchasedDrink = Enumerable.Repeat(-1, (BAR_CHARGE_MAX + 1) * 4).ToArray();
            // CharID.NUM is the "nobody seated" marker. Seat checks compare against real IDs, so
            // the marker never matches any cast.
            m_chargeCast = Enumerable.Repeat(CharID.NUM, BAR_CHARGE_MAX + 1).ToArray();

            m_chara = CharID.KANA;
            // The immediate path sets both money values without a tween or cash-register sound,
            // which a fresh game should not play.
            changeMoney(richMode ? SalaryParam.MoneyRichMode : SalaryParam.Money, true);
            m_gamblePlayed = 0;
            m_gamblePlayedTotal = 0;
            m_barCharge.Value = 0;

            m_isUsedVipRoom = false;
            m_isInVipRoom = false;
            m_isFirstUseVipRoom = true;
            m_isAfter = false;
            m_isAfterPrev = false;
            m_isHolidayAfter = false;
            m_isInBar.Value = false;
            m_miniGamePayment = 0;

            // One entry per calendar day of the season, so date-based indices computed in
            // ToNextDay and the salary methods stay in range.
            m_paydayBonus = new int[seasonDays];
            m_gotPayDay = new bool[seasonDays];
            m_isSendOff = new bool[seasonDays];
            m_workConsecutiveDays = 0;

            m_chekiData = new ChekiData[CHEKI_COUNT];
            for (int i = 0; i < m_chekiData.Length; i++)
            {
                m_chekiData[i] = new ChekiData();
            }

            // The pending affection change is cleared, which makes its effect field None.
            m_likabilityWork = default((CharID chara, float value, float value_day, AddLikabilityEffect eff));
            m_hasScounter = false;
            m_minigameInvitedCount = 0;
            m_minigameInvitedCountVip = 0;

            // Must come last: setShopLineup reads per-cast affection, talk counts and gift states,
            // so m_perCharacterDatas has to be built first.
            setShopLineup();
        }

        /// <summary> 別のコピー </summary>
        public void CopyFrom(GameData rhs)
        {
            // 時間
            m_playTime = rhs.m_playTime;

            // 日時
            m_gamePreviousDate = rhs.m_gamePreviousDate;
            // Every array below is copied with Array.Copy using this instance's lengths. This
            // instance must already be initialized, and each rhs array must be at least as long,
            // or Array.Copy throws.
            m_gameDate         = rhs.m_gameDate;

            // 女の子ごと
            for(int i=0; i<m_perCharacterDatas.Length; i++)
            {
                // Copies into the existing per-cast objects, so code holding references to them
                // keeps seeing current data.
                m_perCharacterDatas[i].Copy(rhs.m_perCharacterDatas[i]);
            }
            // プレゼント
            Array.Copy(rhs.m_present, m_present, m_present.Length);

            // キャスト
            Array.Copy(rhs.m_chargeCast, m_chargeCast, m_chargeCast.Length);

            // 食べ物
            Array.Copy(rhs.m_purchasedFood, m_purchasedFood, m_purchasedFood.Length);

            // 飲み物
            Array.Copy(rhs.m_purchasedDrink, m_purchasedDrink, m_purchasedDrink.Length);

            // キャラ
            m_chara = rhs.m_chara;
                
            // 所持金
            m_money = rhs.m_money;
            // Both money fields are set directly rather than through changeMoney, so no tween or
            // money sound runs for the copy.
            m_moneyForUI.Value = rhs.m_moneyForUI.Value;

            // ゲーム回数
            m_gamblePlayed = rhs.m_gamblePlayed;
            m_gamblePlayedTotal = rhs.m_gamblePlayedTotal;

            // Writing Value lets ReactiveProperty push the new count to OnBarChargeChanged
            // subscribers when it differs from the current one.
            m_barCharge.Value = rhs.m_barCharge.Value;

            // VIPルーム
            m_isInVipRoom = rhs.m_isInVipRoom;
            m_isFirstUseVipRoom = rhs.m_isFirstUseVipRoom;

            // アフター
            m_isAfter = rhs.m_isAfter;
            m_isAfterPrev = rhs.m_isAfterPrev;
            m_isUsedVipRoom = rhs.m_isUsedVipRoom;
            m_isInBar.Value = rhs.m_isInBar.Value;

            m_isHolidayAfter = rhs.m_isHolidayAfter;

            // ミニゲームで稼いだ金額
            m_miniGamePayment = rhs.m_miniGamePayment;

            // 借金開始日
            m_debtStartDate = rhs.m_debtStartDate;

            // 給料
            Array.Copy(rhs.m_paydayBonus, m_paydayBonus, m_paydayBonus.Length);
            Array.Copy(rhs.m_gotPayDay, m_gotPayDay, m_gotPayDay.Length);
            Array.Copy(rhs.m_isSendOff, m_isSendOff, m_isSendOff.Length);
            m_workConsecutiveDays = rhs.m_workConsecutiveDays;

            // 写真
            for (int a = 0; a < m_chekiData.Length; a++)
            {
                // Photo pixels are copied byte by byte into this instance's own buffers, so both
                // instances stay independent.
                m_chekiData[a].Copy(rhs.m_chekiData[a]);
            }

            // ショップ
            Array.Copy(rhs.m_shopLineup, m_shopLineup, m_shopLineup.Length);
            Array.Copy(rhs.m_shopNewItemState, m_shopNewItemState, m_shopNewItemState.Length);

            // スカウター
            m_hasScounter = rhs.m_hasScounter;

            // ミニゲーム回数
            m_minigameInvitedCount = rhs.m_minigameInvitedCount;
            m_minigameInvitedCountVip = rhs.m_minigameInvitedCountVip;

            // 好感度加算情報
            m_likabilityWork = default((CharID chara, float value, float value_day, AddLikabilityEffect eff));

            // 休日後新商品アイコン状態
            Array.Copy(rhs.m_holidayAfterNewState, m_holidayAfterNewState, m_holidayAfterNewState.Length);
        }

        /// <summary> 初日かどうか </summary>
        public bool IsFirstDate()
        {
            // Exact equality works because every date here comes from midnight constants plus
            // whole-day steps.
            return m_gameDate == GAME_START_DATE;
        }

        /// <summary> 告知する日かどうか </summary>
        public bool IsSwimWearNoticeDay()
        {
            // True only on the notice day itself, while IsSwimWearDayNoticed stays true from that
            // day on.
            return m_gameDate == SWIMWEAR_NOTICE_DATE;
        }

        public bool IsSwimWearDayNoticed()
        {
            return m_gameDate >= SWIMWEAR_NOTICE_DATE;
        }

        /// <summary> 誕生日なら真 </summary>
        public bool IsBirthday(CharID chara)
        {
            // Reads today's schedule from GBSystem rather than m_gameDate, so it follows whatever
            // schedule GBSystem treats as current.
            return GBSystem.Instance.RefScheduleParamToday().IsBirthDay(chara);
        }
        
        /// <summary> プレイ時間を加算 </summary>
        /// <param name="delta">経過時間(秒)</param>
        public void AddPlayTime(float delta)
        {
            // delta is added in seconds; GetPlayTime later truncates the total to whole seconds
            // for display.
            m_playTime += delta;
        }

        /// <summary>
        /// Both overloads index the array directly, so CharID.NUM or any value outside 0..NUM-1
        /// throws IndexOutOfRangeException.
        /// </summary>
        private PerCharacterData CharData(CharID id) { return m_perCharacterDatas[(int)id]; }
        private PerCharacterData CharData(int idx) { return m_perCharacterDatas[idx]; }

        /// <summary>
        /// The stored money always changes at once. With immediate false only the displayed value
        /// is tweened, playing a coin sound on every third frame and a register sound when the
        /// tween completes.
        /// </summary>
        private void changeMoney(int target, bool immediate)
        {
            if (immediate)
            {
                m_money = target;
                m_moneyForUI.Value = target;
            }
            else
            {
                // 差額50000円で1秒(0.1秒～1秒)
                var t = Mathf.Abs(m_money - target) / 50000.0f;
                // Duration is the change divided by 50,000, clamped to 0.1 to 1 second. A 20,000
                // change takes 0.4 s, a 200,000 change hits the 1 s cap, and a 1,000 change is
                // raised to 0.1 s.
                t = Mathf.Clamp(t, 0.1f, 1.0f);

                m_money = target;
                // The tween starts from whatever the display shows now, so a second change during
                // a running tween starts from the partly animated value.
                DOTween.To(() => m_moneyForUI.Value, (val) =>
                {
                    m_moneyForUI.Value = val;
                    // Ties the coin sound to frame count, not to the size of the change, so it
                    // plays about once every three frames however fast the tween runs.
                    if (Time.frameCount % 3 == 0)
                    {
                        GBSystem.Instance.PlaySE(SoundManager.SE.Money, false);
                    }
                }, target, t).OnComplete(() =>
                {
                    GBSystem.Instance.PlaySE(SoundManager.SE.CashRegister, false);
                }).SetUpdate(UpdateType.Normal, true).Play();
            }
        }

        /// <summary> 所持金を減らす </summary>
        public void SpendMoney(int x, bool immediate = false)
        {
            // No lower bound is enforced. Money may go below zero and below DEBT_AMOUNT, which
            // ToNextDay and QueryEndingType treat as debt.
            changeMoney(m_money - x, immediate);
        }

        /// <summary> 所持金を増やす </summary>
        public void AddMoney(int x, bool immediate = false)
        {
            // Same path as SpendMoney with the sign reversed, so a negative x lowers the money.
            changeMoney(m_money + x, immediate);
        }

        /// <summary> 所持金を返す </summary>
        public int GetMoney()
        {
            return m_money;
        }

        /// <summary> 一日進める </summary>
        public async UniTask ToNextDay(CancellationToken cts)
        {
            // 今日のゲーム回数をリセットする
            m_gamblePlayed = 0;
            // Writing 0 to the reactive charge count notifies listeners before the rest of the
            // day-end processing runs.
            m_barCharge.Value = 0;

            // 今日席につかなかった場合好感度が下がる
            var today = GBSystem.Instance.RefScheduleParams().Get(m_gameDate);
            // If any of the three casts has a birthday, the loop below skips everyone: nobody
            // gains a talk count and nobody loses affection for that day.
            bool isBirthday = new[] { CharID.KANA, CharID.RIN, CharID.MIUKA }.Any(x => IsBirthday(x));

            for (int i = 0; i < (int)CharID.NUM; i++)
            {
                var id   = (CharID)i;
                var data = m_perCharacterDatas[i];
                // Absent casts are left untouched, so days off neither raise AdvNo nor lengthen
                // the no-conversation streak.
                if (!today.IsAbsent(id) && !isBirthday)
                {
                    // A cast counts as seated if she filled any charge slot today, even only once.
                    bool isPresent = m_chargeCast.Any(
                        (x) => { return x == id; });
                    if (isPresent)
                    {
                        // 席についた場合アドベンチャー回数を加算
                        data.AdvNo++;
                        data.NoConversationDays = 0;
                    }
                    else
                    {
                        // 席につかなかった場合は好感度が減る
                        data.NoConversationDays++;
                        // NoConversationDays is raised before indexing, so the first missed day
                        // uses index 1, never 0. The index is capped at the table's last entry;
                        // with a four-entry table, every streak of 3 or more uses entry 3.
                        var tbl     = LikabilityParams.DownNoConversation;
                        int idx     = Mathf.Min(data.NoConversationDays, tbl.Length - 1);
                        // Passed with effect None, so it applies at once. m_isInVipRoom is cleared
                        // only later in this method, so DoAddLikability still applies the VIP
                        // ratio if today ended inside the VIP room.
                        AddLikability(id, tbl[idx], 0, AddLikabilityEffect.None);
                    }
                }
            }

            // 今日アフターに行ったキャラはアフター回数を加算
            if( m_isAfter )
            {
                // One after counter per day at most. High-class afters take priority, proposal
                // afters count nothing, and birthday afters count nothing; only an ordinary after
                // raises AfterAdvNo.
                if(IsEnableHighClassAfter(m_chara)){
                    CharData(m_chara).HighClassAfterAdvNo++;
                }else if(!IsProposeAfter(m_chara)){
                    if (!IsBirthday(m_chara))
                    {
                        CharData(m_chara).AfterAdvNo++;
                        // getAfterAdvno still reads today's date here, because the date is
                        // advanced further down; the birthday invitation follows the after whose
                        // schedule index is 3.
                        if (getAfterAdvno() == 3)
                        {
                            CharData(m_chara).IsInvitedBirthday = true;
                        }
                    }
                }
            }

            // 給料関連
            {
                // 次の給料日を調べる
                DateTime nextDate = m_gameDate.AddDays(1);
                // Finds the next Saturday strictly after today: from a Saturday it lands 7 days
                // later, from a Sunday 6 days later. It always stops within seven steps.
                while (!IsPayDay(nextDate) ) 
                {
                    nextDate = nextDate.AddDays(1);
                }

                // Restricting to dates before GAME_FINISH_DATE keeps the payday index inside
                // m_paydayBonus, whose last slot is the finish day.
                if( nextDate < GAME_FINISH_DATE)
                {
                    // 送り出しできる好感度ならボーナスを追加する
                    if( CanGoAfterDayLikability(m_chara))
                    {
                        // Math.Max keeps the larger of any bonus already booked for that payday
                        // and the new one. Today is also marked as a send-off day for the raise
                        // count.
                        int bonus = SalaryParam.Bouns; 
                        m_paydayBonus[(nextDate - GAME_START_DATE).Days] = Math.Max(m_paydayBonus[(nextDate - GAME_START_DATE).Days], bonus);
                        m_isSendOff[(m_gameDate - GAME_START_DATE).Days] = true;
                    }

                    // 減給関連
                    if ( m_workConsecutiveDays > 0 ){
                        // The index is the streak capped at 5, so 1 day gives a 5% chance, 2 gives
                        // 10%, 3 gives 15%, 4 gives 25% and 5 or more gives 30%. Index 0 is never
                        // used because the streak is above 0 here.
                        int[] tbl = new int[]{0, 5, 10, 15, 25, 30};
                        int idx = Mathf.Min(m_workConsecutiveDays, tbl.Length-1);
                        
                        if ( UnityEngine.Random.Range(0, 100) < tbl[idx] )
                        {
                            // Random.Range(0, 100) returns 0 to 99, so the test passes with
                            // tbl[idx] percent probability. A cut overwrites the slot outright,
                            // replacing any bonus set above.
                            m_paydayBonus[(nextDate - GAME_START_DATE).Days] = SalaryParam.SalaryCut;
                        }
                    }
                }
            }

            // Runs only after the decay and bonus checks, which both read today's DayLikability
            // and Drunk values.
            m_perCharacterDatas.ToList().ForEach(x=>{
                x.ResetPerDay();
            });

            // All per-charge slots go back to their empty markers: CharID.NUM for seats and -1 for
            // food and drinks.
            Array.Fill(m_chargeCast, CharID.NUM); // キャスト
            Array.Fill(m_purchasedFood, -1);      // 食べ物情報
            Array.Fill(m_purchasedDrink, -1);     // 飲み物
            m_miniGamePayment = 0;
            // Each day with money above -100,000 moves the debt start to today. Once money stays
            // at or below that amount, the date freezes and QueryEndingType counts two months from
            // it. Exactly -100,000 freezes the date but does not trigger the separate
            // proposal-season check, which uses <.
            if( m_money > DEBT_AMOUNT){
                m_debtStartDate = m_gameDate;
            }

            {
                // 日曜日なら次の土曜日まで進める
                int smallSpanDay = m_gameDate.DayOfWeek == DayOfWeek.Sunday ? 6 : 1;
                // Normally Sunday jumps 6 days to Saturday and any other day 1 day ahead. A work
                // streak or a holiday after forces a 7-day jump, so a Saturday with streak 2 moves
                // to the next Saturday.
                if(m_workConsecutiveDays > 0) {
                    smallSpanDay = 7; // 連続出勤中ならbigSpan
                }
                if(m_isHolidayAfter){
                    smallSpanDay = 7;
                }

                // The previous date is saved before advancing, so GetGamePreDate reports the day
                // just finished.
                m_gamePreviousDate = m_gameDate;
                m_gameDate = m_gameDate.AddDays(smallSpanDay);

                Debug.Log("Date Changed " + m_gamePreviousDate.ToString("MM/dd (ddd)") +" => " + m_gameDate.ToString("MM/dd (ddd)"));
            }

            {
                // m_isAfterPrev keeps whether the day just finished had an after before the daily
                // flags are cleared.
                m_isAfterPrev = m_isAfter;
                m_isInVipRoom = false;
                m_isUsedVipRoom = false;
                m_isAfter = false;
                m_isInBar.Value = false;
                m_isHolidayAfter = false;
                m_likabilityWork = default((CharID chara, float value, float value_day, AddLikabilityEffect eff));

                // ショップの商品の陳列を決める
                setShopLineup();

                // エンディング周り
                string nextSceneName = "HomeScene";
                // QueryEndingType runs after the date has moved, so the endings test the new day
                // against the debt and season dates.
                Action onTransitionWait = null;
                var endingType = QueryEndingType();
                // A good ending leads to the credits scene and hides the money display during the
                // transition. A bad ending and no ending both return to the home scene, so only
                // the good branch changes the destination.
                if (IsGoodEnd(endingType))
                {
                    nextSceneName = "StaffCreditScene";

                    // 所持金UIを隠す
                    onTransitionWait = () =>
                    {
                        GBSystem.Instance.SetActiveMoneyUI(false);
                    };
                }
                else if (IsBadEnd(endingType))
                {
                    nextSceneName = "HomeScene";
                }

                // The scene change is awaited, so ToNextDay finishes only after the transition
                // completes.
                await GBSystem.Instance.ChangeSceneReloadable(GBSystem.GetCurrentSceneName(), nextSceneName, onTransitionWait);
            }
        }

        /// <summary> ゲームの日にち取得 </summary>
        public DateTime GetGameDate()
        {
            // Date strips any time part, although every value stored here is already at midnight.
            return m_gameDate.Date;
        }

        /// <summary> 前日のゲームの日にち取得 </summary>
        public DateTime GetGamePreDate()
        {
            return m_gamePreviousDate.Date;
        }

        /// <summary> 所持金(UI表示用)の変化を通知 </summary>
        public IObservable<int> OnMoneyChanged()
        {
            // The ReactiveProperty is handed out as an observable; in UniRx a new subscriber
            // receives the current value right away.
            return m_moneyForUI;
        }

        // プレゼントを購入した場合
        public void AddPresent(int index)
        {
            // Possession is one flag per item, not a count: buying the same item twice still
            // leaves a single true, and one SpendPresent clears it.
            m_present[index] = true;
        }

        // プレゼントを使用した場合
        public void SpendPresent(int index)
        {
            m_present[index] = false;
        }

        public bool[] GetPresentArray ()
        {
            // Returns the live array, so writes by the caller change this game's state directly.
            return m_present;
        }

        // プレゼントを持っているか取得(true：持っている)
        public bool HasPresent(int index)
        {
            return m_present[index];
        }

        // いずれかのプレゼントを持っているか確認
        public bool HasAnyPresent()
        {
            return m_present.ToList().Any((x) => { return x; });
        }

        // ショップのNewアイコンを無効にする
        public void SetNewItemState(int index)
        {
            // Setting an index to false hides the New badge for that item; GetShopNoticeActive
            // scans these flags for the current lineup.
            m_shopNewItemState[index] = false;
        }

        // ショップのNewアイコンの有効状態を取得
        public bool GetNewItemState(int index)
        {
            return m_shopNewItemState[index];
        }

        // 休日後新商品Newアイコンを無効にする
        public void SetHolidayAfterNewState(CharID chara)
        {
            // Cleared per cast; GetHolidayAfterNoticeActive shows a notice only while the cast is
            // Invited and this flag is still true.
            m_holidayAfterNewState[(int)chara] = false;
        }

        // 休日後新商品Newアイコンの有効状態を取得
        public bool GetHolidayAfterNewState(CharID chara)
        {
            return m_holidayAfterNewState[(int)chara];
        }

        /// <summary> 今日プレゼントを渡した </summary>
        public void SetGavePresent(CharID id)
        {
            // One gift per cast per day: ResetPerDay sets IsPresentGiveable back to true in
            // ToNextDay.
            CharData(id).IsPresentGiveable = false;
        }

        public bool IsPresentGiveable(CharID id)
        {
            return CharData(id).IsPresentGiveable;
        }

        /// <summary> 
        /// 飲んでる飲み物
        /// バーチャージ3回×(キャラ3人＋自分用1) = 12個の枠がある 
        /// </summary>
        public void SetPurchasedDrink(int barCharge, CharID chara, int index)
        {
            // Charge 1 and a chara value of 2 give slot 6. The slot is written even for CharID.NUM
            // or a negative index, but only a real cast with a non-negative drink index raises
            // Drunk, which IsDrunk compares with 100.
            m_purchasedDrink[barCharge*4+(int)chara] = index;
            if( chara < CharID.NUM && index >= 0 )
            {
                CharData(chara).Drunk += GBSystem.Instance.RefPurchasableParams().DrinkParams[index].AddDrunk;
            }
        }
        
        public int[] GetPurchasedDrink()
        {
            return m_purchasedDrink;
        }
        private void setUsedVipRoom()
        {
            // Kept private so the flag is only set together with the room entry in EnterVipRoom.
            m_isUsedVipRoom = true;
        }

        public bool GetUsedVipRoom()
        {
            return  m_isUsedVipRoom;
        }

        /// <summary> 今日購入された食べ物を設定 </summary>
        public void SetPurchasedFood(int barCharge, int price)
        {
            // Stores a price, not an item index, at the charge slot; -1 means nothing was ordered
            // in that charge.
            m_purchasedFood[barCharge] = price;
        }

        /// <summary> 今日購入された食べ物を取得 </summary>
        public int[] GetPurchasedFood()
        {
            return m_purchasedFood;
        }

        /// <summary> 本日指名した女の子を設定 </summary>
        public void SetCastCharacter(CharID id)
        {
            // The cast set here is what nearly every query below reads through m_chara.
            m_chara = id;
        }

        /// <summary> 本日指名した女の子取得 </summary>
        public CharID GetCastCharacter()
        {
            return m_chara;
        }

        public List<CharID> GetTodayCastOrderList()
        {
            // After LAST_BAR_DATE the fixed order is returned, without schedule or affection
            // checks.
            CharID[] charIds = new CharID[] { CharID.KANA, CharID.RIN, CharID.MIUKA };
            var param = GBSystem.Instance.RefScheduleParams().Get(m_gameDate);
            if (m_gameDate > LAST_BAR_DATE)
            {
                return charIds.ToList();
            }

            // Present casts are sorted by affection, highest first. LINQ ordering is stable, so
            // tied casts keep the declared order.
            var list = charIds
                .Where(x=>!param.IsAbsent(x))
                .OrderByDescending(x=>CharData(x).Likability)
                .ToList();
            // Walks casts in enum order: a Declined cast found before any birthday cast is moved
            // to the end. The first birthday cast is moved to the front and the walk stops, so
            // later casts are not reordered. A birthday cast is inserted even if absent, because
            // Remove does nothing when she is missing.
            for( int i=0; i<(int)CharID.NUM; i++ )
            {
                var id = (CharID)i;
                if( GBSystem.Instance.RefScheduleParamToday().IsBirthDay(id))
                {
                    list.Remove(id);
                    list.Insert(0,id);
                    break;
                }
                else if(CharData(i).ProposeState == ProposeState.Declined)
                {
                    list.Remove(id);
                    list.Add(id);
                }
            }
            return list;
        }

        /// <summary>　本日チャージごとに席についた女の子 </summary>
        public CharID[] GetChargeCastArray()
        {
            // Returns the live array that ToNextDay and the seat checks read, so edits by the
            // caller persist.
            return m_chargeCast;
        }
        /// <summary>　チャージごとに席についた女の子を設定 </summary>
        public void SetChargeCast(CharID id, int barCharge)
        {
            m_chargeCast[barCharge] = id;
        }

        /// <summary> 女の子が欠勤してるか確認 </summary>
        public bool IsAnyoneAbsent()
        {
            // Checks only today's schedule entry for m_gameDate and stops at the first absent
            // cast.
            var today = GBSystem.Instance.RefScheduleParams().Get(m_gameDate);
            for (int i = 0; i < (int)CharID.NUM; i++)
            {
                if (today.IsAbsent((CharID)i)) return true;
            }
            return false;
        }

        /// <summary> ゲームの回数を加算 </summary>
        public void AddGambleCount()
        {
            // Both counters rise together; only m_gamblePlayed is reset each day.
            m_gamblePlayed++;
            m_gamblePlayedTotal++;
        }

        /// <summary> 今日のゲーム回数が上限に達したか </summary>
        public bool IsDayOverByGamble()
        {
            return m_gamblePlayed >= GAMBLE_COUNT_MAX_PER_DAY;
        }

        /// <summary> 通算のゲーム回数 </summary>
        public int GetGambleTotalPlayCount()
        {
            return m_gamblePlayedTotal;
        }

        /// <summary>
        /// 好感度の加算を要請する。
        /// 演出なしの場合はすぐに反映し、
        /// 演出ありの場合はDoAddLikabilityを呼んだときに反映する。
        /// </summary>
        public void AddLikability(CharID chara, float value, float value_day, AddLikabilityEffect eff)
        {
            // A request with both amounts zero is dropped without touching any pending request.
            // Otherwise it replaces the pending one, so only the last deferred request survives
            // until DoAddLikability runs.
            if (value == 0 && value_day == 0) return;

            m_likabilityWork = (chara, value, value_day, eff);
            if (eff == AddLikabilityEffect.None)
            {
                DoAddLikability();
            }
        }

        /// <summary> 好感度変化の内容を破棄 </summary>
        public void ClearAddLikabilityWork()
        {
            m_likabilityWork = default((CharID chara, float value, float value_day, AddLikabilityEffect eff));
        }

        /// <summary>
        /// 溜め込んだ情報に基づいて好感度を変更する
        /// </summary>
        public void DoAddLikability()
        {
            // 変更する
            var MAX_LIKABILITY = LikabilityParams.MaxLikability;
            var index = (int)m_likabilityWork.chara;
            var add_value = m_likabilityWork.value;

            // The VIP ratio scales only the lasting affection, not value_day, and the debug line
            // below logs the unscaled value.
            if (IsInVipRoom())
            {
                add_value *= LikabilityParams.AddRatioInVipRoom;
            }

            var currentValue = CharData(index).Likability;
            // Clamped to 0 to MaxLikability. Likability 95 plus 10 times a ratio of 1.5 stores
            // MaxLikability if that is 100. Called with nothing pending, the default tuple (cast
            // index 0, value 0, None) changes nothing but still refreshes the UI.
            CharData(index).Likability = Mathf.Clamp(CharData(index).Likability + add_value,0.0f, MAX_LIKABILITY);

            Debug.Log(string.Format("AddLikability [{0}] : {1} + {2} => {3}", m_likabilityWork.chara, currentValue, m_likabilityWork.value, CharData(index).Likability));

            // Effects are grouped into three gain tiers plus a loss sound; None and
            // AddNumberNoFlag play nothing.
            switch ( m_likabilityWork.eff ){
                case AddLikabilityEffect.High:
                case AddLikabilityEffect.PresentSpecialFavorite:
                    GBSystem.Instance.PlaySE( SoundManager.SE.LikabilityUp_High, false );
                    GBSystem.Instance.PlayHeartAll();
                    break;
                case AddLikabilityEffect.Middle:
                case AddLikabilityEffect.FavoriteOffer:
                case AddLikabilityEffect.PresentNormalFavorite:
                    GBSystem.Instance.PlaySE( SoundManager.SE.LikabilityUp_Middle, false );
                    GBSystem.Instance.PlayHeartMiddleState();
                    break;
                case AddLikabilityEffect.Low:
                case AddLikabilityEffect.OfferDrink:
                    GBSystem.Instance.PlaySE( SoundManager.SE.LikabilityUp_Low, false );
                    GBSystem.Instance.PlayHeartLowState();
                    break;
                case AddLikabilityEffect.Down:
                    GBSystem.Instance.PlaySE( SoundManager.SE.LikabilityDown, false );
                    break;
            }   
            // The UI receives the clamped stored value, not the requested change.
            GBSystem.Instance.UpdateLikabilityUI(m_likabilityWork.chara, CharData(index).Likability);

            // The day amount goes through AddDayLikability after the lasting change, then the
            // pending request is cleared so it cannot be applied twice.
            AddDayLikability(m_likabilityWork.chara, m_likabilityWork.value_day);

            m_likabilityWork = default((CharID chara, float value, float value_day, AddLikabilityEffect eff));
        }

        public void AddDayLikability(CharID chara, float value)
        {
            // Daily affection has its own fixed 0 to 100 range, separate from MaxLikability;
            // send-off, after and minigame checks read it.
            CharData(chara).DayLikability = Mathf.Clamp(CharData(chara).DayLikability + value, 0.0f, 100.0f);
        }

        public float GetLikability(CharID chara)
        {
            return CharData(chara).Likability;
        }

        /// <summary> 指定したキャラで告白できる好感度を保持しているか </summary>
        public bool IsProposeLikability(CharID chara)
        {
            // Lasting affection at or above the Propose threshold enables proposal afters on
            // proposal days through IsProposeAfter and IsEnableProposeAfter.
            return CharData(chara).Likability >= LikabilityParams.Propose;
        }

        /// <summary> 全キャラで告白できる好感度を保持しているか </summary>
        public bool IsProposeLikabilityAll()
        {
            // Stops at the first cast below the threshold; true only when every cast qualifies,
            // which gates the harem variants.
            for( int i=0; i<(int)CharID.NUM; i++ )
            {
                if( !IsProposeLikability((CharID)i))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary> 指名したキャラが送り出しできるその日の好感度か </summary>
        public bool IsSendOffAvailable()
        {
            // Uses the current cast's daily affection, which ResetPerDay clears at day end.
            return CharData(m_chara).DayLikability >= LikabilityParams.SendOff;
        }

        /// <summary> 一緒にチェキが撮影できる好感度か </summary>
        public bool IsAllChekiPoseAvailable()
        {
            return CharData(m_chara).Likability >= LikabilityParams.ChekiPoseAvailable;
        }

        /// <summary> 会話回数を取得 </summary>
        public int GetAdvno(CharID chara)
        {
            return CharData(chara).AdvNo;
        }

        /// <summary> 酔っぱらってるか </summary>
        public bool IsDrunk(CharID chara)
        {
            // Two conditions: Drunk of 100 or more from drinks, and a talk count of at least 6
            // (IsConstantFriendshipValue). A new cast therefore never counts as drunk however much
            // she drinks.
            return CharData(chara).Drunk >= 100.0f && IsConstantFriendshipValue(chara);
        }

        public void ConfirmPropose(CharID chara)
        {
            CharData(chara).ProposeState = ProposeState.Confirmed;
        }

        public void DeclinePropose(CharID chara)
        {
            CharData(chara).ProposeState = ProposeState.Declined;
            // Subtracting the full maximum clamps lasting affection to 0, and -100 clamps daily
            // affection to 0, whatever the cast had before.
            AddLikability(chara, LikabilityParams.MaxLikability * -1.0f, -100, AddLikabilityEffect.None);
        }

        /// <summary> 今日が高級アフターイベントの初日</summary>
        public bool IsFirstHighClassAfter(CharID chara)
        {
            // True only while the schedule enables high-class afters for the cast and she has had
            // none yet.
            return GBSystem.Instance.RefScheduleParams().Get(m_gameDate).IsHighClassAfterEnabled(chara) && CharData(chara).HighClassAfterAdvNo == 0;
        }

        /// <summary> 告白イベントの日 </summary>
        public bool IsProposeAfterDay()
        {
            return GBSystem.Instance.RefScheduleParams().Get(m_gameDate).IsProposeAfter();
        }

        /// <summary> 告白に使われるアフター </summary>
        public bool IsProposeAfter(CharID chara)
        {
            // Needs both today's proposal schedule and the cast's own proposal threshold.
            return IsProposeAfterDay() && IsProposeLikability(chara);
        }

        public bool IsHaremProposeAfter()
        {
            // Needs the proposal day and every cast at the proposal threshold, which blocks the
            // VIP room and swaps in the harem conversation keys.
            return IsProposeAfterDay() && IsProposeLikabilityAll();
        }

        /// <summary> 水着シーンへの誘い表示する </summary>
        public bool IsSwimwearDay()
        {
            return GBSystem.Instance.RefScheduleParams().Get(m_gameDate).IsSwimwearDay();
        }

        /// <summary> 良エンディング分岐の条件に当てはまっているか判定 </summary>
        public static bool IsGoodEnd(EndingType type)
        {
            // Only the three single-cast endings and HAREM count as good; GENERIC and NONE are
            // neither good nor bad.
            return (type == EndingType.KANA || type == EndingType.RIN || type == EndingType.MIUKA || type == EndingType.HAREM);
        }

        /// <summary> バッドエンディング分岐の条件に当てはまっているか判定 </summary>
        public static bool IsBadEnd(EndingType type)
        {
            return type == EndingType.BAD_DEBT || type == EndingType.BAD_LONELY;
        }

        /// <summary> エンディングの種類を判定 </summary>
        public EndingType QueryEndingType()
        {
            // ギャラリーから見に行くときはスタッフお通し
            if (StaffCreditScene.IsFromGallery())
            {
                return EndingType.GENERIC;
            }

            // 借金　遅延２ヶ月
            if (m_gameDate >= m_debtStartDate.AddMonths(DEBT_LIMIT_MONTHS))
            {
                // Checks run in order and the first match wins. The debt limit comes first: with a
                // debt start on the 10th of a month, BAD_DEBT applies from the 10th two months
                // later, even before the proposal season.
                return EndingType.BAD_DEBT;
            }

            // 借金　借金１０万以下、告白時期に入る
            if ( m_gameDate >= PROPOSE_SEASON_DATE &&  m_money < DEBT_AMOUNT ){
                // From the proposal season on, money below -100,000 is BAD_DEBT at once, without
                // waiting for the two-month limit.
                return EndingType.BAD_DEBT;
            }

            // 告白時期に入っており告白
            if( m_gameDate >= PROPOSE_SEASON_DATE )
            {
                // Every cast Confirmed gives HAREM.
                if( m_perCharacterDatas.All( (x) => x.ProposeState == ProposeState.Confirmed ) )
                {
                    return EndingType.HAREM;
                }
                if( m_perCharacterDatas.Count( (x) => x.ProposeState == ProposeState.Confirmed ) == 1 )
                {
                    // Exactly one confirmed cast: her index is added to EndingType.KANA, so index
                    // 0 yields KANA itself and index 2 the member two places after it.
                    return EndingType.KANA + m_perCharacterDatas.ToList().FindIndex( (x) => x.ProposeState == ProposeState.Confirmed );
                }
                if( m_perCharacterDatas.Count( (x) => x.ProposeState == ProposeState.Confirmed ) == 2 )
                {
                    // Two confirmed casts return NONE here, before the lonely check below can run.
                    return EndingType.NONE;
                }
            }

            // バー最後の日を過ぎても誰も告白を受けていない場合は寂しいエンディング
            if ( m_gameDate > LAST_BAR_DATE ){
                // With no confirmations after the last bar day, the lonely ending is chosen;
                // otherwise the game continues with NONE.
                if( m_perCharacterDatas.All( (x) => x.ProposeState != ProposeState.Confirmed ) )
                {
                    return EndingType.BAD_LONELY;
                }
            }

            return EndingType.NONE;
        }

        public void AddBarCharge()
        {
            // No upper limit here; IsCloseBar uses >=, so extra charges past three still read as
            // closed.
            m_barCharge.Value++;
        }

        public bool IsCloseBar()
        {
            return m_barCharge.Value >= BAR_CHARGE_MAX;
        }
        
        public int GetBarCharge()
        {
            return m_barCharge.Value;
        }

        public IObservable<int> OnBarChargeChanged()
        {
            return m_barCharge;
        }

        // プレイ時間
        public List<string> GetPlayTime()
        {
            // 3725.9 seconds truncates to 3725, which gives 62 minutes and the strings "01", "02",
            // "05". The hours part is not capped, so 100 hours shows as "100".
            List<string> result = new List<string>();

            int seconds = (int)m_playTime;
            int min = seconds / 60;

            result.Add((min / 60).ToString("00"));
            result.Add((min % 60).ToString("00"));
            result.Add((seconds % 60).ToString("00"));

            return result;
        }

        /// <summary> VIPルームが利用できるか </summary>
        public bool IsVipRoomAvailable(CharID id)
        {
            // All checks must pass: enough affection, not already seated today, no birthday, a
            // Sunday game date, and not a harem proposal day.
            if ( CharData(id).Likability < LikabilityParams.VipRoom){
                return false;
            }

            if (m_chargeCast.Any( (x) => x == id))
            {
                return false;
            }

            // 誕生日は体験できない
            if ( IsBirthday(id) ){
                return false;
            }

            // 日曜日以外は体験できない
            if ( m_gameDate.DayOfWeek != DayOfWeek.Sunday)
            {
                return false;
            }

            if( IsHaremProposeAfter() ){
                return false;
            }

            return true;
        }

        /// <summary> アフター判定 </summary>
        public bool IsAfterAvailable(CharID id)
        {
            // 借金系統で告白時期に入っている場合
            if ( m_gameDate >= PROPOSE_SEASON_DATE && m_money < DEBT_AMOUNT)
            {
                // Deep debt in the proposal season blocks every after, including birthdays,
                // because this check comes first.
                return false;
            }

            // 断られてる場合
            if ( CharData(id).ProposeState == ProposeState.Declined )
            {
                return false;
            }

            // 誕生日
            if ( IsBirthday(id) ){
                // A birthday skips the daily and lasting affection thresholds; otherwise any of
                // the high-class, normal or proposal conditions is enough.
                return true;
            }

            // 通常
            return IsEnableHighClassAfter(id) || IsEnableNormalAfter(id) || IsEnableProposeAfter(id);
        }

        /// <summary> 休日後のアフターに誘われてる </summary>
        public bool IsHolidayAfterAvailable(CharID id)
        {
            // Only the Invited state counts; once set to Gone the after is no longer offered.
            return CharData(id).HolidayAfterState == HolidayAfterState.Invited;
        }

        /// <summary> 休日後行った </summary>
        public bool IsHolidayAfterGone(CharID id)
        {
            return CharData(id).HolidayAfterState == HolidayAfterState.Gone;
        }

        /// <summary> 休日後のアフターに誘われている </summary>
        public void SetHolidayAfterAvailable(CharID id)
        {
            CharData(id).HolidayAfterState = HolidayAfterState.Invited;
        }

        /// <summary> 休日後に行った </summary>
        public void SetHolidayAfterGone(CharID id)
        {
            CharData(id).HolidayAfterState = HolidayAfterState.Gone;
        }

        /// <summary> その日の好感度で確認(平常&高級) </summary>
        public bool CanGoAfterDayLikability(CharID id)
        {
            // Daily affection threshold shared by normal and high-class afters and by the send-off
            // bonus in ToNextDay.
            return CharData(id).DayLikability >= LikabilityParams.GoAfter;
        }

        /// <summary> 通常のアフターか </summary>
        public bool IsEnableNormalAfter(CharID id)
        {
            // Needs daily affection, lasting affection at the normal-after threshold, and the
            // schedule enabling an after for this cast today.
            if(!CanGoAfterDayLikability(id))
            {
                return false;
            }
            if( CharData(id).Likability < LikabilityParams.NormalAfter)
            {
                return false;
            }

            if( !GBSystem.Instance.RefScheduleParams().Get(m_gameDate).IsAfterEnabled(id)){
                return false;
            }
            return true;
        }

        /// <summary> 高級アフターか </summary>
        public bool IsEnableHighClassAfter(CharID id)
        {
            // Same pattern as the normal after, but with the high-class threshold and the
            // high-class schedule flag.
            if(!CanGoAfterDayLikability(id))
            {
                return false;
            }

            if( CharData(id).Likability < LikabilityParams.HighClassAfter)
            {
                return false;
            }

            // 高級アフター期間に入っていない
            if( !GBSystem.Instance.RefScheduleParams().Get(m_gameDate).IsHighClassAfterEnabled(id))
            {
                return false;
            }
            return true;
        }

        /// <summary> 告白のアフターか </summary>
        public bool IsEnableProposeAfter(CharID id)
        {
            // Unlike the other two after checks, this one ignores daily affection.
            if( !IsProposeLikability(id))
            {
                return false;
            }

            if(!GBSystem.Instance.RefScheduleParams().Get(m_gameDate).IsProposeAfter())
            {
                return false;
            }
            return true;
        }

        /// <summary> バーやアフターでVIPルームにはいってる </summary>
        public bool IsInVipRoom()
        {
            return  m_isInVipRoom;
        }

        /// <summary> VIPルームに初めて入るか </summary>
        public bool IsFirstUseVipRoom()
        {
            return m_isFirstUseVipRoom;
        }

        /// <summary> VIPルームに入る </summary>
        public void EnterVipRoom()
        {
            // Entering also clears the first-use flag for good and marks the room as used today;
            // ExitVipRoom clears only the in-room flag.
            m_isInVipRoom = true;
            m_isFirstUseVipRoom = false;
            setUsedVipRoom();
        }

        /// <summary> VIPルームを出る </summary>
        public void ExitVipRoom()
        {
            m_isInVipRoom = false;
        }

        /// <summary> アフター中かどうか </summary>
        public bool IsAfter()
        {
            return m_isAfter;
        }

        /// <summary> アフター入った </summary>
        public void EnterAfter()
        {
            // Cleared by ToNextDay; while set, the day end counts the after for m_chara.
            m_isAfter = true;
        }

        /// <summary> 休日アフター中かどうか </summary>
        public bool IsHolidayAfter()
        {
            return m_isHolidayAfter;
        }

        /// <summary> 休日アフター入った </summary>
        public void EnterHolidayAfter()
        {
            // Cleared by ToNextDay, which also uses it to make that day's date jump a full 7 days.
            m_isHolidayAfter = true;
        }

        public IObservable<bool> OnBarLocationChanged()
        {
            // Same reactive pattern as the money and charge observables; EnterBar and ExitBar push
            // true or false.
            return m_isInBar;
        }

        public bool IsInBar ()
        {
            return m_isInBar.Value;
        }

        // バー入る部分
        public void EnterBar()
        {
            m_isInBar.Value = true;
        }

        // バー退室
        public void ExitBar()
        {
            m_isInBar.Value = false;
        }

        public void AddWorkConsecutiveDays()
        {
            // Not changed by ToNextDay itself; callers must raise or reset the streak, which
            // drives the pay-cut chance and the 7-day jump.
            m_workConsecutiveDays++;
        }

        public void ResetWorkConsecutiveDays()
        {
            m_workConsecutiveDays = 0;
        }

        public int GetWorkConsecutiveDays()
        {
            return m_workConsecutiveDays;
        }

        public bool IsInvitedBirthday(CharID chara)
        {
            return CharData(chara).IsInvitedBirthday;
        }

        // 誕生日なのに誘われていない子がいる場合はバーに入れない
        public bool CanEnterBar()
        {
            // Blocks the bar whenever any cast has a birthday today and has not yet been invited
            // for it.
            for(int i = 0; i < (int)CharID.NUM; i++)
            {
                var chara = (CharID)i;
                if(IsBirthday(chara) && !IsInvitedBirthday(chara))
                {
                    return false;
                }
            }
            return true;
        }

        
        /// <summary>
        /// Counts the charge slots holding the current cast, from 0 to 4, since the array has
        /// BAR_CHARGE_MAX + 1 slots.
        /// </summary>
        private int getConversationCount()
        {
            // 同じ子が席についた数
            return m_chargeCast.Count((x) => x == m_chara);
        }

        public bool IsDrunkConversation()
        {
            // アフター中は除外
            if( IsAfter()){
                return false;
            }
            // The drunk talk needs the current cast in exactly three charge slots and IsDrunk
            // true; afters never use it.
            return getConversationCount() == BAR_CHARGE_MAX && IsDrunk(m_chara);
        }

        // 定常の関係性なら真
        public bool IsConstantFriendshipValue(CharID charID)
        {
            // 酔ってもいい関係性になっているか
            return CharData(charID).AdvNo >= 6;
        }

        /// <summary>
        /// 会話IDを調べる
        /// 内容：キャラクター名 + 会話種別 + 会話番号 + 種類 + チャージ数
        /// </summary>
        public (MSGGROUP beg, MSGGROUP end) QueryConversationIDs()
        {
            // The resolved name has the form cast name, "_4", conversation cast number, subType,
            // "00", two-digit talk number, then the clear and charge fields. For example, name C,
            // number 1, subType 0, AdvNo 4 and charge 2 give C_4100005_0_2.
            var chara = m_chara;

            int advNo = CharData(m_chara).AdvNo;
            int charge = getConversationCount();
            int subType = 0;
            int useClearType = 0;

            // 誕生日の会話
            if (IsBirthday(m_chara))
            {
                // The birthday talk wins over every other kind and always uses talk number 01.
                subType = 3;
                advNo = 0;
                useClearType = 0;
            }
            // 酔ってる場合は酔っぱらい会話
            else if (IsDrunkConversation())
            {
                // Subtracting 6 is safe because IsDrunk requires AdvNo of at least 6, so AdvNo 6
                // maps to talk number 01.
                advNo -= 6;
                subType = 2;
                useClearType = 0;
                // 酔っぱらい会話はチャージ数を使わない
                charge = 0;
            }
            // 好感度が高い場合
            else if (advNo >= 14 && CharData(m_chara).Likability >= LikabilityParams.ConversationHigh)
            {
                // High affection with AdvNo 14 or more, or any AdvNo of 29 or more, switches to
                // subType 1 with clear type 1.
                subType = 1;
                useClearType = 1;
            }
            else if (advNo >= 29) {
                subType = 1;
                useClearType = 1;
            }

            // advNo is shown one-based with two digits via {3:00}, so 0 becomes "01".
            return ParseConversationID(string.Format("{0}_4{1}{2}00{3:00}_{4}_{5}", 
                chara.ToString(),
                getConversationCharaID(), 
                subType,
                advNo + 1, 
                useClearType, 
                charge));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryInDrunkConversationIDs()
        {
            // Random.Range with int bounds excludes the upper bound, so the number is 17 to 19.
            int no = UnityEngine.Random.Range(0, 3);
            return ParseConversationID(string.Format("{0}_4{1}010{2:00}_0_0", m_chara.ToString(), getConversationCharaID(), 17 + no));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryVipRoomInviteConversationIDs()
        {
            // Picks 1 or 2, written without padding after the fixed "0100".
            int no = UnityEngine.Random.Range(0, 2);
            return ParseConversationID(string.Format("{0}_4{1}0100{2:0}_0_0", m_chara.ToString(), getConversationCharaID(), 1 + no));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryVipRoomAcceptConversationIDs()
        {
            return ParseConversationID(string.Format("{0}_4{1}01130_0_0", m_chara.ToString(), getConversationCharaID()));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryVipRoomDeclineConversationIDs()
        {
            return ParseConversationID(string.Format("{0}_4{1}01131_0_0", m_chara.ToString(), getConversationCharaID()));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryContinueChargeConversationIDs()
        {
            // Picks 3 to 6 as the last digit.
            int no = UnityEngine.Random.Range(0, 4);
            return ParseConversationID(string.Format("{0}_4{1}0103{2:0}_0_0", m_chara.ToString(), getConversationCharaID(), 3 + no));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryNextChargeConversationIDs()
        {
            int no = UnityEngine.Random.Range(0, 3);
            // Picks 0 to 2 as the last digit.
            return ParseConversationID(string.Format("{0}_4{1}0114{2:0}_0_0", m_chara.ToString(), getConversationCharaID(), no));
        }

        public List<CharID> QueryComeCloseChara()
        {
            // Keeps the declared order, filtering by the first come-close threshold, presence
            // today and a proposal not declined.
            List<CharID> charIds = new List<CharID> { CharID.KANA, CharID.RIN, CharID.MIUKA };
            var param = GBSystem.Instance.RefScheduleParamToday();
            return charIds
                .Where(x => CharData(x).Likability >= LikabilityParams.BarComeClose[0])
                .Where(x => !param.IsAbsent(x))
                .Where(x => { return CharData(x).ProposeState != ProposeState.Declined; })
                .ToList();
        }

        public (MSGGROUP beg,MSGGROUP end) QueryPreEnterBarReactionIDs()
        {
            int no = 1 + UnityEngine.Random.Range(0, 3);
            // The first-day test reads the GameData returned by GBSystem, not this instance; on
            // the first day the number is forced to 0, otherwise it is 1 to 3.
            if (GBSystem.Instance.RefGameData().IsFirstDate()) { no = 0; }

            // 27 plus 0 to 3 gives the suffix 27 to 30.
            return ParseConversationID($"ACTION_10910{27 + no}_0_0");
        }

        public List<(MSGGROUP beg,MSGGROUP end)> QueryEnterBarReactionIDs()
        {
            List<(MSGGROUP beg, MSGGROUP end)> convs = new List<(MSGGROUP beg, MSGGROUP end)>();
            // Computed before the first-day branch and not used later in this method.
            var comeCloseCharList = QueryComeCloseChara();

            // 初日
            if (GBSystem.Instance.RefGameData().IsFirstDate())
            {
                // 佳奈
                string conv = $"ACTION_KANA_4100000_0_0";
                // The first day returns one fixed entry at once, so no other cast reactions are
                // added that day.
                convs.Add(ParseConversationID(conv));
                return convs;
            }

            // 前日に水着を着ると宣言していた場合
            if (GBSystem.Instance.RefScheduleParamToday().IsSwimwearDay())
            {
                // A swimwear day takes precedence over the usual greeting, even for a cast with
                // AdvNo 0.
                string conv = $"{this.m_chara.ToString()}_4{this.getConversationCharaID()}01037_0_0";
                convs.Add(ParseConversationID(conv));
            }
            else if (CharData(m_chara).AdvNo > 0)
            {
                int baseNo = 20;
                // Base 20, 23 or 26 by affection tier, plus 0 to 2: a cast above the second
                // threshold greets with 26 to 28. A cast never talked to (AdvNo 0) gets no
                // greeting.
                if (CharData(m_chara).Likability >= LikabilityParams.BarComeClose[1])
                {
                    // 近付いてくる
                    baseNo = 26;
                }
                else if (CharData(m_chara).Likability >= LikabilityParams.BarComeClose[0])
                {
                    // 声をかけてくる
                    baseNo = 23;
                }
                int no = UnityEngine.Random.Range(0, 3);
                string conv = $"{m_chara.ToString()}_4{getConversationCharaID()}010{baseNo + no :0}_0_0";
                convs.Add(ParseConversationID(conv));
            }

            // 指名していない子たちのリストを作る
            var notCallChara = new List<(CharID chara, bool called)>();
            // When m_chara is one of the three casts, the list holds exactly the other two in
            // declared order, which the phase logic below indexes as 0 and 1.
            notCallChara = new[] { CharID.KANA, CharID.RIN, CharID.MIUKA }.Where((x) => { return x != m_chara; }).Select((x) => { return (chara:x,called:false); }).ToList();

            var param = GBSystem.Instance.RefScheduleParamToday();
            for( int i=0; i<notCallChara.Count; i++ )
            {
                int idx = (int)notCallChara[i].chara;
                // Casts below the first come-close threshold, declined casts and absent casts are
                // skipped and stay uncalled.
                if( CharData(idx).Likability < LikabilityParams.BarComeClose[0]) {
                    continue;
                }

                // 欠勤中と断られている場合も除外
                if (CharData(idx).ProposeState == ProposeState.Declined ||
                    param.IsAbsent(notCallChara[i].chara))
                {
                    continue;
                }

                int no = UnityEngine.Random.Range(0, 3);
                // idx + 1 is the same cast number that getConversationCharaID gives for the
                // current cast; the final digit is 1 to 3.
                string conv = string.Format("ACTION_{0}_4{1}0300{2}_0_0", notCallChara[i].chara.ToString(), idx+1, 1+no);
                convs.Add(ParseConversationID(conv));

                notCallChara[i] = (notCallChara[i].chara, true);
            }

            // 呼ばれた子に応じた会話
            int phase = -1;
            // Phase 1 when both other casts came over, 2 when only the first did, 3 when only the
            // second did. With neither, no extra line is added.
            if( notCallChara[0].called && notCallChara[1].called ){
                phase = 1;
            }
            else if( notCallChara[0].called ){
                phase = 2;
            }
            else if( notCallChara[1].called ){
                phase = 3;
            }
            if( phase != -1 )
            {
                string conv = string.Format("ACTION_{0}_4{1}0301{2}_0_0", m_chara.ToString(), getConversationCharaID(), phase);
                convs.Add(ParseConversationID(conv));
            }

            return convs;
        }

        public (MSGGROUP beg, MSGGROUP end) QueryMinigameInviteConversationIDs(MiniGameType type)
        {
            // TWISTER, HAND_SUMO, CHEKI and ASMR map to 10, 11, 12 and 13, written with two
            // digits; any other type gives "00".
            var id = type == MiniGameType.TWISTER ? 10 :
                     type == MiniGameType.HAND_SUMO ? 11 :
                     type == MiniGameType.CHEKI ? 12 :
                     type == MiniGameType.ASMR ? 13 : 0;

            // The drunk variant swaps the digit after the cast number from 0 to 2.
            int rk = IsDrunk(m_chara) ? 2 : 0;
            return ParseConversationID(string.Format("{0}_4{1}{2}10{3:00}_0_0",
                m_chara.ToString(), getConversationCharaID(), rk, id));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryMinigameConfirmedConversationIDs()
        {
            int rk = IsDrunk(m_chara) ? 2 : 0;
            return ParseConversationID(string.Format("{0}_4{1}{2}1190_0_0",
                m_chara.ToString(), getConversationCharaID(), rk));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryMinigameDeclineConversationIDs()
        {
            int rk = IsDrunk(m_chara) ? 2 : 0;
            return ParseConversationID(string.Format("{0}_4{1}{2}1014_0_0",
                m_chara.ToString(), getConversationCharaID(), rk));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryMinigameDoneConversationIDs()
        {
            return ParseConversationID(string.Format("{0}_4{1}01170_0_0",
                    m_chara.ToString(), getConversationCharaID()));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryChekiDoneConversationIDs()
        {
            int no = UnityEngine.Random.Range(0, 2);
            int rk = IsDrunk(m_chara) ? 2 : 0;
            return ParseConversationID(string.Format("{0}_4{1}{2}101{3}_0_0",
                m_chara.ToString(), getConversationCharaID(), rk, 5 + no));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryASMRConversationIDs()
        {
            // Here the drunk digit is 1, unlike the 2 used by the other minigame keys.
            int rk = IsDrunk(m_chara) ? 1 : 0;
            int asmrNo = getCastASMRCount(m_chara) % 4;
            // Count modulo 4 with 0 mapped to 4 cycles 1, 2, 3, 4: counts 4 and 8 give 4, count 5
            // gives 1, and a count of 0 also gives 4.
            if (asmrNo == 0) { asmrNo = 4; }
            return ParseConversationID(string.Format("{0}_4{1}{2}200{3:0}_0_0", m_chara.ToString(), getConversationCharaID(), rk, asmrNo));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryAfterInviteConversationIDs()
        {
            // Picks 29 or 30 as the talk number; a harem proposal day replaces the whole key.
            int no = UnityEngine.Random.Range(0, 2);
            int rk = IsDrunk(m_chara) ? 2 : 0;
            string key = string.Format("{0}_4{1}{2}10{3:00}_0_0", m_chara.ToString(), getConversationCharaID(), rk, 29 + no);
            if (IsHaremProposeAfter())
            {
                key = "OTHER_4403001_0_0";
            }
            return ParseConversationID(key);
        }

        public (MSGGROUP beg, MSGGROUP end) QueryFirstDayLeaveConversationIDs()
        {
            return ParseConversationID("ACTION_1091002_0_0");
        }

        public (MSGGROUP beg, MSGGROUP end) QueryCanGoAfterLeaveConversationIDs()
        {
            int no = UnityEngine.Random.Range(0, 3);
            // Suffix 21 to 23.
            return ParseConversationID($"ACTION_109102{1+no}_0_0");
        }

        public (MSGGROUP beg, MSGGROUP end) QueryAfterLeaveConversationIDs()
        {
            // ナイトプールアフターの場合
            string key = "";
            // Night-pool afters take priority and add the cast index to 6; then high-class afters,
            // then the default.
            if( GBSystem.Instance.RefScheduleParamToday().IsNightPoolAfter()){
                key = $"ACTION_109100{6+(int)m_chara}_0_0";
            }
            // 高級アフターの場合
            else if( IsEnableHighClassAfter(m_chara) ){
                key = $"ACTION_1091009_0_0";
            }
            // 通常
            else {
                key = $"ACTION_1091003_0_0";
            }
            return ParseConversationID(key);
        }

        public (MSGGROUP beg, MSGGROUP end) QueryExitBarGreetingConversationIDs()
        {
            // Drunk talk gives sub 2; otherwise high affection gives sub 1 with the extra field 1.
            // The talk number is 38 or 39.
            int no = UnityEngine.Random.Range(0, 2);
            int hd = 0;
            int sub = 0;

            // 酔ってる場合＞高い場合
            if( IsDrunkConversation() ){
                sub = 2;
            }
            else if( CharData(m_chara).Likability >= LikabilityParams.ConversationHigh){
                sub = 1;
                hd = 1;
            }
            return ParseConversationID(string.Format("ACTION_{0}_4{1}{2}10{3}_{4}_0", m_chara.ToString(), getConversationCharaID(), sub, 38 + no, hd));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryExitBarGreetingConversationIDs2()
        {
            int no = UnityEngine.Random.Range(0, 2);
            // Flag 1 when drunk or high affection. The interpolated string leaves a literal {0}
            // for string.Format to fill, so flag 1 with no 1 gives ACTION_1011063_0_0; flag 0 uses
            // 60 or 61.
            int isNotDrankStep2 = IsDrunk(m_chara) || (CharData(m_chara).Likability >= LikabilityParams.ConversationHigh) ? 1 : 0;
            return ParseConversationID(string.Format($"ACTION_10{isNotDrankStep2}10{{0}}_0_0", no + (isNotDrankStep2 == 0 ? 60 : 62)));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryChangeCastConversationIDs()
        {
            return ParseConversationID(string.Format("ACTION_{0}_4{1}01050_0_0", m_chara.ToString(), getConversationCharaID()));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryAfterSoberUpConversationIDs()
        {
            return ParseConversationID(string.Format("{0}_4{1}01031_0_0", m_chara.ToString(), getConversationCharaID()));
        }

        public (MSGGROUP beg, MSGGROUP end) DrinkOrderConversationIDs()
        {
            return ParseConversationID(string.Format("ACTION_{0}_4{1}01150_0_0", m_chara.ToString(), getConversationCharaID()));
        }

        public (MSGGROUP beg, MSGGROUP end) DrinkBeggingConversationIDs()
        {
            int no = UnityEngine.Random.Range(0, 2);
            // The doubled braces survive interpolation as single placeholders, which string.Format
            // then fills; the last digit is 1 or 2.
            return ParseConversationID(string.Format($"ACTION_{{0}}_4{{1}}0115{{2}}_0_0", m_chara.ToString(), getConversationCharaID(), no + 1));
        }

        // 今日のアフター番号
        private int getAfterAdvno()
        {
            // Always uses today's date and the current cast.
            return GetAfterAdvno(m_gameDate);
        }
        /// <summary>
        /// Matches month and day only, ignoring the year, for the current cast. It returns an after
        /// index from 0 to 5, or -1 for any other day or cast. The indices follow the table, not
        /// calendar order.
        /// </summary>
        public int GetAfterAdvno(DateTime dateTime)
        {
            var charId = m_chara;

            int iter = -1;
            int mon = dateTime.Month;
            int day = dateTime.Day;
            switch (charId)
            {
                case CharID.KANA:
                    {
                        if (mon == 6 && day == 4) iter = 0;
                        if (mon == 6 && day == 24) iter = 3;
                        if (mon == 7 && day == 9) iter = 1;
                        if (mon == 7 && day == 23) iter = 2;
                        if (mon == 8 && day == 6) iter = 4;
                        if (mon == 9 && day == 10) iter = 5;
                    }
                    break;
                case CharID.RIN:
                    {
                        if (mon == 6 && day == 4) iter = 0;
                        if (mon == 6 && day == 18) iter = 1;
                        if (mon == 7 && day == 1) iter = 3;
                        if (mon == 7 && day == 30) iter = 2;
                        if (mon == 8 && day == 12) iter = 4;
                        if (mon == 9 && day == 17) iter = 5;
                    }
                    break;
                case CharID.MIUKA:
                    {
                        if (mon == 6 && day == 11) iter = 0;
                        if (mon == 6 && day == 25) iter = 1;
                        if (mon == 7 && day == 8) iter = 3;
                        if (mon == 7 && day == 16) iter = 2;
                        if (mon == 8 && day == 6) iter = 4;
                        if (mon == 9 && day == 10) iter = 5;
                    }
                    break;
            }
            return iter;
        }

        public Talk2DScene.BGType QueryAfterBGType()
        {
            // Starts at Num so a case without a matching background returns Num.
            Talk2DScene.BGType type = Talk2DScene.BGType.Num;

            // Priority is high-class, then proposal, then birthday, then the scheduled after
            // index. A third or later high-class after, or an unscheduled day (index -1), gives
            // Num.
            if (IsEnableHighClassAfter(m_chara))
            {
                type = CharData(m_chara).HighClassAfterAdvNo switch
                {
                    0 => Talk2DScene.BGType.YakinikuHigh,
                    1 => Talk2DScene.BGType.RestaurantHigh,
                    _ => Talk2DScene.BGType.Num
                };
            }
            else if (IsEnableProposeAfter(m_chara))
            {
                type = Talk2DScene.BGType.Propose;
            }
            else if (IsBirthday(m_chara))
            {
                type = Talk2DScene.BGType.Deck;
            }
            else
            {
                type = getAfterAdvno() switch
                {
                    0 => Talk2DScene.BGType.Restaurant,
                    1 => Talk2DScene.BGType.Karaoke,
                    2 => Talk2DScene.BGType.NightPool,
                    3 => Talk2DScene.BGType.Cinema,
                    4 => Talk2DScene.BGType.Restaurant,
                    5 => Talk2DScene.BGType.Restaurant,
                    _ => Talk2DScene.BGType.Num
                };
            }

            return type;
        }

        // 現在日からアフターの会話を確認
        public (MSGGROUP beg, MSGGROUP end) QueryAfterConversationIDs()
        {
            // Later checks override earlier ones, so birthday beats proposal and proposal beats
            // high-class. This is the reverse of the order in QueryAfterBGType.
            int advNo = 0;
            // 4 通常
            // 5 高級アフター
            // 6 誕生日
            // 8 告白

            int kind = 4;

            // 高級アフターへSwitch
            if (IsEnableHighClassAfter(m_chara) )
            {
                kind = 5;
                advNo = CharData(m_chara).HighClassAfterAdvNo;
            }
            // 告白
            if ( IsEnableProposeAfter(m_chara)){
                kind = 8;
                advNo = 0;
            }
            // 誕生日
            if( IsBirthday(m_chara) ){
                kind = 6;
                advNo = 0;
            }

            // 該当日からパターン変更
            if (kind == 4)
            {
                // Only ordinary afters take the schedule index. An unscheduled day gives -1, which
                // prints as "00".
                advNo = getAfterAdvno();
            }

            // Kind 4 with index 2 for name C and number 1 gives C_4140003_0_0. A harem proposal
            // day replaces the key below.
            string key = string.Format("{0}_4{1}{2}00{3:00}_0_0", m_chara.ToString(), getConversationCharaID(), kind, advNo + 1);
            if( IsHaremProposeAfter())
            {
                key = "OTHER_5400003_0_0";
            }
            return ParseConversationID(key);
        }

        public (MSGGROUP beg, MSGGROUP end) QueryHolidayAfterInviteConversationIDs()
        {
            return ParseConversationID(string.Format("{0}_4{1}01032_0_0", m_chara.ToString(), getConversationCharaID()));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryHolidayAfterConversationIDs()
        {
            return ParseConversationID(string.Format("{0}_4{1}70001_0_0", m_chara.ToString(), getConversationCharaID()));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryHolidayAfterBackHomeConversationIDs()
        {
            // 2 plus the cast index gives the suffix 12 to 14 for the three casts.
            return ParseConversationID($"ACTION_109101{2+(int)m_chara}_0_0");
        }

        public (MSGGROUP beg, MSGGROUP end) QueryPresentGaveConversationIDs()
        {
            return ParseConversationID("ACTION_1091070_0_0");
        }

        // プレゼントの返礼用の会話ID
        public (MSGGROUP beg, MSGGROUP end) QueryPresentReactionConversationIDs(int index)
        {
            var param = GBSystem.Instance.RefPurchasableParams().PresentParams[index];

            // The price rank is used as a number, but Panties_d, Panties_e and Stockings are
            // forced to 3. The suffix is rank plus 3, so rank 0 gives 3 and the forced items give
            // 6.
            int exRank = (int)param.ExpensiveRank;
            if (param.PresentType == OnlyOncePresentType.Panties_d ||
                param.PresentType == OnlyOncePresentType.Panties_e ||
                param.PresentType == OnlyOncePresentType.Stockings)
            {
                exRank = 3;
            }

            return ParseConversationID($"{m_chara.ToString()}_4{getConversationCharaID()}0100{exRank + 3}_0_0");
        }

        public (MSGGROUP beg, MSGGROUP end) QueryFoodReactionConversationIDs(int index)
        {
            // A favourite food always gives 2, otherwise 0 or 1 at random; adding 7 yields 7 to 9.
            var junii = GBSystem.Instance.RefPurchasableParams().FoodParams[index].IsFavoriteItem(m_chara) ? 2 : UnityEngine.Random.Range(0, 2);
            return ParseConversationID($"{m_chara.ToString()}_4{getConversationCharaID()}0100{junii + 7}_0_0");
        }

        public (MSGGROUP beg, MSGGROUP end) QueryDrinkReactionConversationIDs(int index)
        {
            var param = GBSystem.Instance.RefPurchasableParams().DrinkParams[index];
            var junii = param.IsFavoriteItem(m_chara) ? 2 : UnityEngine.Random.Range(0, 2);
            string key = $"{m_chara.ToString()}_4{getConversationCharaID()}0100{junii + 7}_0_0";

            // シャンパンの場合は特別なリアクションに変化
            if (param.ExpensiveRank >= ExpensiveRank.Middle)
            {
                // A drink ranked Middle or higher replaces even the favourite reaction with the
                // special key.
                key = $"{m_chara.ToString()}_4{getConversationCharaID()}01160_0_0";
            }

            return ParseConversationID(key);
        }

        public (MSGGROUP beg, MSGGROUP end) QueryEpilogueConversationIDs()
        {
            // Queries the ending again, so this uses the same state ToNextDay saw, including
            // GENERIC when entered from the gallery, which maps to 0.
            int no = QueryEndingType() switch
            {
                EndingType.KANA => 1,
                EndingType.RIN => 2,
                EndingType.MIUKA => 3,
                EndingType.HAREM => 4,
                _ => 0,
            };

            return ParseConversationID(string.Format("OTHER_6{0}00001_0_0", no));
        }

        public (MSGGROUP beg, MSGGROUP end) QueryBadEndConversationIDs()
        {
            // Any ending other than the two bad ones maps to 0.
            int no = QueryEndingType() switch
            {
                EndingType.BAD_LONELY => 2,
                EndingType.BAD_DEBT   => 1,
                _ => 0,
            };
            return ParseConversationID(string.Format("OTHER_500000{0}_0_0", no));
        }

        private int getConversationCharaID()
        {
            // The cast number in keys is the enum value plus one, so index 0 is written as 1.
            return (int)m_chara + 1;
        }

        public (MSGGROUP beg, MSGGROUP end) QueryTwisterIDs(int index)
        {
            return ParseConversationID($"ACTION_109105{index}_0_0");
        }

        public (MSGGROUP beg, MSGGROUP end) QueryDrunkTwisterIDs()
        {
            return ParseConversationID($"ACTION_1091057_0_0");
        }

        public (MSGGROUP beg, MSGGROUP end) QueryTwisterCheerIDs()
        {
            return ParseConversationID("ACTION_1091058_0_0");
        }

        public (MSGGROUP beg, MSGGROUP end) QueryChekiChangeDirectionIDs()
        {
            return ParseConversationID($"ACTION_1091041_0_0");
        }

        public static (MSGGROUP beg, MSGGROUP end) ParseConversationID(string enumName)
        {
            // Both halves of a group must resolve in the same attempt. If either fails, both are
            // retried with an "ACTION_" prefix, which overwrites both outputs. If that fails too,
            // a warning is logged and the DUMMY pair is returned instead of an exception.
            bool hasConv1 = Enum.TryParse((enumName + "_BEGIN"), out MSGGROUP conv_beg);
            bool hasConv2 = Enum.TryParse((enumName + "_END"), out MSGGROUP conv_end);

            if (!hasConv1 || !hasConv2)
            {
                bool hasConv1_1 = Enum.TryParse(("ACTION_" + enumName + "_BEGIN"), out conv_beg);
                bool hasConv2_2 = Enum.TryParse(("ACTION_" + enumName + "_END"), out conv_end);

                if (!hasConv1_1 || !hasConv2_2)
                {
                    Debug.LogWarning("まだ会話ないよ [" + enumName + "_BEGIN/END]");
                    conv_beg = MSGGROUP.DUMMY_BEGIN;
                    conv_end = MSGGROUP.DUMMY_END;
                }
            }
            return (beg: conv_beg, end: conv_end);
        }

        // 今日遊べるゲーム（あればね）
        public MiniGameType QueryInvitedMiniGameType()
        {
            // Checks run cheapest-first and any failure returns NONE: before month 6, low daily
            // affection, low lasting affection, bar not full, or a birthday.
            if (m_gameDate.Month < 6) { return MiniGameType.NONE; }
            if (CharData(m_chara).DayLikability < LikabilityParams.InviteMinigameDayLikability)
            {
                return MiniGameType.NONE;
            }
            // 好感度が不足している
            if (CharData(m_chara).Likability < LikabilityParams.InviteMinigame)
            {
                return MiniGameType.NONE;
            }

            // バー満タンになってない
            if (m_barCharge.Value < BAR_CHARGE_MAX)
            {
                return MiniGameType.NONE;
            }

            // 誕生日
            if (IsBirthday(m_chara))
            {
                return MiniGameType.NONE;
            }

            MiniGameType selectedGame = MiniGameType.NONE;
            if (m_isInVipRoom)
            {
                MiniGameType[] types = new MiniGameType[] {
                    MiniGameType.ASMR,  MiniGameType.CHEKI,
                    MiniGameType.ASMR,  MiniGameType.TWISTER,
                    MiniGameType.ASMR,  MiniGameType.HAND_SUMO };
                // Each call that gets this far advances its cursor, so asking twice for one
                // invitation skips a game. In the VIP room every other pick is ASMR: counts 0 to 3
                // give ASMR, CHEKI, ASMR, TWISTER.
                selectedGame = types[m_minigameInvitedCountVip % types.Length];
                m_minigameInvitedCountVip++;
            }
            else
            {
                MiniGameType[] types = new MiniGameType[] {
                    MiniGameType.CHEKI, MiniGameType.TWISTER, MiniGameType.HAND_SUMO };
                // Outside the VIP room the games cycle: counts 0, 1, 2, 3 give CHEKI, TWISTER,
                // HAND_SUMO, CHEKI.
                selectedGame = types[m_minigameInvitedCount % types.Length];
                m_minigameInvitedCount++;
            }
            return selectedGame;
        }

        /// <summary> ミニゲームをプレイしたかどうか </summary>
        public bool IsPlayedMiniGame() { return m_miniGamePayment > 0; }
        /// <summary> ミニゲームをプレイした結果 </summary>
        public void AddMiniGamePayment(int value) { m_miniGamePayment += value; }
        /// <summary> ミニゲームをプレイした結果読む </summary>
        public int GetMiniGamePayment() { return m_miniGamePayment; }

        /// <summary>
        /// The ASMR count feeds QueryASMRConversationIDs, which cycles through four talks by this
        /// count.
        /// </summary>
        public void AddASMRCount(CharID charID) { m_perCharacterDatas[(int)charID].ASMRCount++; }
        private int getCastASMRCount(CharID charID) { return m_perCharacterDatas[(int)charID].ASMRCount; }

        //////////////////////////////    
        //**************************//
        //                          //
        // カメラ・写真のアップデート //
        //                          //
        //**************************//
        //////////////////////////////

        public bool IsChekiValid(int slot)
        {
            // A slot is valid once its graffiti number is not -1.
            return m_chekiData[slot].IsValid();
        }

        /// <summary> 写真が入る枠が空いているか </summary>
        public bool HasEmptyChekiSlot()
        {
            return FindEmptyChekiSlot() != -1;
        }

        /// <summary> 空いている写真の枠を探す(なければ-1) </summary>
        public int FindEmptyChekiSlot()
        {
            // Returns the first slot whose graffiti is -1, or -1 once all 12 are filled.
            return m_chekiData.ToList().FindIndex(x => !x.IsValid());
        }

        /// <summary> 撮影した写真のグラフィティ番号を読む </summary>
        public int GetChekiGraffiti(int slot)
        {
            return m_chekiData[slot].GetGraffiti();
        }

        /// <summary> 写真の未読状態を読む </summary>
        public GalleryUnlockState GetChekiUnlockState(int slot)
        {
            return m_chekiData[slot].GetUnlockState();
        }

        /// <summary> 写真の未読状態を設定 </summary>
        public void SetChekiUnlockState(int slot, GalleryUnlockState unlockState)
        {
            m_chekiData[slot].SetUnlockState(unlockState);
        }

        /// <summary> チェキカメラのセレクト画面から写真を保存する </summary>
        public void SaveCheki(int slot, Texture2D tex, int graffiti)
        {
            // Overwrites the slot whether or not it already holds a photo; saving with graffiti -1
            // leaves the slot reading as empty.
            m_chekiData[slot].Set(tex, graffiti);
        }

        /// <summary> チェキの画像の直接読む </summary>
        /// <param name="slot">写真番号</param>
        public byte[] GetRawChekiData(int slot)
        {
            // Returns the slot's own 480,000-byte buffer, so writes by the caller change the
            // stored photo.
            return m_chekiData[slot].GetRawData();
        }

        //////////////////////////////    
        //**************************//
        //                          //
        //  　　　給料関連　　　      //
        //                          //
        //**************************//
        //////////////////////////////

        private bool IsPayDay( DateTime date )
        {
            // Saturday is the only payday; ToNextDay's bonus search and the salary claim both use
            // this test.
            return date.DayOfWeek == DayOfWeek.Saturday;
        }

        public bool IsEnableGetSalary()
        {
            // 給料日じゃない
            if( !IsPayDay(m_gameDate))
            {
                return false;
            }
            // Claimable only on a Saturday whose day slot has not been marked by
            // SetGotSalaryToday.
            return !m_gotPayDay[(m_gameDate - GAME_START_DATE).Days];
        }

        public void SetGotSalaryToday()
        {
            m_gotPayDay[(m_gameDate - GAME_START_DATE).Days] = true;
        }

        private int calcSalaryRaiseCount(DateTime date)
        {
            // Counts send-off days strictly before the date and divides by CountToRaise, rounding
            // down. With 7 such days and a CountToRaise of 3, the raise count is 2.
            return m_isSendOff.Where((x,index) => x && index < (date-GAME_START_DATE).Days ).Count() / SalaryParam.CountToRaise;
        }
        
        // 本日給料上昇中かどうか
        public bool IsRaiseSalary()
        {
            // True when the raise count is positive and has gone up since the date one week
            // earlier.
            var now = calcSalaryRaiseCount(m_gameDate);
            if( now <= 0 )
            {
                return false;
            }
            var prev = calcSalaryRaiseCount(m_gameDate.AddDays(-7));
            if( now == prev )
            {
                return false;
            }
            return true;
        }

        // 給料計算
        public int CalcSalary()
        {
            // Base salary plus one SalaryRaiseValue per completed raise step up to today.
            return SalaryParam.Salary + calcSalaryRaiseCount(m_gameDate) * SalaryParam.SalaryRaiseValue;
        }

        // 日付指定で給料のボーナスを取得する
        public int GetPayDayBonus(DateTime date)
        {
            // Dates outside the season give 0 instead of throwing. The same index is then used to
            // read the bonus or cut that ToNextDay stored.
            int index = (date-GAME_START_DATE).Days;
            if( index < 0 || index >= m_paydayBonus.Length )
            {
                return 0;
            }
            return m_paydayBonus[(date-GAME_START_DATE).Days];
        }

        public void SetPresentState(CharID charID, PresentState state, OnlyOncePresentType presentType)
        {
            CharData(charID).PresentState.SetPresentState(presentType, state);
            if(state == PresentState.Presented)
            {
                // Only Presented records the current game date, which the wear schedules compare
                // against; other states keep the old date.
                CharData(charID).PresentState.SetPresentDateTime(presentType, m_gameDate);
            }
        }
        
        public PresentState GetPresentState(CharID charID, OnlyOncePresentType itemIndex)
        {
            return CharData(charID).PresentState.GetPresent(itemIndex).GetPresentState;
        }

        // プレゼントされた下着はその次の出勤日に着てくる
        private OnlyOncePresentType getPantiesType(CharID charID)
        {
            // Walks back day by day from yesterday to the latest Saturday or Sunday on which the
            // cast was not absent. It returns true only if that day is the gift date, so a gift is
            // worn on the first working day after it.
            bool isNextDayWear(DateTime dateTime)
            {
                for(DateTime date = m_gameDate.AddDays(-1); ; date = date.AddDays(-1))
                {
                    if(date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        if(GBSystem.Instance.RefScheduleParams().Get(date).IsAbsent(charID) == false)
                        {
                            if(date != dateTime)
                            {
                                break;
                            }
                            else
                            {
                                return true;
                            }
                        }   
                    }
                }
                return false;
            }

            // Panties_a to c are always in the rotation; d and e join once given. A gift made on
            // the last working day is returned directly.
            List<OnlyOncePresentType> checkList = new List<OnlyOncePresentType>();
            checkList.Add(OnlyOncePresentType.Panties_a);
            checkList.Add(OnlyOncePresentType.Panties_b);
            checkList.Add(OnlyOncePresentType.Panties_c);
            if (GetPresentState(charID, OnlyOncePresentType.Panties_d) == PresentState.Presented)
            {
                checkList.Add(OnlyOncePresentType.Panties_d);
                if (isNextDayWear(CharData(charID).PresentState.GetPresent(OnlyOncePresentType.Panties_d).GetDateTime))
                {
                    return OnlyOncePresentType.Panties_d;
                }
            }
            if(GetPresentState(charID, OnlyOncePresentType.Panties_e) == PresentState.Presented)
            {
                checkList.Add(OnlyOncePresentType.Panties_e);
                if(isNextDayWear(CharData(charID).PresentState.GetPresent(OnlyOncePresentType.Panties_e).GetDateTime))
                {
                    return OnlyOncePresentType.Panties_e;
                }
            }

            // Without a fresh gift, the rotation follows AdvNo: with d given and e not, the list
            // has 4 entries and AdvNo 10 picks index 2, Panties_c.
            int index = CharData(charID).AdvNo % checkList.Count;
            return checkList[index];
        }
        
        public (OnlyOncePresentType type, int pose) QueryPantiesType(CharID charID)
        {
            // The pose changes every five talks and repeats after 25: AdvNo 13 gives 2, and AdvNo
            // 27 gives 5 % 5 = 0.
            int pose = (CharData(charID).AdvNo / 5) % 5;
            return (getPantiesType(charID), pose);
        }

        // なるはやで着る
        public bool QueryIsStockingWearDay(CharID charID)
        {
            // Stockings are never worn before being given, or on or before the gift date.
            if (GetPresentState(charID, OnlyOncePresentType.Stockings) != PresentState.Presented)
            {
                return false;
            }

            // 購入した当日はつけれない
            if (m_gameDate <= CharData(charID).PresentState.GetPresent(OnlyOncePresentType.Stockings).GetDateTime)
            {
                return false;
            }

            // プレゼントされた日の次の出勤日は着てくる
            for (DateTime date = m_gameDate.AddDays(-1); ; date = date.AddDays(-1))
            {
                // On the cast's first working day after the gift they are worn. Otherwise the day
                // index plus the cast index must be a multiple of 3, so cast index 0 wears them on
                // day index 9.
                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                {
                    if (GBSystem.Instance.RefScheduleParams().Get(date).IsAbsent(charID) == false)
                    {
                        if (date != CharData(charID).PresentState.GetPresent(OnlyOncePresentType.Stockings).GetDateTime)
                        {
                            break;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            // それ以外は3日に1回着てくる
            return ((m_gameDate - GAME_START_DATE).Days + (int)charID) % 3 == 0;
        }

        public void SetPurchasedBirthdayPresent(CharID charID)
        {
            CharData(charID).IsPurchasedBirthdayPresent = true;
        }

        public bool IsPurchasedBirthdayPresent(CharID charID)
        {
            return CharData(charID).IsPurchasedBirthdayPresent;
        }

        private void setShopLineup()
        {
            // The lineup is built in order: birthday gifts, then per-cast underwear and stockings,
            // then the scouter, then padding. Every entry is an index into PresentParams.
            List<int> ids = new List<int>();
            var presentParams = GBSystem.Instance.RefPurchasableParams().PresentParams;

            // Finds the first item of the type owned by the given cast. If none is found it logs a
            // warning and returns 0, so the first item is offered instead.
            int getItemId(OnlyOncePresentType presentType, int charIndex)
            {
                var present = presentParams
                    .Where(x => x.PresentType == presentType)
                    .FirstOrDefault(x => (int)x.WhoseItems() == charIndex);

                if (present != null)
                {
                    var index = presentParams.ToList().IndexOf(present);
                    if (index != -1)
                    {
                        return index;
                    }
                    else { return 0; }
                }
                else
                {
                    Debug.LogWarning("Item id not found");
                    return 0;
                }
            }

            // 誕生日
            for (int i=0; i<(int)CharID.NUM; i++)
            {
                // 購入済みCharはスルー
                if( IsPurchasedBirthdayPresent((CharID)i ) )
                {
                    // A birthday gift is listed only for casts invited for their birthday who have
                    // not yet bought it.
                    continue;
                }
                // 誕生日未誘われ
                if( IsInvitedBirthday((CharID)i ) == false)
                {
                    continue;
                }
                var present = presentParams
                    .Where(x => x.IsBirthdayPresent)
                    .FirstOrDefault(x => (int)x.WhoseItems() == i );

                if (present != null)
                {
                    var index = presentParams.ToList().IndexOf(present);
                    if (index != -1)
                    {
                        ids.Add(index);
                    }
                }
                else
                {
                    Debug.LogWarning("Birthday Present not found");
                }
            }

            // 下着
            for (int i = 0; i < (int)CharID.NUM; i++)
            {
                // Underwear d is offered while not bought and AdvNo is 7 to 15; otherwise e while
                // not bought and AdvNo is 16 to 37. At most one of the two appears per cast.
                if ( GetPresentState((CharID)i, OnlyOncePresentType.Panties_d) == PresentState.NotPurchased &&
                    GetAdvno((CharID)i) >= 7 &&
                    GetAdvno((CharID)i) <= 15)
                {
                    ids.Add(getItemId(OnlyOncePresentType.Panties_d, i));
                }
                else if (GetPresentState((CharID)i, OnlyOncePresentType.Panties_e) == PresentState.NotPurchased &&
                    GetAdvno((CharID)i) >= 16 &&
                    GetAdvno((CharID)i) <= 37)
                {
                    ids.Add(getItemId(OnlyOncePresentType.Panties_e, i));
                }

                // Stockings are offered once the cast reaches the high-conversation affection
                // threshold and they are not yet bought.
                if (GetPresentState((CharID)i, OnlyOncePresentType.Stockings) == PresentState.NotPurchased &&
                    CharData(i).Likability >= LikabilityParams.ConversationHigh)
                {
                    var present = presentParams
                    .Where(x => x.PresentType == OnlyOncePresentType.Stockings)
                    .FirstOrDefault(x => (int)x.WhoseItems() == i);

                    var index = presentParams.ToList().IndexOf(present);
                    ids.Add(index);
                }
            }

            // スカウター
            if (GBSystem.Instance.RefSaveData().GetClearRoute().Any(x => x) && !HasScouter())
            {
                // The scouter is offered only when the save data has any cleared route and the
                // player does not already own it.
                var present = presentParams
                    .FirstOrDefault(x => x.PresentType == OnlyOncePresentType.Scouter);
                if (present != null)
                {
                    ids.Add(presentParams.ToList().IndexOf(present));
                }
                else
                {
                    Debug.LogWarning("scouter not found");
                }
            }

            // Padding starts from the number of special entries. With 3 specials it adds items 3
            // to 9, so items 0 to 2 are left out; with 10 or more, nothing is added.
            for (int i = ids.Count; i < GameData.SHOP_MAX_COUNT; i++)
            {
                ids.Add(i);
            }

            m_shopLineup = ids.ToArray();
        }

        public int[] GetShopLineup()
        {
            return m_shopLineup;
        }

        public bool HasScouter() { return m_hasScounter; }
        public void SetHasScouter(bool have) { m_hasScounter = have; }

        public bool GetShopNoticeActive()
        {
            // Each lineup id indexes the New flags sized by PRESENT_MAX; one flagged item is
            // enough to show the shop notice.
            foreach (int id in m_shopLineup)
            {
                if (m_shopNewItemState[id])
                {
                    return true;
                }
            }

            return false;
        }
        
        public bool GetHolidayAfterNoticeActive()
        {
            // The notice shows when any cast is in the Invited state and her New flag has not been
            // cleared.
            for(int id = 0; id < (int)CharID.NUM; id++){
                if( IsHolidayAfterAvailable((CharID)id) && m_holidayAfterNewState[id] ){
                    return true;
                }
            }
            return false;
        }
    }
}
