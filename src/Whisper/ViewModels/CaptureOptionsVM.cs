using EngineCommon;
using EngineCommon.ViewModels;
using Microsoft.Win32;

namespace Whisper.ViewModels
{
	/// <summary>Capture options of the Whisper engine: the capture source, saved in the registry.</summary>
	public sealed class CaptureOptionsVM : CaptureOptionsBaseVM
	{
		/// <param name="live">the options are for live capture, the only kind the engine offers here</param>
		public CaptureOptionsVM( RegistryKey registryKey, bool live ) : base( registryKey )
		{
		}

		/// <summary>The engine's live tokens filters: none, the stand-in engine applies none.</summary>
		public Capture.iLiveTokensFilter liveFilters => null;

		public void initialise( TranscribeEngine engine )
		{
			setCaptureSources( engine.whisper.listCaptureDevices() );
		}

		public CaptureOptions result()
		{
			return new CaptureOptions() { captureSource = selectedCaptureSource };
		}
	}
}
