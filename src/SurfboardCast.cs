/*
 * Draws one element of a layered scene as a Unity UI graphic: a textured quad, a grid of slice
 * quads, or no mesh at all. The flow is: initialize resets the hierarchy links, AddChild attaches
 * children, and then a Create*Cast method copies size, colours, crops and pivots from an SbuCast
 * description. Awake then seeds the anim* fields from those stored values and copies the reference
 * material. Each later UpdateFromLayer applies the anim* values to the transform, inherits colour,
 * display, crop and scale from the parent, and rebuilds the vertex stream when something changed.
 * OnPopulateMesh hands that stream to the UI mesh. A child reads its parent's worldScale,
 * worldRotation and Global* values, so parents should be updated before their children in each
 * pass.
 */
using System. Collections;
using System. Collections. Generic;
using UnityEngine;
using UnityEngine. UI;
using Dorbetor. Interop. SurfBoard;
using TMPro;

[ExecuteInEditMode]
public class SurfboardCast : Graphic {
  public delegate void PostUpdateCallback(SurfboardCast cast);
  /// <summary>
  /// Invoked at the very end of UpdateFromLayer, after the transform, mesh and edge-on correction
  /// have been applied, so a handler sees the final state of this element.
  /// </summary>
  public PostUpdateCallback PostUpdate;
  /// <summary>
  /// Copied into the shared static Normal by every initializeCast call.
  /// </summary>
  static Vector3 DefNormal = new Vector3(0f, 0f, -1f);
  /// <summary>
  /// Two triangles over the four quad corners, ordered 0 top-left, 1 top-right, 2 bottom-left, 3
  /// bottom-right (the same order as VertexColors): (0,2,1) and (2,3,1).
  /// </summary>
  static int[] _indices = new int[] { 0, 2, 1, 2, 3, 1 };
  [SerializeField]
  [HideInInspector]
  public int Version = 20170315;
  [SerializeField]
  [HideInInspector]
  SurfboardCast parent;
  [SerializeField]
  [HideInInspector]
  List<SurfboardCast> children;
  public List<SurfboardCast> Children {
    get {
      return children;
    }
  }
  [SerializeField]
  [HideInInspector]
  public SbuCastType castType;
  [HideInInspector]
  public Material refMaterial;
  [HideInInspector]
  public Color GlobalMaterialColor;
  [HideInInspector]
  public Color GlobalIlluminationColor;
  [HideInInspector]
  public bool GlobalDisplay;
  [SerializeField]
  bool display;
  [SerializeField]
  float width;
  [SerializeField]
  float height;
  [SerializeField]
  bool InheritDisplay;
  [SerializeField]
  bool InheritMaterial;
  [SerializeField]
  bool InheritIllumination;
  [SerializeField]
  SbuAlign pivotX;
  [SerializeField]
  SbuAlign pivotY;
  [SerializeField]
  SbuUvRotation uvRot;
  [SerializeField]
  [HideInInspector]
  Color materialColor;
  [SerializeField]
  [HideInInspector]
  Color illuminationColor;
  /// <summary>
  /// For image casts these are four corner colours in the order top-left, top-right, bottom-left,
  /// bottom-right. For slice casts there is one colour per slice vertex.
  /// </summary>
  [SerializeField]
  Color[] VertexColors;
  [SerializeField]
  [HideInInspector]
  string _TextString = string.Empty;
  [SerializeField]
  [HideInInspector]
  SbuAlign _TextH;
  [SerializeField]
  [HideInInspector]
  SbuAlign _TextV;
  public SbuBillboardType BillboardType;
  public bool InheritScale = false;
  public string TextString {
    get {
      return _TextString;
    }
  }
  public SbuAlign TextH {
    get {
      return _TextH;
    }
  }
  public SbuAlign TextV {
    get {
      return _TextV;
    }
  }
  public void SetTexture(Texture tex) {
    _Texture = tex;
  }
  int shaderID_IlluminationColor;
  [SerializeField]
  [HideInInspector]
  Vector2 animSize;
  [SerializeField]
  [HideInInspector]
  Color animMaterialColor;
  [SerializeField]
  [HideInInspector]
  Color animIlluminationColor;
  [SerializeField]
  [HideInInspector]
  Color animVertexColorTopLeft;
  [SerializeField]
  [HideInInspector]
  Color animVertexColorTopRight;
  [SerializeField]
  [HideInInspector]
  Color animVertexColorBottomLeft;
  [SerializeField]
  [HideInInspector]
  Color animVertexColorBottomRight;
  [SerializeField]
  [HideInInspector]
  Vector2 animCrop0Uv0;
  [SerializeField]
  [HideInInspector]
  Vector2 animCrop0Uv1;
  [SerializeField]
  [HideInInspector]
  Vector2 animCrop1Uv0;
  [SerializeField]
  [HideInInspector]
  Vector2 animCrop1Uv1;
  [SerializeField]
  [HideInInspector]
  float animCrop0Index;
  [SerializeField]
  [HideInInspector]
  float animCrop1Index;
  [SerializeField]
  [HideInInspector]
  bool animDisplay;
  [SerializeField]
  [HideInInspector]
  Vector2 crop0Uv0;
  [SerializeField]
  [HideInInspector]
  Vector2 crop0Uv1;
  [SerializeField]
  [HideInInspector]
  Vector2 crop1Uv0;
  [SerializeField]
  [HideInInspector]
  Vector2 crop1Uv1;
  [SerializeField]
  [HideInInspector]
  int crop0Index;
  [SerializeField]
  [HideInInspector]
  int crop1Index;
  /// <summary>
  /// 4 for an image cast and 4 per slice cell for a slice cast. The VertexCount &gt; 3 checks guard
  /// the four-corner indexing into VertexColors, UV0 and UV1.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  int VertexCount;
  [SerializeField]
  [HideInInspector]
  Vector3[] Vertices;
  [SerializeField]
  [HideInInspector]
  Vector2[] UV0;
  [SerializeField]
  [HideInInspector]
  Vector2[] UV1;
  [SerializeField]
  [HideInInspector]
  List<SurfboardCrop> Crop0List = new List<SurfboardCrop>();
  [SerializeField]
  [HideInInspector]
  List<SurfboardCrop> Crop1List = new List<SurfboardCrop>();
  public bool InheritCrop0Index = false;
  public bool InheritCrop1Index = false;
  [SerializeField]
  [HideInInspector]
  bool Layer3D = false;
  /// <summary>
  /// Static, so every instance shares it; each initializeCast resets it from DefNormal.
  /// </summary>
  static Vector3 Normal = new Vector3(0f, 0f, -1f);
  static Vector3 ZAxis = new Vector3(0f, 0f, 1f);
  [SerializeField]
  [HideInInspector]
  List<float> sliceCastWidthList;  // Horizontal count(include end)
  [SerializeField]
  [HideInInspector]
  List<float> sliceCastHeightList;  // Vertical count(include end)
  [SerializeField]
  [HideInInspector]
  int sliceCount;
  [HideInInspector]
  public Vector3 LocalPosition;
  [HideInInspector]
  public Vector3 RotationEulerAngles;
  [HideInInspector]
  public Vector3 DefaultLocalScale;
  /// <summary>
  /// Accumulated down the SurfboardCast hierarchy by UpdateFromLayer and read by children on their
  /// own update.
  /// </summary>
  Quaternion worldRotation;
  Vector3 worldScale;
  /// <summary>
  /// Shared scratch vector reused for the scale-cancel calculation to avoid allocating.
  /// </summary>
  static Vector3 lossScaleWork = Vector3.one;
  /// <summary>
  /// Vertex and index stream filled by the build*Vertices methods and copied into the mesh by
  /// OnPopulateMesh.
  /// </summary>
  List<UIVertex> verts = new List<UIVertex>();
  List<int> indices = new List<int>();
  Texture _Texture;
  public override Texture mainTexture {
    get {
      return _Texture;
    }
  }
  public Texture CurrentCrop0Texture {
    get {
      // Returns null when the index is at or past the end of the crop list.
      return Crop0List.Count > crop0Index ? Crop0List[crop0Index].CropTexture : null;
    }
  }
  public Texture CurrentCrop1Texture {
    get {
      return Crop1List.Count > crop1Index ? Crop1List[crop1Index].CropTexture : null;
    }
  }
  [System.Serializable]
  class SurfboardCrop {
    public Vector2 UV0;
    public Vector2 UV1;
    public Texture CropTexture;
    public SurfboardCrop(Vector2 uv0, Vector2 uv1, Texture texture) {
      this.UV0 = uv0;
      this.UV1 = uv1;
      this.CropTexture = texture;
    }
  }
  protected override void Awake() {
    // Runs initializeCast before the base Awake, so the vertex stream and material copy exist from
    // the start.
    initializeCast();
    base.Awake();
  }
  /// <summary>
  /// Called by the UI system after SetVerticesDirty, which RebuildVertices issues.
  /// </summary>
  protected override void OnPopulateMesh(VertexHelper vh) {
    // With a NullCast type the mesh is emptied, so nothing is drawn even while the component is
    // enabled.
    if (castType == SbuCastType.NullCast) {
      vh.Clear();
      return;
    }
    vh.Clear();
    // The lists stay empty for any cast type other than ImageCast or SliceCast, because
    // RebuildVertices builds nothing for them.
    vh.AddUIVertexStream(verts, indices);
  }
  // -- object transform
  public void UpdateFromLayer() {
    // The animated visibility overwrites display. GlobalDisplay starts as that value and is
    // narrowed below only when the parent's visibility is inherited.
    GlobalDisplay = display = animDisplay;
    GlobalMaterialColor = animMaterialColor;
    GlobalIlluminationColor = animIlluminationColor;
    //--- transform
    transform.localScale = DefaultLocalScale;
    if (Layer3D) {
      // In 3D layers the Z axis is mirrored. For example, position (1,2,3) becomes (1,2,-3), and
      // the X and Y angles are negated. In the product zr*yr*xr, X is applied first, then Y, then
      // Z.
      Vector3 work = LocalPosition;
      work.z = -work.z;
      transform.localPosition = work;
      Quaternion xr = Quaternion.Euler(-RotationEulerAngles.x, 0f, 0f);
      Quaternion yr = Quaternion.Euler(0f, -RotationEulerAngles.y, 0f);
      Quaternion zr = Quaternion.Euler(0f, 0f, RotationEulerAngles.z);
      transform.localRotation = zr * yr * xr;
    } else {
      transform.localPosition = LocalPosition;
      transform.localEulerAngles = RotationEulerAngles;
    }
    if (parent != null) {
      // Component-wise product: a parent world scale of 2 and an own scale of 0.5 give 1.
      worldScale.x = DefaultLocalScale.x * parent.worldScale.x;
      worldScale.y = DefaultLocalScale.y * parent.worldScale.y;
      worldScale.z = DefaultLocalScale.z * parent.worldScale.z;
      if (Layer3D) {
        worldRotation = transform.rotation;
      } else {
        // 2D layers compose the own Euler rotation with the parent's accumulated rotation instead
        // of reading the transform.
        Quaternion re = Quaternion.Euler(RotationEulerAngles);
        worldRotation = re * parent.worldRotation;
      }
      if (InheritMaterial) {
        // Colours multiply per channel: a parent of (1,0.5,1,1) and an own colour of (0.5,1,1,1)
        // give (0.5,0.5,1,1).
        GlobalMaterialColor = parent.GlobalMaterialColor * animMaterialColor;
      }
      if (InheritIllumination) {
        // Illumination adds per channel, so the result can exceed 1.
        GlobalIlluminationColor = parent.GlobalIlluminationColor + animIlluminationColor;
      }
      if (InheritDisplay) {
        GlobalDisplay = parent.GlobalDisplay && display;
      }
      if (InheritCrop0Index) {
        // Replaces the animated index with the parent's current index. That index must also be
        // valid in this element's own Crop0List, because it is used directly to read the UVs.
        animCrop0Index = (float)parent.crop0Index;
        int index = (int)animCrop0Index;
        animCrop0Uv0.Set(Crop0List[index].UV0.x, Crop0List[index].UV0.y);
        animCrop0Uv1.Set(Crop0List[index].UV1.x, Crop0List[index].UV1.y);
      }
      if (InheritCrop1Index) {
        animCrop1Index = (float)parent.crop1Index;
        int index = (int)animCrop1Index;
        animCrop1Uv0.Set(Crop1List[index].UV0.x, Crop1List[index].UV0.y);
        animCrop1Uv1.Set(Crop1List[index].UV1.x, Crop1List[index].UV1.y);
      }
    } else {
      // A root element starts the accumulation from its own values.
      worldScale = DefaultLocalScale;
      worldRotation = Layer3D ? transform.rotation : Quaternion.Euler(RotationEulerAngles);
    }
    // Disabling the Graphic stops it drawing; the rest of this method still runs.
    enabled = GlobalDisplay;
    // NullCast and ReferenceCast elements carry no mesh of their own, so size, colour, crop and
    // billboard handling are skipped for them.
    if (castType != SbuCastType.NullCast && castType != SbuCastType.ReferenceCast) {
      // Set by changes in size, corner colour or crop UV; a crop index change alone does not set
      // it.
      bool rebuild = false;
      if (animSize.x != width) {
        width = animSize.x;
        rebuild = true;
      }
      if (animSize.y != height) {
        height = animSize.y;
        rebuild = true;
      }
      // Slice casts skip this step because their VertexColors hold per-slice colours rather than
      // four corners.
      if (castType != SbuCastType.SliceCast) {
        if (VertexCount > 3) {
          if (animVertexColorTopLeft != VertexColors[0]) {
            VertexColors[0] = animVertexColorTopLeft;
            rebuild = true;
          }
          if (animVertexColorTopRight != VertexColors[1]) {
            VertexColors[1] = animVertexColorTopRight;
            rebuild = true;
          }
          if (animVertexColorBottomLeft != VertexColors[2]) {
            VertexColors[2] = animVertexColorBottomLeft;
            rebuild = true;
          }
          if (animVertexColorBottomRight != VertexColors[3]) {
            VertexColors[3] = animVertexColorBottomRight;
            rebuild = true;
          }
        }
      }
      int newCrop0Index = (int)animCrop0Index;
      // Swaps the texture on the material only. New UVs reach the mesh through the animCrop UV
      // fields compared below.
      if (newCrop0Index != crop0Index) {
        changeCrop0(newCrop0Index);
      }
      int newCrop1Index = (int)animCrop1Index;
      if (newCrop1Index != crop1Index) {
        changeCrop1(newCrop1Index);
      }
      if (crop0Uv0 != animCrop0Uv0) {
        crop0Uv0 = animCrop0Uv0;
        rebuild = true;
      }
      if (animCrop0Uv1 != crop0Uv1) {
        crop0Uv1 = animCrop0Uv1;
        rebuild = true;
      }
      if (animCrop1Uv0 != crop1Uv0) {
        crop1Uv0 = animCrop1Uv0;
        rebuild = true;
      }
      if (animCrop1Uv1 != crop1Uv1) {
        crop1Uv1 = animCrop1Uv1;
        rebuild = true;
      }
      if (rebuild) {
        RebuildVertices(true);
      }
      // Pushes colours to the material on every update, whether or not the mesh was rebuilt.
      assignColor();
      if (BillboardType != SbuBillboardType.None) {
        if (BillboardType == SbuBillboardType.Screen) {
          if (Layer3D) {
            if (canvas != null && canvas.worldCamera != null) {
              Camera cam = canvas.worldCamera;
              // Screen billboarding turns the element's -Z normal onto the camera's facing
              // direction, then removes the parent transform's rotation.
              Vector3 rot = cam.transform.rotation * Normal;
              Quaternion r = Quaternion.FromToRotation(Normal, rot);
              transform.localRotation = Quaternion.Inverse(transform.parent.rotation) * r;
            }
          } else {
            if (parent != null) {
              // In 2D, cancels the parent's accumulated rotation and then reapplies only the
              // element's own Euler rotation.
              transform.localRotation = Quaternion.Inverse(parent.worldRotation);
              transform.localRotation *= Quaternion.Euler(RotationEulerAngles);
            }
          }
          // Uses the Unity parent transform's rotation, not the SurfboardCast parent.
          worldRotation = transform.localRotation * transform.parent.rotation;
        } else if (BillboardType == SbuBillboardType.Camera) {
          if (Layer3D) {
            if (canvas != null && canvas.worldCamera != null) {
              // LookAt points +Z at the camera; the 180° turn about Y then makes the -Z normal
              // face the camera.
              transform.LookAt(canvas.worldCamera.transform.position);
              transform.localRotation *= Quaternion.Euler(0f, 180f, 0f);
            }
          } else if (parent != null) {
            transform.localRotation = Quaternion.Inverse(parent.worldRotation);
            transform.localRotation *= Quaternion.Euler(RotationEulerAngles);
            worldRotation = transform.localRotation * parent.worldRotation;
          }
        } else if (BillboardType == SbuBillboardType.World) {
          if (Layer3D) {
            if (canvas != null && canvas.worldCamera != null && parent != null) {
              // Cancels the parent's accumulated rotation, so the element keeps a fixed world
              // orientation.
              transform.localRotation = Quaternion.Inverse(parent.worldRotation);
            }
          }
        } else if (BillboardType == SbuBillboardType.Object) {
          if (parent != null) {
            SurfboardCast _parent = parent;
            // Walks up to the root SurfboardCast. The local rotation is set so that the world
            // orientation equals the root's local rotation.
            while (_parent.parent != null) {
              _parent = _parent.parent;
            }
            transform.localRotation = Quaternion.Inverse(transform.parent.rotation) * _parent.transform.localRotation;
          }
        } else if (BillboardType == SbuBillboardType.IgnoreParent) {
          if (parent != null) {
            // Pre-multiplies by the inverse of the direct parent's local rotation to strip that
            // parent's own turn.
            transform.localRotation = Quaternion.Inverse(parent.transform.localRotation) * transform.localRotation;
          }
        }
        // Cancels the parent's scale for billboarded elements: local scale = default / parent
        // world scale, with 0 where the parent is 0. A parent of (2,2,1) and a default of (1,1,1)
        // give a local scale of (0.5,0.5,1), so worldScale becomes (1,1,1).
        if (!InheritScale && parent != null) {
          var ps = parent.worldScale;
          var ls = DefaultLocalScale;
          lossScaleWork.Set(
            (ps.x == 0f) ? 0f : ls.x / ps.x,
            (ps.y == 0f) ? 0f : ls.y / ps.y,
            (ps.z == 0f) ? 0f : ls.z / ps.z
            );
          transform.localScale = lossScaleWork;
          worldScale.x = (transform.localScale.x) * parent.worldScale.x;
          worldScale.y = (transform.localScale.y) * parent.worldScale.y;
          worldScale.z = (transform.localScale.z) * parent.worldScale.z;
        }
      }
    }
    // If the element's normal lies at right angles to Z (edge-on, for example after a 90° turn
    // about Y, where the normal (-1,0,0) gives a dot product of 0), it is nudged by 0.00002° about
    // X. Mathf.Epsilon is the smallest positive float, so only an essentially zero dot product
    // triggers this.
    Vector3 or = transform.rotation * Normal;
    NoiseReduction(ref or);
    float dot = Mathf.Abs(Vector3.Dot(or, ZAxis));
    if (dot <= Mathf.Epsilon) {
      transform.localRotation *= Quaternion.Euler(0.00002f, 0f, 0f);
    }
    if (PostUpdate != null) {
      PostUpdate(this);
    }
  }
  void assignColor() {
    // Skips the shared default material, so only this element's own material copy from
    // initializeCast is recoloured.
    if ((material != null && material != defaultMaterial)) {
      material.color = GlobalMaterialColor;
      // The illumination colour is written only if the shader exposes the _Illumination property.
      if (material.HasProperty(shaderID_IlluminationColor)) {
        material.SetColor(shaderID_IlluminationColor, GlobalIlluminationColor);
      }
    }
  }
  // template create and update
  public void initialize(SbuCast cast, bool layer3D) {
    // Resets the links and creates the children list. Call it before AddChild, and call AddChild
    // before a Create*Cast method, because those methods read parent to apply colour inheritance.
    parent = null;
    Layer3D = layer3D;
    castType = cast.CastType;
    InheritDisplay = cast.InheritDisplay;
    InheritMaterial = cast.InheritMaterial;
    InheritIllumination = cast.InheritIllumination;
    children = new List<SurfboardCast>();
  }
  /// <summary>
  /// Copies image layout and crop data like CreateImageCast, but leaves colours, display and the
  /// vertex arrays untouched.
  /// </summary>
  void SetImageCastData(SbuImageDataBase image) {
    BillboardType = image.BillboardType;
    InheritScale = image.InheritScale;
    InheritCrop0Index = image.InheritCrop0Index;
    InheritCrop1Index = image.InheritCrop1Index;
    this.width = animSize.x = image.Size.x;
    this.height = animSize.y = image.Size.y;
    this.pivotX = image.PivotX;
    this.pivotY = image.PivotY;
    this.uvRot = image.UvRotation;
    SbuCrop crop0 = image.Surface0.GetCurrentCrop();
    crop0Index = image.Surface0.CropIndex;
    animCrop0Index = (float)crop0Index;
    if (crop0 != null) {
      // GetUv writes the crop's two UV corners, applying the U and V flips.
      SbuCrop.GetUv(crop0, image.FlipU, image.FlipV, out crop0Uv0, out crop0Uv1);
      animCrop0Uv0 = crop0Uv0;
      animCrop0Uv1 = crop0Uv1;
    }
    SbuCrop crop1 = image.Surface1.GetCurrentCrop();
    crop1Index = image.Surface1.CropIndex;
    animCrop1Index = (float)crop1Index;
    if (crop1 != null) {
      SbuCrop.GetUv(crop1, image.FlipU, image.FlipV, out crop1Uv0, out crop1Uv1);
      animCrop1Uv0 = crop1Uv0;
      animCrop1Uv1 = crop1Uv1;
    }
    // Entries are appended without clearing the list, so a second call adds duplicate crops.
    foreach (SbuCropRef cropRef in image.Surface0.CropRefs) {
      Vector2 uv0;
      Vector2 uv1;
      SbuCrop crop = cropRef.Crop;
      if (crop != null) {
        SbuCrop.GetUv(crop, image.FlipU, image.FlipV, out uv0, out uv1);
        Crop0List.Add(new SurfboardCrop(uv0, uv1, crop.Texture.Texture));
      }
    }
    foreach (SbuCropRef cropRef in image.Surface1.CropRefs) {
      Vector2 uv0;
      Vector2 uv1;
      SbuCrop crop = cropRef.Crop;
      if (crop != null) {
        SbuCrop.GetUv(crop, image.FlipU, image.FlipV, out uv0, out uv1);
        Crop1List.Add(new SurfboardCrop(uv0, uv1, crop.Texture.Texture));
      }
    }
    // Keeps the RectTransform size in step with the stored width and height.
    rectTransform.sizeDelta = new Vector2(width, height);
  }
  /// <summary>
  /// Fills every field an image quad needs: layout, colours with parent inheritance, both crop
  /// lists, and four-vertex arrays with corner colours.
  /// </summary>
  public void CreateImageCast(SbuCast cast) {
    SbuImageCastData image = cast.ImageCastData;
    BillboardType = image.BillboardType;
    InheritScale = image.InheritScale;
    InheritCrop0Index = image.InheritCrop0Index;
    InheritCrop1Index = image.InheritCrop1Index;
    display = animDisplay = cast.Display;
    width = animSize.x = image.Size.x;
    height = animSize.y = image.Size.y;
    pivotX = image.PivotX;
    pivotY = image.PivotY;
    uvRot = image.UvRotation;
    materialColor = animMaterialColor = cast.MaterialColor;
    illuminationColor = animIlluminationColor = cast.IlluminationColor;
    Color gmc = materialColor;
    if (InheritMaterial && parent != null) {
      gmc = parent.GlobalMaterialColor * materialColor;
    }
    GlobalMaterialColor = gmc;
    Color gic = illuminationColor;
    if (InheritIllumination && parent != null) {
      gic = parent.GlobalIlluminationColor + illuminationColor;
    }
    GlobalIlluminationColor = gic;
    SbuCrop crop0 = image.Surface0.GetCurrentCrop();
    crop0Index = image.Surface0.CropIndex;
    animCrop0Index = (float)crop0Index;
    if (crop0 != null) {
      SbuCrop.GetUv(crop0, image.FlipU, image.FlipV, out crop0Uv0, out crop0Uv1);
      animCrop0Uv0 = crop0Uv0;
      animCrop0Uv1 = crop0Uv1;
    }
    SbuCrop crop1 = image.Surface1.GetCurrentCrop();
    crop1Index = image.Surface1.CropIndex;
    animCrop1Index = (float)crop1Index;
    if (crop1 != null) {
      SbuCrop.GetUv(crop1, image.FlipU, image.FlipV, out crop1Uv0, out crop1Uv1);
      animCrop1Uv0 = crop1Uv0;
      animCrop1Uv1 = crop1Uv1;
    }
    foreach (SbuCropRef cropRef in image.Surface0.CropRefs) {
      Vector2 uv0;
      Vector2 uv1;
      SbuCrop crop = cropRef.Crop;
      if (crop != null) {
        SbuCrop.GetUv(crop, image.FlipU, image.FlipV, out uv0, out uv1);
        Crop0List.Add(new SurfboardCrop(uv0, uv1, crop.Texture.Texture));
      }
    }
    foreach (SbuCropRef cropRef in image.Surface1.CropRefs) {
      Vector2 uv0;
      Vector2 uv1;
      SbuCrop crop = cropRef.Crop;
      if (crop != null) {
        SbuCrop.GetUv(crop, image.FlipU, image.FlipV, out uv0, out uv1);
        Crop1List.Add(new SurfboardCrop(uv0, uv1, crop.Texture.Texture));
      }
    }
    rectTransform.sizeDelta = new Vector2(width, height);
    // A single quad, so each buffer holds exactly the four corners.
    VertexCount = 4;
    Vertices = new Vector3[VertexCount];
    UV0 = new Vector2[VertexCount];
    UV1 = new Vector2[VertexCount];
    VertexColors = new Color[VertexCount];
    VertexColors[0] = animVertexColorTopLeft = image.VertexColorTopLeft;
    VertexColors[1] = animVertexColorTopRight = image.VertexColorTopRight;
    VertexColors[2] = animVertexColorBottomLeft = image.VertexColorBottomLeft;
    VertexColors[3] = animVertexColorBottomRight = image.VertexColorBottomRight;
    // Before Awake has copied a material this does nothing, because the default material is
    // skipped.
    assignColor();
  }
  // SliceCast
  public void CreateSliceCast(SbuCast cast) {
    SbuSliceCastData slice = cast.SliceCastData;
    BillboardType = slice.BillboardType;
    InheritScale = slice.InheritScale;
    display = animDisplay = cast.Display;
    sliceCastWidthList = new List<float>();
    sliceCastHeightList = new List<float>();
    float totalHeight = 0f;
    for (int h = 0; h < slice.SliceVerticalCount; h++) {
      SbuSlice s = slice.GetSlice(h, 0);
      if (s.FixedHeight == true) {
        sliceCastHeightList.Add(s.Size.y);
        totalHeight += s.Size.y;
      } else {
        sliceCastHeightList.Add(-1f);
      }
    }
    float totalWidth = 0f;
    for (int w = 0; w < slice.SliceHorizontalCount; w++) {
      SbuSlice s = slice.GetSlice(0, w);
      if (s.FixedWidth == true) {
        sliceCastWidthList.Add(s.Size.x);
        totalWidth += s.Size.x;
      } else {
        sliceCastWidthList.Add(-1f);
      }
    }
    sliceCastWidthList.Add(totalWidth);
    sliceCastHeightList.Add(totalHeight);
    // Cell counts exclude the trailing total. A 3x3 grid gives 9 cells and 36 vertices.
    int xs = sliceCastWidthList.Count - 1;
    int ys = sliceCastHeightList.Count - 1;
    int count = xs * ys;
    VertexCount = 4 * count;
    Vertices = new Vector3[VertexCount];
    VertexColors = new Color[VertexCount];
    UV0 = new Vector2[VertexCount];
    UV1 = new Vector2[VertexCount];
    materialColor = animMaterialColor = cast.MaterialColor;
    illuminationColor = animIlluminationColor = cast.IlluminationColor;
    Color gmc = materialColor;
    if (InheritMaterial && parent != null) {
      gmc = parent.GlobalMaterialColor * materialColor;
    }
    GlobalMaterialColor = gmc;
    // Takes the same value just stored in illuminationColor.
    Color gic = cast.IlluminationColor;
    if (InheritIllumination && parent != null) {
      gic = parent.GlobalIlluminationColor + illuminationColor;
    }
    GlobalIlluminationColor = gic;
    width = animSize.x = slice.Size.x;
    height = animSize.y = slice.Size.y;
    pivotX = slice.PivotX;
    pivotY = slice.PivotY;
    // Colours and both UV sets are written per slice vertex into the arrays sized above.
    SurfboardCastCommon.CreateSliceVertexColors(slice, VertexColors, Layer3D);
    SurfboardCastCommon.CreateSliceUV(slice, slice.Surface0, UV0, Layer3D);
    SurfboardCastCommon.CreateSliceUV(slice, slice.Surface1, UV1, Layer3D);
    // Each slice gets 4 indices' worth of vertices in buildSliceCastVertices, so sliceCount * 4
    // must not exceed VertexCount.
    sliceCount = slice.Slices.Count;
    assignColor();
  }
  /// <summary>
  /// A null cast has no mesh, so only visibility and the colours that children inherit are set.
  /// </summary>
  public void CreateNullCast(SbuCast cast) {
    display = animDisplay = cast.Display;
    materialColor = animMaterialColor = cast.MaterialColor;
    Color gmc = materialColor;
    if (InheritMaterial && parent != null) {
      gmc = parent.GlobalMaterialColor * materialColor;
    }
    GlobalMaterialColor = gmc;
    illuminationColor = animIlluminationColor = cast.IlluminationColor;
    Color gic = illuminationColor;
    if (InheritIllumination && parent != null) {
      gic = parent.GlobalIlluminationColor + illuminationColor;
    }
    GlobalIlluminationColor = gic;
  }
  /// <summary>
  /// Same data as an image cast, plus the text and its alignment. No vertex arrays are allocated,
  /// so VertexCount keeps its previous value.
  /// </summary>
  public void CreateTextCast(SbuCast cast) {
    SbuImageCastData image = cast.ImageCastData;
    BillboardType = image.BillboardType;
    InheritScale = image.InheritScale;
    InheritCrop0Index = image.InheritCrop0Index;
    InheritCrop1Index = image.InheritCrop1Index;
    display = animDisplay = cast.Display;
    width = animSize.x = image.Size.x;
    height = animSize.y = image.Size.y;
    pivotX = image.PivotX;
    pivotY = image.PivotY;
    uvRot = image.UvRotation;
    materialColor = animMaterialColor = cast.MaterialColor;
    illuminationColor = animIlluminationColor = cast.IlluminationColor;
    Color gmc = materialColor;
    if (InheritMaterial && parent != null) {
      gmc = parent.GlobalMaterialColor * materialColor;
    }
    GlobalMaterialColor = gmc;
    Color gic = illuminationColor;
    if (InheritIllumination && parent != null) {
      gic = parent.GlobalIlluminationColor + illuminationColor;
    }
    GlobalIlluminationColor = gic;
    SbuCrop crop0 = image.Surface0.GetCurrentCrop();
    crop0Index = image.Surface0.CropIndex;
    animCrop0Index = (float)crop0Index;
    if (crop0 != null) {
      SbuCrop.GetUv(crop0, image.FlipU, image.FlipV, out crop0Uv0, out crop0Uv1);
      animCrop0Uv0 = crop0Uv0;
      animCrop0Uv1 = crop0Uv1;
    }
    SbuCrop crop1 = image.Surface1.GetCurrentCrop();
    crop1Index = image.Surface1.CropIndex;
    animCrop1Index = (float)crop1Index;
    if (crop1 != null) {
      SbuCrop.GetUv(crop1, image.FlipU, image.FlipV, out crop1Uv0, out crop1Uv1);
      animCrop1Uv0 = crop1Uv0;
      animCrop1Uv1 = crop1Uv1;
    }
    foreach (SbuCropRef cropRef in image.Surface0.CropRefs) {
      Vector2 uv0;
      Vector2 uv1;
      SbuCrop crop = cropRef.Crop;
      if (crop != null) {
        SbuCrop.GetUv(crop, image.FlipU, image.FlipV, out uv0, out uv1);
        Crop0List.Add(new SurfboardCrop(uv0, uv1, crop.Texture.Texture));
      }
    }
    foreach (SbuCropRef cropRef in image.Surface1.CropRefs) {
      Vector2 uv0;
      Vector2 uv1;
      SbuCrop crop = cropRef.Crop;
      if (crop != null) {
        SbuCrop.GetUv(crop, image.FlipU, image.FlipV, out uv0, out uv1);
        Crop1List.Add(new SurfboardCrop(uv0, uv1, crop.Texture.Texture));
      }
    }
    rectTransform.sizeDelta = new Vector2(width, height);
    _TextString = image.Text;
    _TextH = image.TextAlignH;
    _TextV = image.TextAlignV;
    assignColor();
  }
  /// <summary>
  /// Rebuilds the quad from the current size, pivot and crop UVs. Nothing is emitted when the quad
  /// arrays have not been set up.
  /// </summary>
  void buildImageCastVertices() {
    verts.Clear();
    indices.Clear();
    if (VertexCount > 3) {  // -- Position
      SurfboardCastCommon.CreatePosition(Vertices, width, height, pivotX, pivotY, Layer3D);
      // Corners are rotated by picking UV components. For crop0Uv0 = (0,0) and crop0Uv1 = (1,1),
      // no rotation gives (0,0),(1,0),(0,1),(1,1) and D90 gives (1,0),(1,1),(0,0),(0,1).
      if (uvRot == SbuUvRotation.D90) {
        UV0[0].Set(crop0Uv1.x, crop0Uv0.y);
        UV0[1] = crop0Uv1;
        UV0[2] = crop0Uv0;
        UV0[3].Set(crop0Uv0.x, crop0Uv1.y);
      } else if (uvRot == SbuUvRotation.D180) {
        UV0[0] = crop0Uv1;
        UV0[1].Set(crop0Uv0.x, crop0Uv1.y);
        UV0[2].Set(crop0Uv1.x, crop0Uv0.y);
        UV0[3] = crop0Uv0;
      } else if (uvRot == SbuUvRotation.D270) {
        UV0[0].Set(crop0Uv0.x, crop0Uv1.y);
        UV0[1] = crop0Uv0;
        UV0[2] = crop0Uv1;
        UV0[3].Set(crop0Uv1.x, crop0Uv0.y);
      } else {  // none...
        UV0[0] = crop0Uv0;
        UV0[1].Set(crop0Uv1.x, crop0Uv0.y);
        UV0[2].Set(crop0Uv0.x, crop0Uv1.y);
        UV0[3] = crop0Uv1;
      }
      // The second surface uses the same rotation, applied to its own crop rectangle.
      if (uvRot == SbuUvRotation.D90) {
        UV1[0].Set(crop1Uv1.x, crop1Uv0.y);
        UV1[1] = crop1Uv1;
        UV1[2] = crop1Uv0;
        UV1[3].Set(crop1Uv0.x, crop1Uv1.y);
      } else if (uvRot == SbuUvRotation.D180) {
        UV1[0] = crop1Uv1;
        UV1[1].Set(crop1Uv0.x, crop1Uv1.y);
        UV1[2].Set(crop1Uv1.x, crop1Uv0.y);
        UV1[3] = crop1Uv0;
      } else if (uvRot == SbuUvRotation.D270) {
        UV1[0].Set(crop1Uv0.x, crop1Uv1.y);
        UV1[1] = crop1Uv0;
        UV1[2] = crop1Uv1;
        UV1[3].Set(crop1Uv1.x, crop1Uv0.y);
      } else {  // none...
        UV1[0] = crop1Uv0;
        UV1[1].Set(crop1Uv1.x, crop1Uv0.y);
        UV1[2].Set(crop1Uv0.x, crop1Uv1.y);
        UV1[3] = crop1Uv1;
      }
      for (int i = 0; i < 4; i++) {
        UIVertex vert = UIVertex.simpleVert;
        vert.position = Vertices[i];
        vert.color = VertexColors[i];
        vert.uv0 = UV0[i];
        vert.uv1 = UV1[i];
        verts.Add(vert);
      }
      for (int i = 0; i < _indices.Length; i++) {
        indices.Add(_indices[i]);
      }
    }
  }
  /// <summary>
  /// Positions are recomputed for the whole grid from the pivot, the overall size and the
  /// fixed/stretch lists; UVs and colours come from CreateSliceCast.
  /// </summary>
  void buildSliceCastVertices() {
    verts.Clear();
    indices.Clear();
    SurfboardCastCommon.CreateSlicePositions(Vertices, pivotX, pivotY, width, height, Layer3D, sliceCastWidthList, sliceCastHeightList);
    for (int i = 0; i < Vertices.Length; i++) {
      UIVertex vert = UIVertex.simpleVert;
      vert.position = Vertices[i];
      vert.color = VertexColors[i];
      vert.uv0 = UV0[i];
      vert.uv1 = UV1[i];
      verts.Add(vert);
    }
    for (int i = 0; i < sliceCount; i++) {
      // Each slice uses the same winding as _indices, offset by 4 vertices per slice.
      indices.Add(i * 4);
      indices.Add(2 + i * 4);
      indices.Add(1 + i * 4);
      indices.Add(2 + i * 4);
      indices.Add(3 + i * 4);
      indices.Add(1 + i * 4);
    }
  }
  void changeCrop0(int cp0) {
    crop0Index = cp0;
    // The index is stored even when it is out of range; the texture changes only for a valid
    // index.
    if (crop0Index > -1 && crop0Index < Crop0List.Count) {
      material.mainTexture = Crop0List[crop0Index].CropTexture;
    }
  }
  void changeCrop1(int cp1) {
    crop1Index = cp1;
    if (crop1Index > -1 && crop1Index < Crop1List.Count) {
      // Surface 1 is bound to the shader's _SubTexture property rather than the main texture.
      material.SetTexture("_SubTexture", Crop1List[crop1Index].CropTexture);
    }
  }
  /// <summary>
  /// Only ImageCast and SliceCast build geometry; the vertices are marked dirty for every type when
  /// update is true.
  /// </summary>
  void RebuildVertices(bool update = true) {
    switch (castType) {
      case SbuCastType.ImageCast:
        buildImageCastVertices();
        break;
      case SbuCastType.SliceCast:
        buildSliceCastVertices();
        break;
      case SbuCastType.NullCast:
      default:
        break;
    }
    if (update)
      SetVerticesDirty();
  }
  /// <summary>
  /// Seeds every anim* field from the stored values, so the first UpdateFromLayer finds no
  /// difference and skips a rebuild.
  /// </summary>
  void initializeCast() {
    Normal = DefNormal;
    RebuildVertices();
    // Vertex colours come from VertexColors, not from Graphic.color.
    this.color = Color.clear;
    if (refMaterial != null)
      material = new Material(refMaterial);
    shaderID_IlluminationColor = Shader.PropertyToID("_Illumination");
    // Scene animation
    animSize.x = width;
    animSize.y = height;
    animDisplay = display;
    animCrop0Index = (float)crop0Index;
    animCrop1Index = (float)crop1Index;
    animMaterialColor = materialColor;
    // Combines with the parent's stored own colour, not its inherited GlobalMaterialColor.
    if (InheritMaterial && parent != null)
      GlobalMaterialColor = parent.materialColor * materialColor;
    animIlluminationColor = illuminationColor;
    if (InheritIllumination && parent != null)
      GlobalIlluminationColor = parent.illuminationColor + illuminationColor;
    if (castType == SbuCastType.ImageCast) {
      if (VertexCount > 3) {
        animVertexColorTopLeft = VertexColors[0];
        animVertexColorTopRight = VertexColors[1];
        animVertexColorBottomLeft = VertexColors[2];
        animVertexColorBottomRight = VertexColors[3];
      }
    }
    assignColor();
  }
  protected override void OnDisable() {
    base.OnDisable();
  }
  public void AddChild(SurfboardCast child) {
    // Links both ways: the child records this element as its parent, and this element lists the
    // child.
    child.SetParent(this);
    children.Add(child);
  }
  void SetParent(SurfboardCast in_parent) {
    parent = in_parent;
  }
  /// <summary>
  /// Sets components whose magnitude is below Mathf.Epsilon to exactly 0 before the edge-on test.
  /// </summary>
  void NoiseReduction(ref Vector3 dst) {
    for (int a = 0; a < 3; a++) {
      float f = Mathf.Abs(dst[a]);
      if (f < Mathf.Epsilon) {
        dst[a] = 0f;
      }
    }
  }
}
