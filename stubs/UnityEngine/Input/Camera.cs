// Stand-in for UnityEngine's Camera: holds its values; the projection maths (world/viewport/screen points and rays) are real. Renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	[System.Flags]
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

	public class Camera : Behaviour
	{
		[SerializeField] float m_FieldOfView = 60f;
		[SerializeField] float m_NearClipPlane = 0.3f;
		[SerializeField] float m_FarClipPlane = 1000f;
		[SerializeField] float m_Depth;
		[SerializeField] int m_CullingMask = -1;
		[SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
		[SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0.02f);
		[SerializeField] RenderTexture m_TargetTexture;
		[SerializeField] bool m_Orthographic;
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] bool m_HDR;
		[SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] DepthTextureMode m_DepthTextureMode;
		float m_Aspect = -1f;

		static readonly List<Camera> s_All = new List<Camera>();

		public Camera()
		{
			lock (s_All) s_All.Add(this);
		}

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
		public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public bool hdr { get { return m_HDR; } set { m_HDR = value; } }
		public bool allowHDR { get { return m_HDR; } set { m_HDR = value; } }
		public DepthTextureMode depthTextureMode { get { return m_DepthTextureMode; } set { m_DepthTextureMode = value; } }
		public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
		public Rect pixelRect
		{
			// Scaled by the Screen size even when targetTexture is set; Unity uses the target
			// texture's size in that case.
			get { return new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height); }
			set { m_Rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect
		{
			get { if (m_Aspect > 0f) return m_Aspect; Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
			set { m_Aspect = value; }
		}
		/// <summary>
		/// Render does nothing in this stub; in Unity it renders the camera once into its target.
		/// </summary>
		public void Render() { }

		static bool Usable(Camera c) { return c != null && c.gameObject != null && c.enabled && c.gameObject.activeInHierarchy; }

		static List<Camera> Enabled()
		{
			List<Camera> list = new List<Camera>();
			lock (s_All)
			{
				s_All.RemoveAll(c => c == null);
				foreach (Camera c in s_All) if (Usable(c)) list.Add(c);
			}
			return list;
		}

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in Enabled()) if (c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}
		/// <summary>
		/// Always null in this stub; in Unity it is the camera currently rendering, during render
		/// callbacks.
		/// </summary>
		public static Camera current { get { return null; } }
		public static Camera[] allCameras
		{
			get { List<Camera> l = Enabled(); l.Sort((a, b) => a.m_Depth.CompareTo(b.m_Depth)); return l.ToArray(); }
		}
		public static int allCamerasCount { get { return Enabled().Count; } }

		// Half sizes of the view at distance 1 (perspective) or absolute (orthographic).
		void Extents(out float hx, out float hy)
		{
			hy = m_Orthographic ? m_OrthographicSize : Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
			hx = hy * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 l = Quaternion.Inverse(t.rotation) * (position - t.position);
			float hx, hy;
			Extents(out hx, out hy);
			float w = m_Orthographic ? 1f : l.z;
			if (Mathf.Abs(w) < 1e-7f) w = 1e-7f;
			return new Vector3((l.x / (w * hx) + 1f) * 0.5f, (l.y / (w * hy) + 1f) * 0.5f, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hx, hy;
			Extents(out hx, out hy);
			float w = m_Orthographic ? 1f : position.z;
			Vector3 l = new Vector3((position.x * 2f - 1f) * hx * w, (position.y * 2f - 1f) * hy * w, position.z);
			return transform.position + transform.rotation * l;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
	}
}
