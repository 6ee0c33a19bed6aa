// Stand-in for the maker's native Whisper engine, which can't be had here. It "transcribes" the
// .txt files beside the model file (see Microphones): each word becomes a transcribed word, and a
// segment is finalised at the end of a sentence or a line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using EngineCommon;

namespace Whisper
{
	public static class Library
	{
		/// <summary>Throws FileNotFoundException for a missing model file.</summary>
		public static iWhisperTranscribe loadModel( string path ) => new Transcribe( new Microphones( path ) );
	}

	public interface iWhisperTranscribe : IDisposable
	{
		/// <summary>Names of the capture devices.</summary>
		string[] listCaptureDevices();
		/// <summary>Returns when the sink asks to cancel or the audio ends.</summary>
		void captureAudio( in CaptureOptions options, iCaptureSink sink );
	}

	/// <summary>The chosen capture source.</summary>
	public struct CaptureOptions : EngineCaptureOptions
	{
		public string captureSource;
	}

	public interface iCaptureSink
	{
		bool shouldCancel();
		void onNewText( in LiveCapturePointers pointers );
		void onVoiceActivity( ulong bitmap );
		void latencyInfo( in LatencyInfo info );
		void gpuUtilisation( float percentage );
		void transcribeTime( long ticks );
		Capture.iLiveTokensFilter liveFilter();
	}

	public struct LatencyInfo
	{
		/// <summary>How late the text came after its audio, in ticks.</summary>
		public long delayTicks;
	}

	public enum WordStatus : byte
	{
		Regular,
		/// <summary>A non-text token, such as a noise marker in brackets.</summary>
		Special,
	}

	public struct WordInfo
	{
		public WordStatus status;
		public int textOffset, textLength;
	}

	public struct SegmentMetadata
	{
		/// <summary>True for the unfinished segment, which may still change.</summary>
		public bool mutable;
		public int wordBegin, wordsCount;
	}

	/// <summary>What one onNewText call carries, as arrays.</summary>
	public readonly struct LiveCapturePointers
	{
		public readonly SegmentMetadata[] segments;
		public readonly WordInfo[] words;
		public readonly byte[] text;

		public LiveCapturePointers( SegmentMetadata[] segments, WordInfo[] words, byte[] text )
		{
			this.segments = segments;
			this.words = words;
			this.text = text;
		}

		public static implicit operator LiveCaptureSpans( in LiveCapturePointers p ) => new LiveCaptureSpans( p.segments, p.words, p.text );
	}

	public readonly ref struct LiveCaptureSpans
	{
		public readonly ReadOnlySpan<SegmentMetadata> segments;
		public readonly ReadOnlySpan<WordInfo> words;
		readonly ReadOnlySpan<byte> text;

		public LiveCaptureSpans( SegmentMetadata[] segments, WordInfo[] words, byte[] text )
		{
			this.segments = segments;
			this.words = words;
			this.text = text;
		}

		/// <summary>UTF-8 text of a word.</summary>
		public ReadOnlySpan<byte> wordText( int i ) => text.Slice( words[ i ].textOffset, words[ i ].textLength );
	}

	sealed class Transcribe : iWhisperTranscribe
	{
		readonly Microphones microphones;

		public Transcribe( Microphones microphones ) => this.microphones = microphones;

		public string[] listCaptureDevices() => microphones.list();

		public void Dispose() { }

		public void captureAudio( in CaptureOptions options, iCaptureSink sink )
		{
			var finals = new List<List<string>>();
			var current = new List<string>();
			ulong voice = 0;
			var due = DateTime.UtcNow;
			foreach( var word in microphones.words( options.captureSource ) ) {
				due += Microphones.wordInterval;
				if( !Microphones.pace( due, sink.shouldCancel ) )
					return;
				var watch = Stopwatch.StartNew();
				current.Add( word );
				voice = ( voice << 1 ) | 1;
				sink.onVoiceActivity( voice );
				var last = word[ word.Length - 1 ];
				if( last == '.' || last == '?' || last == '!' ) {
					finals.Add( current );
					current = new List<string>();
				}
				sink.onNewText( pointers( finals, current ) );
				finals.Clear();
				sink.transcribeTime( watch.Elapsed.Ticks );
				sink.latencyInfo( new LatencyInfo { delayTicks = ( DateTime.UtcNow - due ).Ticks } );
			}
			// The audio ended: what is left becomes final.
			if( current.Count > 0 ) {
				finals.Add( current );
				sink.onNewText( pointers( finals, new List<string>() ) );
			}
		}

		/// <summary>The finalised segments, then the unfinished one when it has words.</summary>
		static LiveCapturePointers pointers( List<List<string>> finals, List<string> current )
		{
			var segments = new List<SegmentMetadata>();
			var words = new List<WordInfo>();
			var text = new List<byte>();
			void add( List<string> segment, bool mutable )
			{
				segments.Add( new SegmentMetadata { mutable = mutable, wordBegin = words.Count, wordsCount = segment.Count } );
				foreach( var w in segment ) {
					var bytes = Encoding.UTF8.GetBytes( w );
					var special = w.StartsWith( " [" ) && w.EndsWith( "]" );
					words.Add( new WordInfo { status = special ? WordStatus.Special : WordStatus.Regular, textOffset = text.Count, textLength = bytes.Length } );
					text.AddRange( bytes );
				}
			}
			foreach( var s in finals )
				add( s, false );
			if( current.Count > 0 )
				add( current, true );
			return new LiveCapturePointers( segments.ToArray(), words.ToArray(), text.ToArray() );
		}
	}
}

namespace Whisper.Capture
{
	/// <summary>The engine's extension point for filtering live tokens; the stand-in applies none.</summary>
	public interface iLiveTokensFilter { }
}
