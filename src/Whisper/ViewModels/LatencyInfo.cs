using System;

namespace Whisper.ViewModels
{
	/// <summary>Latency of the live transcription, for views.</summary>
	public sealed class LatencyInfo
	{
		public string text { get; } = "n/a";

		public LatencyInfo() { }

		public LatencyInfo( in Whisper.LatencyInfo info )
		{
			text = $"{TimeSpan.FromTicks( info.delayTicks ).TotalSeconds:F2}s";
		}
	}
}
