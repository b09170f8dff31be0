// Stand-in for UnityEngine.GameObject: components, activation, layer, tag, scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform tr;
		internal bool active = true;
		internal SceneData sceneData;

		/// <summary>
		/// Any int is stored here, whereas Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			Engine.Register(this);
			AttachTransform(new Transform());
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Engine.Register(this);
			AttachTransform(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
			foreach (var t in components)
				if (!typeof(Transform).IsAssignableFrom(t))
					AddComponent(t);
		}

		// Used by the cloner: no transform yet, registered by the caller.
		internal GameObject(bool bare)
		{
			Engine.Register(this);
		}

		internal void AttachTransform(Transform t)
		{
			t.go = this;
			tr = t;
			components.Insert(0, t);
		}

		public Transform transform
		{
			get { return tr; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = tr; t != null; t = t.parentTr)
					if (!t.go.active)
						return false;
				return true;
			}
		}

		public Scene scene
		{
			get
			{
				Transform root = tr;
				while (root.parentTr != null)
					root = root.parentTr;
				return new Scene(root.go.sceneData);
			}
		}

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			active = value;
			Engine.RefreshTree(this);
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) || type == typeof(Transform))
				return ReplaceTransform(type);
			// Only RequireComponent is honoured here, and DisallowMultipleComponent is not
			// checked, so a second copy is added where Unity refuses and returns null.
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null)
						AddComponent(t);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			Transform.Changed();
			if (c is MonoBehaviour mb)
			{
				Engine.RegisterBehaviour(mb);
				Engine.Refresh(mb);
			}
			return c;
		}

		Component ReplaceTransform(Type type)
		{
			// Asking for Transform, or for the transform type already attached, returns the
			// existing transform here, whereas Unity will not add a second one and returns null.
			if (tr.GetType() == type || type == typeof(Transform))
				return tr;
			var old = tr;
			var rt = new RectTransform();
			rt.go = this;
			rt.localRot = old.localRot;
			rt.localScl = old.localScl;
			rt.parentTr = old.parentTr;
			if (old.parentTr != null)
				old.parentTr.children[old.parentTr.children.IndexOf(old)] = rt;
			rt.children.AddRange(old.children);
			foreach (var ch in rt.children)
				ch.parentTr = rt;
			components[components.IndexOf(old)] = rt;
			tr = rt;
			old.destroyed = true;
			rt.localPosition = old.localPos;
			return rt;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (c is T t && !c.destroyed)
					return t;
			return default;
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (var c in components)
				if (c is T t && !c.destroyed)
					list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			if (includeInactive || activeInHierarchy)
			{
				T own = GetComponent<T>();
				if (own != null)
					return own;
			}
			foreach (var ch in tr.children)
			{
				T found = ch.go.GetComponentInChildren<T>(includeInactive);
				if (found != null)
					return found;
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if (includeInactive || activeInHierarchy)
				foreach (var c in components)
					if (c is T t && !c.destroyed)
						list.Add(t);
			foreach (var ch in tr.children)
				ch.go.CollectInChildren(list, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = tr; t != null; t = t.parentTr)
			{
				if (!t.go.activeInHierarchy)
					continue;
				T found = t.go.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default;
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (Transform t = tr; t != null; t = t.parentTr)
				if (includeInactive || t.go.activeInHierarchy)
					foreach (var c in t.go.components)
						if (c is T found && !c.destroyed)
							list.Add(found);
			return list.ToArray();
		}

		public void SendMessage(string methodName)
		{
			Engine.SendMessage(this, methodName, null, false);
		}

		public void SendMessage(string methodName, object value)
		{
			Engine.SendMessage(this, methodName, value, true);
		}
	}
}
