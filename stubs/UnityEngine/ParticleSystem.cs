// Stand-in for Unity's ParticleSystem: a plain component with play state and the main module's start colour and size; no particles.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
		MinMaxCurve m_StartSize = new MinMaxCurve(1f);
		bool m_Playing;

		public MainModule main { get { return new MainModule(this); } }
		public bool isPlaying { get { return m_Playing; } }
		public bool isStopped { get { return !m_Playing; } }

		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
		public void Clear() { }

		// Like Unity's, the module is a struct that reads and writes through to its particle system.
		public struct MainModule
		{
			readonly ParticleSystem ps;

			internal MainModule(ParticleSystem ps) { this.ps = ps; }

			public MinMaxGradient startColor { get { return ps.m_StartColor; } set { ps.m_StartColor = value; } }
			public MinMaxCurve startSize { get { return ps.m_StartSize; } set { ps.m_StartSize = value; } }
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) { this.color = color; }

			public Color color { get; set; }

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant) { this.constant = constant; }

			public float constant { get; set; }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}
	}
}
