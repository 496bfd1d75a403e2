// Stand-in for UnityEngine's Screen and Cursor: plain values (a 1920x1080 window; SetResolution takes effect at once).
namespace UnityEngine
{
	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		static int s_Width = 1920, s_Height = 1080;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static bool fullScreen;
		/// <summary>
		/// Fixed at 96 here; Unity reports the display's DPI, or 0 when it is unknown.
		/// </summary>
		public static float dpi { get { return 96f; } }
		public static Resolution currentResolution { get { return new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }; } }
		public static Resolution[] resolutions
		{
			get
			{
				return new Resolution[] {
					new Resolution { width = 800, height = 600, refreshRate = 60 }, new Resolution { width = 1280, height = 720, refreshRate = 60 },
					new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Width = width; s_Height = height; fullScreen = fullscreen;
		}
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
	}

	public static class Cursor
	{
		public static CursorLockMode lockState = CursorLockMode.None;
		public static bool visible = true;
	}
}
