using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using Dictation.Views;
using Whisper;

namespace Dictation.ViewModels
{
	/// <summary>Dictation with the Whisper engine.</summary>
	public sealed class DictationVM : DictationBaseVM, iDictationTask
	{
		readonly iWhisperTranscribe transcribe;
		readonly CaptureOptions captureOptions;

		internal DictationVM( MainWindowVM owner, iWhisperTranscribe transcribe, in CaptureOptions capture, in DictationConfig dict )
			: base( owner, dict )
		{
			this.transcribe = transcribe;
			captureOptions = capture;
		}

		internal override iCaptureVM startCapture( TextOutput textOutput )
		{
			return new CaptureVM( owner.dispatcher, textOutput, transcribe, captureOptions, this );
		}

		UserControl iDictationTask.createView() => new DictationView();
	}

	/// <summary>
	/// Runs one dictation capture and types each final text into the focused application, buffering
	/// the text that could not be typed.
	/// </summary>
	public sealed class CaptureVM : CaptureSink, iCaptureVM
	{
		readonly TextOutput textOutput;
		readonly iDictationVM dictation;
		readonly Task task;

		internal CaptureVM( Dispatcher dispatcher, TextOutput textOutput, iWhisperTranscribe transcribe, CaptureOptions options, iDictationVM dictation )
			: base( dispatcher )
		{
			this.textOutput = textOutput;
			this.dictation = dictation;
			task = Task.Run( () => transcribe.captureAudio( options, this ) );
		}

		async Task<bool> iCaptureVM.stopCapture()
		{
			stopCapture();
			// Waits at most 5 seconds for the capture to end.
			await Task.WhenAny( task, Task.Delay( 5000 ) );
			if( !task.IsCompleted )
				return false;
			await task;
			return true;
		}

		/// <summary>Called on the dispatcher thread.</summary>
		protected override void addFinalText( string text )
		{
			if( text.Length == 0 )
				return;
			// After one failed attempt, all later text goes to the buffer, keeping it in order.
			if( dictation.textFailed || textOutput.tryAddText( dictation.automation, text ) != null )
				dictation.addBufferedText( text );
		}

		public void Dispose() => textOutput.Dispose();
	}
}
