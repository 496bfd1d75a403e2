// Stand-in for UnityEngine's Light, LensFlare, Flare, FlareLayer, GUILayer, GUITexture, Projector and Skybox (plain: values held, nothing lit).
namespace UnityEngine
{
	/// <summary>
	/// Components that only store the values set on them; unlike Unity, nothing here lights the
	/// scene, projects a material, draws flares or GUI textures, or renders a sky.
	/// </summary>
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
	public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float bounceIntensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows = LightShadows.None;
		public float shadowStrength = 1f;
		public float shadowBias = 0.05f;
		public int cullingMask = -1;
		public LightRenderMode renderMode = LightRenderMode.Auto;
		public Flare flare;
		public Texture cookie;
	}

	public class Flare : Object
	{
	}

	public class LensFlare : Behaviour
	{
		public Flare flare;
		public float brightness = 1f;
		public Color color = Color.white;
		public float fadeSpeed = 3f;
	}

	// The camera component that draws lens flares.
	public class FlareLayer : Behaviour
	{
	}

	// The camera component that draws GUITexture and GUIText elements.
	public class GUILayer : Behaviour
	{
	}

	public class GUITexture : Behaviour
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
		public int border;
	}

	public class Projector : Behaviour
	{
		public Material material;
		public float nearClipPlane = 0.1f;
		public float farClipPlane = 100f;
		public float fieldOfView = 60f;
		public float aspectRatio = 1f;
		public bool orthographic;
		public float orthographicSize = 10f;
		public int ignoreLayers;
	}

	public class Skybox : Behaviour
	{
		public Material material;
	}
}
