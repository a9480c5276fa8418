using UnityEngine;

namespace MelbeFen
{
	/// <summary>
	/// GameMaker style math helpers. Angles are in degrees and y points up, so 90 degrees is
	/// straight up. Inside namespace MelbeFen this class hides System.Math; write
	/// global::System.Math there for the system one.
	/// </summary>
	public static class Math
	{
		// 角度変換
		public const float FDeg2Rad = (float)(global::System.Math.PI / 180.0);
		public const float FRad2Deg = (float)(180.0 / global::System.Math.PI);

		/// <summary>
		/// Component-wise product, e.g. (2,1) times (0.5,-1) gives (1,-1).
		/// </summary>
		public static Vector2 Mul(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x * b.x, a.y * b.y);
		}

		/// <summary>
		/// 象限。A point on an axis gets the pair of quadrants that axis separates.
		/// </summary>
		public enum Quadrant
		{
			Origin,		// (0,0) どの象限でもない
			I,			// +x +y
			II,			// -x +y
			III,		// -x -y
			IV,			// +x -y
			IorII,		// +y axis
			IIIorIV,	// -y axis
			IorIV,		// +x axis
			IIorIII,	// -x axis
		}

		/// <summary>
		/// The quadrant of v. Coordinates are compared with zero exactly.
		/// </summary>
		public static Quadrant CheckQuadrant(Vector2 v)
		{
			if (v.x > 0)
			{
				if (v.y > 0) return Quadrant.I;
				if (v.y < 0) return Quadrant.IV;
				return Quadrant.IorIV;
			}
			if (v.x < 0)
			{
				if (v.y > 0) return Quadrant.II;
				if (v.y < 0) return Quadrant.III;
				return Quadrant.IIorIII;
			}
			if (v.y > 0) return Quadrant.IorII;
			if (v.y < 0) return Quadrant.IIIorIV;
			return Quadrant.Origin;
		}

		/// <summary>
		/// 内積。Only x and y are used; a Vector3 argument converts and loses its z. There is
		/// deliberately no Vector3 overload: calls mixing Vector3 and Vector2 would be ambiguous.
		/// </summary>
		public static float dotProduct(Vector2 a, Vector2 b)
		{
			return a.x * b.x + a.y * b.y;
		}

		/// <summary>
		/// x part of a vector of the given length pointing at direction degrees.
		/// </summary>
		public static float lengthdir_x(float length, float direction)
		{
			return length * (float)global::System.Math.Cos(direction * FDeg2Rad);
		}

		/// <summary>
		/// y part of a vector of the given length pointing at direction degrees (y up).
		/// </summary>
		public static float lengthdir_y(float length, float direction)
		{
			return length * (float)global::System.Math.Sin(direction * FDeg2Rad);
		}

		/// <summary>
		/// Direction from one point to another in degrees, in [0, 360). Equal points give 0.
		/// lengthdir_x/_y with this direction lead back from "from" to "to".
		/// </summary>
		public static float point_direction(Vector2 from, Vector2 to)
		{
			float deg = Mathf.Atan2(to.y - from.y, to.x - from.x) * FRad2Deg;
			if (deg < 0) deg += 360.0f;
			if (deg >= 360.0f) deg -= 360.0f;
			return deg;
		}

		/// <summary>
		/// 2直線の交点。Intersects the infinite lines a_start-a_end and b_start-b_end in the xy
		/// plane and writes the point to cross_point; z is taken along line a. Returns false and
		/// leaves cross_point unchanged when the lines are parallel or a line has no length.
		/// </summary>
		public static bool getCrossPoint(ref Vector3 cross_point, Vector3 a_start, Vector3 a_end, Vector3 b_start, Vector3 b_end)
		{
			float ax = a_end.x - a_start.x;
			float ay = a_end.y - a_start.y;
			float bx = b_end.x - b_start.x;
			float by = b_end.y - b_start.y;

			float denom = ax * by - ay * bx;
			if (global::System.Math.Abs(denom) < 1e-8f)
			{
				return false;
			}

			// Position along line a, 0 at a_start and 1 at a_end.
			float t = ((b_start.x - a_start.x) * by - (b_start.y - a_start.y) * bx) / denom;
			cross_point = new Vector3(
				a_start.x + ax * t,
				a_start.y + ay * t,
				a_start.z + (a_end.z - a_start.z) * t);
			return true;
		}

		private static float clamp01_(float rate)
		{
			if (rate < 0) return 0;
			if (rate > 1) return 1;
			return rate;
		}

		/// <summary>
		/// A float range. getValue() picks at random between the two ends; getValue(rate) goes
		/// from the first to the second as rate goes from 0 to 1. The first may be the larger one.
		/// </summary>
		public class MinMaxFloat
		{
			private readonly float mMin;
			private readonly float mMax;

			public MinMaxFloat(float value)
			{
				mMin = value;
				mMax = value;
			}
			public MinMaxFloat(float min, float max)
			{
				mMin = min;
				mMax = max;
			}

			// ランダム値
			public float getValue()
			{
				return Random.Range(mMin, mMax);
			}

			// 補間値 (rate is clamped to 0..1)
			public float getValue(float rate)
			{
				return mMin + (mMax - mMin) * clamp01_(rate);
			}
		}

		/// <summary>
		/// A Vector3 range (a box from min to max).
		/// </summary>
		public class MinMaxVector3
		{
			private readonly Vector3 mMin;
			private readonly Vector3 mMax;

			public MinMaxVector3(Vector3 value)
			{
				mMin = value;
				mMax = value;
			}
			public MinMaxVector3(Vector3 min, Vector3 max)
			{
				mMin = min;
				mMax = max;
			}

			/// <summary>
			/// Each component is picked at random on its own.
			/// </summary>
			public Vector3 getValue()
			{
				return new Vector3(
					Random.Range(mMin.x, mMax.x),
					Random.Range(mMin.y, mMax.y),
					Random.Range(mMin.z, mMax.z));
			}

			/// <summary>
			/// One random rate for all components, so the result stays on the line from min to
			/// max and a uniform scale stays uniform.
			/// </summary>
			public Vector3 getValueKeepScale()
			{
				float rate = Random.Range(0.0f, 1.0f);
				return new Vector3(
					mMin.x + (mMax.x - mMin.x) * rate,
					mMin.y + (mMax.y - mMin.y) * rate,
					mMin.z + (mMax.z - mMin.z) * rate);
			}
		}

		/// <summary>
		/// A colour fade from one colour to another.
		/// </summary>
		public class MinMaxColor
		{
			private readonly Color mFrom;
			private readonly Color mTo;

			public MinMaxColor(Color value)
			{
				mFrom = value;
				mTo = value;
			}
			public MinMaxColor(Color from, Color to)
			{
				mFrom = from;
				mTo = to;
			}

			// 補間色 (rate is clamped to 0..1)
			public Color getValue(float rate)
			{
				float t = clamp01_(rate);
				return new Color(
					mFrom.r + (mTo.r - mFrom.r) * t,
					mFrom.g + (mTo.g - mFrom.g) * t,
					mFrom.b + (mTo.b - mFrom.b) * t,
					mFrom.a + (mTo.a - mFrom.a) * t);
			}
		}
	}
}
