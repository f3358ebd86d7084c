// Stand-in for the game engine (UnityEngine): rendering, lights, cameras, textures and sound as
// plain holders; nothing is drawn or played.
namespace UnityEngine
{
	/// <summary>
	/// WorldToScreenPoint here ignores the screen's aspect and the camera's rect, both of which
	/// Unity applies.
	/// </summary>
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float farClipPlane = 1000f;
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;

		/// <summary>Where a point would be drawn on the screen, looking along the camera's forward.</summary>
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p);
			float k = l.z > 0.01f ? 1f / (l.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad)) : 0f;
			return new Vector3((l.x * k + 1f) * 0.5f * Screen.width, (l.y * k + 1f) * 0.5f * Screen.height, l.z);
		}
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
		/// <summary>
		/// Copies only the color; Unity copies every property.
		/// </summary>
		public void CopyPropertiesFromMaterial(Material m) { color = m.color; }
		public void SetFloat(string name, float value) { }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public enum TextureFormat { RGB24, RGBA32 }

	/// <summary>Pixels kept as RGB bytes; "encoding" writes them as they are, nothing is drawn.</summary>
	public class Texture2D : Texture
	{
		byte[] data;
		public Texture2D(int width, int height) { this.width = width; this.height = height; data = new byte[width * height * 3]; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < colors.Length && i * 3 + 2 < data.Length; i++)
			{
				data[i * 3] = colors[i].r;
				data[i * 3 + 1] = colors[i].g;
				data[i * 3 + 2] = colors[i].b;
			}
		}
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		/// <summary>
		/// Returns the raw RGB bytes, not a JPEG file.
		/// </summary>
		public byte[] EncodeToJPG(int quality) { return (byte[])data.Clone(); }
		/// <summary>
		/// Keeps the bytes without decoding them and leaves width and height unchanged, unlike
		/// Unity.
		/// </summary>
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

	public class Animator : Behaviour { }

	public static class AudioListener
	{
		public static bool pause;
	}
}
