/*
 * Tints a UI hierarchy. Each component holds a colour that is multiplied in and an emission colour
 * that is added. reset finds the outermost group that governs this one, gives the graphics under
 * that group their own materials, then walks down the tree applying the colours. Nested groups
 * compound their colours unless a group ignores its parents; such a group acts as its own root,
 * and the walk from above skips its subtree. Component lookups per transform go through two
 * per-instance caches keyed by instance ID, and each reset clears both first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.Common
{
  [AddComponentMenu("MU3UI/MU3UICanvasGroupColor", 16)]
  [DisallowMultipleComponent]
  [ExecuteInEditMode]
  public class MU3UICanvasGroupColor : MonoBehaviour
  {
    [SerializeField]
    [Tooltip("カラー")]
    Color color_ = Color.white;
    [SerializeField]
    [Tooltip("加算カラー")]
    Color emission_ = Color.clear;
    [SerializeField]
    [Tooltip("親グループカラーの設定を引き継がない")]
    bool ignoreParentGroups_ = false;

    /// <summary>
    /// Flags for materials created at runtime: hidden from the hierarchy and inspector, not
    /// editable, and never written to the scene or to a build.
    /// </summary>
    public const HideFlags DontSave = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;

    /// <summary>
    /// Stores the GetComponent result for one transform, including a null result, so transforms
    /// without the component are not queried again. count_ counts lookups since the last count
    /// reset.
    /// </summary>
    struct Cache
    {
      public Cache(Transform trans, MU3UICanvasGroupColor canvasGroupColor)
      {
        count_ = 1;
        id_ = trans.GetInstanceID();
        canvasGroupColor_ = canvasGroupColor;
      }
      public int count_;
      public int id_;
      public MU3UICanvasGroupColor canvasGroupColor_;
    };
    List<Cache> canvasGroupCaches_ = new List<Cache>(8);
    //| < キャンバスグループ特別対応
    //手抜き。。。 Dictionary にしたいけど実行時alloc 回避のために List で処理。
    static Comparison<Cache> ic = new Comparison<Cache>(compCanvasGroupCache);
    static Search.CompFunc<Cache, int> ie = new Search.CompFunc<Cache, int>(compCanvasGroupCacheId);
    //| >
    static int compCanvasGroupCache(Cache c0, Cache c1)
    {
      return (int)c0.id_ - (int)c1.id_;
    }
    static int compCanvasGroupCacheId(Cache c0, int id)
    {
      return (int)c0.id_ - id;
    }

    /// <summary>
    /// Drops entries not looked up since the previous call, zeroes the counts of the rest, and
    /// sorts by ID for the binary search in getCanvasGroupColor.
    /// </summary>
    void clearCanvasGroupCacheCount()
    {
      for (int i = 0; i < canvasGroupCaches_.Count; )
      {
        if (canvasGroupCaches_[i].count_ <= 0) canvasGroupCaches_.RemoveAt(i);
        else
        {
          Cache wk = canvasGroupCaches_[i];
          wk.count_ = 0;
          canvasGroupCaches_[i] = wk;
          ++i;
        }
      }
      canvasGroupCaches_.Sort(ic);
    }

    MU3UICanvasGroupColor getCanvasGroupColor(Transform trans)
    {
      int id = trans.GetInstanceID();
      // A negative index means there is no entry for this ID. The component is then fetched and
      // added with a count of one, whether it is null or not.
      int index = Search.binarySearchIndex(canvasGroupCaches_, id, ie);
      MU3UICanvasGroupColor ret;
      if (index < 0)
      {
        ret = trans.GetComponent<MU3UICanvasGroupColor>();
        canvasGroupCaches_.Add(new Cache(trans, ret));
      }
      else
      {
        // Cache is a struct, so the copy is changed and written back; assigning to a field of the
        // indexer result directly would not compile.
        Cache wk = canvasGroupCaches_[index];
        ++wk.count_;
        canvasGroupCaches_[index] = wk;
        ret = wk.canvasGroupColor_;
      }
      return ret;
    }
    //| >

    //| < マテリアル特別対応
    //テキスト、アタッチ画像の対応。
    struct MaterialCache
    {
      /// <summary>
      /// Any of renderer, graphics and decorator may be null; setColor chooses what to tint from
      /// the ones that are present.
      /// </summary>
      public MaterialCache(Transform trans, CanvasRenderer renderer, Graphic graphics, MU3UIDecorator decorator)
      {
        count_ = 1;
        id_ = trans.GetInstanceID();
        renderer_ = renderer;
        graphics_ = graphics;
        decorator_ = decorator;
      }
      public int count_;
      public int id_;
      public CanvasRenderer renderer_;
      public Graphic graphics_;
      public MU3UIDecorator decorator_;
    };
    List<MaterialCache> materialCaches_ = new List<MaterialCache>(8);
    //| < Material キャッシュ。
    //手抜き。。。 Dictionary にしたいけど実行時alloc 回避のために List で処理。
    static Comparison<MaterialCache> ig = new Comparison<MaterialCache>(compMaterialCache);
    static Search.CompFunc<MaterialCache, int> ii = new Search.CompFunc<MaterialCache, int>(compMaterialCacheId);
    //| >
    static int compMaterialCache(MaterialCache c0, MaterialCache c1)
    {
      return (int)c0.id_ - (int)c1.id_;
    }
    static int compMaterialCacheId(MaterialCache c0, int id)
    {
      return (int)c0.id_ - id;
    }

    /// <summary>
    /// Same pruning and ID sort as clearCanvasGroupCacheCount, applied to the material cache.
    /// </summary>
    void clearMaterialCacheCount()
    {
      for (int i = 0; i < materialCaches_.Count; )
      {
        if (materialCaches_[i].count_ <= 0) materialCaches_.RemoveAt(i);
        else
        {
          MaterialCache wk = materialCaches_[i];
          wk.count_ = 0;
          materialCaches_[i] = wk;
          ++i;
        }
      }
      materialCaches_.Sort(ig);
    }
    MaterialCache getMaterial(Transform trans)
    {
      int id = trans.GetInstanceID();
      int index = Search.binarySearchIndex(materialCaches_, id, ii);
      MaterialCache ret;
      if (index < 0)
      {
        // Renderer 由来の色反映。
        CanvasRenderer renderer = trans.GetComponent<CanvasRenderer>();
        // Graphics(Material) 由来の色反映。
        Graphic graphics = trans.GetComponent<Graphic>();
        // テキスト、画像によって呼び出す関数を変更。
        MU3UIDecorator decorator = trans.GetComponent<MU3UIDecorator>();
        ret = new MaterialCache(trans, renderer, graphics, decorator);
        materialCaches_.Add(ret);
      }
      else
      {
        // ret is a copy. The incremented count is stored back, and the caller receives the copy.
        ret = materialCaches_[index];
        ++ret.count_;
        materialCaches_[index] = ret;
      }
      return ret;
    }
    //| >

    public bool isIgnoreParent()
    {
      return ignoreParentGroups_;
    }

    public Color color
    {
      get { return color_; }
      set
      {
        color_ = value;
        // Setting either colour re-tints from the root group, because the colours of the
        // descendants depend on this one.
        this.reset();
      }
    }

    public Color emission
    {
      get { return emission_; }
      set
      {
        emission_ = value;
        this.reset();
      }
    }

    /// <summary>
    /// The order matters. The caches are cleared first so lookups see the current hierarchy.
    /// Materials are replaced before colouring, so graphics that were on the default material are
    /// coloured through their new copies. The root's own colour and emission then seed the walk.
    /// </summary>
    public void reset()
    {
      // CanvasGroup キャッシュクリア。
      canvasGroupCaches_.Clear();

      // Material キャッシュクリア。
      materialCaches_.Clear();

      var rootGroup = getRootGroup();
      setMaterial(rootGroup.transform);
      setColor(rootGroup.transform, rootGroup.color, rootGroup.emission);
    }

    /// <summary>
    /// createMaterial starts from this transform, not from the root group. It also replaces
    /// materials that already use the MU3UIMaterial shader.
    /// </summary>
    void Start()
    {
      // Un-saveable material のため、ここで設定。
      createMaterial(this.transform);
      // The new materials carry no tint yet, so the colours are applied again.
      reset();
    }

    void OnEnable()
    {
      reset();
    }

    /// <summary>
    /// Animation writes the serialized fields directly and bypasses the color and emission setters,
    /// so the tint is reapplied here.
    /// </summary>
    void OnDidApplyAnimationProperties()
    {
      reset();
    }

    void OnDestroy()
    {
      canvasGroupCaches_.Clear();
      materialCaches_.Clear();
    }

    /// <summary>
    /// Walks up every ancestor and keeps the highest one that carries this component, stopping at
    /// the first that ignores its parents. Example: A(group) &gt; B &gt; C(group, ignores parents)
    /// &gt; D(this) returns C; if C did not ignore its parents, the walk would continue and return
    /// A. If there is no group above, or this ignores its parents, this is returned.
    /// </summary>
    MU3UICanvasGroupColor getRootGroup()
    {
      MU3UICanvasGroupColor ret = this;
      if (ret.isIgnoreParent()) return ret;

      for (Transform trans = this.transform.parent; null != trans; trans = trans.parent)
      {
        MU3UICanvasGroupColor parent = this.getCanvasGroupColor(trans);
        if (null != parent)
        {
          ret = parent;
          if (parent.isIgnoreParent()) break;
        }
      }

      return ret;
    }

    /// <summary>
    /// Decorated graphics get the colour through vertex colours and a vertex rebuild; other
    /// graphics get it through the CanvasRenderer colour. Unlike setColor, this looks up the
    /// decorator directly rather than through the cache.
    /// </summary>
    static void setBlendColor(CanvasRenderer renderer, Graphic graphic, Color c0)
    {
      // テキスト、アタッチ画像の対応。
      var decorator = graphic.GetComponent<MU3UIDecorator>();
      if (null != decorator)
      {
        decorator.VertexColor = c0;
        graphic.SetVerticesDirty();
      }
      else
      {
        renderer.SetColor(c0);
      }
    }

    /// <summary>
    /// Tints one node and recurses into its children. Without a CanvasRenderer nothing is tinted at
    /// this node, but its children are still visited. Emission is written only on the undecorated
    /// Graphic path, and only if the material has the property.
    /// </summary>
    void setColor(Transform trans, Color color, Color emission)
    {
      //| < Material キャッシュ。
      MaterialCache materialCache = this.getMaterial(trans);

      if (null != materialCache.renderer_)
      {
        if (null != materialCache.graphics_)
        {
          // テキスト、アタッチ画像の対応。
          if (null != materialCache.decorator_)
          {
            materialCache.decorator_.VertexColor = color;
            materialCache.graphics_.SetVerticesDirty();
          }
          else
          {
            materialCache.renderer_.SetColor(color);
            var mat = materialCache.graphics_.material;
            if (mat.HasProperty(MU3UIShaderPropertyID.Emission))
            {
              mat.SetColor(MU3UIShaderPropertyID.Emission, emission);
            }
          }
        }
        else
        {
          materialCache.renderer_.SetColor(color);
        }
      }
      //| >

      for (int i = 0; i < trans.childCount; ++i)
      {
        Transform child = trans.GetChild(i);
        MU3UICanvasGroupColor group = this.getCanvasGroupColor(child);
        if (null != group)
        {
          // A child group that ignores its parents is skipped along with its whole subtree; that
          // group colours it when its own reset runs.
          if (!group.isIgnoreParent())
          {
            // Example: colour (1, 0.5, 0.5, 1) times group colour (0.5, 1, 1, 1) gives (0.5, 0.5,
            // 0.5, 1), and emissions (0.1, 0, 0, 0) and (0.2, 0, 0, 0) add up to (0.3, 0, 0, 0).
            this.setColor(child
              , color * group.color
              , emission + group.emission
            );
          }
        }
        else
        {
          this.setColor(child, color, emission);
        }
      }
    }

    /// <summary>
    /// Gives each Graphic in the subtree that still uses the built-in default UI material its own
    /// hidden copy of MU3UIMaterial.defaultMaterial. Graphics with any other material are left
    /// unchanged.
    /// </summary>
    static void setMaterial(Transform trans)
    {
      Graphic graphic = trans.GetComponent<Graphic>();

      if (null != graphic)
      {
        //defaultGraphicMaterial ならば特別なマテリアル作成。
        if (Graphic.defaultGraphicMaterial == graphic.material)
        {
          var material = new Material(MU3UIMaterial.defaultMaterial);
          material.hideFlags = DontSave;
          graphic.material = material;
        }
      }

      // 子の評価。
      for (int i = 0; i < trans.childCount; ++i)
      {
        Transform child = trans.GetChild(i);
        setMaterial(child);
      }
    }

    /// <summary>
    /// Works like setMaterial, but also replaces materials whose shader matches that of
    /// MU3UIMaterial.defaultMaterial, so each such graphic gets a fresh unsaved instance.
    /// </summary>
    static void createMaterial(Transform trans)
    {
      Graphic graphic = trans.GetComponent<Graphic>();

      if (null != graphic)
      {
        // インスペクトに defaultMaterial が登録されている、
        // または MU3UIMaterial.defaultMaterial の shader が 既に設定されていることがあるので、
        // defaultGraphicMaterial でない場合は再チェック。
        if ((Graphic.defaultGraphicMaterial == graphic.material) ||
             (MU3UIMaterial.defaultMaterial.shader == graphic.material.shader))
        {
          var material = new Material(MU3UIMaterial.defaultMaterial);
          material.hideFlags = DontSave;
          graphic.material = material;
        }
      }

      // 子の評価。
      for (int i = 0; i < trans.childCount; ++i)
      {
        Transform child = trans.GetChild(i);
        createMaterial(child);
      }
    }

  }
}
