/*
 * Holds one gacha definition in read-only form and is filled from the serialized GachaData, whose
 * explicit cast constructs an instance and calls Init. The constructor gives every member a
 * default value: empty StringIDs and FilePaths, empty strings, zeros and an empty card list. Init
 * then overwrites all of them, converting nested StringID, FilePath and card-info objects with
 * explicit casts. Setters are private, so values change only through Init. AddPath passes a parent
 * path down to the nested members, and GetID takes its ID from name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CardMaker.Common;
using CardMaker.CHU.ChuniStudio.Serialize;


namespace CardMaker.CHU.ChuniStudio
{
    // ガチャデータ
    public class GachaData : AccessorBase
    {
        // コンストラクタ。
        public GachaData()
        {
            // Each reference member starts non-null, so AddPath and GetID work before Init runs. A
            // new StringID starts with id InvalidID (-1) through its Clear.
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
            // An empty read-only list makes the foreach in AddPath run zero times on an instance
            // that was never initialized.
            infos = new ReadOnlyCollection<GachaCardDataInfo>(new List<GachaCardDataInfo>());
            priority = 0;
            dataName = string.Empty;
            formatVersion = string.Empty;
            resourceVersion = new StringID();
        }

        // ネット公開名。
        public StringID netOpenName { get; private set; }

        // 無効フラグ。
        public bool disableFlag { get; private set; }

        // 名前。
        public StringID name { get; private set; }

        // ガチャの名前。
        public string gachaName { get; private set; }

        // 天井枚数。
        public int ceilingNum { get; private set; }

        // 画像。
        public FilePath image { get; private set; }

        // 画像（小）。
        public FilePath imageSmall { get; private set; }

        // ガチャの種類。
        public int gachaType { get; private set; }

        // ピックアップ。
        public int gachaPickup { get; private set; }

        // 天井の種類。
        public int ceilingType { get; private set; }

        // 通常ガチャレア度割合。N。
        public int rareRatioN { get; private set; }

        // 通常ガチャレア度割合。R。
        public int rareRatioR { get; private set; }

        // 通常ガチャレア度割合。SR。
        public int rareRatioSR { get; private set; }

        // 通常ガチャレア度割合。SSR。
        public int rareRatioSSR { get; private set; }

        // 変化時レア度割合。N。
        public int rareChangeN { get; private set; }

        // 変化時レア度割合。R。
        public int rareChangeR { get; private set; }

        // 変化時レア度割合。SR。
        public int rareChangeSR { get; private set; }

        // 変化時レア度割合。SSR。
        public int rareChangeSSR { get; private set; }

        // ピックアップレア度割合。N。
        public int rarePickupN { get; private set; }

        // ピックアップレア度割合。R。
        public int rarePickupR { get; private set; }

        // ピックアップレア度割合。SR。
        public int rarePickupSR { get; private set; }

        // ピックアップレア度割合。SSR。
        public int rarePickupSSR { get; private set; }

        // ガチャ情報。
        public ReadOnlyCollection<GachaCardDataInfo> infos { get; private set; }

        // 優先度。
        public int priority { get; private set; }

        // データファイル名。
        public string dataName { get; private set; }

        // フォーマットバージョン。
        public string formatVersion { get; private set; }

        // リソースバージョン。
        public StringID resourceVersion { get; private set; }


        // シリアライズデータから初期化する。
        public void Init(CardMaker.CHU.ChuniStudio.Serialize.GachaData sz)
        {
            // sz is dereferenced directly, so a null argument throws NullReferenceException. Each
            // StringID cast builds a new model StringID through the serialized class's explicit
            // operator, which calls Init.
            netOpenName = (StringID)sz.netOpenName;
            disableFlag = sz.disableFlag;
            name = (StringID)sz.name;
            gachaName = sz.gachaName;
            ceilingNum = sz.ceilingNum;
            image = (FilePath)sz.image;
            imageSmall = (FilePath)sz.imageSmall;
            gachaType = sz.gachaType;
            gachaPickup = sz.gachaPickup;
            ceilingType = sz.ceilingType;
            rareRatioN = sz.rareRatioN;
            rareRatioR = sz.rareRatioR;
            rareRatioSR = sz.rareRatioSR;
            rareRatioSSR = sz.rareRatioSSR;
            rareChangeN = sz.rareChangeN;
            rareChangeR = sz.rareChangeR;
            rareChangeSR = sz.rareChangeSR;
            rareChangeSSR = sz.rareChangeSSR;
            rarePickupN = sz.rarePickupN;
            rarePickupR = sz.rarePickupR;
            rarePickupSR = sz.rarePickupSR;
            rarePickupSSR = sz.rarePickupSSR;
            // Entries are converted into a list that only this method holds, so later changes to
            // sz.infos do not reach this object. An empty sz.infos gives an empty collection, and
            // a null one throws in the foreach.
            List<GachaCardDataInfo> infoList = new List<GachaCardDataInfo>();
            foreach (Serialize.GachaCardDataInfo info in sz.infos)
            {
                infoList.Add((GachaCardDataInfo)info);
            }
            infos = new ReadOnlyCollection<GachaCardDataInfo>(infoList);
            priority = sz.priority;
            dataName = sz.dataName;
            formatVersion = sz.formatVersion;
            resourceVersion = (StringID)sz.resourceVersion;
        }



        // パスを追加する。
        public override void AddPath(string parentPath)
        {
            // StringID.AddPath has an empty body, so the calls on netOpenName, name and
            // resourceVersion have no effect. The image and card-entry calls pass parentPath on to
            // their own AddPath.
            netOpenName.AddPath(parentPath);
            name.AddPath(parentPath);
            image.AddPath(parentPath);
            imageSmall.AddPath(parentPath);
            foreach (var info in infos)
            {
                info.AddPath(parentPath);
            }
            resourceVersion.AddPath(parentPath);
        }

        // IDを取得する。
        public override int GetID()
        {
            // This is -1 (StringID.InvalidID) until Init copies a name whose id was set.
            return name.id;
        }

        // 無効かどうかを判定する。
        public override bool IsInvalid()
        {
            // Returns false in every case; disableFlag is not read here.
            return false;
        }
    }
}
