using System;
using System.Threading.Tasks;

namespace EngineCommon.ViewModels
{
	/// <summary>A running capture; its task ends with the capture, and disposing stops it.</summary>
	public interface iLiveCaptureSession : IDisposable
	{
		Task task { get; }
	}

	public enum eLiveCaptureState
	{
		Ready,
		Running,
		Capturing,
	}

	/// <summary>Performance of a live session; livePerfUpdated is raised on the dispatcher thread.</summary>
	public interface iLivePerformance
	{
		Voxtral.LiveSessionPerf liveSessionPerf { get; }
		event Action livePerfUpdated;
	}
}
