// Stand-in for UnityEngine's RectTransform, Canvas, CanvasGroup and CanvasRenderer; the rect maths
// (anchors, pivot, sizeDelta, offsets, corners) is real, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// anchoredPosition is kept in localPosition (x, y): it is the pivot's place relative to the anchor
	// reference point in the parent's rect. Changing a rect keeps the anchoredPosition of it and of
	// every RectTransform below it, as Unity does.
	public class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		[SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		private Rect ParentRect()
		{
			RectTransform p = parent as RectTransform;
			// Without a RectTransform parent, a rect is sized from sizeDelta alone. Nothing here
			// resizes a root Canvas's rect to the screen, which Unity does for screen-space
			// canvases.
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		// Where anchoredPosition (0,0) lies in the parent's local space.
		private Vector2 AnchorReference()
		{
			Rect r = ParentRect();
			return new Vector2(
				r.x + r.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
				r.y + r.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
		}

		private void CollectRects(List<RectTransform> list)
		{
			list.Add(this);
			for (int i = 0; i < childCount; i++)
			{
				RectTransform c = GetChild(i) as RectTransform;
				if (c != null) c.CollectRects(list);
			}
		}

		// Applies a change to this rect keeping the anchoredPosition of it and its descendants.
		private void ChangeRect(Action change)
		{
			List<RectTransform> rts = new List<RectTransform>();
			CollectRects(rts);
			Vector2[] saved = new Vector2[rts.Count];
			for (int i = 0; i < rts.Count; i++) saved[i] = rts[i].anchoredPosition;
			change();
			for (int i = 0; i < rts.Count; i++) rts[i].anchoredPosition = saved[i];
		}

		public Vector2 anchoredPosition
		{
			get
			{
				Vector3 lp = localPosition;
				Vector2 a = AnchorReference();
				return new Vector2(lp.x - a.x, lp.y - a.y);
			}
			set
			{
				Vector2 a = AnchorReference();
				Vector3 lp = localPosition;
				localPosition = new Vector3(a.x + value.x, a.y + value.y, lp.z);
			}
		}

		public Vector3 anchoredPosition3D
		{
			get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
			set
			{
				Vector2 a = AnchorReference();
				localPosition = new Vector3(a.x + value.x, a.y + value.y, value.z);
			}
		}

		public Vector2 anchorMin { get { return m_AnchorMin; } set { ChangeRect(() => m_AnchorMin = value); } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { ChangeRect(() => m_AnchorMax = value); } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { ChangeRect(() => m_SizeDelta = value); } }
		public Vector2 pivot { get { return m_Pivot; } set { ChangeRect(() => m_Pivot = value); } }

		public Vector2 offsetMin
		{
			get
			{
				Vector2 a = anchoredPosition;
				return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
			}
			set
			{
				Vector2 cur = offsetMin;
				Vector2 off = new Vector2(value.x - cur.x, value.y - cur.y);
				Vector2 a = anchoredPosition;
				sizeDelta = new Vector2(m_SizeDelta.x - off.x, m_SizeDelta.y - off.y);
				anchoredPosition = new Vector2(a.x + off.x * (1f - m_Pivot.x), a.y + off.y * (1f - m_Pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get
			{
				Vector2 a = anchoredPosition;
				return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
			}
			set
			{
				Vector2 cur = offsetMax;
				Vector2 off = new Vector2(value.x - cur.x, value.y - cur.y);
				Vector2 a = anchoredPosition;
				sizeDelta = new Vector2(m_SizeDelta.x + off.x, m_SizeDelta.y + off.y);
				anchoredPosition = new Vector2(a.x + off.x * m_Pivot.x, a.y + off.y * m_Pivot.y);
			}
		}

		// The rect in this transform's local space (pivot at the origin).
		public Rect rect
		{
			get
			{
				Rect p = ParentRect();
				float w = p.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
				float h = p.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		// Corners in order bottom-left, top-left, top-right, bottom-right.
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
			fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
			fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
			fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
	}

	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		[SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
		[SerializeField] private Camera m_Camera;
		[SerializeField] private float m_PlaneDistance = 100f;
		[SerializeField] private bool m_PixelPerfect;
		[SerializeField] private bool m_OverrideSorting;
		[SerializeField] private int m_SortingOrder;
		[SerializeField] private string m_SortingLayerName = "Default";
		[SerializeField] private float m_ScaleFactor = 1f;
		[SerializeField] private float m_ReferencePixelsPerUnit = 100f;

		public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
		public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
		public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; } }
		public bool pixelPerfect { get { return m_PixelPerfect; } set { m_PixelPerfect = value; } }
		public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
		/// <summary>
		/// Stored separately from sortingLayerName here, so setting one leaves the other unchanged;
		/// in Unity they name the same layer and change together.
		/// </summary>
		public int sortingLayerID { get; set; }
		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
		public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }

		public bool isRootCanvas
		{
			get
			{
				Transform p = transform.parent;
				return p == null || p.GetComponentInParent<Canvas>() == null;
			}
		}

		public Canvas rootCanvas
		{
			get
			{
				Canvas root = this;
				Transform t = transform.parent;
				while (t != null)
				{
					Canvas c = t.GetComponent<Canvas>();
					if (c != null) root = c;
					t = t.parent;
				}
				return root;
			}
		}

		/// <summary>
		/// Always the full screen here, whatever renderMode or worldCamera is; Unity uses the
		/// camera's pixel rect for a camera-space canvas.
		/// </summary>
		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] private float m_Alpha = 1f;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private bool m_BlocksRaycasts = true;
		[SerializeField] private bool m_IgnoreParentGroups;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
		public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
	}

	public class CanvasRenderer : Component
	{
		private Color m_Color = Color.white;
		private float m_Alpha = 1f;

		public bool cull { get; set; }
		public void SetColor(Color color) { m_Color = color; }
		public Color GetColor() { return m_Color; }
		public void SetAlpha(float alpha) { m_Alpha = alpha; }
		/// <summary>
		/// Clear does nothing here, and SetAlpha's value is stored but cannot be read back because
		/// there is no GetAlpha; Unity's Clear removes the renderer's geometry.
		/// </summary>
		public void Clear() { }
	}
}
