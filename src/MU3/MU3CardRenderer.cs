/*
 * Turns a card UI into pixels by rendering it with an offscreen camera into a RenderTexture and
 * reading the result back into a Texture2D. Each public entry point stops any running render
 * coroutine and starts a new one in procRender_, so at most one render runs at a time and an
 * interrupted render never calls its callback. Each coroutine sizes the target, copies the
 * caller's card into the serialized cardData_, switches that view into a render mode, waits for
 * the end of the frame and then reads back through renderTo. The holo-mask path renders twice: it
 * binarizes and dilates the first pass, merges it into the second, and may then overlay a sign.
 */
using System.Collections;
using UnityEngine;
using CardMaker.MU3.DB;
using CardMaker.Common;

namespace CardMaker.MU3
{

    public class MU3CardRenderer : MonoBehaviour
    {
        /// <summary>
        /// isSign is set only by the holo-mask path, and procRender always passes false.
        /// </summary>
        public delegate void OnFinishRender(int width, int height, bool isSign, Color32[] image);
        public delegate void OnFinishRenderTexture(int width, int height, Texture2D image);

        /// <summary>
        /// Output colours for the holo mask merges: opaque white marks a lit pixel and fully
        /// transparent black marks an unlit one.
        /// </summary>
        private static readonly Color32 White = new Color32(255, 255, 255, 255);
        private static readonly Color32 Clear = new Color32(0, 0, 0, 0);

        [SerializeField]
        private Camera camera_;
        [SerializeField]
        private Canvas canvas_;
        [SerializeField]
        private UI_CMN_CardData_00 cardData_;

        private Coroutine procRender_;
        private RenderTexture renderTexture_;

        /// <summary>
        /// Shared readback texture for procRender and the holo paths. createTempHoloMaskTexture
        /// recreates it only when the requested size differs, and OnDestroy frees it.
        /// </summary>
        private Texture2D tempHoloMask0_ = null;

        /// <summary>
        /// Ping-pong buffers for the dilation passes. They are sized on first use and grown again
        /// whenever a later render needs more pixels than they hold.
        /// </summary>
        private byte[] binalized0_ = null;
        private byte[] binalized1_ = null;

        /// <summary>
        /// cardData_ is the view that every coroutine copies into and renders, so it receives the
        /// data manager here.
        /// </summary>
        public void initialize(MU3DataManager dataManager)
        {
            cardData_.initialize(dataManager);
        }

        /// <summary>
        /// Keeps the current RenderTexture when the size matches. Otherwise it releases the old
        /// one, creates a new one with a 24-bit depth buffer, binds it as the camera target and
        /// puts the canvas scaler in constant pixel size mode. Every later renderTo copies a
        /// rectangle of exactly this size.
        /// </summary>
        public void setSize(int width, int height)
        {
            if (null != renderTexture_)
            {
                if (width != renderTexture_.width || height != renderTexture_.height)
                {
                    destroy();
                }
                else
                {
                    return;
                }
            }

            renderTexture_ = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
            camera_.targetTexture = renderTexture_;
            var scaler = canvas_.GetComponent<UnityEngine.UI.CanvasScaler>();
            scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ConstantPixelSize;
            scaler.referenceResolution = new Vector2((float)width, (float)height);
        }

        /// <summary>
        /// A new render restarts rather than queues: a render already in progress is stopped, and
        /// its onFinishRender is never invoked.
        /// </summary>
        public void render(UI_CMN_CardData_00 cardData, OnFinishRender onFinishRender)
        {
            if (null != procRender_)
            {
                StopCoroutine(procRender_);
            }
            procRender_ = StartCoroutine(procRender(cardData, onFinishRender));
        }

        public void renderHoloMask(UI_CMN_CardData_00 cardData, OnFinishRender onFinishRender)
        {
            if (null != procRender_)
            {
                StopCoroutine(procRender_);
            }
            procRender_ = StartCoroutine(procRenderHoloMask(cardData, onFinishRender));
        }

        public void renderTexture(UI_CMN_CardData_00 cardData, Texture2D holoMask, bool printMask, OnFinishRenderTexture onFinishRender)
        {
            if (null != procRender_)
            {
                StopCoroutine(procRender_);
            }
            procRender_ = StartCoroutine(procRenderTexture(cardData, holoMask, printMask, onFinishRender));
        }

        public void renderHoloMask(UI_CMN_CardData_00 cardData, bool printMask, OnFinishRenderTexture onFinishRender)
        {
            if (null != procRender_)
            {
                StopCoroutine(procRender_);
            }
            procRender_ = StartCoroutine(procRenderTextureHoloMask(cardData, printMask, onFinishRender));
        }

        /// <summary>
        /// While disabled, the camera draws nothing on its own, so images come only from the
        /// explicit camera_.Render() in renderTo.
        /// </summary>
        private void Start()
        {
            camera_.enabled = false;
        }

        /// <summary>
        /// Stops any pending render first so that no coroutine touches the textures after they are
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (null != procRender_)
            {
                StopCoroutine(procRender_);
                procRender_ = null;
            }
            destroy();
            destroyTexture(ref tempHoloMask0_);
        }

        private void destroy()
        {
            // The target is detached before the texture is released so the camera does not keep
            // pointing at a destroyed RenderTexture.
            if (null != camera_)
            {
                camera_.targetTexture = null;
            }
            if (null != renderTexture_)
            {
                renderTexture_.DiscardContents();
                renderTexture_.Release();
                Object.DestroyImmediate(renderTexture_);
                renderTexture_ = null;
            }
        }

        private void destroyTexture(ref Texture2D texture)
        {
            if (null != texture)
            {
                Object.DestroyImmediate(texture);
                texture = null;
            }
        }

        private void createTempHoloMaskTexture(int width, int height)
        {
            if (null != tempHoloMask0_)
            {
                if (width != tempHoloMask0_.width || height != tempHoloMask0_.height)
                {
                    destroyTexture(ref tempHoloMask0_);
                }
                else
                {
                    return;
                }
            }
            // Has the same size as the render target so the full-target ReadPixels in renderTo
            // fits, with no mipmaps.
            tempHoloMask0_ = new Texture2D(width, height, TextureFormat.ARGB32, mipmap: false, linear: false);
            tempHoloMask0_.filterMode = FilterMode.Point;
        }

        private IEnumerator procRender(UI_CMN_CardData_00 cardData, OnFinishRender onFinishRender)
        {
            Color32[] baseImage = null;

            setSize(768, 1052);
            createTempHoloMaskTexture(768, 1052);

            // The caller's card is copied into the renderer's own view, so the caller's object is
            // not switched into render mode.
            cardData_.copyFrom(cardData);
            // The QR bytes are built from the card's ID, encrypted in place and encoded into a
            // texture that the view shows for this render only. Afterwards, resetQRToDummy puts
            // the placeholder back.
            byte[] qrdata = global::MU3.QRImage.createBytes(cardData.getCardData().data_.GetID(), 0, 5522500u);
            global::MU3.QRImage.encrypt(qrdata);
            Texture2D texQR = global::MU3.QRImage.encode(qrdata, 5, 0, 1, 1);
            cardData_.setForRender(texQR, false);

            // Waiting until the end of the frame gives the UI a frame to apply the new card state
            // before the manual render.
            yield return new WaitForEndOfFrame();
            renderTo(tempHoloMask0_);
            baseImage = tempHoloMask0_.GetPixels32();
            cardData_.resetQRToDummy();

            Resources.UnloadUnusedAssets();

            onFinishRender(768, 1052, false, baseImage);
            // Clearing the handle marks the renderer as idle.
            procRender_ = null;
        }

        private IEnumerator procRenderHoloMask(UI_CMN_CardData_00 cardData, OnFinishRender onFinishRender)
        {
            int width = 768;
            int height = 1052;

            setSize(width, height);
            createTempHoloMaskTexture(width, height);

            cardData_.copyFrom(cardData);
            cardData_.setForHoloMaskRender();
            yield return new WaitForEndOfFrame();

            bool isSign = false;
            Color32[] holoMask = renderHolo(out isSign, width, height);

            onFinishRender(width, height, isSign, holoMask);
            procRender_ = null;
        }

        private IEnumerator procRenderTextureHoloMask(UI_CMN_CardData_00 cardData, bool printMask, OnFinishRenderTexture onFinishRender)
        {
            int width;
            int height;
            // printMask selects the smaller 720x1010 size; otherwise the full 768x1052 used by the
            // other paths applies.
            if (printMask)
            {
                width = 720;
                height = 1010;
            }
            else
            {
                width = 768;
                height = 1052;
            }

            setSize(width, height);
            createTempHoloMaskTexture(width, height);

            cardData_.copyFrom(cardData);
            cardData_.setForHoloMaskRender();
            yield return new WaitForEndOfFrame();

            bool isSign = false;
            Color32[] holoMask = renderHolo(out isSign, width, height);
            // A new texture is created on each call and handed to the callback, and this renderer
            // keeps no reference to it.
            Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, mipmap: false, linear: false);
            texture.SetPixels32(holoMask);
            texture.Apply(updateMipmaps: false, makeNoLongerReadable: false);

            onFinishRender(width, height, texture);
            procRender_ = null;
        }

        /// <summary>
        /// The first render, with the view already in holo-mask mode, gives the shape to grow; the
        /// second, after setForHoloRender, gives the holo layer. setSize and
        /// createTempHoloMaskTexture must already have run with this width and height, because
        /// dilate indexes the buffers as width*height.
        /// </summary>
        private Color32[] renderHolo(out bool isSign, int width, int height)
        {
            renderTo(tempHoloMask0_);
            Color32[] colors = tempHoloMask0_.GetPixels32();

            // The buffers only grow: a smaller later render reuses the larger arrays, and dilate
            // touches just the first width*height entries.
            if (null == binalized0_ || binalized0_.Length < colors.Length)
            {
                binalized0_ = new byte[colors.Length];
                binalized1_ = new byte[colors.Length];
            }

            binalize(binalized0_, colors);
            // The seven passes alternate buffers (1 from 0, 0 from 1, and so on), and the seventh
            // writes into binalized1_, which is why merge reads binalized1_. Changing the pass
            // count means changing that buffer too. Each pass spreads lit pixels one step in all
            // eight directions, so the shape grows by up to seven pixels.
            dilate(width, height, binalized1_, binalized0_);
            dilate(width, height, binalized0_, binalized1_);
            dilate(width, height, binalized1_, binalized0_);
            dilate(width, height, binalized0_, binalized1_);
            dilate(width, height, binalized1_, binalized0_);
            dilate(width, height, binalized0_, binalized1_);
            dilate(width, height, binalized1_, binalized0_);

            cardData_.setForHoloRender();
            renderTo(tempHoloMask0_);
            colors = tempHoloMask0_.GetPixels32();
            // A pixel ends up white when the grown mask is lit or the holo render's red channel is
            // above 127; otherwise it is transparent.
            merge(colors, binalized1_);

            isSign = false;
            // For cards needing a sign, the sign images are loaded by card ID. They are applied,
            // and isSign is set, only when both the holo and the mask textures came back.
            if (cardData_.getCardData().NeedsSign)
            {
                Texture2D holo = null;
                Texture2D mask = null;
                cardData_.loadSign(ref holo, ref mask, cardData_.getCardData().data_.GetID());
                if (null != holo && null != mask)
                {
                    isSign = true;
                    merge(colors, holo, mask);
                }
            }

            Utility.unloadUnusedAssets();

            return colors;
        }

        private IEnumerator procRenderTexture(UI_CMN_CardData_00 cardData, Texture2D holoMask, bool printMask, OnFinishRenderTexture onFinishRender)
        {
            int width;
            int height;
            if (printMask)
            {
                width = 720;
                height = 1010;
            }
            else
            {
                width = 768;
                height = 1052;
            }

            // Unlike the holo paths, this one does not use tempHoloMask0_; it reads straight into
            // a fresh RGBA32 texture that is passed to the callback.
            setSize(width, height);
            cardData_.copyFrom(cardData);
            cardData_.setForRender(null, printMask);
            // A supplied holo mask is shown as a preview for this render and removed again once
            // the pixels are read.
            if (null != holoMask)
            {
                cardData_.setHoloMask(holoMask);
            }
            yield return new WaitForEndOfFrame();
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, mipmap: false);
            renderTo(texture);

            if (null != holoMask)
            {
                cardData_.removeHoloPreview();
            }

            Resources.UnloadUnusedAssets();

            onFinishRender(width, height, texture);
            procRender_ = null;
        }

        /// <summary>
        /// ReadPixels copies from RenderTexture.active, so the camera target is made active for the
        /// read and the previously active texture is restored afterwards. temp must be at least as
        /// large as the camera target, because the whole target rectangle is copied to its origin.
        /// </summary>
        private void renderTo(Texture2D temp)
        {
            camera_.Render();

            RenderTexture crt = RenderTexture.active;
            RenderTexture.active = camera_.targetTexture;
            temp.ReadPixels(
                new Rect(
                    0.0f,
                    0.0f,
                    (float)camera_.targetTexture.width,
                    (float)camera_.targetTexture.height
                ),
                0,
                0
            );
            // Apply uploads the pixels and keeps the texture readable, which the later GetPixels32
            // calls rely on.
            temp.Apply(updateMipmaps: false, makeNoLongerReadable: false);
            RenderTexture.active = crt;
        }

        /// <summary>
        /// Values above 127 become opaque white, and all others become transparent black.
        /// </summary>
        private void toColored(Color32[] colors, byte[] binalized)
        {
            Color32 white = new Color32(255, 255, 255, 255);
            Color32 black = new Color32(0, 0, 0, 0);
            for (int i = 0, len = colors.Length; i < len; ++i)
            {
                colors[i] = 127 < binalized[i] ? white : black;
            }
        }

        /// <summary>
        /// The inverse of toColored: values above 127 become transparent black, and all others
        /// become opaque white.
        /// </summary>
        private void toReverseColored(Color32[] colors, byte[] binalized)
        {
            Color32 white = new Color32(255, 255, 255, 255);
            Color32 black = new Color32(0, 0, 0, 0);
            for (int i = 0, len = colors.Length; i < len; ++i)
            {
                colors[i] = 127 < binalized[i] ? black : white;
            }
        }

        private void merge(Color32[] colors, byte[] binalized)
        {
            for (int i = 0, len = colors.Length; i < len; ++i)
            {
                colors[i] = 127 < binalized[i] || 127 < colors[i].r ? White : Clear;
            }
        }

        /// <summary>
        /// Any pixel with alpha 0 becomes opaque white, and the others are unchanged.
        /// </summary>
        private void fillTransparent(Color32[] colors)
        {
            Color32 white = new Color32(255, 255, 255, 255);
            for (int i = 0, len = colors.Length; i < len; ++i)
            {
                if (0 >= colors[i].a)
                {
                    colors[i] = white;
                }
            }
        }

        /// <summary>
        /// A pixel counts as lit when any channel, alpha included, is non-zero, so only fully
        /// transparent black maps to 0.
        /// </summary>
        private void binalize(byte[] binalized, Color32[] colors)
        {
            for (int i = 0, len = colors.Length; i < len; ++i)
            {
                binalized[i] = (0 < colors[i].r || 0 < colors[i].g || 0 < colors[i].b || 0 < colors[i].a) ? (byte)255 : (byte)0;
            }
        }

        /// <summary>
        /// Samples the eight neighbours of each pixel with coordinates clamped to the image and
        /// writes 255 if any of them is non-zero. The centre is not among the eight, so a lone lit
        /// pixel whose neighbours are all 0 becomes 0. At a border, though, the clamp can land a
        /// neighbour index on the centre itself: for pixel (0, 5), x0 is 0, so src3 is that pixel.
        /// dst and src must be different arrays, or a pass would read its own output.
        /// </summary>
        private void dilate(int width, int height, byte[] dst, byte[] src)
        {
            for (int y = 0; y < height; ++y)
            {
                int y0 = Mathf.Max(y - 1, 0) * width;
                int y1 = y * width;
                int y2 = Mathf.Min(y + 1, height - 1) * width;
                for (int x = 0; x < width; ++x)
                {
                    int x0 = Mathf.Max(x - 1, 0);
                    int x1 = x;
                    int x2 = Mathf.Min(x + 1, width - 1);

                    byte src0 = src[y0 + x0];
                    byte src1 = src[y0 + x1];
                    byte src2 = src[y0 + x2];
                    byte src3 = src[y1 + x0];
                    byte src4 = src[y1 + x2];
                    byte src5 = src[y2 + x0];
                    byte src6 = src[y2 + x1];
                    byte src7 = src[y2 + x2];
                    if (0 < src0 || 0 < src1 || 0 < src2 || 0 < src3 || 0 < src4 || 0 < src5 || 0 < src6 || 0 < src7)
                    {
                        dst[y1 + x1] = 255;
                    }
                    else
                    {
                        dst[y1 + x1] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Iterates up to the shortest of the three arrays, so with mismatched sizes the tail is
        /// left untouched. The mask check sets white first and the holo check runs after it, so
        /// where both alphas are above 127 the pixel ends up transparent.
        /// </summary>
        private void merge(Color32[] colors, Texture2D holo, Texture2D mask)
        {
            Color32[] holos = holo.GetPixels32();
            Color32[] masks = mask.GetPixels32();
            for (int i = 0, len = Mathf.Min(holos.Length, masks.Length, colors.Length); i < len; ++i)
            {
                if (127 < masks[i].a)
                {
                    colors[i] = White;
                }
                if (127 < holos[i].a)
                {
                    colors[i] = Clear;
                }
            }
        }

    }

}
