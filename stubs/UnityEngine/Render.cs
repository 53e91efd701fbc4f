// Stand-in for the engine's output side (UnityEngine): cameras, lights, materials, shaders, textures, meshes, renderers, GUI, written from the calls in src/.
using System.Collections.Generic;
using System.IO;
using BigGustave;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public Color backgroundColor;
		public int cullingMask = -1;
		public bool orthographic;
		public float orthographicSize = 5;
		public Rect pixelRect;
		public RenderTexture targetTexture;
		internal Shader replacementShader;
		internal string replacementTag;

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; this.replacementTag = replacementTag; }
		public void ResetReplacementShader() { replacementShader = null; replacementTag = null; }
		// Draws nothing here.
		public void Render() { }
	}

	public enum LightType { Directional = 1, Point = 2 }
	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1;
		public float range = 10;
		public LightShadows shadows;
		public LightType type = LightType.Point;
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		static readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		static readonly HashSet<string> keywords = new HashSet<string>();

		internal Shader() { }

		/// <summary>
		/// Any name gives a new Shader carrying that name, even a name no shader has, while Unity's
		/// Shader.Find returns null for a shader it cannot find; two calls with one name also give
		/// two distinct objects here.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };

		public static void SetGlobalColor(string name, Color value) => vectors[name] = value;
		public static void SetGlobalVector(string name, Vector4 value) => vectors[name] = value;
		public static void SetGlobalFloat(string name, float value) => floats[name] = value;
		public static void SetGlobalInt(string name, int value) => floats[name] = value;
		public static void SetGlobalTexture(string name, Texture value) => textures[name] = value;
		public static Vector4 GetGlobalVector(string name) { vectors.TryGetValue(name, out Vector4 v); return v; }
		public static float GetGlobalFloat(string name) { floats.TryGetValue(name, out float f); return f; }
		public static Texture GetGlobalTexture(string name) { textures.TryGetValue(name, out Texture t); return t; }
		public static void EnableKeyword(string keyword) => keywords.Add(keyword);
		public static void DisableKeyword(string keyword) => keywords.Remove(keyword);
		public static bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

		// Host: clears the global state between tests.
		internal static void Reset() { vectors.Clear(); floats.Clear(); textures.Clear(); keywords.Clear(); }
	}

	public class Material : Object
	{
		Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public Shader shader;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			vectors = new Dictionary<string, Vector4>(source.vectors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		public void SetColor(string name, Color value) => vectors[name] = value;
		public Color GetColor(string name) { vectors.TryGetValue(name, out Vector4 v); return new Color(v.x, v.y, v.z, v.w); }
		public void SetVector(string name, Vector4 value) => vectors[name] = value;
		public Vector4 GetVector(string name) { vectors.TryGetValue(name, out Vector4 v); return v; }
		public void SetFloat(string name, float value) => floats[name] = value;
		public float GetFloat(string name) { floats.TryGetValue(name, out float f); return f; }
		public void SetTexture(string name, Texture value) => textures[name] = value;
		public Texture GetTexture(string name) { textures.TryGetValue(name, out Texture t); return t; }
	}

	public class MaterialPropertyBlock { }

	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat }
	public enum TextureFormat { ARGB32 = 5 }
	public enum RenderTextureFormat { ARGBFloat = 11, DefaultHDR = 9 }
	public enum RenderTextureReadWrite { Default }
	public enum CubemapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		// Row 0 is the bottom row.
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		/// <summary>
		/// The format and mipmap arguments are ignored here, unlike Unity, which builds the texture
		/// in that format with or without mipmaps; every pixel starts as default(Color), clear
		/// black.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		// Coordinates wrap around (repeat).
		public Color GetPixel(int x, int y)
		{
			if (pixels.Length == 0) return default;
			x = ((x % width) + width) % width;
			y = ((y % height) + height) % height;
			return pixels[y * width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
		}

		public Color[] GetPixels() => (Color[])pixels.Clone();

		public void SetPixels(Color[] colors) => System.Array.Copy(colors, pixels, System.Math.Min(colors.Length, pixels.Length));

		/// <summary>
		/// Does nothing here, while Unity uploads the changed pixels to the GPU; in this stub
		/// SetPixel and SetPixels already change what GetPixel and EncodeToPNG read.
		/// </summary>
		public void Apply() { }

		// Reads the active render texture, which holds no pixels here, so the block becomes clear.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			if (RenderTexture.active == null) return;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, default);
		}

		// Shelf packing of the textures into this one (square, power of two, halved until it fits
		// maxSize); gives each texture's rectangle in 0..1.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maxSize = 2048)
		{
			int n = textures.Length;
			int[] order = new int[n];
			for (int i = 0; i < n; i++) order[i] = i;
			System.Array.Sort(order, (a, b) => H(textures[b]).CompareTo(H(textures[a])));
			int[] px = new int[n], py = new int[n];
			for (int shrink = 1; ; shrink *= 2)
			{
				int maxW = 1;
				long area = 0;
				foreach (Texture2D t in textures) { maxW = System.Math.Max(maxW, W(t) / shrink + padding); area += (long)(W(t) / shrink + padding) * (H(t) / shrink + padding); }
				int size = 1;
				while (size < maxW || (long)size * size < area) size *= 2;
				for (; size <= maxSize; size *= 2)
				{
					int x = 0, y = 0, row = 0;
					foreach (int i in order)
					{
						int w = W(textures[i]) / shrink, h = H(textures[i]) / shrink;
						if (x + w > size) { x = 0; y += row; row = 0; }
						px[i] = x; py[i] = y;
						x += w + padding;
						row = System.Math.Max(row, h + padding);
					}
					if (y + row - padding > size) continue;
					width = height = size;
					pixels = new Color[size * size];
					Rect[] rects = new Rect[n];
					for (int i = 0; i < n; i++)
					{
						int w = W(textures[i]) / shrink, h = H(textures[i]) / shrink;
						for (int ty = 0; ty < h; ty++)
							for (int tx = 0; tx < w; tx++)
								pixels[(py[i] + ty) * size + px[i] + tx] = textures[i].pixels[ty * shrink * textures[i].width + tx * shrink];
						rects[i] = new Rect(px[i] / (float)size, py[i] / (float)size, w / (float)size, h / (float)size);
					}
					return rects;
				}
			}
		}

		static int W(Texture2D t) => t == null ? 0 : t.width;
		static int H(Texture2D t) => t == null ? 0 : t.height;

		// PNG rows run top to bottom, so the rows are flipped.
		public byte[] EncodeToPNG()
		{
			PngBuilder png = PngBuilder.Create(width, height, true);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color c = pixels[(height - 1 - y) * width + x];
					png.SetPixel(new Pixel(B(c.r), B(c.g), B(c.b), B(c.a), false), x, y);
				}
			using (MemoryStream ms = new MemoryStream())
			{
				png.Save(ms);
				return ms.ToArray();
			}
		}

		static byte B(float f) => (byte)System.Math.Round(Mathf.Clamp(f, 0, 1) * 255);
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// A plain field here; in Unity, setting RenderTexture.active also makes that texture the
		/// current render target, which this stub does not model.
		/// </summary>
		public static RenderTexture active;
		public bool useMipMap;

		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth) { }
	}

	public class Cubemap : Texture
	{
		readonly Color[][] faces = new Color[6][];

		public Cubemap(int size, TextureFormat format, bool mipmap) { width = height = size; }

		public void SetPixels(Color[] colors, CubemapFace face) => faces[(int)face] = (Color[])colors.Clone();
		public Color[] GetPixels(CubemapFace face) => (Color[])(faces[(int)face] ?? new Color[width * height]).Clone();
		public void Apply() { }
	}

	public class MovieTexture : Texture
	{
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public class Sprite : Object { }
	public class Flare : Object { }
	public class AnimationCurve { }

	public struct BoneWeight
	{
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0, weight1, weight2, weight3;
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		// The arrays are never changed in place (getters and setters copy), so meshes may share them.
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		Color[] cols = new Color[0];
		BoneWeight[] weights = new BoneWeight[0];
		Matrix4x4[] poses = new Matrix4x4[0];
		int[][] subs = { new int[0] };
		[System.NonSerialized] internal MeshFilter owner;

		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
		public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
		public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])value.Clone(); }
		public BoneWeight[] boneWeights { get => (BoneWeight[])weights.Clone(); set => weights = (BoneWeight[])value.Clone(); }
		public Matrix4x4[] bindposes { get => (Matrix4x4[])poses.Clone(); set => poses = (Matrix4x4[])value.Clone(); }
		public int vertexCount => verts.Length;
		public int subMeshCount => subs.Length;

		// All submeshes' triangles; setting makes them the only submesh.
		public int[] triangles
		{
			get { List<int> all = new List<int>(); foreach (int[] s in subs) all.AddRange(s); return all.ToArray(); }
			set => subs = new[] { (int[])value.Clone() };
		}

		/// <summary>
		/// A submesh index past the end grows the list here, padding new slots with empty arrays,
		/// while Unity rejects an index at or beyond subMeshCount as out of bounds and leaves the
		/// mesh unchanged.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			int[][] s = new int[System.Math.Max(subs.Length, submesh + 1)][];
			for (int i = 0; i < s.Length; i++) s[i] = i < subs.Length ? subs[i] : new int[0];
			s[submesh] = (int[])triangles.Clone();
			subs = s;
		}

		public void Clear()
		{
			verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; cols = new Color[0];
			weights = new BoneWeight[0]; poses = new Matrix4x4[0]; subs = new[] { new int[0] };
		}

		public void RecalculateBounds() { }

		internal Mesh Copy() => new Mesh { name = name, verts = verts, norms = norms, uvs = uvs, cols = cols, weights = weights, poses = poses, subs = subs };

		internal void CopyFrom(Mesh m) { verts = m.verts; norms = m.norms; uvs = m.uvs; cols = m.cols; subs = m.subs; }

		// Joins every vertex of each instance's mesh (moved by its matrix when useMatrices) and the
		// triangles of its subMeshIndex: into one submesh, or one submesh per instance.
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<Vector2> u = new List<Vector2>();
			List<Color> c = new List<Color>();
			List<int[]> t = new List<int[]>();
			bool hasN = false, hasU = false, hasC = false;
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null) continue;
				int start = v.Count;
				Matrix4x4 nm = ci.transform.inverse;
				hasN |= m.norms.Length > 0; hasU |= m.uvs.Length > 0; hasC |= m.cols.Length > 0;
				for (int i = 0; i < m.verts.Length; i++)
				{
					v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(m.verts[i]) : m.verts[i]);
					Vector3 d = i < m.norms.Length ? m.norms[i] : Vector3.zero;
					// Normals go through the inverse transpose.
					if (useMatrices) d = new Vector3(nm.m00 * d.x + nm.m10 * d.y + nm.m20 * d.z, nm.m01 * d.x + nm.m11 * d.y + nm.m21 * d.z, nm.m02 * d.x + nm.m12 * d.y + nm.m22 * d.z).normalized;
					n.Add(d);
					u.Add(i < m.uvs.Length ? m.uvs[i] : default);
					c.Add(i < m.cols.Length ? m.cols[i] : Color.white);
				}
				int[] src = ci.subMeshIndex < m.subs.Length ? m.subs[ci.subMeshIndex] : new int[0];
				int[] tri = new int[src.Length];
				for (int i = 0; i < src.Length; i++) tri[i] = src[i] + start;
				t.Add(tri);
			}
			Clear();
			verts = v.ToArray();
			if (hasN) norms = n.ToArray();
			if (hasU) uvs = u.ToArray();
			if (hasC) cols = c.ToArray();
			if (mergeSubMeshes)
			{
				List<int> all = new List<int>();
				foreach (int[] tri in t) all.AddRange(tri);
				subs = new[] { all.ToArray() };
			}
			else if (t.Count > 0) subs = t.ToArray();
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		// On first get this filter's own copy of the shared mesh is made, as the engine does.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || sharedMesh.owner != this)
				{
					sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
					sharedMesh.owner = this;
				}
				return sharedMesh;
			}
			set { sharedMesh = value; if (value != null) value.owner = this; }
		}
	}

	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		public bool enabled { get; set; } = true;

		public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
		public Material sharedMaterial
		{
			get => mats.Length > 0 ? mats[0] : null;
			set { Material[] m = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1]; m[0] = value; mats = m; }
		}
		// Kept simple: the same materials as the shared ones.
		public Material material { get => sharedMaterial; set => sharedMaterial = value; }
		/// <summary>
		/// Like material, this returns copies of the shared array, while Unity's materials getter
		/// instantiates a renderer-own copy of each material, so changes here reach every renderer
		/// sharing them.
		/// </summary>
		public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		Transform[] boneList = new Transform[0];
		public Mesh sharedMesh;

		public Transform[] bones { get => (Transform[])boneList.Clone(); set => boneList = (Transform[])value.Clone(); }

		// The pose is not skinned here: the shared mesh's data is copied as it is.
		public void BakeMesh(Mesh mesh)
		{
			if (sharedMesh == null) mesh.Clear();
			else mesh.CopyFrom(sharedMesh);
		}
	}

	public class ParticleSystem : Component
	{
		public int maxParticles = 1000;
	}

	public class Terrain : Behaviour
	{
		public float detailObjectDistance = 80;
		public float heightmapPixelError = 5;
		public float treeBillboardDistance = 50;
	}

	public static class Graphics
	{
		// Host: the DrawMesh calls of the current frame.
		internal static int drawCalls;
		internal static void BeginFrame() => drawCalls = 0;

		/// <summary>
		/// Only counts the call when the mesh is not null; nothing is drawn, and position,
		/// rotation, material and layer go unused, unlike Unity, which queues the mesh for
		/// rendering.
		/// </summary>
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { if (mesh != null) drawCalls++; }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows)
			=> DrawMesh(mesh, position, rotation, material, layer);
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows, bool useLightProbes)
			=> DrawMesh(mesh, position, rotation, material, layer);
	}

	public static class RenderSettings
	{
		public static Color ambientEquatorColor, ambientGroundColor, ambientSkyColor, fogColor;
		public static float fogDensity, fogEndDistance = 300;
		public static Material skybox;
	}

	public enum ShadowQuality { Disable = 0, All = 2 }
	public enum ShadowResolution { Low = 0, High = 2, VeryHigh = 3 }
	public enum AnisotropicFiltering { Disable = 0, ForceEnable = 2 }

	public static class QualitySettings
	{
		public static AnisotropicFiltering anisotropicFiltering;
		public static int shadowCascades = 4;
		public static float shadowDistance = 150;
		public static ShadowResolution shadowResolution = ShadowResolution.High;
		public static ShadowQuality shadows = ShadowQuality.All;
	}

	public class GUIStyle
	{
		public int fontSize;
	}

	public class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle();
	}

	public static class GUI
	{
		public static Color color = Color.white;
		public static GUISkin skin = new GUISkin();

		// Host: the texts labelled and the textures drawn (with the colour they were drawn in) this frame.
		internal static List<string> labels = new List<string>();
		internal static List<(Rect rect, Texture image, Color color)> textures = new List<(Rect, Texture, Color)>();
		internal static void BeginFrame() { labels.Clear(); textures.Clear(); }

		/// <summary>
		/// Both only record their arguments for the host to inspect; Unity draws the label or
		/// texture on screen during OnGUI, and neither position nor GUI.skin affects anything here.
		/// </summary>
		public static void Label(Rect position, string text) => labels.Add(text);
		public static void DrawTexture(Rect position, Texture image) => textures.Add((position, image, color));
	}
}
