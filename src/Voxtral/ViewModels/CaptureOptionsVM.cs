using EngineCommon;
using EngineCommon.ViewModels;
using Microsoft.Win32;

namespace Voxtral.ViewModels
{
	/// <summary>Capture options of the Voxtral engine: the capture source, saved in the registry.</summary>
	public sealed class CaptureOptionsVM : CaptureOptionsBaseVM
	{
		public CaptureOptionsVM( RegistryKey registryKey ) : base( registryKey )
		{
		}

		public void initialise( TranscribeEngine engine )
		{
			setCaptureSources( engine.voxtral.listCaptureDevices() );
		}

		public VoxtralCaptureOptions result()
		{
			return new VoxtralCaptureOptions() { captureSource = selectedCaptureSource };
		}
	}
}
