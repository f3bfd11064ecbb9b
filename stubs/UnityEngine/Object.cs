// Stand-in for the Unity engine (not Unity's code): objects, their destruction and cloning.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class SerializeField : Attribute
	{
	}

	public class HideInInspector : Attribute
	{
	}

	public class Object
	{
		private static readonly List<Object> s_pendingDestroys = new List<Object>();

		[NonSerialized] internal bool m_destroyed;

		public virtual string name { get; set; }

		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object obj) => !IsNull(obj);

		private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.m_destroyed;

		public static void Destroy(Object obj)
		{
			if (obj)
			{
				s_pendingDestroys.Add(obj);
			}
		}

		public static T[] FindObjectsOfType<T>() where T : Component
		{
			return GameObject.s_all.Where(gameObject => gameObject.activeInHierarchy).SelectMany(gameObject => gameObject.m_components.OfType<T>()).ToArray();
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Component
		{
			Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
			GameObject clone = original.gameObject.Clone(clones);
			foreach (KeyValuePair<Object, Object> pair in clones)
			{
				for (Type type = pair.Key.GetType(); type != typeof(object); type = type.BaseType)
				{
					// Every field not marked NonSerialized is copied, including private ones
					// without SerializeField, while Unity copies only public or SerializeField
					// fields. Lists stay shared here, whereas Unity copies them.
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(field => !field.IsNotSerialized))
					{
						field.SetValue(pair.Value, CloneValue(field.GetValue(pair.Key), clones));
					}
				}
			}

			clone.transform.position = position;
			clone.transform.localRotation = rotation;
			clone.Awaken();
			return (T) clones[original];
		}

		private static object CloneValue(object value, Dictionary<Object, Object> clones)
		{
			if (value is Object obj && clones.TryGetValue(obj, out Object clone))
			{
				return clone;
			}

			if (value is Array array)
			{
				Array copy = (Array) array.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(CloneValue(array.GetValue(i), clones), i);
				}

				return copy;
			}

			return value;
		}

		internal static void DestroyPending()
		{
			foreach (Object obj in s_pendingDestroys.ToArray().Where(obj => !obj.m_destroyed))
			{
				obj.DestroyNow();
			}

			s_pendingDestroys.Clear();
		}

		internal virtual void DestroyNow()
		{
			m_destroyed = true;
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// No Awake or OnEnable is called on the new instance, unlike Unity's CreateInstance.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			return new T();
		}
	}
}
