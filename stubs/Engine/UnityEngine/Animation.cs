// Stand-ins for UnityEngine.Animation, AnimationClip, AnimationState, AnimationEvent, Animator: they hold state; a clip plays for its length (0 for a placeholder clip).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0, StopAll = 4
	}

	public sealed class AnimationClip : Object
	{
		public AnimationClip()
		{
		}

		internal AnimationClip(string name)
		{
			this.name = name;
		}

		public float length { get; internal set; }

		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public sealed class AnimationEvent
	{
		public string functionName { get; set; }

		public string stringParameter { get; set; }

		public float time { get; set; }
	}

	public sealed class AnimationState
	{
		internal AnimationClip clipRef;

		public AnimationClip clip
		{
			get { return clipRef; }
		}

		public string name
		{
			get { return clipRef.name; }
		}

		public float length
		{
			get { return clipRef.length; }
		}

		public bool enabled { get; set; }

		public float time { get; set; }

		public float weight { get; set; }
	}

	public sealed class Animation : Behaviour
	{
		AnimationClip _clip;
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		double playingUntil = -1;

		/// <summary>The default clip; a blank one (length 0) when none was set.</summary>
		public AnimationClip clip
		{
			get { return _clip ?? (_clip = GetClip("Default")); }
			set
			{
				_clip = value;
				if (value != null && !states.ContainsKey(value.name))
				{
					states[value.name] = new AnimationState { clipRef = value };
				}
			}
		}

		public AnimationState this[string name]
		{
			get { return State(name); }
		}

		AnimationState State(string name)
		{
			AnimationState s;
			if (!states.TryGetValue(name, out s))
			{
				s = new AnimationState { clipRef = new AnimationClip(name) };
				states[name] = s;
			}
			return s;
		}

		public AnimationClip GetClip(string name)
		{
			return State(name).clip;
		}

		public bool isPlaying
		{
			get { return Time.timeD < playingUntil; }
		}

		public bool Play()
		{
			return Play(clip.name, PlayMode.StopSameLayer);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		/// <summary>Plays the named clip for its length; the others stop.</summary>
		public bool Play(string animation, PlayMode mode)
		{
			foreach (AnimationState s in states.Values)
			{
				s.enabled = false;
			}
			AnimationState st = State(animation);
			st.enabled = true;
			st.time = 0f;
			playingUntil = Time.timeD + st.length;
			return true;
		}

		/// <summary>Plays the named clip after the one now running.</summary>
		public AnimationState PlayQueued(string animation)
		{
			AnimationState st = State(animation);
			st.enabled = true;
			playingUntil = (isPlaying ? playingUntil : Time.timeD) + st.length;
			return st;
		}

		public void Stop()
		{
			foreach (AnimationState s in states.Values)
			{
				s.enabled = false;
			}
			playingUntil = -1;
		}

		/// <summary>Applies the enabled states at their times; a headless object has no pose to set.</summary>
		public void Sample()
		{
			foreach (AnimationState s in states.Values)
			{
				if (s.enabled && s.time > s.length)
				{
					s.time = s.length;
				}
			}
		}
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }

		public float weight { get; internal set; }
	}

	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, int> parameters = new Dictionary<string, int>();

		public void SetInteger(string name, int value)
		{
			parameters[name] = value;
		}

		/// <summary>A placeholder controller has no states, so no clip is playing.</summary>
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			return new AnimatorClipInfo[0];
		}
	}
}
