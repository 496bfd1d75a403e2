// Stand-in for UnityEngine's QualitySettings, RenderSettings, Graphics, Gizmos and SystemInfo (plain: values held, nothing drawn).
namespace UnityEngine
{
	public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }
	public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
	public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
	public enum ShadowProjection { CloseFit = 0, StableFit = 1 }
	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
	public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

	public sealed class QualitySettings : Object
	{
		static int level = 3;
		public static string[] names = new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static float shadowDistance = 150f;
		public static int antiAliasing;
		public static int vSyncCount = 1;
		public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
		public static int masterTextureLimit;
		public static ShadowQuality shadows = ShadowQuality.All;
		public static ShadowResolution shadowResolution = ShadowResolution.Medium;
		public static ShadowProjection shadowProjection = ShadowProjection.StableFit;
		public static int shadowCascades = 2;
		public static int pixelLightCount = 2;
		public static float lodBias = 1f;
		public static int maximumLODLevel;
		public static bool softVegetation = true;
		public static bool realtimeReflectionProbes = true;
		public static bool billboardsFaceCameraPosition = true;
		public static int maxQueuedFrames = 2;
		/// <summary>
		/// Settable here; in Unity activeColorSpace is read-only and follows the player settings.
		/// </summary>
		public static ColorSpace activeColorSpace = ColorSpace.Gamma;
		public static ColorSpace desiredColorSpace = ColorSpace.Gamma;

		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
		/// <summary>
		/// Only the clamped index is kept; every other field stays as it is, unlike Unity, where
		/// choosing a level applies that level's shadows, anti-aliasing and other values.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, names.Length - 1); }
		public static void IncreaseLevel() { SetQualityLevel(level + 1); }
		public static void DecreaseLevel() { SetQualityLevel(level - 1); }
		public static void IncreaseLevel(bool applyExpensiveChanges) { SetQualityLevel(level + 1); }
		public static void DecreaseLevel(bool applyExpensiveChanges) { SetQualityLevel(level - 1); }
	}

	public sealed class RenderSettings : Object
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Color ambientSkyColor = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static float ambientIntensity = 1f;
		public static float reflectionIntensity = 1f;
		public static bool fog;
		public static Color fogColor = Color.gray;
		public static float fogDensity = 0.01f;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
		public static Material skybox;
		public static float haloStrength = 0.5f;
		public static float flareStrength = 1f;
		public static float flareFadeSpeed = 3f;
	}

	public sealed class Graphics
	{
		// Draws nothing; as in Unity, dest (null = screen) becomes the active render target.
		public static void Blit(Texture source, RenderTexture dest) { RenderTexture.active = dest; }
		// Optional pass as in Unity, so Blit(src, null) picks the RenderTexture overload.
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { RenderTexture.active = dest; }
		public static void Blit(Texture source, Material mat, int pass = -1) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
	}

	public sealed class Gizmos
	{
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
	}

	public sealed class SystemInfo
	{
		/// <summary>
		/// These capability checks are always true here; Unity reports what the device supports.
		/// </summary>
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static bool supportsShadows { get { return true; } }
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
		public static string deviceName { get { return System.Environment.MachineName; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static int processorCount { get { return System.Environment.ProcessorCount; } }
	}
}
