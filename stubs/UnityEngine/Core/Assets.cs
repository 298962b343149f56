// Stands in for UnityEngine's asset types: ScriptableObject, Texture/Texture2D/RenderTexture, Sprite, Material (all blank).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.m_name = "";
			return so;
		}
	}

	public class Texture : Object
	{
		[SerializeField] internal int m_Width = 2;
		[SerializeField] internal int m_Height = 2;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
	}

	public class Texture2D : Texture
	{
		[NonSerialized] internal byte[] m_data;

		Texture2D() { }

		public Texture2D(int width, int height) { m_Width = width; m_Height = height; }

		// Keeps the bytes; reads the size from a PNG header (the only format decoded).
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0)
				return false;
			m_data = data;
			// Any non-empty data counts as loaded, and only a PNG header sets the size; Unity
			// decodes PNG and JPG data and returns false for data it cannot decode.
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			return true;
		}
	}

	public class RenderTexture : Texture
	{
	}

	public class Sprite : Object
	{
		[SerializeField] internal Texture2D m_Texture;
		[SerializeField] internal Rect m_Rect;

		public Texture2D texture { get { return m_Texture; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			// The pivot argument is ignored in this stub.
			Sprite s = new Sprite();
			s.m_Texture = texture;
			s.m_Rect = rect;
			return s;
		}
	}

	public class Material : Object
	{
		[NonSerialized] readonly System.Collections.Generic.Dictionary<string, Color> m_colors = new System.Collections.Generic.Dictionary<string, Color>();

		public void SetColor(string name, Color value) { m_colors[name] = value; }
	}
}
