// Stand-in for Unity's AudioSource: plain play state (playing from Play until Stop), volume clamped to [0, 1]; no sound.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		float m_Volume = 1f;
		bool m_Playing;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool isPlaying { get { return m_Playing; } }

		// The stand-in's record: the last clip given to PlayOneShot.
		public AudioClip lastOneShot { get; private set; }

		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
		public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }
	}
}
