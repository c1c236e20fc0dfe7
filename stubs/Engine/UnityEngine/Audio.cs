// Stand-ins for UnityEngine.AudioClip, AudioSource: they hold state; a clip plays for its length (0 for a placeholder).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public sealed class AudioSource : Behaviour
	{
		double playingUntil = -1;

		public AudioClip clip { get; set; }

		public bool loop { get; set; }

		public float volume { get; set; } = 1f;

		public bool isPlaying
		{
			get { return Time.timeD < playingUntil; }
		}

		/// <summary>Plays the clip for its length; a looping clip with a length plays until Stop.</summary>
		public void Play()
		{
			float len = clip == null ? 0f : clip.length;
			playingUntil = loop && len > 0f ? double.MaxValue : Time.timeD + len;
		}

		public void Stop()
		{
			playingUntil = -1;
		}
	}
}
