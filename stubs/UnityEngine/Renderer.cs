// Stand-in for Unity's Renderer, SpriteRenderer, MeshRenderer, ParticleSystemRenderer: plain components holding their state; nothing is drawn.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material[] m_Materials;
		bool m_Instanced;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		// A blank renderer carries two blank materials (the game's coin meshes index a front and a back material).
		Material[] Shared()
		{
			if (m_Materials == null)
				m_Materials = new Material[] { new Material(), new Material() };
			return m_Materials;
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])Shared().Clone(); }
			set { m_Materials = (Material[])value.Clone(); m_Instanced = false; }
		}

		// As in Unity, reading materials gives this renderer its own copies of the shared materials (arrays are never changed in place).
		public Material[] materials
		{
			get
			{
				if (!m_Instanced)
				{
					m_Materials = Array.ConvertAll(Shared(), m => m == null ? null : new Material(m));
					m_Instanced = true;
				}
				return (Material[])m_Materials.Clone();
			}
			set { m_Materials = (Material[])value.Clone(); m_Instanced = true; }
		}

		public Material sharedMaterial
		{
			get { Material[] m = Shared(); return m.Length > 0 ? m[0] : null; }
			set { Material[] m = sharedMaterials; if (m.Length == 0) m = new Material[1]; m[0] = value; m_Materials = m; }
		}

		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { sharedMaterial = value; }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}
}
