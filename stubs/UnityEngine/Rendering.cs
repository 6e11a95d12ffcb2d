// Stand-in for Unity's rendering, audio and effect components (UnityEngine): they keep their values and draw or play nothing.
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width = 1, height = 1;
	}
	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}
	public class Sprite : Object { }
	public class Font : Object { }
	public class Shader : Object { public static Shader Find(string name) { return new Shader { name = name }; } }

	public class Material : Object
	{
		public Material() { }
		public Material(Material source) { if (source != null) { mainTexture = source.mainTexture; color = source.color; shader = source.shader; } }
		public Material(Shader shader) { this.shader = shader; }
		public Texture mainTexture;
		public Color color = Color.white;
		public Shader shader;
		public int renderQueue;
		public Vector2 mainTextureOffset;
		/// <summary>
		/// Only _Color and _MainTex are kept here; Unity stores any property the shader defines.
		/// </summary>
		public void SetColor(string name, Color c) { if (name == "_Color") color = c; }
		public void SetTexture(string name, Texture t) { if (name == "_MainTex") mainTexture = t; }
		public void SetFloat(string name, float v) { }
		public void SetTextureOffset(string name, Vector2 o) { mainTextureOffset = o; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material shared;
		public Material sharedMaterial { get { return shared; } set { shared = value; } }
		/// <summary>
		/// Unlike Unity, this hands out the shared material itself rather than a per-renderer copy,
		/// so changes reach every renderer using it.
		/// </summary>
		public Material material { get { if (shared == null) shared = new Material(); return shared; } set { shared = value; } }
		/// <summary>
		/// Only one slot exists; entries after the first are dropped, unlike Unity.
		/// </summary>
		public Material[] materials { get { return new[] { material }; } set { if (value.Length > 0) material = value[0]; } }
		public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
		/// <summary>A unit box at the object's position, scaled like it.</summary>
		public Bounds bounds { get { Vector3 s = transform.lossyScale; return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
	public class TrailRenderer : Renderer { public float time; }

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public int subMeshCount = 1;
		public int[] GetTriangles(int submesh) { return triangles; }
		public void RecalculateNormals() { }
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; }
	}
	public class MeshFilter : Component { public Mesh mesh; public Mesh sharedMesh { get { return mesh; } set { mesh = value; } } }

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public class Camera : Behaviour
	{
		/// <summary>
		/// Any enabled camera serves here; Unity takes the first enabled one tagged MainCamera.
		/// </summary>
		public static Camera main { get { Camera c = FindObjectOfType<Camera>(); return c != null && c.enabled ? c : null; } }
		public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, depth, aspect = 16f / 9;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Rect rect = new Rect(0, 0, 1, 1);
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = transform.InverseTransformPoint(p);
			float f = Screen.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return v.z == 0 ? new Vector3(Screen.width / 2f, Screen.height / 2f, 0) : new Vector3(Screen.width / 2f + v.x * f / v.z, Screen.height / 2f + v.y * f / v.z, v.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 p) { Vector3 s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			float f = Screen.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return transform.TransformPoint(new Vector3((s.x - Screen.width / 2f) * s.z / f, (s.y - Screen.height / 2f) * s.z / f, s.z));
		}
	}

	public class GUIElement : Behaviour { }
	public class GUITexture : GUIElement { public Texture texture; public Rect pixelInset; public Color color = Color.gray; }
	public class GUIText : GUIElement
	{
		public string text = "";
		public Font font;
		public int fontSize;
		public Color color = Color.white;
		public Material material = new Material();
		public Vector2 pixelOffset;
	}
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public class TextMesh : Component { public string text = ""; public Color color = Color.white; }

	public class Terrain : Behaviour { public float treeDistance = 5000; }

	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
	public static class RenderSettings
	{
		public static bool fog;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static float fogDensity = 0.01f;
		public static Color fogColor = Color.gray;
	}

	public enum LightType { Spot, Directional, Point }
	public enum LightShadows { None, Hard, Soft }
	public class Light : Behaviour
	{
		public LightType type;
		public Color color = Color.white;
		public LightShadows shadows;
	}
	public class Projector : Behaviour { public Material material; public float nearClipPlane, farClipPlane, fieldOfView; }
	public class Skybox : Behaviour { public Material material; }

	public class AudioClip : Object { public float length; }
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1, time, maxDistance = 500;
		public bool loop;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Play(ulong delay) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volume) { }
	}

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
	public class AnimationState { public float speed = 1, time, weight, length = 1; public WrapMode wrapMode; public bool enabled; public string name; }
	public class Animation : Behaviour
	{
		readonly System.Collections.Generic.Dictionary<string, AnimationState> states = new System.Collections.Generic.Dictionary<string, AnimationState>();
		public WrapMode wrapMode;
		public AnimationClip clip;
		public bool isPlaying { get; private set; }
		public AnimationState this[string name] { get { AnimationState s; if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { name = name }; return s; } }
		public bool Play() { isPlaying = true; return true; }
		public bool Play(string name) { isPlaying = true; this[name].enabled = true; return true; }
		public void CrossFade(string name) { Play(name); }
		public void CrossFade(string name, float t) { Play(name); }
		public void Stop() { isPlaying = false; }
		public void Stop(string name) { this[name].enabled = false; }
		public void Blend(string name) { }
		public void Blend(string name, float w) { }
	}
	public class AnimationClip : Object { public float length = 1; }
}
