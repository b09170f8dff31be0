// Stand-in for UnityEngine.Object: identity, "null once destroyed", Destroy and Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal static int nextId;

		int instanceId;
		string objName = "";
		internal bool destroyed;
		internal bool dying;

		public Object()
		{
			instanceId = ++nextId;
		}

		public virtual string name
		{
			get { return objName; }
			set { objName = value; }
		}

		public int GetInstanceID()
		{
			return instanceId;
		}

		internal void NewInstanceId()
		{
			instanceId = ++nextId;
		}

		internal static bool IsNull(Object o)
		{
			return (object)o == null || o.destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		internal Object ShallowCopy()
		{
			var copy = (Object)MemberwiseClone();
			copy.NewInstanceId();
			copy.destroyed = false;
			copy.dying = false;
			return copy;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
				return;
			Engine.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
				return;
			Engine.DestroyNow(obj);
		}

		/// <summary>
		/// Walks up to the root and marks the whole hierarchy, so a child or a component on a child
		/// also works here, unlike Unity, which only accepts root GameObjects (or components on
		/// them) and warns otherwise.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (IsNull(go))
				return;
			Transform root = go.transform;
			while (root.parentTr != null)
				root = root.parentTr;
			root.gameObject.sceneData = SceneManagement.SceneData.DontDestroy;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, false, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Clone(original, parent, worldPositionStays, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, (position, rotation));
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, false, (position, rotation));
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var go in Engine.gameObjects)
			{
				if (go.destroyed || !go.activeInHierarchy)
					continue;
				foreach (var c in go.components)
					if (c is T t && !c.destroyed)
						return t;
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>(false);
		}

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			return Engine.AllObjects<T>(includeInactive).ToArray();
		}
	}
}
