using System;
using System.Diagnostics;
using Logger = MelbeFen.Debug.Logger;

namespace MelbeFen.Util
{
	/// <summary>
	/// 処理時間計測。Starts timing when created and logs "label : N.NNNms" through Logger.AddLog
	/// when disposed, so a using block measures its body. Only the first Dispose logs.
	/// </summary>
	public class ScopedStopWatch : IDisposable
	{
		private readonly string mLabel;
		private readonly Stopwatch mWatch;
		private bool mIsDisposed = false;

		public ScopedStopWatch(string label)
		{
			mLabel = label;
			mWatch = Stopwatch.StartNew();
		}

		public void Dispose()
		{
			if (mIsDisposed) return;
			mIsDisposed = true;

			mWatch.Stop();
			Logger.AddLog("StopWatch", mLabel + " : " + mWatch.Elapsed.TotalMilliseconds.ToString("F3") + "ms");
		}
	}
}
