/*
 * Runs one dictation capture: the constructor starts audio capture on a background task with this
 * object as sink, finished words are decoded and delivered to the text output on the UI thread,
 * and stopCapture raises the flag that shouldCancel reports.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Dictation;
using Dictation.ViewModels;
using EngineCommon.ViewModels;
using Voxtral.Views;

namespace Voxtral.ViewModels
{
	public sealed class CaptureVM : CaptureBaseVM, iCaptureVM, IDisposable
	{
		readonly Dispatcher dispatcher;
		readonly Action<string> pfnAddWord;
		readonly TextOutput textOutput;
		readonly Task task;
		readonly DictationVM dictation;
		readonly iVoxtralTextView textView;
		/// <summary>
		/// Volatile because stopCapture writes it while the capture task reads it through
		/// shouldCancel.
		/// </summary>
		volatile bool m_cancel;

		internal CaptureVM( Dispatcher dispatcher, TextOutput textOutput, iVoxtralTranscribe transcribe,
			VoxtralCaptureOptions options, DictationVM dictation ) : 
			base( dispatcher, dictation.liveIndicator, dictation.voiceActivity )
		{
			this.textOutput = textOutput;
			this.dictation = dictation;
			this.dispatcher = dispatcher;
			pfnAddWord = addWord;
			textView = dictation.textView;

			task = Task.Run( () => transcribe.captureAudio( ref options, CaptureSinkAdapter.interopSink( this ) ) );
		}

		public async Task<bool> stopCapture()
		{
			m_cancel = true;
			var timeout = Task.Delay( 5000 );
			
			// Waits at most five seconds; on timeout it returns false and the task keeps running.
			await Task.WhenAny( task, timeout );

			if ( task.IsCompleted )
			{
				try
				{
					// Rethrows the task's failure; cancellation is swallowed and skips the clear,
					// other exceptions reach the caller.
					await task;

					await Dispatcher.Yield( DispatcherPriority.Background );

					this.clear();
					textView.clearWords();
				}
				catch ( OperationCanceledException ) {}

				return true;
			}

			return false;
		}

		protected override bool shouldCancel => m_cancel;

		protected override void addWord( ReadOnlySpan<byte> utf8, in WordMetadata meta )
		{
			// Decoded here because the span cannot be captured for the queued call.
			string text = Encoding.UTF8.GetString( utf8 );

			if ( false == dispatcher.CheckAccess() )
			{
				dispatcher.BeginInvoke( pfnAddWord, text );
				return;
			}

			addWord( text );
		}

		void addWord( string text )
		{
			iDictationVM vm = dictation;
			bool buffered;

			if ( vm.textFailed )
			{
				vm.addBufferedText( text );
				buffered = true;
			}
			else if ( textOutput.tryAddText( vm.automation, text ) == null )
			{
				buffered = false;
			}
			else
			{
				vm.addBufferedText( text );
				buffered = true;
			}

			textView.addFinalWord( text, buffered );
		}

		public void Dispose()
		{
			textOutput.Dispose();
		}
	}
}
