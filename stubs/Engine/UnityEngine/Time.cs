// Stand-in for UnityEngine.Time: a fixed-step clock advanced once per Engine.Frame.
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, realtimeSinceStartup counts fixed Engine.frameStep steps, not real time.
	/// </summary>
	public sealed class Time
	{
		internal static double timeD, unscaledD;
		internal static float delta, scale = 1f;
		static int frames;

		internal static void Advance()
		{
			frames++;
			delta = Engine.frameStep * scale;
			timeD += delta;
			unscaledD += Engine.frameStep;
		}

		internal static void Reset()
		{
			timeD = unscaledD = 0;
			delta = 0f;
			scale = 1f;
			frames = 0;
		}

		public static float time
		{
			get { return (float)timeD; }
		}

		public static float deltaTime
		{
			get { return delta; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)unscaledD; }
		}

		public static float timeScale
		{
			get { return scale; }
			set { scale = value < 0f ? 0f : value; }
		}

		public static int frameCount
		{
			get { return frames; }
		}
	}
}
