// Stands in for NGUI's EventDelegate: a callback or a target's method called by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public class Parameter
	{
		public object value;

		public Parameter()
		{
		}

		public Parameter(object val)
		{
			value = val;
		}
	}

	public bool oneShot = false;

	MonoBehaviour mTarget;
	string mMethodName;
	Parameter[] mParameters;
	Callback mCallback;

	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; mCallback = null; mParameters = null; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; mCallback = null; mParameters = null; }
	}

	/// <summary>One slot per parameter of the target's method, filled by the caller.</summary>
	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null)
			{
				MethodInfo mi = FindMethod();
				mParameters = new Parameter[mi == null ? 0 : mi.GetParameters().Length];
			}
			return mParameters;
		}
	}

	/// <summary>Looks for the method by name on the target's class and its base classes, private ones included.</summary>
	MethodInfo FindMethod()
	{
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
			return null;
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
		{
			foreach (MethodInfo mi in t.GetMethods(flags))
			{
				if (mi.Name == mMethodName)
					return mi;
			}
		}
		return null;
	}

	public bool Execute()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		MethodInfo method = FindMethod();
		if (method == null)
		{
			if (mTarget != null && !string.IsNullOrEmpty(mMethodName))
				Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName);
			return false;
		}
		ParameterInfo[] infos = method.GetParameters();
		object[] args = new object[infos.Length];
		for (int i = 0; i < infos.Length; i++)
		{
			if (mParameters != null && i < mParameters.Length && mParameters[i] != null)
				args[i] = mParameters[i].value;
			else if (infos[i].HasDefaultValue)
				args[i] = infos[i].DefaultValue;
			else if (infos[i].ParameterType.IsValueType)
				args[i] = Activator.CreateInstance(infos[i].ParameterType);
		}
		try
		{
			method.Invoke(method.IsStatic ? null : mTarget, args);
		}
		catch (TargetInvocationException ex)
		{
			ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
		}
		return true;
	}

	/// <summary>Runs every delegate of the list in order; a one-shot delegate leaves the list after its run.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		int i = 0;
		while (i < list.Count)
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				// The callee may have changed the list: go on from where this delegate now is.
				if (i >= list.Count || list[i] != del)
				{
					int at = list.IndexOf(del);
					if (at < 0)
						continue;
					i = at;
				}
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			i++;
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
	{
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (!list.Contains(ev))
			list.Add(ev);
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		return Add(list, callback);
	}
}
