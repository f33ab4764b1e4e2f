// Stands in for the Unity engine: Transform and RectTransform (hierarchy, sibling order, local and world placement).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		[System.NonSerialized] internal Transform parentInternal;
		[System.NonSerialized] internal List<Transform> children_ = new List<Transform>();
		Vector3 localPosition_ = Vector3.zero;
		Quaternion localRotation_ = Quaternion.identity;
		Vector3 localScale_ = Vector3.one;

		internal Transform() { }

		internal void CopyFrom(Transform other)
		{
			parentInternal = other.parentInternal;
			children_ = other.children_;
			foreach (Transform c in children_) c.parentInternal = this;
			if (parentInternal != null) parentInternal.children_[parentInternal.children_.IndexOf(other)] = this;
			localPosition_ = other.localPosition_;
			localRotation_ = other.localRotation_;
			localScale_ = other.localScale_;
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return parentInternal; }
			set { SetParent(value, true); }
		}

		public Transform root { get { Transform t = this; while (t.parentInternal != null) t = t.parentInternal; return t; } }
		public int childCount { get { return children_.Count; } }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentInternal) return;
			for (Transform t = p; t != null; t = t.parentInternal)
				if (t == this) { Debug.LogError("Cannot make a Transform a child of itself or of its children."); return; }
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			parentInternal?.children_.Remove(this);
			parentInternal = p;
			if (p != null)
			{
				p.children_.Add(this);
				gameObject.MoveToScene(p.gameObject.scene_);
			}
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScale_ = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			gameObject.RefreshHierarchy();
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children_.Count) throw new UnityException("Transform child out of bounds");
			return children_[index];
		}

		/// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform found = null;
				foreach (Transform c in t.children_) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public void SetSiblingIndex(int index)
		{
			// A root object keeps its place here; Unity reorders it among its scene's root
			// objects.
			if (parentInternal == null) return;
			List<Transform> list = parentInternal.children_;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.parentInternal) if (t == p) return true;
			return false;
		}

		// ---- placement ----

		public Vector3 localPosition { get { return localPosition_; } set { localPosition_ = value; } }
		public Quaternion localRotation { get { return localRotation_; } set { localRotation_ = value; } }
		public Vector3 localScale { get { return localScale_; } set { localScale_ = value; } }

		public Vector3 localEulerAngles
		{
			get { return ToEuler(localRotation_); }
			set { localRotation_ = Quaternion.Euler(value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(localPosition_, localRotation_, localScale_);
				return parentInternal != null ? parentInternal.localToWorldMatrix * m : m;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return parentInternal != null ? parentInternal.localToWorldMatrix.MultiplyPoint3x4(localPosition_) : localPosition_; }
			set { localPosition_ = parentInternal != null ? parentInternal.worldToLocalMatrix.MultiplyPoint3x4(value) : value; }
		}

		public Quaternion rotation
		{
			get { return parentInternal != null ? parentInternal.rotation * localRotation_ : localRotation_; }
			set { localRotation_ = parentInternal != null ? Quaternion.Inverse(parentInternal.rotation) * value : value; }
		}

		public Vector3 lossyScale
		{
			// Scales multiply axis by axis and ignore parent rotation. Unity's lossy scale takes
			// rotated parents into account, so the two differ under a rotated, unevenly scaled
			// parent.
			get { return parentInternal != null ? Vector3.Scale(parentInternal.lossyScale, localScale_) : localScale_; }
		}

		/// <summary>Turns the forward (z) axis toward the point, keeping up as near world up as it can.</summary>
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude < 1e-12f) return;
			rotation = Quaternion.LookRotation(dir, new Vector3(0f, 1f, 0f));
		}

		static Vector3 ToEuler(Quaternion q)
		{
			// inverse of Quaternion.Euler (z, then x, then y)
			float sinx = 2f * (q.w * q.x - q.y * q.z);
			float x = System.Math.Abs(sinx) >= 1f ? (float)System.Math.CopySign(System.Math.PI / 2, sinx) : (float)System.Math.Asin(sinx);
			float y = (float)System.Math.Atan2(2f * (q.w * q.y + q.x * q.z), 1f - 2f * (q.x * q.x + q.y * q.y));
			float z = (float)System.Math.Atan2(2f * (q.w * q.z + q.x * q.y), 1f - 2f * (q.x * q.x + q.z * q.z));
			return new Vector3(Wrap(x * Mathf.Rad2Deg), Wrap(y * Mathf.Rad2Deg), Wrap(z * Mathf.Rad2Deg));
		}

		static float Wrap(float a) { a %= 360f; return a < 0f ? a + 360f : a; }
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y) - AnchorReference(); }
			set { Vector2 p = value + AnchorReference(); localPosition = new Vector3(p.x, p.y, localPosition.z); }
		}

		public Vector3 anchoredPosition3D
		{
			get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
			set { anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
		}

		// where the anchor point lies in the parent's local space, given the pivot
		Vector2 AnchorReference()
		{
			Rect pr = ParentRect();
			Vector2 amin = anchorMin, amax = anchorMax;
			float ax = pr.xMin + pr.width * (amin.x + (amax.x - amin.x) * pivot.x);
			float ay = pr.yMin + pr.height * (amin.y + (amax.y - amin.y) * pivot.y);
			return new Vector2(ax, ay);
		}

		Rect ParentRect() { return parentInternal is RectTransform prt ? prt.rect : new Rect(0f, 0f, 0f, 0f); }

		Vector2 Size()
		{
			Rect pr = ParentRect();
			return new Vector2(pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
		}

		/// <summary>The rectangle in local space: its size follows the anchors and sizeDelta, its origin the pivot.</summary>
		public Rect rect
		{
			get
			{
				Vector2 s = Size();
				return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
			}
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Rect pr = ParentRect();
			int i = (int)axis;
			Vector2 sd = sizeDelta;
			if (i == 0) sd.x = size - pr.width * (anchorMax.x - anchorMin.x);
			else sd.y = size - pr.height * (anchorMax.y - anchorMin.y);
			sizeDelta = sd;
		}
	}

	public class UnityException : System.Exception
	{
		public UnityException(string message) : base(message) { }
	}
}
