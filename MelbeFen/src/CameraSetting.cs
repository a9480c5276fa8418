using UnityEngine;

namespace MelbeFen
{
	/// <summary>
	/// The camera's position: it follows Target at ChaseRate, stays between ScrollMin and ScrollMax,
	/// and shakes after setQuake. Framework applies it to the camera each frame.
	/// </summary>
	public static class CameraSetting
	{
		public static float			Zoom		{ get; set; } = 1.0f;
		public static GameObject	Target		{ get; set; }
		public static float			ChaseRate	{ get; set; } = 1.0f;

		// Fields, because MapMgr writes their x and y one by one.
		public static Vector2		ScrollMax	= new Vector2( float.MaxValue, float.MaxValue );
		public static Vector2		ScrollMin	= new Vector2( float.MinValue, float.MinValue );

		private static Vector3		sPosition	= Vector3.zero;
		private static float		sQuakePower;
		private static int			sQuakeFrame;
		private static int			sQuakeLength;

		public static void SetPosition( Vector3 pos )
		{
			sPosition = clamp_( pos );
		}

		public static Vector3 GetPosition()
		{
			return sPosition;
		}

		/// <summary>
		/// Shakes the camera by up to power units, fading out over time seconds.
		/// </summary>
		public static void setQuake( float power, float time )
		{
			sQuakePower		= power;
			sQuakeLength	= Mathf.FloorToInt( time * 30 );
			sQuakeFrame		= sQuakeLength;
		}

		/// <summary>
		/// One frame: chases the target and returns where the camera is drawn from, shake included.
		/// </summary>
		public static Vector3 update()
		{
			if ( Target ) {
				var pos = sPosition + ( Target.transform.position - sPosition ) * ChaseRate;
				pos.z = sPosition.z;
				sPosition = clamp_( pos );
			}

			var shake = Vector3.zero;
			if ( 0 < sQuakeFrame ) {
				var power = sQuakePower * sQuakeFrame / sQuakeLength;
				shake = new Vector3( Random.Range( -power, power ), Random.Range( -power, power ) );
				sQuakeFrame--;
			}
			return sPosition + shake;
		}

		private static Vector3 clamp_( Vector3 pos )
		{
			pos.x = Mathf.Min( Mathf.Max( pos.x, ScrollMin.x ), ScrollMax.x );
			pos.y = Mathf.Min( Mathf.Max( pos.y, ScrollMin.y ), ScrollMax.y );
			return pos;
		}
	}
}
