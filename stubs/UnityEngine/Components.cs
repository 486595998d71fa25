// Stand-in for the Unity engine: rendering, light, sound and effect components as plain fields, holding
// only what the project calls. Nothing is drawn and nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string aName)
		{
			return new Shader { name = aName };
		}
	}

	public class Texture : Object
	{
	}

	public class RenderTexture : Texture
	{
		public int width;
		public int height;

		public RenderTexture(int aWidth, int aHeight, int aDepth)
		{
			width = aWidth;
			height = aHeight;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		private readonly Dictionary<string, Color> pColors = new Dictionary<string, Color>();
		private readonly Dictionary<string, Texture> pTextures = new Dictionary<string, Texture>();

		public Material(Shader aShader)
		{
			shader = aShader;
		}

		public void SetColor(string aName, Color aColor)
		{
			pColors[aName] = aColor;
		}

		public void SetTexture(string aName, Texture aTexture)
		{
			pTextures[aName] = aTexture;
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];

		/// <summary>
		/// This stand-in's meshes hold one submesh.
		/// </summary>
		public int subMeshCount { get { return 1; } }

		public int[] GetTriangles(int aSubMesh)
		{
			return triangles;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh = new Mesh();
	}

	public class Renderer : Component
	{
		public Material[] materials = new Material[1];
		public bool castShadows = true;
		public bool receiveShadows = true;
		public Bounds bounds;

		public Material sharedMaterial { get { return materials[0]; } set { materials[0] = value; } }
		public Material material { get { return materials[0]; } set { materials[0] = value; } }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Light : Behaviour
	{
		public Color color;
	}

	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize;
		public int cullingMask = -1;
		public RenderTexture targetTexture;
	}

	public class Projector : Behaviour
	{
		public Material material;
		public bool orthographic;
		public float aspectRatio = 1f;
		public float orthographicSize = 2f;
		public int ignoreLayers;
	}

	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public int priority = 128;
		public bool mute;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	/// <summary>
	/// Plays from the start, as with the engine's play on awake, until stopped.
	/// </summary>
	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public float startSize = 1f;
		public bool isPlaying { get; private set; } = true;

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class TextMesh : Component
	{
		public string text = "";
	}
}
