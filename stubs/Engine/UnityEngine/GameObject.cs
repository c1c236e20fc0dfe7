// Stand-in for UnityEngine.GameObject: components, active flags, search, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		internal bool asset;
		internal bool kept;
		internal bool placeholder;
		internal int phDepth;
		Transform _transform;

		public GameObject()
			: this("New Game Object")
		{
		}

		public GameObject(string name)
			: this(name, false)
		{
		}

		public GameObject(string name, params Type[] components)
			: this(name, false)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			this.asset = asset;
			_transform = new Transform();
			_transform.go = this;
			components.Add(_transform);
			Engine.objects.Add(this);
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public int layer { get; set; }

		public bool activeSelf
		{
			get { return activeFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = _transform; (object)t != null; t = t.parentT)
				{
					if (!t.go.activeFlag || t.go.asset || t.go.destroyed)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeFlag != value)
			{
				activeFlag = value;
				Engine.Refresh(this);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform))
			{
				return _transform;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if (need != null && GetComponent(need) == null)
					{
						AddComponent(need);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour)
			{
				Engine.behaviours.Add((MonoBehaviour)c);
			}
			Engine.Created(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					return c;
				}
			}
			// On a placeholder object, asking for a missing component that Prefabs can create adds
			// one and returns it. Unity's GetComponent never adds a component and returns null
			// instead.
			if (placeholder && Prefabs.CanCreate(type))
			{
				return AddComponent(type);
			}
			return null;
		}

		public T GetComponent<T>()
		{
			object c = GetComponent(typeof(T));
			return c is T ? (T)c : default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Collect(this, list, false, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(this, list, true, includeInactive, false);
			// A placeholder with no match anywhere in its subtree falls back to GetComponent,
			// which may create the component. Unity returns null in that case.
			if (list.Count == 0 && placeholder)
			{
				return GetComponent<T>();
			}
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(this, list, true, includeInactive, true);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			// Inactive parents are searched too, because true is passed here. Unity's
			// parameterless GetComponentInParent skips inactive objects.
			T[] all = GetComponentsInParent<T>(true);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			for (Transform t = _transform; (object)t != null; t = t.parentT)
			{
				if (includeInactive || t.go.activeInHierarchy)
				{
					Collect(t.go, list, false, true, true);
				}
			}
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> list, bool deep, bool inactive, bool all)
		{
			if (!inactive && !go.activeInHierarchy && !go.asset)
			{
				return;
			}
			foreach (Component c in go.components)
			{
				if (c is T && !c.destroyed)
				{
					list.Add((T)(object)c);
					if (!all)
					{
						return;
					}
				}
			}
			if (deep)
			{
				foreach (Transform ch in go._transform.children.ToArray())
				{
					Collect(ch.go, list, true, inactive, all);
					if (!all && list.Count > 0)
					{
						return;
					}
				}
			}
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.Send(this, methodName, new[] { value }) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool any = false;
			foreach (GameObject go in Subtree())
			{
				any |= Engine.Send(go, methodName, new[] { parameter });
			}
			if (!any && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		internal List<GameObject> Subtree()
		{
			List<GameObject> list = new List<GameObject>();
			list.Add(this);
			for (int i = 0; i < list.Count; i++)
			{
				foreach (Transform ch in list[i]._transform.children)
				{
					list.Add(ch.go);
				}
			}
			return list;
		}

		public static GameObject Find(string name)
		{
			// A path names a root object and a child path under it.
			string path = name.TrimStart('/');
			int cut = name.Contains("/") ? path.IndexOf('/') : -1;
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (cut < 0)
				{
					if (go.name == name)
					{
						return go;
					}
				}
				else if ((object)go.transform.parentT == null && go.name == path.Substring(0, cut))
				{
					Transform t = go.transform.Find(path.Substring(cut + 1));
					if ((object)t != null && t.gameObject.activeInHierarchy)
					{
						return t.gameObject;
					}
				}
			}
			return null;
		}
	}
}
