/*
 * Tests the Voxtral capture view model fed through CaptureSession, its handling of tokens that
 * split a UTF-8 character, and how CaptureTextBuilder splits Whisper segments into final and
 * pending text. Where a dispatcher thread is used, view-model state is read through
 * TestEnv.invoke, so each read runs on that thread after the work the capture already posted
 * there.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Dictation.ViewModels;
using EngineCommon.ViewModels;
using Voxtral;
using Voxtral.ViewModels;
using Whisper;
using Xunit;

namespace Dictation.Tests
{
	public class CaptureTests
	{
		static VoxtralCaptureVM voxtralCapture( Dispatcher dispatcher ) =>
			new VoxtralCaptureVM( dispatcher, new TextViewPrefsVM( eWordHighlight.Recent ), new LiveIndicatorVM( dispatcher, 750 ), new VoiceActivityStatusVM( dispatcher, 64 ) );

		[Fact]
		public async Task voxtralTrialCaptureFillsTheLiveSegmentThenItBecomesFinal()
		{
			var dispatcher = TestEnv.dispatcherThread();
			// The view model is created on the dispatcher thread so that it belongs to that
			// thread.
			var capture = TestEnv.invoke( dispatcher, () => voxtralCapture( dispatcher ) );
			// In UTF-8 " Grüße" is 8 bytes, and Transcribe cuts it into 3-byte tokens: the second
			// token ends on ß's lead byte, so it is reported as not valid UTF-8, and the third
			// token starts with ß's continuation byte.
			var transcribe = Voxtral.Library.loadModel( TestEnv.model( ("mic", "Grüße aus\nBerlin") ) );

			iLiveCaptureSession session = new CaptureSession( transcribe, new VoxtralCaptureOptions { captureSource = "mic" }, capture );
			await session.task;

			// mutableText.text holds the words before the most recent one, which is kept apart in
			// recentWord.
			Assert.Equal( (" Grüße aus", " Berlin"), TestEnv.invoke( dispatcher, () => (capture.mutableText.text, capture.mutableText.recentWord) ) );
			// clear returns the joined text as final and empties mutableText.
			var final = TestEnv.invoke( dispatcher, () => capture.clear() );
			Assert.Equal( " Grüße aus Berlin", final.text );
			Assert.True( capture.mutableText.isEmpty );
		}

		[Fact]
		public async Task disposingTheVoxtralSessionStopsTheCapture()
		{
			var dispatcher = TestEnv.dispatcherThread();
			var capture = TestEnv.invoke( dispatcher, () => voxtralCapture( dispatcher ) );
			var transcribe = Voxtral.Library.loadModel( TestEnv.model( ("mic", string.Join( " ", Enumerable.Repeat( "word", 100 ) )) ) );

			iLiveCaptureSession session = new CaptureSession( transcribe, new VoxtralCaptureOptions { captureSource = "mic" }, capture );
			session.Dispose();
			// WhenAny returns session.task only if the capture ends within the 1000 ms delay, so a
			// Dispose that does not stop the capture fails here.
			Assert.Same( session.task, await Task.WhenAny( session.task, Task.Delay( 1000 ) ) );
			Assert.True( TestEnv.invoke( dispatcher, () => capture.mutableText.isEmpty ) );
		}

		[Fact]
		public void characterSplitAcrossTokensShowsWholeInPendingWordAndAWordClearsIt()
		{
			// The sink is called directly on this thread's dispatcher, with no session or engine.
			var capture = voxtralCapture( Dispatcher.CurrentDispatcher );
			Voxtral.iCaptureSink sink = capture;
			var utf8 = Encoding.UTF8.GetBytes( " é" );

			// " é" is three bytes: the first token takes the space and é's lead byte, so validUTF8
			// is false.
			sink.textToken( new[] { utf8[ 0 ], utf8[ 1 ] }, 1, false );
			sink.textToken( new[] { utf8[ 2 ] }, 1, true );
			// Once the second byte arrives, pendingWord shows é whole.
			Assert.Equal( " é", capture.pendingWord );

			// A word clears the pending text and becomes recentWord.
			sink.word( utf8, new WordMetadata() );
			Assert.Equal( "", capture.pendingWord );
			Assert.Equal( " é", capture.mutableText.recentWord );
		}

		[Fact]
		public void textBuilderSplitsPendingFromFinalAndSkipsNonTextWords()
		{
			var words = new[] { " Hello", " [noise]", " wor", "ld" };
			var text = new StringBuilder();
			var infos = new WordInfo[ words.Length ];
			for( int i = 0; i < words.Length; i++ ) {
				// textLength uses the string length, which equals the byte count only because
				// every word is ASCII.
				infos[ i ] = new WordInfo { status = i == 1 ? WordStatus.Special : WordStatus.Regular, textOffset = text.Length, textLength = words[ i ].Length };
				text.Append( words[ i ] );
			}
			// Words 0 and 1 make the final segment; words 2 and 3 make the mutable one.
			var segments = new[] {
				new SegmentMetadata { mutable = false, wordBegin = 0, wordsCount = 2 },
				new SegmentMetadata { mutable = true, wordBegin = 2, wordsCount = 2 },
			};
			var pointers = new LiveCapturePointers( segments, infos, Encoding.UTF8.GetBytes( text.ToString() ) );
			var builder = new CaptureTextBuilder();

			var pending = builder.buildPending( pointers );
			// The mutable words " wor" and "ld" join into "world", with the leading space reported
			// as a flag; the final text drops the Special " [noise]" word.
			Assert.Equal( ("world", true), (pending.text, pending.leadingSpace) );
			Assert.Equal( " Hello", builder.buildFinal( pointers ) );
		}
	}
}
