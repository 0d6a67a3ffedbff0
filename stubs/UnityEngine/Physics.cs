// Stand-in for UnityEngine's physics (Unity can't run here and is not rebuilt): colliders as
// axis-aligned boxes, rays, capsule checks, and rigid bodies that move by their velocity and stop
// where they would overlap another collider. Only what the project's scripts and the example call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public abstract class Collider : Component {
		public bool isTrigger;
		public Vector3 center;

		internal abstract Vector3 localSize { get; }

		// The world box around the collider's eight corners.
		public Bounds bounds {
			get {
				Bounds b = new Bounds { min = Vector3.one * float.MaxValue, max = Vector3.one * -float.MaxValue };
				for ( int i = 0; i < 8; i++ ) {
					Vector3 corner = transform.TransformPoint( center + Vector3.Scale( localSize / 2, new Vector3( ( i & 1 ) * 2 - 1, ( i & 2 ) - 1, ( i & 4 ) / 2 - 1 ) ) );
					for ( int axis = 0; axis < 3; axis++ ) {
						b.min[axis] = Math.Min( b.min[axis], corner[axis] );
						b.max[axis] = Math.Max( b.max[axis], corner[axis] );
					}
				}
				return b;
			}
		}
		public Rigidbody attachedRigidbody {
			get {
				for ( Transform t = transform; t != null; t = t.parent ) {
					Rigidbody body = t.GetComponent<Rigidbody>();
					if ( body != null )
						return body;
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider {
		public Vector3 size = Vector3.one;
		internal override Vector3 localSize { get { return size; } }
	}

	// Along y.
	public class CapsuleCollider : Collider {
		public float height = 2, radius = 0.5f;
		internal override Vector3 localSize { get { return new Vector3( 2 * radius, Math.Max( height, 2 * radius ), 2 * radius ); } }
	}

	public enum ForceMode { Force, VelocityChange }

	public class Rigidbody : Component {
		public Vector3 velocity;
		public float mass = 1;
		public bool isKinematic;
		public bool useGravity = true;

		public void AddForce ( Vector3 force, ForceMode mode = ForceMode.Force ) {
			// Velocity changes at once here. Unity gathers forces and applies them at the next
			// physics step, so there the velocity read right after the call is unchanged.
			velocity += mode == ForceMode.VelocityChange ? force : force / mass * Time.fixedDeltaTime;
		}
		public void AddRelativeForce ( Vector3 force ) { AddForce( transform.rotation * force ); }
		// The stand-in's bodies do not turn, so the point only matters for the torque it would give.
		public void AddForceAtPosition ( Vector3 force, Vector3 position ) { AddForce( force ); }
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}

	public class Collision {
		public Collider collider;
	}

	public static class Physics {
		static HashSet<Tuple<Collider, Collider>> contacts = new HashSet<Tuple<Collider, Collider>>(), overlaps = new HashSet<Tuple<Collider, Collider>>();

		static bool Overlap ( Bounds a, Bounds b ) {
			for ( int i = 0; i < 3; i++ )
				if ( a.min[i] >= b.max[i] || b.min[i] >= a.max[i] )
					return false;
			return true;
		}
		static bool InLayers ( Collider c, int layerMask ) { return ( layerMask & ( 1 << c.gameObject.layer ) ) != 0; }

		// The nearest non-trigger collider whose box the ray enters within maxDistance; a ray that starts
		// inside a box does not hit it.
		public static bool Raycast ( Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -1 ) {
			// Triggers are always skipped, and the default mask -1 takes every layer. Unity by
			// default hits triggers and leaves out the Ignore Raycast layer.
			hitInfo = new RaycastHit();
			direction = direction.normalized;
			foreach ( Collider c in StandInHost.Active<Collider>() ) {
				if ( c.isTrigger || !InLayers( c, layerMask ) )
					continue;
				Bounds b = c.bounds;
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				int face = 0;
				for ( int i = 0; i < 3; i++ ) {
					if ( direction[i] == 0 ) {
						if ( origin[i] < b.min[i] || origin[i] > b.max[i] )
							far = float.NegativeInfinity;
						continue;
					}
					float t1 = ( b.min[i] - origin[i] ) / direction[i], t2 = ( b.max[i] - origin[i] ) / direction[i];
					if ( Math.Min( t1, t2 ) > near ) {
						near = Math.Min( t1, t2 );
						face = i;
					}
					far = Math.Min( far, Math.Max( t1, t2 ) );
				}
				if ( near < 0 || near > far || near > maxDistance || ( hitInfo.collider != null && near >= hitInfo.distance ) )
					continue;
				Vector3 normal = Vector3.zero;
				normal[face] = -Math.Sign( direction[face] );
				hitInfo = new RaycastHit { point = origin + direction * near, normal = normal, distance = near, collider = c };
			}
			return hitInfo.collider != null;
		}
		public static bool Raycast ( Ray ray, out RaycastHit hitInfo, float maxDistance ) {
			return Raycast( ray.origin, ray.direction, out hitInfo, maxDistance );
		}

		public static bool CheckCapsule ( Vector3 start, Vector3 end, float radius, int layerMask ) {
			Bounds capsule = new Bounds();
			for ( int i = 0; i < 3; i++ ) {
				capsule.min[i] = Math.Min( start[i], end[i] ) - radius;
				capsule.max[i] = Math.Max( start[i], end[i] ) + radius;
			}
			return StandInHost.Active<Collider>().Any( c => InLayers( c, layerMask ) && Overlap( capsule, c.bounds ) );
		}

		// One physics step: gravity, then each body moves axis by axis as far as it can without
		// overlapping another solid collider, losing its velocity along an axis where it is stopped.
		// Contacts that begin send OnCollisionEnter; trigger overlaps send OnTriggerEnter, OnTriggerStay
		// and OnTriggerExit. Each goes to both objects.
		internal static void Step () {
			// Trigger messages go to any overlapping pair, with or without a Rigidbody, and
			// collisions send only OnCollisionEnter. Unity needs a Rigidbody on one side and also
			// sends OnCollisionStay and OnCollisionExit.
			Collider[] all = StandInHost.Active<Collider>();
			HashSet<Tuple<Collider, Collider>> newContacts = new HashSet<Tuple<Collider, Collider>>();
			foreach ( Rigidbody body in all.Select( c => c.attachedRigidbody ).Where( r => r != null && !r.isKinematic ).Distinct().ToArray() ) {
				if ( body.useGravity )
					body.velocity += new Vector3( 0, -9.81f, 0 ) * Time.fixedDeltaTime;
				Collider[] own = all.Where( c => !c.isTrigger && c.attachedRigidbody == body ).ToArray();
				Func<Collider> blocker = () => all.FirstOrDefault( c => !c.isTrigger && c.attachedRigidbody != body && own.Any( o => Overlap( o.bounds, c.bounds ) ) );
				for ( int axis = 0; axis < 3; axis++ ) {
					Vector3 start = body.transform.position, move = Vector3.zero;
					move[axis] = body.velocity[axis] * Time.fixedDeltaTime;
					if ( move[axis] == 0 )
						continue;
					body.transform.position = start + move;
					Collider other = blocker();
					if ( other == null )
						continue;
					float free = 0, blocked = 1;
					for ( int i = 0; i < 12; i++ ) {
						body.transform.position = start + move * ( ( free + blocked ) / 2 );
						if ( blocker() == null )
							free = ( free + blocked ) / 2;
						else
							blocked = ( free + blocked ) / 2;
					}
					body.transform.position = start + move * free;
					Vector3 velocity = body.velocity;
					velocity[axis] = 0;
					body.velocity = velocity;
					newContacts.Add( Tuple.Create( own[0], other ) );
				}
			}
			foreach ( Tuple<Collider, Collider> pair in newContacts.Except( contacts ).ToArray() )
				Send( pair, "OnCollisionEnter", b => new Collision { collider = b } );
			contacts = newContacts;

			all = StandInHost.Active<Collider>();
			HashSet<Tuple<Collider, Collider>> newOverlaps = new HashSet<Tuple<Collider, Collider>>(
				from t in all where t.isTrigger from c in all
				where c.gameObject != t.gameObject && Overlap( t.bounds, c.bounds ) select Tuple.Create( t, c ) );
			foreach ( Tuple<Collider, Collider> pair in newOverlaps.Except( overlaps ).ToArray() )
				Send( pair, "OnTriggerEnter", b => b );
			foreach ( Tuple<Collider, Collider> pair in newOverlaps.ToArray() )
				Send( pair, "OnTriggerStay", b => b );
			foreach ( Tuple<Collider, Collider> pair in overlaps.Except( newOverlaps ).Where( p => p.Item1 && p.Item2 ).ToArray() )
				Send( pair, "OnTriggerExit", b => b );
			overlaps = newOverlaps;
		}
		static void Send ( Tuple<Collider, Collider> pair, string message, Func<Collider, object> about ) {
			pair.Item1.gameObject.SendMessage( message, about( pair.Item2 ), SendMessageOptions.DontRequireReceiver );
			pair.Item2.gameObject.SendMessage( message, about( pair.Item1 ), SendMessageOptions.DontRequireReceiver );
		}
		internal static void Reset () {
			contacts.Clear();
			overlaps.Clear();
		}
	}
}
