// Stand-in for UnityEngine's math types (Unity can't run here and is not rebuilt): only what the
// project's scripts and the example call, with Unity's conventions (degrees, Euler in Z-X-Y order).
namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;

		public Vector3 ( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }

		/// <summary>
		/// In this stub, any index other than 0 or 1 reads and writes z, unlike Unity, which throws
		/// IndexOutOfRangeException for an index outside 0 to 2.
		/// </summary>
		public float this[int i] {
			get { return i == 0 ? x : i == 1 ? y : z; }
			set { if ( i == 0 ) x = value; else if ( i == 1 ) y = value; else z = value; }
		}
		public static Vector3 zero { get { return new Vector3( 0, 0, 0 ); } }
		public static Vector3 one { get { return new Vector3( 1, 1, 1 ); } }
		public static Vector3 up { get { return new Vector3( 0, 1, 0 ); } }
		public static Vector3 right { get { return new Vector3( 1, 0, 0 ); } }
		public static Vector3 forward { get { return new Vector3( 0, 0, 1 ); } }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return Mathf.Sqrt( sqrMagnitude ); } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public void Normalize () { this = normalized; }

		public static float Dot ( Vector3 a, Vector3 b ) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross ( Vector3 a, Vector3 b ) { return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x ); }
		public static Vector3 Scale ( Vector3 a, Vector3 b ) { return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z ); }
		public static float Distance ( Vector3 a, Vector3 b ) { return ( a - b ).magnitude; }
		public static Vector3 Lerp ( Vector3 a, Vector3 b, float t ) { return a + ( b - a ) * Mathf.Clamp( t, 0, 1 ); }
		public static float Angle ( Vector3 a, Vector3 b ) {
			return Mathf.Acos( Mathf.Clamp( Dot( a.normalized, b.normalized ), -1, 1 ) ) * Mathf.Rad2Deg;
		}

		public static Vector3 operator + ( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator - ( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator - ( Vector3 a ) { return new Vector3( -a.x, -a.y, -a.z ); }
		public static Vector3 operator * ( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator * ( float d, Vector3 a ) { return a * d; }
		public static Vector3 operator / ( Vector3 a, float d ) { return new Vector3( a.x / d, a.y / d, a.z / d ); }
		public override string ToString () { return string.Format( System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z ); }
	}

	public struct Quaternion {
		public float x, y, z, w;

		public Quaternion ( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion( 0, 0, 0, 1 ); } }

		public static Quaternion AngleAxis ( float angle, Vector3 axis ) {
			axis = axis.normalized;
			float half = angle * Mathf.Deg2Rad / 2, s = (float)System.Math.Sin( half );
			return new Quaternion( axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos( half ) );
		}
		// Z first, then X, then Y, as Unity applies Euler angles.
		public static Quaternion Euler ( float x, float y, float z ) {
			return AngleAxis( y, Vector3.up ) * AngleAxis( x, Vector3.right ) * AngleAxis( z, Vector3.forward );
		}
		public static Quaternion Euler ( Vector3 euler ) { return Euler( euler.x, euler.y, euler.z ); }
		public static Quaternion Inverse ( Quaternion q ) { return new Quaternion( -q.x, -q.y, -q.z, q.w ); }

		// The rotation that turns Vector3.forward to forward, keeping the up side up.
		public static Quaternion LookRotation ( Vector3 forward ) {
			forward = forward.normalized;
			float yaw = (float)System.Math.Atan2( forward.x, forward.z ) * Mathf.Rad2Deg;
			float pitch = -(float)System.Math.Asin( Mathf.Clamp( forward.y, -1, 1 ) ) * Mathf.Rad2Deg;
			return Euler( pitch, yaw, 0 );
		}
		public static Quaternion FromToRotation ( Vector3 from, Vector3 to ) {
			from = from.normalized;
			to = to.normalized;
			float dot = Vector3.Dot( from, to );
			if ( dot < -0.99999f ) {
				Vector3 axis = Vector3.Cross( Vector3.right, from );
				return AngleAxis( 180, axis.sqrMagnitude > 1e-6f ? axis : Vector3.Cross( Vector3.up, from ) );
			}
			Vector3 c = Vector3.Cross( from, to );
			Quaternion q = new Quaternion( c.x, c.y, c.z, 1 + dot );
			float m = Mathf.Sqrt( q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w );
			return new Quaternion( q.x / m, q.y / m, q.z / m, q.w / m );
		}

		public static Quaternion operator * ( Quaternion a, Quaternion b ) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}
		public static Vector3 operator * ( Quaternion q, Vector3 v ) {
			Vector3 u = new Vector3( q.x, q.y, q.z );
			Vector3 t = 2 * Vector3.Cross( u, v );
			return v + q.w * t + Vector3.Cross( u, t );
		}
	}

	public static class Mathf {
		public const float Deg2Rad = (float)( System.Math.PI / 180 );
		public const float Rad2Deg = (float)( 180 / System.Math.PI );

		public static float Sqrt ( float f ) { return (float)System.Math.Sqrt( f ); }
		public static float Acos ( float f ) { return (float)System.Math.Acos( f ); }
		public static float Ceil ( float f ) { return (float)System.Math.Ceiling( f ); }
		public static float Clamp ( float value, float min, float max ) { return value < min ? min : value > max ? max : value; }
		public static float Lerp ( float a, float b, float t ) { return a + ( b - a ) * Clamp( t, 0, 1 ); }

		// A critically damped spring toward target that takes about smoothTime to get there.
		public static float SmoothDamp ( float current, float target, ref float currentVelocity, float smoothTime ) {
			float omega = 2 / System.Math.Max( 0.0001f, smoothTime );
			float x = omega * Time.deltaTime;
			float decay = 1 / ( 1 + x + 0.48f * x * x + 0.235f * x * x * x );
			float change = current - target;
			float temp = ( currentVelocity + omega * change ) * Time.deltaTime;
			currentVelocity = ( currentVelocity - omega * temp ) * decay;
			float output = target + ( change + temp ) * decay;
			if ( ( target - current > 0 ) == ( output > target ) ) {
				output = target;
				currentVelocity = 0;
			}
			return output;
		}
	}

	public static class Random {
		static System.Random generator = new System.Random();

		public static void InitState ( int seed ) { generator = new System.Random( seed ); }
		public static float value { get { return (float)generator.NextDouble(); } }
		public static int Range ( int min, int max ) { return max > min ? generator.Next( min, max ) : min; }
		/// <summary>
		/// This stub never returns max exactly, since NextDouble stays below 1, unlike Unity's
		/// float Range, which includes max.
		/// </summary>
		public static float Range ( float min, float max ) { return min + ( max - min ) * value; }
		public static Vector3 insideUnitSphere {
			get {
				Vector3 v;
				do v = new Vector3( Range( -1f, 1f ), Range( -1f, 1f ), Range( -1f, 1f ) ); while ( v.sqrMagnitude > 1 );
				return v;
			}
		}
		public static Quaternion rotation { get { return Quaternion.Euler( Range( 0f, 360f ), Range( 0f, 360f ), Range( 0f, 360f ) ); } }
	}

	public struct Color {
		public float r, g, b, a;
		public Color ( float r, float g, float b, float a ) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color( 1, 1, 1, 1 ); } }
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect ( float x, float y, float width, float height ) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray ( Vector3 origin, Vector3 direction ) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct Bounds {
		public Vector3 min, max;
		public Vector3 center { get { return ( min + max ) / 2; } }
	}

	public struct LayerMask {
		public int value;
		public static implicit operator int ( LayerMask mask ) { return mask.value; }
		public static implicit operator LayerMask ( int value ) { return new LayerMask { value = value }; }
	}
}
