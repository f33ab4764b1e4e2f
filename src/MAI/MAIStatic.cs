/*
 * Holds fixed constants and lookup tables for card printing: version ids map to a display name and
 * version number, card types map to a credit cost and a holo flag, and animator and shader names
 * become integer ids. The version and credit lookups return placeholder values (an asterisk name
 * and 0.0.0, or -1) instead of throwing when an id is missing. Animator hashes are computed by
 * static initialisers. The shader id and Settings are only set once initialize() has run, so it
 * must be called before they are read.
 */
using System.Collections.Generic;
using System.IO;
using CardMaker.MAI.MaiStudio;
using UnityEngine;

namespace CardMaker.MAI {
    /// <summary>基本情報/基本設定</summary>
    public static class MAIStatic {

        //Version関連
        /// <summary>最新ver番号</summary>
        public const int CurVersionId = 5;
        /// <summary>
        /// Must stay declared above the version table: static readonly fields initialise in textual
        /// order, so if this came later, entries 6 to 20 would capture null instead of 0.0.0.
        /// </summary>
        private static readonly Common.Version MaimaiVersionErrorVal_ = new Common.Version(0, 0, 0);
        /// <summary>
        /// Keys 1 to 5 carry a name and version number. Keys 6 to 20 hold the placeholder name and
        /// 0.0.0, so looking them up gives the same result as an unknown key such as 0 or 21.
        /// </summary>
        private static readonly Dictionary<int, VerStr> MaimaiVersionInfo_ = new Dictionary<int, VerStr> {
            { 1, new VerStr("maimai でらっくす",              new Common.Version(1, 0, 0)) },
            { 2, new VerStr("maimai でらっくす PLUS",         new Common.Version(1, 5, 0)) },
            { 3, new VerStr("maimai でらっくす Splash",       new Common.Version(1, 10, 0)) },
            { 4, new VerStr("maimai でらっくす Splash PLUS",  new Common.Version(1, 15, 0)) },
            { 5, new VerStr("maimai でらっくす UNiVERSE",     new Common.Version(1, 20, 0)) },
            { 6, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 7, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 8, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 9, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 10, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 11, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 12, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 13, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 14, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 15, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 16, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 17, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 18, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 19, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
            { 20, new VerStr(MaimaiVersionErrorName_,          MaimaiVersionErrorVal_) },
        };
        /// <summary>
        /// Being a const, it can sit below the table that uses it, because constants are resolved
        /// at compile time and don't depend on initialisation order.
        /// </summary>
        private const string MaimaiVersionErrorName_ = "************************";
        //Error

        public static string getVersionName(int versionId) {
            // TryGetValue avoids the exception an indexer would throw; e.g. 3 yields the third
            // name, while 0 or 21 yield the asterisk placeholder.
            if (MaimaiVersionInfo_.TryGetValue(versionId, out VerStr verStr))
                return verStr.str;
            return MaimaiVersionErrorName_;
        }

        public static Common.Version getVersionVal(int versionId) {
            // Same lookup for the version number; unknown and reserved ids both return the one
            // shared 0.0.0 object.
            if (MaimaiVersionInfo_.TryGetValue(versionId, out VerStr verStr))
                return verStr.version;
            return MaimaiVersionErrorVal_;
        }

        /// <summary>
        /// Pairs a display name with its version number so both lookups read one table.
        /// </summary>
        private class VerStr {
            public string str;
            public Common.Version version;

            public VerStr(string str_, Common.Version version_) {
                str = str_;
                version = version_;
            }
        }

        //ゲーム名
        public const string GameName = "Maimai";
        public const uint GameID = 0x5A4544;

        public static readonly byte[] Key = {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        public const int PrintWidthInPixels = 768;
        public const int PrintHeightInPixels = 1052;

        /// <summary>
        /// A third of the print size, with the height rounded up: 768/3 = 256 and 1052/3 ≈ 350.7 →
        /// 351.
        /// </summary>
        public const int HoloSWidthInPixels = 256;
        public const int HoloSHeightInPixels = 351;

        public const int RenderWidthInPixels = 720;
        public const int RenderHeightInPixels = 1010;

        //レート最大桁
        public const int MaxRatingDigit = 99999;

        //印字フォーマット系
        public const string CardVerHeadStr = "[maimaiDX]";
        public const int CardEffectRestNoticeMinDays = 3; //効果切れ何日前から告知をするかの日数
        public const int SelectCharaNewMarkDays = 14; //Newマークを付ける日数
        public const int QRCellSize = 5;
        public const int QRMargin = 0;

        //見つからない場合に使用するリソース(印刷以外の部分がエラーにならないように)
        public const int NotFoundSafeResourceCharaId = 101;
        public const int NotFoundSafeResourceMapId = 3;
        public const string NotFoundSafeResourceMapStr = "でらっくすちほー";

        //終了時に遷移するまで待つ時間
        public const float WaitTimeForGameEnd = 2.5f;

        /// <summary>JSONで発券できるチケットの種類(カードを印字するのに必要)</summary>
        public static readonly CardTypeName.Table[] SellPassType = {
            CardTypeName.Table.GoldPass,
            CardTypeName.Table.FreedomPass
        };
        
        /// <summary>
        /// Only the two pass types have an entry, so getCredit returns -1 for every other type,
        /// including None.
        /// </summary>
        private static readonly Dictionary<CardTypeName.Table, int> CardCredit_ = new Dictionary<CardTypeName.Table, int> {
            //チケット
            { CardTypeName.Table.GoldPass, 2 },
            { CardTypeName.Table.FreedomPass, 3 }
        };
        /// <summary>
        /// E.g. GoldPass → 2, FreedomPass → 3, None → -1; -1 marks a type with no cost entry.
        /// </summary>
        public static int getCredit(CardTypeName.Table cardType) {
            return CardCredit_.ContainsKey(cardType) ? CardCredit_[cardType] : -1;
        }

        /// <summary>
        /// Holds the same two types as SellPassType, so every sellable pass is also holo.
        /// </summary>
        private static readonly HashSet<CardTypeName.Table> CardHolo_ = new HashSet<CardTypeName.Table> {
            //ホロ切手
            CardTypeName.Table.GoldPass,
            CardTypeName.Table.FreedomPass
        };
        public static bool isHolo(CardTypeName.Table cardType) { return CardHolo_.Contains(cardType); }

        public const int MaxPrintsInLogin = 1;

        //アニメーションIDエイリアス
        public static readonly int AnimID_In = Animator.StringToHash("in");
        /// <summary>
        /// Each hash is computed once here, so Animator calls can take an int instead of hashing a
        /// string on every call; the strings must match the controller's names exactly, case
        /// included.
        /// </summary>
        public static readonly int AnimID_In0 = Animator.StringToHash("in0");
        public static readonly int AnimID_In1 = Animator.StringToHash("in1");
        public static readonly int AnimID_Out = Animator.StringToHash("out");
        public static readonly int AnimID_Out0 = Animator.StringToHash("out0");
        public static readonly int AnimID_Out1 = Animator.StringToHash("out1");
        public static readonly int AnimID_Accept = Animator.StringToHash("accept");
        public static readonly int AnimID_Finish = Animator.StringToHash("finish");
        public static readonly int AnimID_Finish1 = Animator.StringToHash("finish1");
        public static readonly int AnimID_Reset = Animator.StringToHash("reset");
        public static readonly int AnimID_Loop = Animator.StringToHash("loop");
        public static readonly int AnimID_Loop0 = Animator.StringToHash("loop0");
        public static readonly int AnimID_Idle = Animator.StringToHash("idle");
        public static readonly int AnimID_Active = Animator.StringToHash("active");
        public static readonly int AnimID_Push = Animator.StringToHash("push");
        public static readonly int AnimID_On = Animator.StringToHash("on");
        public static readonly int AnimID_Off = Animator.StringToHash("off");
        public static readonly int AnimID_NextIn = Animator.StringToHash("next_in");
        public static readonly int AnimID_NextOut = Animator.StringToHash("next_out");
        public static readonly int AnimID_Left = Animator.StringToHash("left");
        public static readonly int AnimID_Right = Animator.StringToHash("right");
        public static readonly int AnimID_BoostOut = Animator.StringToHash("boost_out");
        public static readonly int AnimID_State = Animator.StringToHash("state");

        /// <summary>
        /// These capitalised names hash to different ids from the lowercase ones above, e.g. "Idle"
        /// versus "idle", so the two sets are not interchangeable.
        /// </summary>
        public static readonly int AnimStateName_Idle = Animator.StringToHash("Idle");
        public static readonly int AnimStateName_Loop = Animator.StringToHash("Loop");
        public static readonly int AnimStateName_Out = Animator.StringToHash("Out");

        //プロパティIDエイリアス
        public static int ShaderPropertyID_MaskTexture;

        //JSONから読み取る設定ファイルと対応してる構造体
        [System.Serializable]
        public struct Settings_ {
            // ReSharper disable InconsistentNaming
            // ReSharper disable UnassignedField.Global
            public int MaxPrints;

            // ReSharper restore UnassignedField.Global
            // ReSharper restore InconsistentNaming

            public void initialize() {
                MaxPrints = 1;
            }
        }

        //Login結果
        public enum LoginStatus {
            /// <summary>
            /// None is 0, so it is the default value of any LoginStatus field before a result is
            /// stored.
            /// </summary>
            None,
            Success
        }

        //JSONからロードした設定情報
        public static Settings_ Settings;

        //bool
        public static readonly bool TRUE = true;
        public static readonly bool FALSE = false;

        /// <summary>
        /// Compared with a card type's paramId in MAIStudioHelper.isLevelBonusEff; only gold-bonus
        /// types with this param count.
        /// </summary>
        public static readonly int LevelUpParamId = 200;

        /// <summary>
        /// Until this runs, the shader id is 0 and MaxPrints is 0. It returns true in every case.
        /// </summary>
        public static bool initialize() {
            // Settings is a struct field, so calling the method on it changes the stored static
            // value in place.
            Settings.initialize();

            // プロパティ名からIDを引き出し
            ShaderPropertyID_MaskTexture = Shader.PropertyToID("_MaskTex");
        
            return true;
        }

        private static void writeDefault(string path) {
            try {
                File.WriteAllText(path, JsonUtility.ToJson(Settings, true));
            }
            catch {
                // ignored
            }
        }
    }
}
