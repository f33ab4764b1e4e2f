/*
 * Renders a card view offscreen through a camera into a RenderTexture and hands the captured
 * pixels to a callback. The public render and renderTexture methods each start a coroutine that
 * sizes the target and copies the caller's card into this object's own card view. The coroutine
 * then prepares that view for capture and waits for the end of the frame. After that, renderTo
 * draws the camera and reads the target back. Only one capture runs at a time: a new request stops
 * the running coroutine. The RenderTexture is reused while its size matches, and destroy releases
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.CHU
{
  public class CHUCardRenderer : MonoBehaviour
  {
    public delegate void OnFinishRender(int width, int height, Color32[] image);
    public delegate void OnFinishRenderTexture(int width, int height, Texture2D image);

    [SerializeField]
    private Camera camera_ = null;

    [SerializeField]
    private UnityEngine.Canvas canvas_ = null;

    [SerializeField]
    private UI_CCH_CardData_00 cardData_ = null;

    private Coroutine procRender_;

    private RenderTexture renderTexture_ = null;

    /// <summary>
    /// Keeps the current target when width and height match. Otherwise it releases the old one and
    /// builds a new ARGB32 target with a 24-bit depth buffer, so switching from 768x1052 to
    /// 720x1010 rebuilds it. The canvas scaler is set to constant pixel size so the card layout
    /// does not rescale with the target.
    /// </summary>
    public void setSize(int width, int height)
    {
      if (null != renderTexture_)
      {
        if  ((width != renderTexture_.width) || (height != renderTexture_.height))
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

      var canvasScaler = canvas_.GetComponent<UnityEngine.UI.CanvasScaler>();
      canvasScaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ConstantPixelSize;
      canvasScaler.referenceResolution = new Vector2(width, height);
    }

    /// <summary>
    /// Stopping the running coroutine means an earlier request that was still waiting never calls
    /// its callback.
    /// </summary>
    public void render(UI_CCH_CardData_00 cardData, OnFinishRender onFinishRender)
    {
      if (null != procRender_)
      {
        StopCoroutine(procRender_);
      }
      procRender_ = StartCoroutine(procRender(cardData, onFinishRender));
    }

    public void renderTexture(UI_CCH_CardData_00 cardData, bool printMask, OnFinishRenderTexture onFinishRender)
    {
      if (null != procRender_)
      {
        StopCoroutine(procRender_);
      }
      procRender_ = StartCoroutine(procRenderTexture(cardData, printMask, onFinishRender));
    }

    private void Start()
    {
      // With the camera disabled, it draws only when renderTo calls Render.
      camera_.enabled = false;
    }

    private void OnDestroy()
    {
      if (null != procRender_)
      {
        StopCoroutine(procRender_);
        procRender_ = null;
      }

      destroy();
    }

    /// <summary>
    /// The camera is detached first so it never keeps a reference to a destroyed texture.
    /// </summary>
    private void destroy()
    {
      if (null != camera_)
      {
        camera_.targetTexture = null;
      }

      if (null != renderTexture_)
      {
        renderTexture_.DiscardContents();
        renderTexture_.Release();
        DestroyImmediate(renderTexture_);
        renderTexture_ = null;
      }
    }

    private void destroyTexture(ref Texture2D texture)
    {
      if (null != texture)
      {
        DestroyImmediate(texture);
        texture = null;
      }
    }

    private IEnumerator procRender(UI_CCH_CardData_00 cardData, OnFinishRender onFinishRender)
    {
      Color32[] baseImage = null;

      setSize(768, 1052);
      cardData_.copyFrom(cardData);
      cardData_.setForRender();
      // Waiting for the end of the frame lets the UI changes from copyFrom and setForRender be
      // applied before the capture.
      yield return new WaitForEndOfFrame();
      {
        var temp = new Texture2D(768, 1052, TextureFormat.RGBA32, false, false);
        temp.filterMode = FilterMode.Point;
        renderTo(temp);
        baseImage = temp.GetPixels32();
      }
      Resources.UnloadUnusedAssets();

      onFinishRender(768, 1052, baseImage);
      // Clearing the handle marks that no capture is running.
      procRender_ = null;
    }

    private IEnumerator procRenderTexture(UI_CCH_CardData_00 cardData, bool printMask, OnFinishRenderTexture onFinishRender)
    {
      int width;
      int height;
      // The print-mask capture uses 720x1010; the normal capture uses 768x1052.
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
      cardData_.copyFrom(cardData);
      cardData_.setForRender(printMask);
      yield return new WaitForEndOfFrame();
      var texture = new Texture2D(width, height);
      renderTo(texture);
      Resources.UnloadUnusedAssets();

      onFinishRender(width, height, texture);
      procRender_ = null;
    }

    private void renderTo(Texture2D temp)
    {
      camera_.Render();
      // ReadPixels reads from RenderTexture.active, so the camera target is made active for the
      // read. The previous active target is then restored so other rendering is unaffected.
      RenderTexture beforeRenderTexture = RenderTexture.active;
      RenderTexture.active = camera_.targetTexture;
      temp.ReadPixels(new Rect(0, 0, camera_.targetTexture.width, camera_.targetTexture.height), 0, 0);
      temp.Apply(false, false);
      RenderTexture.active = beforeRenderTexture;
    }
  }

}
