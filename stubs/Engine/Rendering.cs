// Stand-in for the game engine (UnityEngine): rendering, lights, cameras, textures and sound as
// plain holders; nothing is drawn or played.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float farClipPlane = 1000f;
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Runtime.AllObjects())
					if (go.tag == "MainCamera" && go.activeInHierarchy)
					{
						Camera c = go.GetComponent<Camera>();
						if (c != null) return c;
					}
				return null;
			}
		}
	}

	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public LightShadows shadows;
		public int cullingMask = -1;
		public Color color = Color.white;
	}

	public class Shader : Object { }

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		readonly System.Collections.Generic.Dictionary<string, float> floats = new System.Collections.Generic.Dictionary<string, float>();
		public void CopyPropertiesFromMaterial(Material m) { color = m.color; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public enum TextureFormat { RGB24, RGBA32 }

	public class Texture2D : Texture
	{
		byte[] data;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		public byte[] EncodeToPNG() { return data ?? new byte[0]; }
		public bool LoadImage(byte[] bytes) { data = bytes; return bytes != null && bytes.Length > 0; }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
	}

	public static class QualitySettings
	{
		public static int level;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color ambientLight;
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public AudioClip clip;
		public void PlayOneShot(AudioClip clip) { }
	}

	public static class AudioListener
	{
		public static bool pause;
	}
}
