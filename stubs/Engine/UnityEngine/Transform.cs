// Stand-in for UnityEngine.Transform: the object tree, child search (placeholder-aware) and a simple position model.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }

		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return parentT; }
			set { SetParent(value); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.parentT != null)
				{
					t = t.parentT;
				}
				return t;
			}
		}

		public Vector3 lossyScale
		{
			get { return (object)parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); }
		}

		public Vector3 position
		{
			// Unlike Unity, rotation is ignored: world position is the parent's position plus its
			// lossy scale times the local position.
			get { return (object)parentT == null ? localPosition : parentT.position + Vector3.Scale(parentT.lossyScale, localPosition); }
			set
			{
				if ((object)parentT == null)
				{
					localPosition = value;
					return;
				}
				Vector3 s = parentT.lossyScale, d = value - parentT.position;
				localPosition = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
			}
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parentT))
			{
				return;
			}
			for (Transform t = p; (object)t != null; t = t.parentT)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("SetParent: " + name + " cannot be its own ancestor");
					return;
				}
			}
			Vector3 pos = position;
			if ((object)parentT != null)
			{
				parentT.children.Remove(this);
			}
			parentT = p;
			if ((object)p != null)
			{
				p.children.Add(this);
			}
			if (worldPositionStays)
			{
				position = pos;
			}
			Engine.Refresh(go);
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children)
				{
					if (c.name == part && !c.destroyed)
					{
						next = c;
						break;
					}
				}
				if ((object)next == null)
				{
					if (!t.go.placeholder)
					{
						return null;
					}
					// Unlike Unity, which gives null for a missing child, a placeholder parent
					// makes a blank child of that name, and the path goes on.
					next = Prefabs.Blank(part, t.go).transform;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}
	}
}
