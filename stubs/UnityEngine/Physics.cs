// A plain stand-in for the Unity engine (not Unity): 2D bodies and box collisions, enough for the
// scripts' own movement: no gravity of its own, push-out along the shallower axis, friction, raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
	}
	
	public class Collider2D : Component
	{
	}
	
	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points = new Vector2[0];
		
		// The world box around the points, which are local and scaled by localScale.
		internal Rect Box()
		{
			Vector3 at = transform.position;
			Vector3 scale = transform.localScale;
			float[] xs = points.Select(point => at.x + point.x * scale.x).ToArray();
			float[] ys = points.Select(point => at.y + point.y * scale.y).ToArray();
			return new Rect(xs.Min(), ys.Min(), xs.Max() - xs.Min(), ys.Max() - ys.Min());
		}
	}
	
	public struct RaycastHit2D
	{
		public Collider2D collider;
		
		public Transform transform { get { return collider.transform; } }
		
		public static implicit operator bool(RaycastHit2D hit)
		{
			return hit.collider != null;
		}
	}
	
	public static class Physics2D
	{
		private const float FRICTION = 0.4f;
		static HashSet<int> ignoredLayerPairs = new HashSet<int>();
		
		static int LayerPair(int layer1, int layer2)
		{
			return Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
		}
		
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			if(ignore)
			{
				ignoredLayerPairs.Add(LayerPair(layer1, layer2));
			}
			else
			{
				ignoredLayerPairs.Remove(LayerPair(layer1, layer2));
			}
		}
		
		static List<PolygonCollider2D> Colliders()
		{
			return Engine.Components().OfType<PolygonCollider2D>().ToList();
		}
		
		// The nearest collider that the segment meets; one it starts inside of, at distance 0.
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
		{
			float length = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
			RaycastHit2D hit = new RaycastHit2D();
			float nearest = float.MaxValue;
			foreach(PolygonCollider2D collider in Colliders())
			{
				// Only the axis-aligned box around the points is tested here, unlike Unity, which
				// casts against the polygon's own edges.
				Rect box = collider.Box();
				float enter = 0f;
				float exit = distance;
				if(Slab(origin.x, direction.x / length, box.x, box.xMax, ref enter, ref exit) &&
					Slab(origin.y, direction.y / length, box.y, box.yMax, ref enter, ref exit) &&
					enter < nearest)
				{
					nearest = enter;
					hit.collider = collider;
				}
			}
			return hit;
		}
		
		// Narrows [enter, exit] to where the ray is between min and max on one axis.
		static bool Slab(float start, float step, float min, float max, ref float enter, ref float exit)
		{
			if(step == 0f)
			{
				return start >= min && start <= max;
			}
			float t1 = (min - start) / step;
			float t2 = (max - start) / step;
			enter = Math.Max(enter, Math.Min(t1, t2));
			exit = Math.Min(exit, Math.Max(t1, t2));
			return enter <= exit;
		}
		
		// Moves each body by its velocity, then pushes it out of the colliders it overlaps.
		internal static void Step()
		{
			List<PolygonCollider2D> colliders = Colliders();
			foreach(Rigidbody2D body in Engine.Components().OfType<Rigidbody2D>())
			{
				Transform transform = body.transform;
				transform.position += body.velocity * Time.deltaTime;
				PolygonCollider2D own = body.GetComponent<PolygonCollider2D>();
				if(own == null)
				{
					continue;
				}
				foreach(PolygonCollider2D other in colliders)
				{
					if(other == own || ignoredLayerPairs.Contains(LayerPair(body.gameObject.layer, other.gameObject.layer)))
					{
						continue;
					}
					Rect a = own.Box();
					Rect b = other.Box();
					float overlapX = Math.Min(a.xMax, b.xMax) - Math.Max(a.x, b.x);
					float overlapY = Math.Min(a.yMax, b.yMax) - Math.Max(a.y, b.y);
					if(overlapX <= 0f || overlapY <= 0f)
					{
						continue;
					}
					if(overlapX < overlapY)
					{
						transform.position.x += a.x + a.xMax < b.x + b.xMax ? -overlapX : overlapX;
						body.velocity.x = 0f;
					}
					else if(a.y + a.yMax < b.y + b.yMax)
					{
						transform.position.y -= overlapY;
						body.velocity.y = 0f;
					}
					else
					{
						// Landed: friction takes at most FRICTION x the downward speed that the landing took away.
						transform.position.y += overlapY;
						float friction = Math.Min(Math.Abs(body.velocity.x), FRICTION * Math.Max(0f, -body.velocity.y));
						body.velocity.x -= Math.Sign(body.velocity.x) * friction;
						body.velocity.y = 0f;
					}
				}
			}
		}
	}
}
