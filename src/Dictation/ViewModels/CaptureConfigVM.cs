/*
 * Drives a capture configuration step whose outcome is delivered through a TaskCompletionSource:
 * the caller awaits the task, which gets the chosen capture options on Next, null on Back, and is
 * cancelled by Cancel or Dispose. While the step is open, the user can run a trial live capture
 * through startCapture. handleSession then waits for that session and restores the button and
 * state however it ended. Next and Back first stop any running session and wait for it, then save
 * preferences to the owner's registry key before completing the task.
 */
using Dictation.Views;
using EngineCommon;
using EngineCommon.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WhisperGUI;
using static System.Net.Mime.MediaTypeNames;

namespace Dictation.ViewModels
{
	public sealed class CaptureConfigVM : PropertyChangedBase, iCaptureConfigVM, IDisposable
	{
		readonly MainWindowVM owner;

		readonly Whisper.iWhisperTranscribe transcribe;

		internal Window window => owner.window;

		public string captureButtonText { get; private set; } = "Capture";

		internal CaptureConfigVM( MainWindowVM owner, EngineCommon.TranscribeEngine engine )
		{
			this.owner = owner;
			this.transcribe = engine.whisper;
			// Created before anything else so the task can be handed out at once; every exit path
			// completes it with a TrySet call, so only the first exit counts.
			this.tcsResult = new TaskCompletionSource<EngineCaptureOptions>();

			captureOptions = new( owner.registryKey, true );
			// Depends on captureOptions, which must be constructed on the line above because its
			// liveFilters are passed in here.
			liveCapture = new( window.Dispatcher, captureOptions.liveFilters, 65536 );
			performanceStats = new( window.Dispatcher );

			captureOptions.initialise( engine );
			captureOptions.state = eLiveCaptureState.Ready;
			captureButtonEnabled = true;

			// Read under the same value name that savePreferences writes, so the choice persists
			// between runs.
			skipCaptureConfig = RegistryExt.getBool( owner.registryKey, nameof( skipCaptureConfig ) );
		}

		Task<EngineCaptureOptions> iCaptureConfigVM.task => tcsResult.Task;

		public bool captureButtonEnabled { get; private set; }

		public Whisper.ViewModels.CaptureOptionsVM captureOptions { get; }

		public Whisper.ViewModels.LiveCaptureVM liveCapture { get; private set; }

		internal iLiveCaptureSession session { get; private set; }

		public PerformanceStatsVM performanceStats { get; }

		public bool skipCaptureConfig { get; set; }

		private readonly TaskCompletionSource<EngineCaptureOptions> tcsResult;

		/// <summary>
		/// Checks run in order and stop at the first failure, showing a message and returning null
		/// with the state left at Ready. On success it marks the state Running and relabels the
		/// button Stop. It then saves the options and starts handleSession without awaiting it.
		/// </summary>
		public iLiveCaptureSession startCapture()
		{
			if( captureOptions == null ) {
				MessageBox.Show( window, "Model is not initialized", "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Stop );
				return null;
			}
			if( captureOptions.captureSources.Length == 0 ) {
				MessageBox.Show( window, "This computer doesn't have any microphones", "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Warning );
				return null;
			}
			if( transcribe == null ) {
				MessageBox.Show( window, "Model is not loaded", "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Warning );
				return null;
			}

			var error = captureOptions.validate();
			if( error != null ) {
				MessageBox.Show( window, error, "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Information );
				return null;
			}

			iLiveCaptureSession session;
			// An exception from building the options or starting the session is shown as a message
			// and treated like a failed check.
			try {
				Whisper.CaptureOptions options = captureOptions.result();
				session = liveCapture.startCapture( transcribe, options, null );
			}
			catch( Exception e ) {
				MessageBox.Show( window, e.Message, "Unable to start the capture",  MessageBoxButton.OK, MessageBoxImage.Warning );
				return null;
			}

			captureOptions.state = eLiveCaptureState.Running;
			captureButtonText = "Stop";
			this.session = session;
			Refresh();

			captureOptions.save();

			handleSession( session );

			return session;
		}

		/// <summary>
		/// Dereferences session with no null check, so callers test for it first, as the view and
		/// stopCaptureAsync do. The button stays disabled until handleSession re-enables it after
		/// the session task ends.
		/// </summary>
		public void stopCapture()
		{
			captureButtonEnabled = false;
			NotifyOfPropertyChange( nameof( captureButtonEnabled ) );
			session.Dispose();
		}

		private async void handleSession( iLiveCaptureSession session )
		{
			try {
				await Task.Delay( 10 );
				await session.task;
			}
			catch {
			}
			finally {
				this.session = null;
				captureOptions.state = eLiveCaptureState.Ready;
				captureButtonText = "Capture";
				captureButtonEnabled = true;
				Refresh();
			}
		}

		internal bool disposed { get; private set; }

		/// <summary>
		/// Cancels the result task only if no result was set yet; TrySetCanceled does nothing
		/// otherwise.
		/// </summary>
		public void Dispose()
		{
			disposed = true;
			session?.Dispose();
			tcsResult.TrySetCanceled();
		}

		internal void actCancel()
		{
			tcsResult.TrySetCanceled();
		}

		/// <summary>
		/// Returns true when nothing is running or the session ends cleanly. If awaiting it throws,
		/// including on cancellation, the result task is faulted with that exception and false
		/// tells the caller not to complete it again.
		/// </summary>
		async Task<bool> stopCaptureAsync()
		{
			var task = session?.task;
			if( task == null )
				return true;
			stopCapture();
			try {
				await task;
				return true;
			}
			catch( Exception e ) {
				tcsResult.TrySetException( e );
				return false;
			}
		}

		void savePreferences()
		{
			captureOptions.save();
			RegistryExt.setBool( owner.registryKey, nameof( skipCaptureConfig ), skipCaptureConfig );
		}

		internal async void actNext()
		{
			// Options are read before the session is stopped and awaited.
			var options = captureOptions.result();
			if( false == await stopCaptureAsync() )
				return;
			savePreferences();
			tcsResult.TrySetResult( options );
		}

		internal async void actBack()
		{
			if( false == await stopCaptureAsync() )
				return;
			savePreferences();
			tcsResult.TrySetResult( null );
		}

		bool iCaptureConfigVM.canSkip()
		{
			// Skipping needs both the saved opt-out and a selected capture source.
			return skipCaptureConfig && captureOptions.selectedCaptureSource != null;
		}

		EngineCaptureOptions iCaptureConfigVM.result()
		{
			Whisper.CaptureOptions options = captureOptions.result();
			return options; // upcast 
		}

		UserControl iCaptureConfigVM.createView()
		{
			return new CaptureConfigView();
		}
	}
}
