/*
 * Splits one source sprite into a 3×3 grid of sub-sprites and shows them on nine child Image
 * nodes. Those nodes are laid out in a matching grid around this node's center. The serialized
 * slices_ array holds the children in Slice enum order, and check() accepts it only when all nine
 * exist and carry the enum names. rebuild() repairs it by reusing same-named children or creating
 * new Image children, then sets anchors. resize() sizes and places the children from this node's
 * sizeDelta, and resetSprites() cuts the texture rect and gives one piece to each child.
 */
using UnityEngine;
using System.Linq;

namespace CardMaker.Common
{
	[RequireComponent(typeof(RectTransform))]
	public class MU3UI9Slice : MonoBehaviour
	{
		/// <summary>
		/// The first letter picks the column (left, center, right) and the second the row (up,
		/// center, down). The order fixes indices 0–8, which setAnchors uses directly, and Num is
		/// the count, 9.
		/// </summary>
		public enum Slice
		{
			LU, LC, LD,
			CU, CC, CD,
			RU, RC, RD,
			Num,
		}

		/// <summary>
		/// Enum member names in index order: rebuild uses them as child GameObject names, and
		/// check() compares each child's name with the entry at its index.
		/// </summary>
		private static readonly string[] Names = Enumerable.Range(0, (int)(Slice.Num)).Select(_ => ((Slice)_).ToString()).ToArray();

		[SerializeField][Tooltip("9スライス後子ノードにセットするスプライト")] private Sprite sprite_ = null;
		/// <summary>
		/// Nine child rects in Slice order; the serialized data may leave this null, the wrong
		/// length or holding stale entries, which check() detects.
		/// </summary>
		[SerializeField] private RectTransform[] slices_ = null;
		/// <summary>
		/// Not serialized, so it is null on each new instance until resetSprites succeeds; OnEnable
		/// uses that null to decide whether to cut sprites.
		/// </summary>
		private Sprite[] sprites_;
		/// <summary>
		/// Copied to every child Image's raycastTarget each time rebuild runs.
		/// </summary>
		[SerializeField][Tooltip("子ノードすべてにセットする")]
		private bool raycastTarget_ = true;

		private float floor(float x) { return Mathf.Floor(x); }
		private Vector2 floor(Vector2 v) { return new Vector2(Mathf.Floor(v.x), Mathf.Floor(v.y)); }
		/// <summary>
		/// The Vector3 overloads round x and y only and pass z through unchanged.
		/// </summary>
		private Vector3 floor(Vector3 v) { return new Vector3(Mathf.Floor(v.x), Mathf.Floor(v.y), v.z); }
		private float ceil(float x) { return Mathf.Ceil(x); }
		private Vector2 ceil(Vector2 v) { return new Vector2(Mathf.Ceil(v.x), Mathf.Ceil(v.y)); }
		private Vector3 ceil(Vector3 v) { return new Vector3(Mathf.Ceil(v.x), Mathf.Ceil(v.y), v.z); }
		private float round(float x) { return Mathf.Round(x); }
		private Vector2 round(Vector2 v) { return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)); }

		public void resize()
		{
			// Every line below indexes all nine entries directly, so the array must pass check()
			// first.
			if (!check())
			{
				this.rebuild();
			}

			var rt = GetComponent<RectTransform>();
			// Example: sizeDelta (100, 60) gives size (33.3, 20), floorSize (33, 20) and roundSize
			// (33, 20). orgSizeX is then ceil(34.5) = 35 and orgSizeY is ceil(21.5) = 22, so each
			// slice is 33×20 with its center 35 and 22 units from the middle.
			var size = rt.sizeDelta / 3f;

			var floorSize = this.floor(size);
			var roundSize = this.round(size);

			var orgSizeX = this.ceil(roundSize.x + 1.5f);
			var orgSizeY = this.ceil(roundSize.y + 1.5f);

			// Negated offsets place the left column and the bottom row; local y grows upward, so
			// the U row uses +orgSizeY.
			var floorOrgSizeX = -orgSizeX;
			var floorOrgSizeY = -orgSizeY;

			// SetSizeWithCurrentAnchors offsets the parent-relative stretch, so even the edge and
			// center slices whose anchors span the parent end up exactly floorSize; localPosition
			// is written after sizing.
			slices_[(int)Slice.LU].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, floorSize.x);
			slices_[(int)Slice.LU].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, floorSize.y);
			slices_[(int)Slice.LU].localPosition = new Vector3(floorOrgSizeX, orgSizeY, 0f);

			slices_[(int)Slice.LC].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, floorSize.x);
			slices_[(int)Slice.LC].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, floorSize.y);
			slices_[(int)Slice.LC].localPosition = new Vector3(floorOrgSizeX, 0f, 0f);

			slices_[(int)Slice.LD].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, floorSize.x);
			slices_[(int)Slice.LD].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, floorSize.y);
			slices_[(int)Slice.LD].localPosition = new Vector3(floorOrgSizeX, floorOrgSizeY, 0f);

			slices_[(int)Slice.CU].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, floorSize.x);
			slices_[(int)Slice.CU].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, floorSize.y);
			slices_[(int)Slice.CU].localPosition = new Vector3(0f, orgSizeY, 0f);

			slices_[(int)Slice.CC].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, floorSize.x);
			slices_[(int)Slice.CC].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, floorSize.y);
			slices_[(int)Slice.CC].localPosition = new Vector3(0f, 0f, 0f);

			slices_[(int)Slice.CD].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, floorSize.x);
			slices_[(int)Slice.CD].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, floorSize.y);
			slices_[(int)Slice.CD].localPosition = new Vector3(0f, floorOrgSizeY, 0f);

			slices_[(int)Slice.RU].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, floorSize.x);
			slices_[(int)Slice.RU].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, floorSize.y);
			slices_[(int)Slice.RU].localPosition = new Vector3(orgSizeX, orgSizeY, 0f);

			slices_[(int)Slice.RC].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, floorSize.x);
			slices_[(int)Slice.RC].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, floorSize.y);
			slices_[(int)Slice.RC].localPosition = new Vector3(orgSizeX, 0f, 0f);

			slices_[(int)Slice.RD].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, floorSize.x);
			slices_[(int)Slice.RD].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, floorSize.y);
			slices_[(int)Slice.RD].localPosition = new Vector3(orgSizeX, floorOrgSizeY, 0f);
		}

		public void resetSprites()
		{
			// With no source sprite, sprites_ stays untouched, so the next OnEnable will try
			// again.
			if (null == sprite_)
			{
				return;
			}

			if (!check())
			{
				this.rebuild();
			}

			// textureRect is the sprite's pixel region inside its texture, so the grid is cut from
			// that region rather than from the whole texture.
			var rect = sprite_.textureRect;
			var center = rect.center;
			var divSize = rect.size / 3f;
			var divOffset = divSize * 0.5f;
			var minSize = divSize;

			sprites_ = new Sprite[(int)Slice.Num];
			// The left column origin is center.x − 1.5·divSize.x, i.e. rect.xMin; the center
			// column starts at xMin + divSize.x and the right at xMin + 2·divSize.x. Rows follow
			// the same pattern with texture y upward: yU = yMin + 2·div, yC = yMin + div, yD =
			// yMin. Example: textureRect (0,0,90,60) gives 30×20 pieces at x 0/30/60 and y
			// 40/20/0. Clamp keeps each origin within the rect's min and max.
			var x = center.x - minSize.x - divOffset.x;
			float yU, yC, yD;
			var pos = new Vector2
			{
				x = Mathf.Clamp(x, rect.xMin, rect.xMax),
				y = yU = Mathf.Clamp(center.y + minSize.y - divOffset.y, rect.yMin, rect.yMax)
			};
			sprites_[(int)Slice.LU] = Utility.createSprite(sprite_.texture, new Rect(pos, divSize), Vector2.zero);
			// The three row heights are kept in yU, yC and yD so the center and right columns
			// reuse them.
			pos.y = yC = Mathf.Clamp(center.y - divOffset.y, rect.yMin, rect.yMax);
			sprites_[(int)Slice.LC] = Utility.createSprite(sprite_.texture, new Rect(pos, divSize), Vector2.zero);
			pos.y = yD = Mathf.Clamp(center.y - minSize.y - divOffset.y, rect.yMin, rect.yMax);
			sprites_[(int)Slice.LD] = Utility.createSprite(sprite_.texture, new Rect(pos, divSize), Vector2.zero);

			x = center.x - divOffset.x;
			pos.x = Mathf.Clamp(x, rect.xMin, rect.xMax);
			pos.y = yU;
			sprites_[(int)Slice.CU] = Utility.createSprite(sprite_.texture, new Rect(pos, divSize), Vector2.zero);
			pos.y = yC;
			sprites_[(int)Slice.CC] = Utility.createSprite(sprite_.texture, new Rect(pos, divSize), Vector2.zero);
			pos.y = yD;
			sprites_[(int)Slice.CD] = Utility.createSprite(sprite_.texture, new Rect(pos, divSize), Vector2.zero);

			x = center.x + minSize.x - divOffset.x;
			pos.x = Mathf.Clamp(x, rect.xMin, rect.xMax);
			pos.y = yU;
			sprites_[(int)Slice.RU] = Utility.createSprite(sprite_.texture, new Rect(pos, divSize), Vector2.zero);
			pos.y = yC;
			sprites_[(int)Slice.RC] = Utility.createSprite(sprite_.texture, new Rect(pos, divSize), Vector2.zero);
			pos.y = yD;
			sprites_[(int)Slice.RD] = Utility.createSprite(sprite_.texture, new Rect(pos, divSize), Vector2.zero);

			// Index i pairs each piece with the child at the same Slice position; each child must
			// carry an Image.
			for (int i = 0; i < (int)Slice.Num; ++i)
			{
				slices_[i].GetComponent<UnityEngine.UI.Image>().sprite = sprites_[i];
			}
		}

		void OnEnable()
		{
			// Runs on every enable to reapply raycastTarget and repair children, while sprites are
			// cut only the first time.
			this.rebuild();
			if (null == sprites_)
			{
				resetSprites();
			}
		}

		private bool check()
		{
			if (null == slices_)
			{
				return false;
			}
			if (slices_.Length != (int)Slice.Num)
			{
				return false;
			}
			for (int i = 0; i < slices_.Length; ++i)
			{
				if (null == slices_[i])
				{
					return false;
				}
				// The name test also rejects arrays whose entries are in a different order.
				if (Names[i] != slices_[i].name)
				{
					return false;
				}
			}
			return true;
		}

		private void rebuild()
		{
			// Fast path: only raycastTarget is refreshed here, and anchors are left as they are.
			if (check())
			{
				for (int i = 0; i < (int)Slice.Num; ++i)
				{
					slices_[i].GetComponent<UnityEngine.UI.Image>().raycastTarget = raycastTarget_;
				}
				return;
			}

			// A wrong-length array has each non-null entry passed to Destroy and is replaced with
			// nine empty slots.
			if (null != slices_ && slices_.Length != (int)Slice.Num)
			{
				for (int i = 0; i < slices_.Length; ++i)
				{
					if (null != slices_[i])
					{
						Destroy(slices_[i]);
					}
				}
				slices_ = new RectTransform[(int)Slice.Num];
			}
			else if (null == slices_)
			{
				slices_ = new RectTransform[(int)Slice.Num];
			}

			var parent = this.transform;
			// Only null slots are filled, first from a direct child with the expected name,
			// otherwise from a new GameObject with an Image; non-null entries are kept as they
			// are.
			for (int i = 0; i < (int)Slice.Num; ++i)
			{
				if (null == slices_[i])
				{
					var child = parent.Find(Names[i]);
					if (null != child)
					{
						slices_[i] = child.GetComponent<RectTransform>();
					}
					if (null == slices_[i])
					{
						var go = new GameObject(Names[i], typeof(UnityEngine.UI.Image));
						// Passing false keeps the new node's local values instead of preserving
						// its world position.
						go.transform.SetParent(parent, false);
						slices_[i] = go.GetComponent<RectTransform>();
					}
				}
				// Moving each child to last in enum order leaves the nine at the end of the
				// sibling list in LU…RD order, which sets their draw order.
				slices_[i].SetAsLastSibling();
				var image = slices_[i].GetComponent<UnityEngine.UI.Image>();
				image.raycastTarget = raycastTarget_;
			}

			setAnchors();
		}

		/// <summary>
		/// Pins this node to its parent's center. Corner slices anchor to their matching corner,
		/// edge slices stretch along their edge, and CC stretches over the whole rect; indices
		/// follow Slice order.
		/// </summary>
		private void setAnchors()
		{
			var rt = this.GetComponent<RectTransform>();
			rt.anchorMin = new Vector2(0.5f, 0.5f);
			rt.anchorMax = new Vector2(0.5f, 0.5f);

			slices_[0].anchorMin = new Vector2(0f, 1f);
			slices_[0].anchorMax = new Vector2(0f, 1f);
			slices_[1].anchorMin = new Vector2(0f, 0f);
			slices_[1].anchorMax = new Vector2(0f, 1f);
			slices_[2].anchorMin = new Vector2(0f, 0f);
			slices_[2].anchorMax = new Vector2(0f, 0f);

			slices_[3].anchorMin = new Vector2(0f, 1f);
			slices_[3].anchorMax = new Vector2(1f, 1f);
			slices_[4].anchorMin = new Vector2(0f, 0f);
			slices_[4].anchorMax = new Vector2(1f, 1f);
			slices_[5].anchorMin = new Vector2(0f, 0f);
			slices_[5].anchorMax = new Vector2(1f, 0f);

			slices_[6].anchorMin = new Vector2(1f, 1f);
			slices_[6].anchorMax = new Vector2(1f, 1f);
			slices_[7].anchorMin = new Vector2(1f, 0f);
			slices_[7].anchorMax = new Vector2(1f, 1f);
			slices_[8].anchorMin = new Vector2(1f, 0f);
			slices_[8].anchorMax = new Vector2(1f, 0f);
		}
	}
}
