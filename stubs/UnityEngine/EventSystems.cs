// Stands in for the Unity engine: UnityEngine.EventSystems (UIBehaviour, pointer data, handler interfaces, input base).
using System;

namespace UnityEngine.EventSystems
{
	/// <summary>The engine's UI base: its messages are protected virtual methods the frame driver calls by name.</summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDidApplyAnimationProperties() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public InputButton button { get; set; }
		/// <summary>Time.time of the last click.</summary>
		public float clickTime { get; set; }
	}

	public abstract class BaseRaycaster : UIBehaviour { }

	/// <summary>Turns input into pointer events; with no touch panel or mouse there are none to send.</summary>
	public abstract class BaseInputModule : UIBehaviour
	{
		/// <summary>Where the module reads input from instead of its own BaseInput, when set.</summary>
		public BaseInput inputOverride { get; set; }
	}

	public class StandaloneInputModule : BaseInputModule { }

	/// <summary>Where the UI reads touches from: no touch panel here, so no touches unless a test sets them.</summary>
	public class BaseInput : UIBehaviour
	{
		public virtual int touchCount { get { return Input.touchCount; } }
		public virtual Touch GetTouch(int index) { return Input.GetTouch(index); }
	}
}

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>The device input: no touch panel and no mouse unless a test sets them.</summary>
	public static class Input
	{
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool touchSupported { get; set; }
		public static Vector3 mousePosition { get; set; }
		public static Vector2 mouseScrollDelta { get; set; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	/// <summary>Form data as the engine sends it, URL-encoded; nothing in the code adds a field, so the body is empty.</summary>
	public class WWWForm
	{
		public System.Collections.Generic.Dictionary<string, string> headers
		{
			get { return new System.Collections.Generic.Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data { get { return new byte[0]; } }
	}
}

namespace UnityEngine.Sprites
{
	public static class DataUtility
	{
		/// <summary>The sprite's rectangle in its texture as UV bounds (xMin, yMin, xMax, yMax).</summary>
		public static Vector4 GetOuterUV(Sprite sprite)
		{
			if (sprite == null || sprite.texture == null || sprite.texture.width == 0 || sprite.texture.height == 0) return new Vector4(0f, 0f, 1f, 1f);
			Rect r = sprite.textureRect;
			float w = sprite.texture.width, h = sprite.texture.height;
			return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
		}

		/// <summary>Transparent margins cut from the sprite: none, as sprites are not packed here.</summary>
		public static Vector4 GetPadding(Sprite sprite) { return Vector4.zero; }
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>The engine's assertions (the namespace is named by the code; no member is called).</summary>
	public static class Assert { }
}

namespace UnityEngine.Networking
{
	/// <summary>The engine's web request (the namespace is named by the code; no member is called).</summary>
	public class UnityWebRequest { }
}
