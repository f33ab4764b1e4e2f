/*
 * Owns the layered UI. Each CanvasLayer gets at most one ScreenSpaceCamera canvas, created on
 * first request by getCanvas and kept in a list ordered by sortingOrder. The other members place
 * prefabs on those canvases: credit display, touch effect, loading indicator, backgrounds, the
 * warning and the dialogs. Awake creates the input object and hands it to the touch effect and to
 * a TouchInputModule found among this object's children. clearCanvas and removeCanvas destroy
 * canvases and drop them from the list, so the next getCanvas call for that layer builds a fresh
 * one.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using AMDaemon;
using CardMaker.UI;

namespace CardMaker.Common {
    public class ContextUI : MonoBehaviour {
        public const string Name = "ContextUI";
        [SerializeField]
        private Camera mainCamera_;
        [SerializeField]
        private GameObject prefabCredit_;
        [SerializeField]
        private GameObject prefabCommonWarning_;
        [SerializeField]
        private GameObject prefabCommonAimeDialog_;
        [SerializeField]
        private GameObject prefabCommonPrintErrorDialog_;
        [SerializeField]
        private GameObject prefabTouchEffect_;
        [SerializeField]
        private GameObject prefabLoading_;
        [SerializeField]
        private GameObject prefabBackground00_;
        [SerializeField]
        private GameObject prefabBackground01_;
        [SerializeField]
        private GameObject prefabDebugUI_;

        private CommonCredit uiCredit_;
        private IInput input_;
        private TouchEffect touchEffect_;

        /// <summary>
        /// Kept in ascending sortingOrder by getCanvas, holding at most one canvas per layer; the 4
        /// is only the initial capacity.
        /// </summary>
        private List<Canvas> canvas_ = new List<Canvas>(4);

        public CommonCredit UICredit {
            get {
                return uiCredit_;
            }
        }
        /// <summary>
        /// Returns the IInput created in Awake, or null before Awake has run.
        /// </summary>
        public IInput getInput() => input_;
        public Camera MainCamera {
            get { return mainCamera_;}
        }

        /// <summary>
        /// Non-null exactly while this object considers a loading indicator to be shown.
        /// </summary>
        private CommonLoading loading_ = null;
        public bool Loading { 
            get {
                return (null != loading_);
            }
            // Setting true while an indicator is already shown, or false while none is shown,
            // returns without change. Turning it off calls end() on the indicator and forgets it,
            // leaving its teardown to end().
            set {
                if(value) {
                    if(null != loading_) {
                        return;
                    }
                    // enableHit is false, so no GraphicRaycaster is added and the loading canvas
                    // does not receive pointer raycasts.
                    var canvas = getCanvas(CommonStatic.CanvasLayer.Loading, false);
                    loading_ = Utility.Instantiate(prefabLoading_, canvas.transform).GetComponent<CommonLoading>();
                } else {
                    if(null == loading_) {
                        return;
                    }
                    loading_.end();
                    loading_ = null;
                }
            } 
        }
        public enum BackType {
            None,
            No00,
            No01,
        }
        private BackType backType_ = BackType.None;
        private GameObject background_ = null;
        public BackType Background {
            get {
                return backType_;
            }
            set {
                // Setting the same value again returns early, so the current background is not
                // rebuilt.
                if(value == backType_) {
                    return;
                }
                backType_ = value;
                // The old background is handed to Utility.destroyGameObject before any new one is
                // made; for BackType.None nothing is created after this call.
                Utility.destroyGameObject(ref background_);
                var canvas = getCanvas(CommonStatic.CanvasLayer.Background, false);
                switch(backType_) {
                    case BackType.No00: {
                            background_ = Utility.Instantiate(prefabBackground00_, canvas.transform);
                            // First sibling draws first in Unity UI, so the background sits behind
                            // anything else on the Background canvas.
                            background_.transform.SetAsFirstSibling();
                        }
                        break;
                    case BackType.No01: {
                            background_ = Utility.Instantiate(prefabBackground01_, canvas.transform);
                            background_.transform.SetAsFirstSibling();
                        }
                        break;
                }
            }
        }
        //　タッチエフェクトの有効無効
        public bool TouchEffect { 
            get {
                // Relies on touchEffect_ having been created in Awake; before that, reading or
                // writing this property throws a NullReferenceException.
                return touchEffect_.enabled;
            } 
            set {
                touchEffect_.enabled = value;
            } 
        }

        //　レイヤーからキャンバス取得
        public Canvas getCanvas(CommonStatic.CanvasLayer layer, bool enableHit = true) {
            var layerInt = (int)layer;
            for(int i = 0; i < canvas_.Count; ++i) {
                if(layerInt == canvas_[i].sortingOrder) {
                    return canvas_[i];
                }
            }
            var c = createCanvas(layer, enableHit);
            canvas_.Add(c);
            canvas_.Sort(sortAscend);
            for(int i = 0; i < canvas_.Count; ++i) {
                canvas_[i].transform.SetAsLastSibling();
            }
            return c;
        }
        /// <summary>
        /// Orders by sortingOrder through subtraction, which is safe from overflow here because the
        /// layer values are small positive numbers.
        /// </summary>
        public static int sortAscend(Canvas c0, Canvas c1) {
            return c0.sortingOrder - c1.sortingOrder;
        }
        /// <summary>
        /// Builds a canvas named "Canvas_" plus the layer name on the UI layer and renders it
        /// through mainCamera_. It has extra shader channels TexCoord1 and Normal, and a scaler
        /// against the 1080x1920 reference. A GraphicRaycaster is added only when enableHit is
        /// true.
        /// </summary>
        private Canvas createCanvas(CommonStatic.CanvasLayer layer, bool enableHit) {
            string name = "Canvas_" + layer.ToString();
            var tgo = new GameObject(name);
            tgo.layer = CommonStatic.Layer_UI;
            var canvas = tgo.AddComponent<Canvas>();
            canvas.sortingOrder = (int)layer;
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.additionalShaderChannels =
                AdditionalCanvasShaderChannels.TexCoord1 |
                AdditionalCanvasShaderChannels.Normal;

            var cs = tgo.AddComponent<CanvasScaler>();
            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            cs.referenceResolution = CommonStatic.ScreenSize;
            // With Expand, the canvas grows so that the whole 1080x1920 reference area fits on
            // screen in both directions.
            cs.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            cs.matchWidthOrHeight = 1.0f;

            if(enableHit) {
                var hitCanvas = tgo.AddComponent<GraphicRaycaster>();
            }

            // Parented under this ContextUI, so destroying this object also destroys its canvases,
            // and the canvases live as long as it does.
            canvas.transform.SetParent(gameObject.transform);
            canvas.worldCamera = mainCamera_;
            return canvas;
        }
        /// <summary>
        /// Skips entries that Unity already reports as destroyed (they compare equal to null), then
        /// empties the list.
        /// </summary>
        public void clearCanvas() {
            for(int i = 0; i < canvas_.Count; ++i) {
                if(null == canvas_[i]) {
                    continue;
                }
                Destroy(canvas_[i].gameObject);
            }
            canvas_.Clear();
        }
        /// <summary>
        /// Only the first canvas matching the layer is considered, and an unknown layer does
        /// nothing. With forceDestroy false, the canvas is removed only when it has no children;
        /// otherwise it stays in place.
        /// </summary>
        public void removeCanvas(CommonStatic.CanvasLayer layer, bool forceDestroy = true) {
            var layerInt = (int)layer;
            for(int i = 0; i < canvas_.Count; ++i) {
                if(canvas_[i].sortingOrder == layerInt) {
                    if(forceDestroy || 0 >= canvas_[i].transform.childCount) {
                        Destroy(canvas_[i].gameObject);
                        canvas_.RemoveAt(i);
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Reuses a CommonWarning already on the layer's canvas, so repeated calls give a single
        /// warning per layer. getCanvas uses its default enableHit of true, so the warning canvas
        /// receives touches.
        /// </summary>
        public CommonWarning createCommonWarning(CommonStatic.CanvasLayer layer = CommonStatic.CanvasLayer.Warning) {
            var canvas = getCanvas(layer);
            var cw = canvas.GetComponentInChildren<CommonWarning>();
            if(null != cw) {
                return cw;
            }
            return Utility.Instantiate<CommonWarning>(prefabCommonWarning_, canvas.transform);
        }
        /// <summary>
        /// Removes the whole canvas of that layer, including anything else placed on it.
        /// </summary>
        public void destroyCommonWarning(CommonStatic.CanvasLayer layer = CommonStatic.CanvasLayer.Warning) {
            removeCanvas(layer);
        }
        /// <summary>
        /// Reuses the first CommonAimeDialog found on the canvas unless it reports IsEnd. A dialog
        /// that is ending therefore gets a new one instantiated beside it.
        /// </summary>
        public CommonAimeDialog createCommonAimeDialog(CommonStatic.CanvasLayer layer = CommonStatic.CanvasLayer.Dialog) {
            var canvas = getCanvas(layer);
            var cad = canvas.GetComponentInChildren<CommonAimeDialog>();
            if(null != cad && !cad.IsEnd) {
                return cad;
            }
            return Utility.Instantiate<CommonAimeDialog>(prefabCommonAimeDialog_, canvas.transform);
        }
        /// <summary>
        /// Instantiates a new dialog on every call, so repeated calls stack dialogs on the
        /// ErrorDialog canvas.
        /// </summary>
        public CommonPrinterErrorDialog createPrintErrorDialog() {
            var canvas = getCanvas(CommonStatic.CanvasLayer.ErrorDialog);
            return Utility.Instantiate<CommonPrinterErrorDialog>(prefabCommonPrintErrorDialog_, canvas.transform);
        }

        /// <summary>
        /// The input must exist first because both the touch effect and the TouchInputModule
        /// receive it. If no TouchInputModule is found among the children, the last line throws.
        /// </summary>
        private void Awake() {
            input_ = Input.create(gameObject);
            var cCredit = getCanvas(CommonStatic.CanvasLayer.Credit, true);
            var cTouchEffect = getCanvas(CommonStatic.CanvasLayer.TouchEffect, false);
            uiCredit_ = Utility.Instantiate(prefabCredit_, cCredit.transform).GetComponent<CommonCredit>();
            touchEffect_ = Utility.Instantiate(prefabTouchEffect_, cTouchEffect.transform).GetComponent<TouchEffect>();
            touchEffect_.setInput(input_);
            var touchModule = GetComponentInChildren<TouchInputModule>();
            touchModule.Input = input_;
        }
        private void Start() {
        }
    }
}
