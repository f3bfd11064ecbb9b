// Stand-in for the Unity engine (not Unity's code): box colliders, falling bodies, box casts and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints2D
	{
		FreezePositionX = 1,
		FreezeRotation = 4,
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;

		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

		public abstract Bounds bounds { get; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		public override Bounds bounds => new Bounds(transform.position, size);
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;

		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public RigidbodyConstraints2D constraints;

		// Adds gravity, then moves; moving down onto a solid collider of no body, it stops on top of it.
		internal void Step(Collider2D[] colliders)
		{
			// Gravity here is a fixed 9.81 downward with no gravityScale, unlike Unity, which
			// scales Physics2D.gravity by the body's gravityScale.
			velocity.y -= 9.81f * Time.deltaTime;
			Vector2 move = velocity * Time.deltaTime;
			if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
			{
				move.x = 0;
			}

			Bounds[] statics = colliders.Where(collider => !collider.isTrigger && collider.attachedRigidbody == null).Select(collider => collider.bounds).ToArray();
			foreach (Bounds own in colliders.Where(collider => !collider.isTrigger && collider.attachedRigidbody == this).Select(collider => collider.bounds))
			{
				foreach (Bounds other in statics)
				{
					bool across = own.min.x + move.x < other.max.x && other.min.x < own.max.x + move.x;
					if (across && own.min.y >= other.max.y - Physics2D.EPSILON && own.min.y + move.y < other.max.y)
					{
						move.y = other.max.y - own.min.y;
						velocity.y = 0;
					}
				}
			}

			transform.position += (Vector3) move;
		}
	}

	public static class Physics2D
	{
		internal const float EPSILON = 0.0001f;

		private static HashSet<(Collider2D, Collider2D)> s_contacts = new HashSet<(Collider2D, Collider2D)>();

		// The nearest collider on the mask that the box overlaps anywhere along the cast, triggers included.
		public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
		{
			// The angle argument is ignored, so the box never turns, unlike Unity, which rotates
			// the cast box by it.
			Vector2 end = origin + direction.normalized * distance;
			Bounds cast = new Bounds((origin + end) * 0.5f, size + new Vector2(Math.Abs(end.x - origin.x), Math.Abs(end.y - origin.y)));
			RaycastHit2D hit = new RaycastHit2D();
			foreach (Collider2D collider in GetColliders().Where(collider => (layerMask & 1 << collider.gameObject.layer) != 0 && Overlaps(cast, collider.bounds)))
			{
				if (!hit || ((Vector2) collider.bounds.center - origin).magnitude < ((Vector2) hit.collider.bounds.center - origin).magnitude)
				{
					hit.collider = collider;
				}
			}

			return hit;
		}

		internal static void Step()
		{
			Collider2D[] colliders = GetColliders();
			foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
			{
				body.Step(colliders);
			}

			HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < colliders.Length; i++)
			{
				for (int j = i + 1; j < colliders.Length; j++)
				{
					(Collider2D a, Collider2D b) pair = (colliders[i], colliders[j]);
					if ((pair.a.isTrigger || pair.b.isTrigger) && Overlaps(pair.a.bounds, pair.b.bounds))
					{
						string message = s_contacts.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
						contacts.Add(pair);
						pair.a.gameObject.SendMessage(message, pair.b);
						pair.b.gameObject.SendMessage(message, pair.a);
					}
				}
			}

			// Pairs that stop overlapping are dropped with no OnTriggerExit2D, which Unity sends.
			s_contacts = contacts;
		}

		private static Collider2D[] GetColliders()
		{
			return Object.FindObjectsOfType<Collider2D>().Where(collider => collider.enabled).ToArray();
		}

		private static bool Overlaps(Bounds a, Bounds b)
		{
			return a.min.x < b.max.x - EPSILON && b.min.x < a.max.x - EPSILON && a.min.y < b.max.y - EPSILON && b.min.y < a.max.y - EPSILON;
		}
	}
}
