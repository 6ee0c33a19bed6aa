// Stand-in for the maker's native Voxtral engine, which can't be had here. It "transcribes" the
// .txt files beside the model file (see Microphones): each word arrives as text tokens of a few
// bytes, which may split a character, then as the whole word.
using System;
using System.Diagnostics;
using System.Text;
using EngineCommon;

namespace Voxtral
{
	public static class Library
	{
		/// <summary>Throws FileNotFoundException for a missing model file.</summary>
		public static iVoxtralTranscribe loadModel( string path ) => new Transcribe( new Microphones( path ) );
	}

	public interface iVoxtralTranscribe : IDisposable
	{
		/// <summary>Names of the capture devices.</summary>
		string[] listCaptureDevices();
		/// <summary>Returns when the sink asks to cancel or the audio ends.</summary>
		void captureAudio( ref VoxtralCaptureOptions options, iCaptureSinkInterop sink );
	}

	/// <summary>The chosen capture source.</summary>
	public struct VoxtralCaptureOptions : EngineCaptureOptions
	{
		public string captureSource;
	}

	/// <summary>Metadata of a transcribed word.</summary>
	public struct WordMetadata
	{
		/// <summary>Number of text tokens the word was made of.</summary>
		public int tokens;
	}

	public struct LiveSessionPerf
	{
		/// <summary>Seconds of audio captured and words transcribed so far.</summary>
		public double audioSeconds;
		public int words;
	}

	public interface iCaptureSink
	{
		bool shouldCancel { get; }
		void word( ReadOnlySpan<byte> utf8, in WordMetadata meta );
		void textToken( ReadOnlySpan<byte> utf8, float prob, bool validUTF8 );
		void onVoiceActivity( ulong bitmap );
		void performanceInfo( in LiveSessionPerf lsp );
	}

	/// <summary>The form of the sink the engine calls across its boundary.</summary>
	public interface iCaptureSinkInterop
	{
		bool shouldCancel();
		void word( byte[] utf8, in WordMetadata meta );
		void textToken( byte[] utf8, float prob, bool validUTF8 );
		void onVoiceActivity( ulong bitmap );
		void performanceInfo( in LiveSessionPerf lsp );
	}

	public static class CaptureSinkAdapter
	{
		public static iCaptureSinkInterop interopSink( iCaptureSink sink ) => new Adapter( sink );

		sealed class Adapter : iCaptureSinkInterop
		{
			readonly iCaptureSink sink;
			public Adapter( iCaptureSink sink ) => this.sink = sink;
			public bool shouldCancel() => sink.shouldCancel;
			public void word( byte[] utf8, in WordMetadata meta ) => sink.word( utf8, meta );
			public void textToken( byte[] utf8, float prob, bool validUTF8 ) => sink.textToken( utf8, prob, validUTF8 );
			public void onVoiceActivity( ulong bitmap ) => sink.onVoiceActivity( bitmap );
			public void performanceInfo( in LiveSessionPerf lsp ) => sink.performanceInfo( lsp );
		}
	}

	sealed class Transcribe : iVoxtralTranscribe
	{
		/// <summary>Bytes per text token.</summary>
		const int tokenBytes = 3;
		readonly Microphones microphones;

		public Transcribe( Microphones microphones ) => this.microphones = microphones;

		public string[] listCaptureDevices() => microphones.list();

		public void Dispose() { }

		public void captureAudio( ref VoxtralCaptureOptions options, iCaptureSinkInterop sink )
		{
			var watch = Stopwatch.StartNew();
			var perf = new LiveSessionPerf();
			ulong voice = 0;
			var due = DateTime.UtcNow;
			foreach( var word in microphones.words( options.captureSource ) ) {
				due += Microphones.wordInterval;
				if( !Microphones.pace( due, sink.shouldCancel ) )
					return;
				voice = ( voice << 1 ) | 1;
				sink.onVoiceActivity( voice );
				var utf8 = Encoding.UTF8.GetBytes( word );
				var meta = new WordMetadata();
				for( int i = 0; i < utf8.Length; i += tokenBytes, meta.tokens++ ) {
					var piece = new byte[ Math.Min( tokenBytes, utf8.Length - i ) ];
					Array.Copy( utf8, i, piece, 0, piece.Length );
					// A piece ends on a character boundary unless the next byte continues a character.
					bool valid = i + piece.Length == utf8.Length || ( utf8[ i + piece.Length ] & 0xC0 ) != 0x80;
					sink.textToken( piece, 1, valid );
				}
				sink.word( utf8, meta );
				perf.words++;
				perf.audioSeconds = watch.Elapsed.TotalSeconds;
				sink.performanceInfo( perf );
			}
		}
	}
}
