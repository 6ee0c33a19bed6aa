using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Dictation.ViewModels;
using EngineCommon.ViewModels;
using WhisperGUI;

namespace Whisper.ViewModels
{
	/// <summary>
	/// Trial capture on the capture page: shows the transcribed text, the last maxChars of it, and
	/// the pending text after it.
	/// </summary>
	public sealed class LiveCaptureVM : PropertyChangedBase
	{
		readonly Dispatcher dispatcher;
		readonly int maxChars;

		/// <param name="filters">the engine's live tokens filters; CaptureSink hands the engine none</param>
		public LiveCaptureVM( Dispatcher dispatcher, Capture.iLiveTokensFilter filters, int maxChars )
		{
			this.dispatcher = dispatcher;
			this.maxChars = maxChars;
		}

		/// <summary>The final text</summary>
		public string text { get; private set; } = string.Empty;
		/// <summary>The text that may still change</summary>
		public string pending { get; private set; } = string.Empty;

		/// <summary>Starts capturing on a worker thread; disposing the session cancels it.</summary>
		/// <param name="finalText">also receives each final text when not null</param>
		public iLiveCaptureSession startCapture( iWhisperTranscribe transcribe, CaptureOptions options, Action<string> finalText )
		{
			return new Session( this, transcribe, options, finalText );
		}

		void addFinalText( string final )
		{
			text += final;
			if( text.Length > maxChars )
				text = text.Substring( text.Length - maxChars );
			NotifyOfPropertyChange( nameof( text ) );
		}

		void setPending( PendingText pt )
		{
			pending = pt.leadingSpace ? " " + pt.text : pt.text;
			NotifyOfPropertyChange( nameof( pending ) );
		}

		sealed class Session : CaptureSink, iLiveCaptureSession
		{
			readonly LiveCaptureVM owner;
			readonly Action<string> finalText;

			public Task task { get; }

			public Session( LiveCaptureVM owner, iWhisperTranscribe transcribe, CaptureOptions options, Action<string> finalText ) : base( owner.dispatcher )
			{
				this.owner = owner;
				this.finalText = finalText;
				// CaptureSink raises this on the dispatcher thread.
				PropertyChanged += ( sender, e ) => {
					if( e.PropertyName == nameof( pendingText ) )
						owner.setPending( pendingText );
				};
				task = Task.Run( () => transcribe.captureAudio( options, this ) );
			}

			protected override void addFinalText( string text )
			{
				owner.addFinalText( text );
				finalText?.Invoke( text );
			}

			public void Dispose() => stopCapture();
		}
	}
}
