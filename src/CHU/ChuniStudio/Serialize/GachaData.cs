/*
 * Serializable gacha definition whose public fields mirror the model GachaData one for one, names
 * and order included. The explicit cast operator is the bridge between the two: it creates a model
 * object and hands this instance to the model's Init, which copies every field. Nested StringID,
 * FilePath and card-info objects are converted by their own casts during that copy.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using CardMaker.Common;

namespace CardMaker.CHU.ChuniStudio.Serialize
{
    // ガチャデータ
    [Serializable()]
    public class GachaData
    {
        // コンストラクタ。
        public GachaData()
        {
            // Defaults mean no reference field is null when an instance is created before its
            // fields are assigned. A new StringID gets id -1 through its Clear.
            netOpenName = new StringID();
            disableFlag = false;
            name = new StringID();
            gachaName = string.Empty;
            ceilingNum = 0;
            image = new FilePath();
            imageSmall = new FilePath();
            gachaType = 0;
            gachaPickup = 0;
            ceilingType = 0;
            rareRatioN = 0;
            rareRatioR = 0;
            rareRatioSR = 0;
            rareRatioSSR = 0;
            rareChangeN = 0;
            rareChangeR = 0;
            rareChangeSR = 0;
            rareChangeSSR = 0;
            rarePickupN = 0;
            rarePickupR = 0;
            rarePickupSR = 0;
            rarePickupSSR = 0;
            // This is a plain List here. The cast copies its entries into a new list for the
            // model, so later edits to this list do not change an already converted model.
            infos = new List<GachaCardDataInfo>();
            priority = 0;
            dataName = string.Empty;
            formatVersion = string.Empty;
            resourceVersion = new StringID();
        }


        // 明示的キャストによる変換。
        public static explicit operator CardMaker.CHU.ChuniStudio.GachaData(GachaData sz)
        {
            // Each cast returns a new model object. Because Init reads every field of sz, a null
            // sz throws NullReferenceException, and a null nested field such as infos throws as
            // well.
            CardMaker.CHU.ChuniStudio.GachaData am = new ChuniStudio.GachaData();
            am.Init(sz);
            return am;
        }


        // ネット公開名。
        public StringID netOpenName;

        // 無効フラグ。
        public bool disableFlag;

        // 名前。
        public StringID name;

        // ガチャの名前。
        public string gachaName;

        // 天井枚数。
        public int ceilingNum;

        // 画像。
        public FilePath image;

        // 画像（小）。
        public FilePath imageSmall;

        // ガチャの種類。
        public int gachaType;

        // ピックアップ。
        public int gachaPickup;

        // 天井の種類。
        public int ceilingType;

        // 通常ガチャレア度割合。N。
        public int rareRatioN;

        // 通常ガチャレア度割合。R。
        public int rareRatioR;

        // 通常ガチャレア度割合。SR。
        public int rareRatioSR;

        // 通常ガチャレア度割合。SSR。
        public int rareRatioSSR;

        // 変化時レア度割合。N。
        public int rareChangeN;

        // 変化時レア度割合。R。
        public int rareChangeR;

        // 変化時レア度割合。SR。
        public int rareChangeSR;

        // 変化時レア度割合。SSR。
        public int rareChangeSSR;

        // ピックアップレア度割合。N。
        public int rarePickupN;

        // ピックアップレア度割合。R。
        public int rarePickupR;

        // ピックアップレア度割合。SR。
        public int rarePickupSR;

        // ピックアップレア度割合。SSR。
        public int rarePickupSSR;

        // ガチャ情報。
        public List<GachaCardDataInfo> infos;

        // 優先度。
        public int priority;

        // データファイル名。
        public string dataName;

        // フォーマットバージョン。
        public string formatVersion;

        // リソースバージョン。
        public StringID resourceVersion;
    }

}
