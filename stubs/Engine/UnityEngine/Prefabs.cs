// Stand-in for Unity's serialization side: blank placeholders for unwired references and Instantiate's tree copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Fills unset serialized references of a component with blank placeholder objects, where Unity
	/// would leave them null, and copies object trees for Instantiate.
	/// </summary>
	internal static class Prefabs
	{
		/// <summary>
		/// Placeholder children nest at most this deep; past it, references stay null as they would
		/// in Unity.
		/// </summary>
		const int MaxDepth = 4;
		const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Assembly engine = typeof(Object).Assembly;

		/// <summary>A blank placeholder child of parent (or a blank asset when parent is null).</summary>
		internal static GameObject Blank(string name, GameObject parent)
		{
			GameObject go = new GameObject(name, (object)parent == null);
			go.placeholder = true;
			if ((object)parent != null)
			{
				go.phDepth = parent.phDepth + 1;
				go.layer = parent.layer;
				go.transform.SetParent(parent.transform, false);
			}
			return go;
		}

		internal static bool CanCreate(Type t)
		{
			return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
				&& t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
		}

		/// <summary>A blank asset of the given kind named name (not shipped art, prefab or sound).</summary>
		internal static Object Asset(Type type, string name)
		{
			if (type == typeof(GameObject) || type == typeof(Object))
			{
				return Blank(name, null);
			}
			if (CanCreate(type))
			{
				return Blank(name, null).GetComponent(type);
			}
			if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type))
			{
				Object o = (Object)Activator.CreateInstance(type, true);
				o.name = name;
				return o;
			}
			return null;
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
			{
				return false;
			}
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		/// <summary>The placeholder rule: null GameObject/component fields get blank children, null arrays and lists become empty.</summary>
		internal static void Fill(Component c)
		{
			GameObject go = c.gameObject;
			for (Type t = c.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					// HideInInspector fields get no placeholders or empty arrays here, though
					// Unity still serializes them.
					if (!Serialized(f) || f.IsDefined(typeof(HideInInspector), true))
					{
						continue;
					}
					Type ft = f.FieldType;
					if (f.GetValue(c) is Array sized && ft.IsArray && go.phDepth < MaxDepth)
					{
						// A sized array of unwired references gets a blank child for each empty element.
						Type et = ft.GetElementType();
						for (int i = 0; i < sized.Length && (et == typeof(GameObject) || CanCreate(et)); i++)
						{
							if (sized.GetValue(i) == null)
							{
								GameObject child = Blank(f.Name + i, go);
								sized.SetValue(Reference(child, et), i);
							}
						}
						// A sized array of a plain [Serializable] class gets an element whose references are blank children.
						for (int i = 0; i < sized.Length && et.IsClass && et.IsSerializable && !typeof(Object).IsAssignableFrom(et) && et != typeof(string); i++)
						{
							if (sized.GetValue(i) == null)
							{
								object e = Activator.CreateInstance(et, true);
								GameObject holder = Blank(f.Name + i, go);
								foreach (FieldInfo ef in et.GetFields(Fields))
								{
									if (Serialized(ef) && ef.GetValue(e) == null && (ef.FieldType == typeof(GameObject) || CanCreate(ef.FieldType)))
									{
										GameObject child = Blank(ef.Name, holder);
										ef.SetValue(e, Reference(child, ef.FieldType));
									}
								}
								sized.SetValue(e, i);
							}
						}
					}
					if (f.GetValue(c) != null)
					{
						continue;
					}
					if (ft.IsArray)
					{
						f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					{
						f.SetValue(c, Activator.CreateInstance(ft));
					}
					else if (typeof(MonoBehaviour).IsAssignableFrom(ft) && ft.Assembly != engine && (object)go.transform.parent != null
						&& Enclosing(go, ft) is Component owner)
					{
						// A reference to a game component of an enclosing object (the screen a panel reports to) is wired to it.
						f.SetValue(c, owner);
					}
					else if (go.phDepth < MaxDepth && (ft == typeof(GameObject) || CanCreate(ft)))
					{
						GameObject child = Blank(f.Name, go);
						f.SetValue(c, Reference(child, ft));
					}
				}
			}
		}

		// What a field of that type holds for a blank child: the object itself or its component of that type.
		static object Reference(GameObject child, Type type)
		{
			return type == typeof(GameObject) ? (object)child : child.AddComponent(type);
		}

		static Component Enclosing(GameObject go, Type type)
		{
			for (Transform t = go.transform.parent; (object)t != null; t = t.parent)
			{
				foreach (Component c in t.gameObject.components)
				{
					if (type.IsInstanceOfType(c) && !c.destroyed)
					{
						return c;
					}
				}
			}
			return null;
		}

		internal static Object Instantiate(Object original)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if ((object)src == null)
			{
				return original.CloneAsset();
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> pairs = new List<Component>();
			GameObject copy = CopyTree(src, null, map, pairs);
			copy.name = src.name + "(Clone)";
			foreach (Component c in pairs)
			{
				Component d = (Component)map[c];
				if (c is Behaviour)
				{
					((Behaviour)d).enabledFlag = ((Behaviour)c).enabledFlag;
				}
				for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				{
					CopyFields(t, c, d, map, 0);
				}
			}
			Engine.Refresh(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
		{
			GameObject g = new GameObject(src.name, false);
			g.activeFlag = src.activeFlag;
			g.layer = src.layer;
			g.placeholder = src.placeholder;
			g.phDepth = src.phDepth;
			map[src] = g;
			map[src.transform] = g.transform;
			// Unlike Unity, which also copies rotation, only local position and scale carry over.
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localScale = src.transform.localScale;
			if ((object)parent != null)
			{
				g.transform.parentT = parent;
				parent.children.Add(g.transform);
			}
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component d = (Component)Activator.CreateInstance(c.GetType(), true);
				d.go = g;
				g.components.Add(d);
				if (d is MonoBehaviour)
				{
					Engine.behaviours.Add((MonoBehaviour)d);
				}
				map[c] = d;
				pairs.Add(c);
			}
			foreach (Transform ch in src.transform.children)
			{
				CopyTree(ch.go, g.transform, map, pairs);
			}
			return g;
		}

		static void CopyFields(Type t, object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			bool all = t.Assembly == engine;
			foreach (FieldInfo f in t.GetFields(Fields))
			{
				if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType) || !all && !Serialized(f))
				{
					continue;
				}
				object v;
				if (TryCopy(f.GetValue(src), map, depth, out v))
				{
					f.SetValue(dst, v);
				}
			}
		}

		static bool TryCopy(object v, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = v;
			if (v == null || v is string || v.GetType().IsValueType)
			{
				return true;
			}
			if (v is Object)
			{
				Object mapped;
				if (map.TryGetValue((Object)v, out mapped))
				{
					result = mapped;
				}
				return true;
			}
			if (v is Delegate || depth > 6)
			{
				return false;
			}
			Type type = v.GetType();
			if (v is Array)
			{
				Array a = (Array)v, b = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					TryCopy(a.GetValue(i), map, depth + 1, out e);
					b.SetValue(e, i);
				}
				result = b;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object x in (IList)v)
				{
					object e;
					TryCopy(x, map, depth + 1, out e);
					list.Add(e);
				}
				result = list;
				return true;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly || type.Assembly == engine)
			{
				object o = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
				for (Type bt = type; bt != null && bt != typeof(object); bt = bt.BaseType)
				{
					CopyFields(bt, v, o, map, depth + 1);
				}
				result = o;
				return true;
			}
			return false;
		}
	}
}
