// Stand-in for the Unity engine (not Unity's code): game objects, their components and the transform hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();

		[NonSerialized] internal readonly List<Component> m_components = new List<Component>();
		[NonSerialized] public readonly Transform transform;
		public int layer;
		private bool m_activeSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { m_gameObject = this };
			m_components.Add(transform);
			s_all.Add(this);
		}

		public bool activeSelf => m_activeSelf;

		public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Unlike Unity, changing activity calls no OnEnable or OnDisable; activating only runs
		/// Awake on behaviours not yet awoken.
		/// </summary>
		public void SetActive(bool value)
		{
			m_activeSelf = value;
			Awaken();
		}

		/// <summary>
		/// Awake runs here on an active object, but OnEnable, which Unity calls right after it,
		/// never does.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { m_gameObject = this };
			m_components.Add(component);
			Awaken();
			return component;
		}

		public T GetComponent<T>() where T : Component => m_components.OfType<T>().FirstOrDefault();

		public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();

		/// <summary>
		/// A method that no behaviour has is skipped silently here, whereas Unity's SendMessage by
		/// default logs an error when nothing receives it.
		/// </summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().Where(behaviour => behaviour.enabled).ToArray())
			{
				behaviour.Call(methodName, value);
			}
		}

		internal T GetComponentInChildren<T>() where T : Component
		{
			T found = activeInHierarchy ? GetComponent<T>() : null;
			foreach (Transform child in transform.m_children)
			{
				found = found ?? child.gameObject.GetComponentInChildren<T>();
			}

			return found;
		}

		internal GameObject Clone(Dictionary<Object, Object> clones)
		{
			// The clone keeps the original's name, whereas Unity's Instantiate appends (Clone) to
			// the root's name.
			GameObject clone = new GameObject(name);
			clones[this] = clone;
			clones[transform] = clone.transform;
			foreach (Component component in m_components.Where(component => component != transform))
			{
				Component copy = (Component) Activator.CreateInstance(component.GetType());
				copy.m_gameObject = clone;
				clone.m_components.Add(copy);
				clones[component] = copy;
			}

			foreach (Transform child in transform.m_children)
			{
				child.gameObject.Clone(clones).transform.SetParent(clone.transform);
			}

			return clone;
		}

		internal void Awaken()
		{
			if (!activeInHierarchy)
			{
				return;
			}

			foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().Where(behaviour => !behaviour.m_awoken).ToArray())
			{
				behaviour.m_awoken = true;
				behaviour.Call("Awake");
			}

			foreach (Transform child in transform.m_children.ToArray())
			{
				child.gameObject.Awaken();
			}
		}

		internal override void DestroyNow()
		{
			base.DestroyNow();
			foreach (Transform child in transform.m_children.ToArray())
			{
				child.gameObject.DestroyNow();
			}

			foreach (Component component in m_components.ToArray())
			{
				component.DestroyNow();
			}

			transform.SetParent(null);
			s_all.Remove(this);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_gameObject;

		public GameObject gameObject => m_gameObject;

		public Transform transform => m_gameObject.transform;

		public override string name
		{
			get => m_gameObject.name;
			set => m_gameObject.name = value;
		}

		public T GetComponent<T>() where T : Component => m_gameObject.GetComponent<T>();

		public T GetComponentInChildren<T>() where T : Component => m_gameObject.GetComponentInChildren<T>();

		public T GetComponentInParent<T>() where T : Component => m_gameObject.GetComponentInParent<T>();

		internal override void DestroyNow()
		{
			base.DestroyNow();
			m_gameObject.m_components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_awoken;
		[NonSerialized] internal bool m_started;

		// As in Unity, an exception in a message is logged and the frame goes on.
		internal void Call(string method, params object[] args)
		{
			try
			{
				GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
			}
			catch (TargetInvocationException exception)
			{
				Console.Error.WriteLine(exception.InnerException);
			}
		}

		internal override void DestroyNow()
		{
			base.DestroyNow();
			if (m_awoken)
			{
				Call("OnDisable");
				Call("OnDestroy");
			}
		}
	}

	public class Transform : Component
	{
		[NonSerialized] private Transform m_parent;
		[NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get => m_parent;
			set => SetParent(value);
		}

		public Vector3 position
		{
			// World position only adds up the parents' local positions; unlike Unity, it ignores
			// parent rotation and scale.
			get => m_parent == null ? localPosition : m_parent.position + localPosition;
			set => localPosition = m_parent == null ? value : value - m_parent.position;
		}

		public int childCount => m_children.Count;

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			Vector3 worldPosition = position;
			m_parent?.m_children.Remove(this);
			m_parent = parent;
			parent?.m_children.Add(this);
			if (worldPositionStays)
			{
				position = worldPosition;
			}
		}
	}

	public static class EngineLoop
	{
		/// <summary>
		/// There is one FixedUpdate per frame and no LateUpdate pass, which Unity runs after
		/// Update.
		/// </summary>
		public static void RunFrame()
		{
			foreach (MonoBehaviour behaviour in GetBehaviours().Where(behaviour => !behaviour.m_started))
			{
				behaviour.m_started = true;
				behaviour.Call("Start");
			}

			Send("FixedUpdate");
			Physics2D.Step();
			Send("Update");
			Object.DestroyPending();
			Input.EndFrame();
			Time.time += Time.deltaTime;
		}

		public static void Clear()
		{
			foreach (GameObject gameObject in GameObject.s_all)
			{
				gameObject.m_destroyed = true;
				gameObject.m_components.ForEach(component => component.m_destroyed = true);
			}

			GameObject.s_all.Clear();
			Input.SetHeldButtons(new string[0]);
			Input.EndFrame();
		}

		private static MonoBehaviour[] GetBehaviours()
		{
			return Object.FindObjectsOfType<MonoBehaviour>().Where(behaviour => behaviour.enabled).ToArray();
		}

		private static void Send(string method)
		{
			foreach (MonoBehaviour behaviour in GetBehaviours())
			{
				behaviour.Call(method);
			}
		}
	}
}
