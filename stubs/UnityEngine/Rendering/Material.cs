// Stand-in for Unity: Material and Shader. No shader runs here: a Material keeps its shader, its property values
// (floats, ints, colours, textures, by name), so what the program sets can be
// read back. Shader.Find returns the shader of that name (one object per name).
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			if (name == null) return null;
			// An unknown name gets a new shader here, so Find never returns null for a non-null
			// name, unlike Unity, which returns null when no shader of that name exists.
			if (!s_shaders.TryGetValue(name, out Shader shader) || shader == null)
				s_shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
		readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
		readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			_floats = new Dictionary<string, float>(source._floats);
			_ints = new Dictionary<string, int>(source._ints);
			_colors = new Dictionary<string, Color>(source._colors);
			_textures = new Dictionary<string, Texture>(source._textures);
		}

		public Shader shader { get; set; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		public void SetFloat(string name, float value) => _floats[name] = value;
		public float GetFloat(string name) => _floats.TryGetValue(name, out float v) ? v : _ints.TryGetValue(name, out int i) ? i : 0f;
		public void SetInt(string name, int value) => _ints[name] = value;
		public int GetInt(string name) => _ints.TryGetValue(name, out int v) ? v : (int)GetFloat(name);
		public void SetColor(string name, Color value) => _colors[name] = value;
		public Color GetColor(string name) => _colors.TryGetValue(name, out Color v) ? v : Color.white;
		public void SetTexture(string name, Texture value) => _textures[name] = value;
		public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture t) ? t : null;
	}
}
