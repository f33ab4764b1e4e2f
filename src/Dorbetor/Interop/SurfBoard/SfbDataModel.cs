/*
 * Holds the data model of a project: scenes contain layers, layers contain casts linked into
 * parent-child trees, and each cast carries a transform, inheritance flags, per-type image, slice,
 * number or reference data, and named motions built from keyframed curves. Crops come from texture
 * lists. SbuCropDictionary registers them under path keys, and SbuScene.BindCrops then resolves
 * each surface's crop path into a crop reference and records whether every path was found.
 * Rendering code reads crops through SbuImageCastSurface, which falls back to one shared empty
 * crop. Motion lengths and flexible slice sizes are computed on demand from curves and slice
 * grids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Dorbetor.Interop.SurfBoard
{
    /// <summary>
    /// アニメーションカーブの1つ。フレームごとのキーの情報
    /// </summary>
    public class SbuFCurve
    {
        /// <summary>
        /// SbuMotion.Add uses this as its dictionary key, so within one motion each curve type can
        /// appear only once.
        /// </summary>
        public SbuFCurveType FCurveType;
        public SbuRepeatType RepeatType;
        /// <summary>
        /// Keys are read in list order; SbuMotion.Length takes the last entry's frame as the
        /// curve's length.
        /// </summary>
        public List<SbuKeyFrame> Keys = new List<SbuKeyFrame>();


        public override string ToString()
        {
            return string.Format("{0}, {1} Keys", FCurveType.ToString(), Keys.Count);
        }
    }

    public class SbuAnimation
    {
        public string Name = string.Empty;
        public int EndFrame;
        public bool Loop = false;
        public bool AutoEndFrame = false;
    }


    public class SbuCamera
    {
        public enum ProjectionType
        {
            Perspective,
            Orthographic,
        }
        public string Name;
        public ProjectionType ProjType;
        public Vector3 Position;
        public Vector3 Target;
        public float FieldOfView;
        public float Roll;
        public float NearPlane;
        public float FarPlane;
        public float OrthoZoom;
        public bool Selected;
        public bool Editable;
        public bool Visible;
        public bool Selectable;
        public string Memo;
    }

    /// <summary>
    /// Surfboardシーン定義の基本単位。
    /// 親子関係を保持していて、親から得る値を自身に反映する
    /// キャスト単位での継承可否を保持
    /// </summary>
    public class SbuCast
    {
        // キャスト状態を格納するデータ
        public int Index;
        public string Name = string.Empty;
        public Vector3 Translation;
        public Vector3 Rotation;
        public Vector3 Scale;
        public bool InheritPositionAnchor;
        public bool InheritSizeAnchor;
        public SbuAnchorMode PositionAnchor;
        public SbuAlign HorizontalAnchor;
        public SbuAlign VerticalAnchor;
        public SbuAnchorMode SizeAnchor;

        //キャストの一部描画情報を継承したかどうか
        public bool Display = true;
        public bool Visible = true;
        public Color MaterialColor = Color.white;
        public Color IlluminationColor = new Color(0, 0, 0, 0);
        public bool InheritDisplay = true;
        public bool InheritMaterial = true;
        public bool InheritIllumination = true;

        //コンストレイント用スロット情報
        public int ConstraintSliceIndex = -1;

        /// <summary>
        /// Created on first access through ChildCasts, so callers never see a null list.
        /// </summary>
        private List<SbuCast> _ChildCasts;
        public List<SbuCast> ChildCasts
        {
            get
            {
                return _ChildCasts ?? (_ChildCasts = new List<SbuCast>());
            }
        }
        /// <summary>
        /// Assigned only by AppendChild on the parent; a cast that was never appended stays a root.
        /// </summary>
        public SbuCast Parent
        {
            get;
            private set;
        }
        public bool IsRoot
        {
            get
            {
                return Parent == null ? true : false;
            }
        }
        public SbuCastType CastType;

        /// <summary>
        /// Created lazily on first access, like the child list.
        /// </summary>
        private List<SbuCustomAttribute> _CustomAttributes;
        public List<SbuCustomAttribute> CustomAttributes
        {
            get
            {
                return _CustomAttributes ?? (_CustomAttributes = new List<SbuCustomAttribute>());
            }
        }

        //各キャストタイプのデータ. typeでそれぞれ見る。
        public SbuImageCastData ImageCastData;
        /// <summary>
        /// Which of these is set depends on CastType; ImageBase and BindCrops look only at the
        /// image and slice entries.
        /// </summary>
        public SbuSliceCastData SliceCastData;
        public SbuNumberCastData NumberCastData;
        public SbuRefereneceCastData ReferenceCastData;

        //親レイヤー参照
        public SbuLayer Layer;

        public Dictionary<string, SbuMotion> Motions = new Dictionary<string, SbuMotion>();



        //イメージキャスト、スライスキャストで共通の描画情報を取り出し
        public SbuImageDataBase ImageBase
        {
            // Image data wins when both are set. Number and reference data are never returned, so
            // those casts get null here.
            get
            {
                if (ImageCastData != null)
                {
                    return ImageCastData;
                }
                if (SliceCastData != null)
                {
                    return SliceCastData;
                }
                return null;
            }
        }

        /// <summary>
        /// 子への追加+相互参照
        /// </summary>
        public void AppendChild(SbuCast child)
        {
            // Sets the back reference before adding. The child is not removed from any earlier
            // parent's list, so a cast is meant to be appended once.
            child.Parent = this;
            ChildCasts.Add(child);
        }


        //このキャストにおいて、回転の原点となる点のオブジェクト位置（左下スタート）上で定義する
        public Vector2 CalculatePivot()
        {
            // TopOrLeft keeps 0, as does a cast with neither image nor slice data. Example: size
            // 100x40 with PivotX Middle and PivotY BottomOrRight gives (50, 40).
            float px = 0;
            float py = 0;
            SbuImageDataBase imgbase = ImageBase;
            if (imgbase != null)
            {
                float w = imgbase.Size.x;
                float h = imgbase.Size.y;
                switch (imgbase.PivotX)
                {
                    case SbuAlign.Middle:
                        px = w / 2;
                        break;
                    case SbuAlign.BottomOrRight:
                        px = w;
                        break;
                }
                switch (imgbase.PivotY)
                {
                    case SbuAlign.Middle:
                        py = h / 2;
                        break;
                    case SbuAlign.BottomOrRight:
                        py = h;
                        break;
                }
            }
            return new Vector2(px, py);
        }

        public override string ToString()
        {
            return string.Format("Cast {0} T({1},{2}), R({3}), S({4},{5})", Name, Translation.x, Translation.y, Rotation, Scale.x, Scale.y);
        }

    }

    [System.Serializable]
    public class SbuCrop
    {
        /// <summary>
        /// Created on first use and shared by every caller, so a change to it is seen everywhere.
        /// IsEmpty tells it apart from a real crop, and all its UVs are zero.
        /// </summary>
        public static SbuCrop Empty
        {
            get
            {
                if (_empty == null)
                {
                    _empty = new SbuCrop();
                    _empty.IsEmpty = true;
                }
                return _empty;
            }
        }

        private static SbuCrop _empty = null;

        public bool IsEmpty = false;
        public string Name = string.Empty;
        public string Memo = string.Empty;

        /// <summary>
        /// Two opposite corners of the crop rectangle. GetUv turns each V into 1 - V.
        /// </summary>
        public float U1;
        public float V1;
        public float U2;
        public float V2;

        //シーン情報では解決しない。
        //ランタイムで目的モジュールセットから引っ張ってくる
        [System.NonSerialized]
        public SbuTexture Texture;


        public override string ToString()
        {
            return string.Format("{0} ({1},{2})-({3},{4})", Name, U1, V1, U2, V2);
        }


        /// <summary>
        /// Flips swap the two corners on that axis. Example: U1=0.1, V1=0.2, U2=0.5, V2=0.6 gives
        /// uv0=(0.1,0.8) and uv1=(0.5,0.4); with flipu, uv0.x becomes 0.5 and uv1.x becomes 0.1.
        /// </summary>
        public static void GetUv(SbuCrop crop, bool flipu, bool flipv, out Vector2 uv0, out Vector2 uv1)
        {
            uv0.x = crop.U1;
            uv0.y = 1 - crop.V1;
            uv1.x = crop.U2;
            uv1.y = 1 - crop.V2;
            if (flipu)
            {
                uv0.x = crop.U2;
                uv1.x = crop.U1;
            }
            if (flipv)
            {
                uv0.y = 1 - crop.V2;
                uv1.y = 1 - crop.V1;
            }

        }
    }

    public class SbuCropDictionary : Dictionary<string, SbuCrop>
    {
        /// <summary>
        /// Hides the base indexer, so a missing key returns null instead of throwing. This holds
        /// only when the object is used through this type; code holding it as a plain Dictionary
        /// still gets the throwing indexer.
        /// </summary>
        public new SbuCrop this[string key]
        {
            get
            {
                SbuCrop ret = null;
                if (TryGetValue(key, out ret))
                {
                    return ret;
                }
                return null;
            }
        }

        public void RegisterCrops(SbuTextureList texlist)
        {
            foreach (SbuTexture t in texlist.Textures)
            {
                foreach (SbuCrop crop in t.Crops)
                {
                    // Keys have the form /list/texture/crop, built from the names. Dictionary.Add
                    // throws if two crops produce the same key, including when the same texture
                    // list is registered twice.
                    string key = "/" + texlist.Name + "/" + t.Name + "/" + crop.Name;
                    this.Add(key, crop);
                }
            }
        }
    }

    public class SbuCustomAttribute
    {
        public string Name = string.Empty;
        public System.Type ValueType;
        public object Value;
    }

    public class SbuImageCastData : SbuImageDataBase
    {
        public override string ToString()
        {
            string s = base.ToString();
            s += string.Format(", W({0}),H({1}), Pivot({2},{3}),Crop({4},{5}),Blend({6}),CropBlend({7}),"
                                , Size.x, Size.y
                                , PivotX, PivotY
                                , Surface0.CropIndex, Surface1.CropIndex
                                , BlendMode, CropBlendMode);
            s += string.Format("Flip({0},{1}), UvRot({2})", FlipU, FlipV, UvRotation);
            return s;
        }

    }

    public class SbuCropRef
    {
        //Sceneファイルだとcropのパスが入ってる
        // Cropが見つからないことだってある。
        public string CropPath = string.Empty;

        //一方ここの参照はすべてのシーンで参照するコンテキストの時に解決する。
        //そのため参照がnullでないからといってアクセスできるとは限らない
        public SbuCrop Crop;

        public override string ToString()
        {
            if (Crop != null)
            {
                return string.Format("{0} : {1}", CropPath, Crop.ToString());
            }
            else
            {
                return string.Format("{0} : {1}", CropPath, "None");
            }
        }

    }

    /// <summary>
    /// イメージキャストのアニメーションサーフェス。
    /// </summary>
    public class SbuImageCastSurface
    {
        /// <summary>
        /// Selects one entry of CropRefs. It is not range-checked here; GetCrop handles values out
        /// of range.
        /// </summary>
        public int CropIndex;

        public List<SbuCropRef> CropRefs = new List<SbuCropRef>();

        public SbuCrop GetCurrentCrop()
        {
            return GetCrop(CropIndex);
        }


        /// <summary>
        /// Never returns null. An index outside CropRefs, a null entry, or a crop not yet bound all
        /// yield the shared SbuCrop.Empty.
        /// </summary>
        public SbuCrop GetCrop(int cropIndex)
        {
            if (cropIndex >= 0 && cropIndex < CropRefs.Count)
            {
                var cropref = CropRefs[cropIndex];
                if (cropref != null && cropref.Crop != null)
                {
                    return cropref.Crop;
                }
            }
            return SbuCrop.Empty;
        }


    }

    /// <summary>
    /// イメージキャスト、スライスキャスト、ナンバーキャストの親。
    /// </summary>
    public class SbuImageDataBase
    {
        public Vector2 Size;

        public SbuCast Cast;

        /// <summary>
        /// There are two crop surfaces, and CropBlendMode selects how GetShaderName combines crop 0
        /// and crop 1.
        /// </summary>
        public SbuImageCastSurface Surface0 = new SbuImageCastSurface();
        public SbuImageCastSurface Surface1 = new SbuImageCastSurface();


        public SbuBlendMode BlendMode;
        public SbuCropBlendMode CropBlendMode;
        public SbuUvRotation UvRotation;
        public bool InheritScale;
        public bool InheritCrop0Index;
        public bool InheritCrop1Index;
        public bool FlipU;
        public bool FlipV;

        /// <summary>
        /// The pivot defaults to the center on both axes; CalculatePivot reads these.
        /// </summary>
        public SbuAlign PivotX = SbuAlign.Middle;
        public SbuAlign PivotY = SbuAlign.Middle;

        public SbuBillboardType BillboardType = SbuBillboardType.None;

        public Color VertexColorTopLeft = Color.white;
        public Color VertexColorBottomLeft = Color.white;
        public Color VertexColorTopRight = Color.white;
        public Color VertexColorBottomRight = Color.white;

        public string Text = string.Empty;
        public string FontName = string.Empty;

        public SbuTextureFilterMode FilterMode;

        public bool TextVisible;
        public SbuAlign TextAlignH;
        public SbuAlign TextAlignV;

    }

    public class SbuKeyFrame
    {
        //キーの開始フレーム
        public float Frame;
        //キーの値
        public float Value;
        //キーの直後の補完に使用する,左接線(ハーミートの場合）
        public float InParam;
        //次のキーのInParamを補完計算に使用する。右接線（ハーミートの場合）
        public float OutParam;
        //ハメ込んだキーの値を利用した補完の種別
        public SbuInterpolationType Interpolation;
    }


    public class SbuLayer
    {
        public enum GeometryType
        {
            Geometry2D,
            Geometry3D,
        }

        // 再生中のレイヤーとその階層ツリー
        public string Name = string.Empty;
        /// <summary>
        /// BindCrops walks Casts, not RootCasts, so a cast must be in Casts for its crops to be
        /// bound.
        /// </summary>
        public List<SbuCast> Casts = new List<SbuCast>();
        public List<SbuCast> RootCasts = new List<SbuCast>();
        public List<SbuAnimation> Animations = new List<SbuAnimation>();
        public GeometryType Geometry;
        public bool Visible;
        public SbuScene Scene;
        public string CurrentAnimationName = string.Empty;
        public override string ToString()
        {
            return Name;
        }

    }

    //個々のモーション単位
    public class SbuMotion
    {
        public string Name = string.Empty;
        public List<SbuFCurve> Curves = new List<SbuFCurve>();
        public Dictionary<SbuFCurveType, SbuFCurve> CurveDictionary = new Dictionary<SbuFCurveType, SbuFCurve>();



        /// <summary>
        /// Appends to the list and indexes by FCurveType; Dictionary.Add throws on a second curve
        /// of the same type.
        /// </summary>
        public void Add(SbuFCurve fcurve)
        {
            Curves.Add(fcurve);
            CurveDictionary.Add(fcurve.FCurveType, fcurve);
        }

        /// <summary>
        /// The Has flags and the per-axis getters all go through CurveDictionary. A curve added
        /// straight to Curves without Add is invisible to them.
        /// </summary>
        public bool HasTransCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Tx) || CurveDictionary.ContainsKey(SbuFCurveType.Ty) || CurveDictionary.ContainsKey(SbuFCurveType.Tz); } }
        public bool HasTransXCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Tx); } }
        public bool HasTransYCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Ty); } }
        public bool HasTransZCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Tz); } }

        public bool HasRotationCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Rx) || CurveDictionary.ContainsKey(SbuFCurveType.Ry) || CurveDictionary.ContainsKey(SbuFCurveType.Rz); } }
        public bool HasRotationXCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Rx); } }
        public bool HasRotationYCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Ry); } }
        public bool HasRotationZCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Rz); } }

        public bool HasScaleCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Sx) || CurveDictionary.ContainsKey(SbuFCurveType.Sy) || CurveDictionary.ContainsKey(SbuFCurveType.Sz); } }
        public bool HasScaleXCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Sx); } }
        public bool HasScaleYCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Sy); } }
        public bool HasScaleZCurve { get { return CurveDictionary.ContainsKey(SbuFCurveType.Sz); } }

        public SbuFCurve TransX { get { return CurveDictionary.ContainsKey(SbuFCurveType.Tx) ? CurveDictionary[SbuFCurveType.Tx] : null; } }
        public SbuFCurve TransY { get { return CurveDictionary.ContainsKey(SbuFCurveType.Ty) ? CurveDictionary[SbuFCurveType.Ty] : null; } }
        public SbuFCurve TransZ { get { return CurveDictionary.ContainsKey(SbuFCurveType.Tz) ? CurveDictionary[SbuFCurveType.Tz] : null; } }
        public SbuFCurve RotationX { get { return CurveDictionary.ContainsKey(SbuFCurveType.Rx) ? CurveDictionary[SbuFCurveType.Rx] : null; } }
        public SbuFCurve RotationY { get { return CurveDictionary.ContainsKey(SbuFCurveType.Ry) ? CurveDictionary[SbuFCurveType.Ry] : null; } }
        public SbuFCurve RotationZ { get { return CurveDictionary.ContainsKey(SbuFCurveType.Rz) ? CurveDictionary[SbuFCurveType.Rz] : null; } }
        public SbuFCurve ScaleX { get { return CurveDictionary.ContainsKey(SbuFCurveType.Sx) ? CurveDictionary[SbuFCurveType.Sx] : null; } }
        public SbuFCurve ScaleY { get { return CurveDictionary.ContainsKey(SbuFCurveType.Sy) ? CurveDictionary[SbuFCurveType.Sy] : null; } }
        public SbuFCurve ScaleZ { get { return CurveDictionary.ContainsKey(SbuFCurveType.Sz) ? CurveDictionary[SbuFCurveType.Sz] : null; } }


        /// <summary>
        /// Returns the frame of the last key in list order, truncated to int, or 0 when the motion
        /// has no curve of that type. A curve that is present needs at least one key. Example: keys
        /// at 0, 12.5 and 30.7 give 30.
        /// </summary>
        public int Length(SbuFCurveType type)
        {
            if (CurveDictionary.ContainsKey(type))
            {
                SbuFCurve crv = CurveDictionary[type];
                int keynum = crv.Keys.Count;
                return (int)crv.Keys[keynum - 1].Frame;
            }
            return 0;
        }



        public SbuFCurve GetCurve(SbuFCurveType type)
        {
            return CurveDictionary.ContainsKey(type) ? CurveDictionary[type] : null;
        }

        /// <summary>
        /// Longest of the three axis lengths, with missing axes counting as 0. Example: Tx ending
        /// at 20, Ty at 45 and no Tz gives 45.
        /// </summary>
        public int TransAnimLength
        {
            get
            {
                int x = Length(SbuFCurveType.Tx);
                int y = Length(SbuFCurveType.Ty);
                int z = Length(SbuFCurveType.Tz);
                return Math.Max(Math.Max(x, y), z);
            }
        }
        public int RotationAnimLength
        {
            get
            {
                int x = Length(SbuFCurveType.Rx);
                int y = Length(SbuFCurveType.Ry);
                int z = Length(SbuFCurveType.Rz);
                return Math.Max(Math.Max(x, y), z);
            }
        }
        public int ScaleAnimLength
        {
            get
            {
                int x = Length(SbuFCurveType.Sx);
                int y = Length(SbuFCurveType.Sy);
                int z = Length(SbuFCurveType.Sz);
                return Math.Max(Math.Max(x, y), z);
            }
        }
    }

    /// <summary>
    /// Adds nothing to its base. BindCrops does not visit number casts, so their surfaces keep
    /// whatever Crop references they already hold.
    /// </summary>
    public class SbuNumberCastData : SbuImageDataBase
    {
    }

    /// <summary>
    /// Sbuプロジェクトのデータモデル定義。
    /// </summary>

    public class SbuProject
    {
        public string Name;


        public List<string> SceneFileNames = new List<string>();
        public List<string> TextureListFileNames = new List<string>();

        //ロード済みのシーン、テクスチャ定義
        public List<SbuScene> Scenes = new List<SbuScene>();
        public List<SbuTextureList> TextureLists = new List<SbuTextureList>();

        /// <summary>
        /// True when no scene reports unbound crops, which includes the case of no scenes at all.
        /// Each scene's flag is set only by its own BindCrops.
        /// </summary>
        public bool IsValidCrops
        {
            get
            {
                return !Scenes.Any((SbuScene s) => !s.IsValidCrops);
            }
        }

    }

    public class SbuRefereneceCastData
    {
        public string SceneName = string.Empty;

        //キャストを乗せ換えるレイヤー
        public string LayerName = string.Empty;

        //参照先で再生するアニメーション。
        public string AnimationName = string.Empty;

        public int AnimatoinFrame = 0;
        //参照先で再生するアニメーションの番号。再生フレームと同じ

        public bool UseUnitAnimationFrame = false;

    }

    /// <summary>
    /// シーン定義
    /// </summary>
    public class SbuScene
    {
        public string Name = string.Empty;

        public int EndFrame;

        public List<SbuLayer> Layers = new List<SbuLayer>();
        public List<SbuCamera> Cameras = new List<SbuCamera>();

        //表示解像度情報（横・縦）
        public Vector2 Resolution;


        /// <summary>
        /// Starts false, so a scene whose BindCrops has never run counts as invalid.
        /// </summary>
        private bool _IsValidCrops = false;
        public bool IsValidCrops
        {
            get
            {
                return _IsValidCrops;
            }
            private set
            {
                _IsValidCrops = value;
            }

        }
        /// <summary>
        /// Resets the flag to true, then resolves every crop path on both surfaces of each image
        /// and slice cast in every layer; one unresolved path leaves it false. Run it after all
        /// texture lists are registered in the dictionary. Each run overwrites every Crop reference
        /// it visits.
        /// </summary>
        public void BindCrops(SbuCropDictionary dic)
        {
            IsValidCrops = true;
            foreach (SbuLayer l in Layers)
            {
                foreach (SbuCast c in l.Casts)
                {
                    SbuImageCastData ic = c.ImageCastData;
                    if (ic != null)
                    {
                        BindCrops(ic.Surface0, dic);
                        BindCrops(ic.Surface1, dic);
                    }
                    SbuSliceCastData slc = c.SliceCastData;
                    if (slc != null)
                    {
                        BindCrops(slc.Surface0, dic);
                        BindCrops(slc.Surface1, dic);
                    }
                }
            }
        }

        private void BindCrops(SbuImageCastSurface surface, SbuCropDictionary dic)
        {
            foreach (SbuCropRef cr in surface.CropRefs)
            {
                // Uses the null-returning indexer, so a missing path stores null rather than
                // throwing; GetCrop later turns that null into SbuCrop.Empty.
                SbuCrop crop = dic[cr.CropPath];
                cr.Crop = crop;
                if (crop == null)
                {
                    IsValidCrops = false;
                }
            }
        }


    }

    /// <summary>
    /// スライスキャストの親。
    /// </summary>
    public class SbuSliceCastData : SbuImageDataBase
    {

        /// <summary>
        /// Slices are stored row by row, SliceHorizontalCount per row.
        /// </summary>
        public List<SbuSlice> Slices = new List<SbuSlice>();


        //横に２自立分割。縦に３自立分割なら横２縦３(横1縦4にすると4行！）
        public int SliceHorizontalCount = 3;
        public int SliceVerticalCount = 3;




        /// <summary>
        /// 指定した行・列のスライスを得る
        /// </summary>
        /// <param name="line">Line.</param>
        /// <param name="col">Col.</param>
        public SbuSlice GetSlice(int line, int col)
        {
            int index = line * SliceHorizontalCount + col;
            if (index < Slices.Count)
            {
                return Slices[index];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 指定した列の横幅が固定かどうかを得る
        /// </summary>
        /// <param name="col">Col.</param>
        public bool GetColumnWidthFixed(int col)
        {
            // Reads only the first row, so fixed width is treated as a property of the whole
            // column. A slice must exist at that position.
            SbuSlice slice = GetSlice(0, col);
            return slice.FixedWidth;
        }

        /// <summary>
        /// 指定した行の縦幅が固定かどうかを得る
        /// </summary>
        /// <param name="line">Line.</param>
        public bool GetLineHeightFixed(int line)
        {
            // Reads only the first column, so fixed height is treated as a property of the whole
            // row. A slice must exist there.
            SbuSlice slice = GetSlice(line, 0);
            return slice.FixedHeight;
        }

        /// <summary>
        /// スライスキャストの各行、各列の長さからフレキシブル要素に当たるサイズを求める
        /// </summary>
        /// <returns>The flexible height.</returns>
        /// <param name="castHeight">Cast height.</param>
        public int CalcFlexibleHeight(float castHeight)
        {
            // Subtracts each fixed row's height from the cast height and splits the rest evenly
            // over the flexible rows, truncated to int. Example: castHeight 100 with rows fixed
            // 20, flexible and fixed 30 gives 50. With no flexible row the result is 0; if fixed
            // rows exceed the cast height, the result is negative.
            float currentHeight = castHeight;
            int flexibleline = 0;
            for (int i = 0; i < SliceVerticalCount; i++)
            {
                //当該行の、1列目の高さを得る
                SbuSlice slice = GetSlice(i, 0);
                if (slice.FixedHeight)
                {
                    currentHeight -= slice.Size.y;
                }
                else
                {
                    flexibleline++;
                }
            }
            float flexibleHeight = 0;
            if (flexibleline > 0)
            {
                flexibleHeight = currentHeight / flexibleline;
            }
            return (int)flexibleHeight;
        }



        /// <summary>
        /// スライスキャストの各行、各列の長さからフレキシブル要素に当たるサイズを求める
        /// </summary>
        /// <returns>The flexible width.</returns>
        /// <param name="castWidth">Cast width.</param>
        public int CalcFlexibleWidth(float castWidth)
        {
            // Works like CalcFlexibleHeight across the first row's columns. Example: width 90 with
            // fixed columns of 10 and 20 and two flexible columns gives 30.
            float currentWidth = castWidth;
            int flexiblecol = 0;
            for (int i = 0; i < SliceHorizontalCount; i++)
            {
                SbuSlice slice = GetSlice(0, i);
                if (slice.FixedWidth)
                {
                    currentWidth -= slice.Size.x;
                }
                else
                {
                    flexiblecol++;
                }
            }
            float flexibleWidth = 0;
            if (flexiblecol > 0)
            {
                flexibleWidth = currentWidth / flexiblecol;
            }
            return (int)flexibleWidth;
        }

    }

    public class SbuSlice
    {
        public Vector2 Size;
        public bool FixedWidth;
        public bool FixedHeight;

        public SbuUvRotation UvRotation;
        public bool FlipU;
        public bool FlipV;

        public Color MaterialColor;
        public Color IlluminationColor;

        /// <summary>
        /// CreateSliceUV looks up CropIndex0 on the surface passed to it.
        /// </summary>
        public int CropIndex0;
        public int CropIndex1;

        public Color VertexColorTopLeft = Color.white;
        public Color VertexColorBottomLeft = Color.white;
        public Color VertexColorTopRight = Color.white;
        public Color VertexColorBottomRight = Color.white;

    }


}
