namespace MelbeFen.Util
{
	/// <summary>
	/// A value that may not have been set yet. It starts invalid and becomes valid on the first
	/// assignment to Value. Reading Value while invalid gives default(T).
	/// </summary>
	public class Optional<T>
	{
		private T mValue = default(T);

		// 値が設定済みか
		public bool IsValid { get; private set; } = false;

		public T Value
		{
			get
			{
				return mValue;
			}
			set
			{
				mValue = value;
				IsValid = true;
			}
		}
	}
}
