using UnityEngine;

namespace MelbeFen.Util
{
	/// <summary>
	/// 汎用変数。One value of int, float, bool, string, Vector2 or Color, used to pass a named
	/// setting between the editor windows and the map objects (getParam / setParam). A getter
	/// returns the stored value when the kind matches; int and float convert to each other, and any
	/// other mismatch (or an empty Param) gives the type's default.
	/// </summary>
	public class Param
	{
		private readonly object mValue = null;

		// 空の値
		public Param()
		{
		}
		public Param(int value)
		{
			mValue = value;
		}
		public Param(float value)
		{
			mValue = value;
		}
		public Param(bool value)
		{
			mValue = value;
		}
		public Param(string value)
		{
			mValue = value;
		}
		public Param(Vector2 value)
		{
			mValue = value;
		}
		public Param(Color value)
		{
			mValue = value;
		}

		public int IntValue
		{
			get
			{
				if (mValue is int i) return i;
				// Truncated toward zero, as a cast does.
				if (mValue is float f) return (int)f;
				return 0;
			}
		}
		public float FloatValue
		{
			get
			{
				if (mValue is float f) return f;
				if (mValue is int i) return i;
				return 0.0f;
			}
		}
		public bool BoolValue
		{
			get
			{
				if (mValue is bool b) return b;
				return false;
			}
		}
		public string StringValue
		{
			get
			{
				return mValue as string;
			}
		}
		public Vector2 Vector2Value
		{
			get
			{
				if (mValue is Vector2 v) return v;
				return Vector2.zero;
			}
		}
		public Color ColorValue
		{
			get
			{
				if (mValue is Color c) return c;
				return default(Color);
			}
		}
	}
}
