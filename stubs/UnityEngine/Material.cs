// Stand-in for the Unity engine (UnityEngine): Material and Shader. A material holds its shader and
// the values set on it by property name; HasProperty answers for the names it holds a value for.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		internal Shader()
		{
		}

		// The shader of that name (every name is known here; one object per name).
		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		[SerializeField]
		Shader m_Shader;
		public int renderQueue = 2000;

		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		internal Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			m_Shader = source.m_Shader;
			renderQueue = source.renderQueue;
			foreach (KeyValuePair<string, object> pair in source.m_Values)
			{
				m_Values[pair.Key] = pair.Value;
			}
		}

		public Shader shader
		{
			get
			{
				if (m_Shader == null)
				{
					m_Shader = Shader.Find("Diffuse");
				}
				return m_Shader;
			}
			set { m_Shader = value; }
		}

		public Color color
		{
			get
			{
				object v;
				return m_Values.TryGetValue("_Color", out v) ? (Color)v : Color.white;
			}
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public bool HasProperty(string propertyName)
		{
			return m_Values.ContainsKey(propertyName) || m_Values.ContainsKey(propertyName + "/offset") || m_Values.ContainsKey(propertyName + "/scale");
		}

		public void SetColor(string propertyName, Color color)
		{
			m_Values[propertyName] = color;
		}

		public void SetFloat(string propertyName, float value)
		{
			m_Values[propertyName] = value;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			m_Values[propertyName] = texture;
		}

		public Texture GetTexture(string propertyName)
		{
			object v;
			return m_Values.TryGetValue(propertyName, out v) ? v as Texture : null;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			m_Values[propertyName + "/offset"] = offset;
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
			m_Values[propertyName + "/scale"] = scale;
		}
	}
}
