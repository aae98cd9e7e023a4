using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Diagnosis marks of a connection opened with DiagnosisEnabled=true: each mark is written to
	/// the log with the time since the previous one and the place that made it.
	/// </summary>
	internal sealed class OscarBenchmarkWatch
	{
		private readonly Stopwatch _watch = Stopwatch.StartNew();
		private long _lastTicks;

		public void Mark(string message, [CallerMemberName] string memberName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0)
		{
			long now = _watch.ElapsedTicks;
			double elapsedMs = (now - _lastTicks) * 1000.0 / Stopwatch.Frequency;
			_lastTicks = now;
			OscarLogger.LogDebug("[Diagnosis] +{0:F3} ms {1} ({2}:{3}) {4}", elapsedMs, memberName, Path.GetFileName(filePath ?? string.Empty), lineNumber, message);
		}
	}
}
