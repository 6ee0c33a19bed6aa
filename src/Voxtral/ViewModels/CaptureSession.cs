/*
 * Runs one audio capture on a thread-pool task and stops it on Dispose by cancelling the token
 * that the capture view model's shouldCancel reads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Voxtral.ViewModels
{
	internal sealed class CaptureSession : EngineCommon.ViewModels.iLiveCaptureSession, IDisposable
	{
		readonly CancellationTokenSource cancelSource;

		public Task task { get; }

		public CaptureSession( iVoxtralTranscribe transcribe, VoxtralCaptureOptions options, VoxtralCaptureVM capture )
		{
			cancelSource = new CancellationTokenSource();
			// Set before the task starts, so the first shouldCancel check already sees this token.
			capture.setCancelToken( cancelSource.Token );

			task = Task.Run( () => transcribe.captureAudio( ref options, capture.sinkInterop ) );
		}

		void IDisposable.Dispose()
		{
			cancelSource.Cancel();
		}
	}
}
