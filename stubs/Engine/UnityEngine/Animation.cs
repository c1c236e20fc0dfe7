// Stand-ins for UnityEngine.Animation, AnimationClip, AnimationState, AnimationEvent, Animator: they hold state; a clip plays for its length (0 for a placeholder clip).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0, StopAll = 4
	}

	public enum WrapMode
	{
		Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8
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

		public float frameRate { get; set; } = 60f;

		public WrapMode wrapMode { get; set; }

		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

		public void AddEvent(AnimationEvent evt)
		{
			List<AnimationEvent> list = new List<AnimationEvent>(events);
			list.Add(evt);
			events = list.ToArray();
		}
	}

	public sealed class AnimationEvent
	{
		public string functionName { get; set; }

		public string stringParameter { get; set; }

		public int intParameter { get; set; }

		public float floatParameter { get; set; }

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

		public float speed { get; set; } = 1f;

		public WrapMode wrapMode { get; set; }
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

		public bool playAutomatically { get; set; } = true;

		public WrapMode wrapMode { get; set; }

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

		public void AddClip(AnimationClip c, string newName)
		{
			states[newName] = new AnimationState { clipRef = c };
		}

		public int GetClipCount()
		{
			return states.Count;
		}

		public bool isPlaying
		{
			get { return Time.timeD < playingUntil; }
		}

		public bool IsPlaying(string name)
		{
			return isPlaying && State(name).enabled;
		}

		public bool Play()
		{
			return Play(clip.name, PlayMode.StopSameLayer);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode mode)
		{
			return Play(clip.name, mode);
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
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public float speed { get; set; } = 1f;

		public void SetInteger(string name, int value)
		{
			parameters[name] = value;
		}

		public int GetInteger(string name)
		{
			object v;
			return parameters.TryGetValue(name, out v) && v is int ? (int)v : 0;
		}

		public void SetBool(string name, bool value)
		{
			parameters[name] = value;
		}

		public bool GetBool(string name)
		{
			object v;
			return parameters.TryGetValue(name, out v) && v is bool && (bool)v;
		}

		public void SetFloat(string name, float value)
		{
			parameters[name] = value;
		}

		public float GetFloat(string name)
		{
			object v;
			return parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f;
		}

		public void SetTrigger(string name)
		{
			parameters[name] = true;
		}

		/// <summary>A placeholder controller has no states, so no clip is playing.</summary>
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			return new AnimatorClipInfo[0];
		}
	}
}
