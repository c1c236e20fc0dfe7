// Stand-in for Unity's coroutine scheduler, yield instructions, AsyncOperation and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
		internal bool done;
		internal Engine.Wait wait;
		internal double until;
		internal int frame;
		internal object on;
		internal int stamp;
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal int readyFrame = int.MaxValue;

		internal AsyncOperation()
		{
		}

		internal AsyncOperation(int frames)
		{
			readyFrame = Time.frameCount + frames;
		}

		public bool isDone
		{
			get { return done || Time.frameCount >= readyFrame; }
		}

		/// <summary>
		/// Only 0 or 1 in this stub, unlike Unity, which reports progress between them while
		/// loading.
		/// </summary>
		public float progress
		{
			get { return isDone ? 1f : 0f; }
		}
	}

	public static partial class Engine
	{
		internal enum Wait
		{
			Frame, Seconds, EndOfFrame, Fixed, Routine, Async
		}

		internal sealed class InvokeEntry
		{
			internal MonoBehaviour owner;
			internal string method;
			internal double at;
			internal float repeat;
		}

		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static int phaseId;

		internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator e)
		{
			Coroutine c = new Coroutine { owner = mb };
			if (e == null)
			{
				c.done = true;
				return c;
			}
			if (!mb.gameObject.activeInHierarchy || mb.destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				c.done = true;
				return c;
			}
			c.stack.Push(e);
			mb.routines.Add(c);
			routines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
					Finish(c);
					return;
				}
				if (c.done)
				{
					return;
				}
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
					{
						Finish(c);
						return;
					}
					continue;
				}
				object y = top.Current;
				c.stamp = phaseId;
				c.frame = Time.frameCount;
				c.on = y;
				if (y is IEnumerator)
				{
					c.stack.Push((IEnumerator)y);
					continue;
				}
				if (y is WaitForSeconds)
				{
					c.wait = Wait.Seconds;
					c.until = Time.timeD + ((WaitForSeconds)y).seconds;
				}
				else if (y is WaitForEndOfFrame)
				{
					c.wait = Wait.EndOfFrame;
				}
				else if (y is WaitForFixedUpdate)
				{
					c.wait = Wait.Fixed;
				}
				else if (y is Coroutine && !((Coroutine)y).done)
				{
					c.wait = Wait.Routine;
					((Coroutine)y).waiters.Add(c);
				}
				else if (y is AsyncOperation || y is WWW)
				{
					c.wait = Wait.Async;
				}
				else
				{
					c.wait = Wait.Frame;
				}
				return;
			}
		}

		internal static void Finish(Coroutine c)
		{
			if (c.done)
			{
				return;
			}
			Drop(c);
			Wake(c);
		}

		internal static void StopRoutines(MonoBehaviour mb)
		{
			Coroutine[] all = mb.routines.ToArray();
			foreach (Coroutine c in all)
			{
				Drop(c);
			}
			foreach (Coroutine c in all)
			{
				Wake(c);
			}
		}

		// Ends the routine: out of its owner's and the engine's lists.
		static void Drop(Coroutine c)
		{
			c.done = true;
			c.stack.Clear();
			c.owner.routines.Remove(c);
			routines.Remove(c);
		}

		// Resumes the routines that waited for it.
		static void Wake(Coroutine c)
		{
			foreach (Coroutine w in c.waiters.ToArray())
			{
				if (!w.done && w.wait == Wait.Routine && w.on == c)
				{
					Step(w);
				}
			}
			c.waiters.Clear();
		}

		static void Resume(Wait phase)
		{
			phaseId++;
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.done || c.stamp == phaseId || phase != Wait.EndOfFrame && c.frame >= Time.frameCount)
				{
					continue;
				}
				bool go;
				switch (c.wait)
				{
					case Wait.Seconds:
						go = phase == Wait.Frame && Time.timeD + 1e-6 >= c.until;
						break;
					case Wait.Async:
						go = phase == Wait.Frame && (c.on is WWW ? ((WWW)c.on).isDone : ((AsyncOperation)c.on).isDone);
						break;
					default:
						go = c.wait == phase;
						break;
				}
				if (go)
				{
					Step(c);
				}
			}
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { owner = mb, method = method, at = Time.timeD + time, repeat = repeat });
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry i in invokes.ToArray())
			{
				if (!invokes.Contains(i))
				{
					continue;
				}
				if (i.owner.destroyed)
				{
					invokes.Remove(i);
					continue;
				}
				if (Time.timeD + 1e-6 >= i.at)
				{
					if (i.repeat > 0f)
					{
						i.at += i.repeat;
					}
					else
					{
						invokes.Remove(i);
					}
					CallMethod(i.owner, i.method, new object[0], true);
				}
			}
		}
	}
}
