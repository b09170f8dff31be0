// Stand-in for Unity's Instantiate: a deep clone of the GameObject hierarchy, copying what Unity serializes
// (public and [SerializeField] fields of serializable types; all fields of the stand-in's own components),
// with references into the cloned hierarchy remapped to the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const int MaxDepth = 10;
		static readonly Assembly stubs = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> plans = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> plainStructs = new Dictionary<Type, bool>();

		internal static Object Clone(Object original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? pose)
		{
			if (Object.IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component src, Component dst)>();
			GameObject dstGo;
			Engine.BeginBuild();
			try
			{
				dstGo = CloneTree(srcGo, null, map, pairs);
				dstGo.name = srcGo.name + "(Clone)";
				foreach (var (src, dst) in pairs)
					CopyFields(src, dst, src.GetType(), map, 0);
				Transform t = dstGo.tr;
				if (parent != null)
					t.SetParent(parent, false);
				if (pose != null)
				{
					t.position = pose.Value.pos;
					t.rotation = pose.Value.rot;
				}
				else if (parent != null && worldStays)
				{
					t.position = srcGo.tr.position;
					t.rotation = srcGo.tr.rotation;
					Vector3 ws = srcGo.tr.lossyScale, ps = parent.lossyScale;
					t.localScale = new Vector3(ps.x == 0f ? ws.x : ws.x / ps.x, ps.y == 0f ? ws.y : ws.y / ps.y, ps.z == 0f ? ws.z : ws.z / ps.z);
				}
				foreach (var (_, dst) in pairs)
					if (dst is MonoBehaviour mb)
						Engine.Refresh(mb);
			}
			finally
			{
				Engine.EndBuild();
			}
			return original is GameObject ? dstGo : map[original];
		}

		static GameObject CloneTree(GameObject src, Transform dstParent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			var g = new GameObject(true);
			g.name = src.name;
			g.active = src.active;
			g.layer = src.layer;
			g.tag = src.tag;
			Transform st = src.tr, t;
			if (st is RectTransform srt)
				t = new RectTransform { aMin = srt.aMin, aMax = srt.aMax, aPos = srt.aPos, sDelta = srt.sDelta, piv = srt.piv, posZ = srt.posZ };
			else
				t = new Transform { localPos = st.localPos };
			t.localRot = st.localRot;
			t.localScl = st.localScl;
			g.AttachTransform(t);
			map[src] = g;
			map[st] = t;
			if (dstParent != null)
			{
				t.parentTr = dstParent;
				dstParent.children.Add(t);
			}
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				var d = (Component)Activator.CreateInstance(c.GetType(), true);
				d.go = g;
				g.components.Add(d);
				map[c] = d;
				pairs.Add((c, d));
				if (c is Behaviour b)
					((Behaviour)d).SetEnabledRaw(b.enabled);
				if (d is MonoBehaviour mb)
					Engine.RegisterBehaviour(mb);
			}
			foreach (var ch in st.children)
				if (!ch.go.destroyed)
					CloneTree(ch.go, t, map, pairs);
			Transform.Changed();
			return g;
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
		{
			foreach (var f in Plan(type))
			{
				object v = f.GetValue(src);
				object copy = v == null ? (f.DeclaringType.Assembly == stubs ? null : DefaultFor(f.FieldType, map, depth + 1)) : CopyValue(v, map, depth + 1);
				f.SetValue(dst, copy);
			}
		}

		static FieldInfo[] Plan(Type type)
		{
			if (plans.TryGetValue(type, out var plan))
				return plan;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				bool own = t.Assembly == stubs;
				// For the game's own types, a field is copied only if it is public or carries
				// SerializeField and its type passes IsSerializable. Fields marked only with
				// SerializeReference, including interface-typed ones, are therefore left at the
				// clone's defaults, whereas Unity serializes and clones them.
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (own)
						list.Add(f);
					else if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
						list.Add(f);
				}
			}
			plan = list.ToArray();
			plans[type] = plan;
			return plan;
		}

		static bool IsSystem(Type t)
		{
			return t.Assembly == typeof(object).Assembly || t.Assembly.GetName().Name.StartsWith("System");
		}

		static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		// Unity's rule for what a field of the game's own scripts may hold and still be serialized.
		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
			if (IsList(t))
				return IsElement(t.GetGenericArguments()[0]);
			if (t.Assembly == stubs)
				return !t.IsInterface && !typeof(YieldInstruction).IsAssignableFrom(t);
			if (IsSystem(t) || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t))
				return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool IsElement(Type t)
		{
			return !t.IsArray && !IsList(t) && IsSerializable(t);
		}

		static object DefaultFor(Type t, Dictionary<Object, Object> map, int depth)
		{
			if (t == typeof(string))
				return "";
			if (t.IsArray)
				return Array.CreateInstance(t.GetElementType(), 0);
			if (IsList(t))
				return Activator.CreateInstance(t);
			if (depth > MaxDepth || t.IsValueType || typeof(Object).IsAssignableFrom(t) || !IsSerializable(t))
				return null;
			object inst = New(t);
			CopyFields(inst, inst, t, map, depth);
			return inst;
		}

		static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: RuntimeHelpers.GetUninitializedObject(t);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v is Object o)
				return map.TryGetValue(o, out var m) ? m : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string)
				return v;
			if (v is Delegate d)
				return RemapDelegate(d, map);
			if (depth > MaxDepth)
				return v;
			if (v is Array a)
			{
				var copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e = a.GetValue(i);
					copy.SetValue(e == null ? null : CopyValue(e, map, depth + 1), i);
				}
				return copy;
			}
			if (t.IsGenericType && (IsList(t) || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
			{
				object copy = Activator.CreateInstance(t);
				MethodInfo add = t.GetMethod("Add");
				foreach (var e in (IEnumerable)v)
					add.Invoke(copy, new[] { e == null ? null : CopyValue(e, map, depth + 1) });
				return copy;
			}
			if (v is IDictionary dict && t.IsGenericType)
			{
				var copy = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in dict)
					copy[CopyValue(e.Key, map, depth + 1)] = e.Value == null ? null : CopyValue(e.Value, map, depth + 1);
				return copy;
			}
			if (t.IsValueType)
			{
				if (IsPlain(t))
					return v;
				object box = RuntimeHelpers.GetObjectValue(v);
				CopyFields(v, box, t, map, depth);
				return box;
			}
			if (IsSystem(t) || !(t.Assembly == stubs || t.IsDefined(typeof(SerializableAttribute), false)))
				return v;
			object inst = New(t);
			CopyFields(v, inst, t, map, depth);
			return inst;
		}

		static bool IsPlain(Type t)
		{
			if (plainStructs.TryGetValue(t, out bool plain))
				return plain;
			plain = true;
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				Type ft = f.FieldType;
				if (!(ft.IsPrimitive || ft.IsEnum || (ft.IsValueType && ft != t && IsPlain(ft))))
					plain = false;
			}
			plainStructs[t] = plain;
			return plain;
		}

		/// <summary>
		/// Listeners added at run time through AddListener reach this method through UnityEvent's
		/// listener list, so they are copied onto the clone and retargeted to cloned objects when
		/// their target lies in the hierarchy. Unity copies only persistent listeners, so a clone
		/// there starts without the runtime ones.
		/// </summary>
		static Delegate RemapDelegate(Delegate d, Dictionary<Object, Object> map)
		{
			Delegate result = null;
			bool changed = false;
			foreach (var part in d.GetInvocationList())
			{
				Delegate next = part;
				if (part.Target is Object o && map.TryGetValue(o, out var m))
				{
					try
					{
						next = Delegate.CreateDelegate(part.GetType(), m, part.Method);
						changed = true;
					}
					catch (ArgumentException)
					{
					}
				}
				result = Delegate.Combine(result, next);
			}
			return changed ? result : d;
		}
	}
}
