// Stand-in for Unity's asset types Sprite, Texture, Texture2D, Material, AudioClip: blank assets that hold what is set on them.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		public Bounds bounds { get; set; } = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
		public float pixelsPerUnit { get; set; } = 100f;
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D()
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Material : Object
	{
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		/// <summary>
		/// Unity's Material has no parameterless constructor and needs a shader; this stub makes
		/// one with no shader and no textures.
		/// </summary>
		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetTexture(string name, Texture value) { textures[name] = value; }

		public Texture GetTexture(string name)
		{
			Texture value;
			return textures.TryGetValue(name, out value) ? value : null;
		}
	}

	public sealed class AudioClip : Object
	{
	}
}
