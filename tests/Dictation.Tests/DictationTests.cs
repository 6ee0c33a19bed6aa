/*
 * Runs the Whisper engine's captureAudio directly on the test thread, with a CaptureVM as the
 * sink, and checks where final text goes: into the focused edit control, or into the toolbar's
 * buffer once typing has failed.
 */
using System.Text;
using System.Windows.Threading;
using Dictation.ViewModels;
using UIAutomationClient;
using Whisper;
using Xunit;

namespace Dictation.Tests
{
	/// <summary>
	/// The Whisper toolbar's capture. Its own worker stops at once on a missing source; the engine
	/// then calls the capture on this thread, the dispatcher's, because Mono's dispatcher takes no
	/// calls from other threads.
	/// </summary>
	[Collection( "UI Automation desktop" )]
	public class DictationTests
	{
		public DictationTests() => ComRelease.apply();

		sealed class Toolbar : iDictationVM
		{
			public readonly StringBuilder buffer = new StringBuilder();
			/// <summary>
			/// Any buffered text counts as a failure.
			/// </summary>
			public bool textFailed => buffer.Length != 0;
			public void addBufferedText( string text ) => buffer.Append( text );
			public Automation automation { get; } = new Automation();
		}

		static (iWhisperTranscribe, CaptureVM) capture( Toolbar toolbar, string text )
		{
			var transcribe = Whisper.Library.loadModel( TestEnv.model( ("mic", text) ) );
			// DictationConfig(~0u) sets every bit of the destination mask, so every destination
			// type is allowed.
			return (transcribe, new CaptureVM( Dispatcher.CurrentDispatcher, new TextOutput( new DictationConfig( ~0u ) ), transcribe, new CaptureOptions(), toolbar ));
		}

		static readonly CaptureOptions mic = new CaptureOptions { captureSource = "mic" };

		[Fact]
		public void finalTextIsTypedIntoTheFocusedControl()
		{
			var control = TextOutputTests.edit( "" );
			CUIAutomation.focusedElement = control;
			var toolbar = new Toolbar();
			var (transcribe, vm) = capture( toolbar, "Hello world. [noise] Bye" );

			// captureAudio returns after the last word. The Special " [noise]" word is dropped,
			// and "Bye" becomes final when the audio ends.
			transcribe.captureAudio( mic, vm );
			Assert.Equal( " Hello world. Bye", control.value );
			Assert.False( toolbar.textFailed );
		}

		[Fact]
		public void textThatFailsAndAllAfterItGoToTheBuffer()
		{
			var control = TextOutputTests.edit( "" );
			// With no focused element, the first capture's text cannot be typed.
			CUIAutomation.focusedElement = null;
			var toolbar = new Toolbar();
			var (transcribe, vm) = capture( toolbar, "Hello world." );
			transcribe.captureAudio( mic, vm );

			CUIAutomation.focusedElement = control;
			transcribe.captureAudio( mic, vm );
			// The second capture has a focused control again, yet its text also goes to the
			// buffer: after one failure, all later text does too.
			Assert.Equal( " Hello world. Hello world.", toolbar.buffer.ToString() );
			Assert.Equal( "", control.value );
		}
	}
}
