/*
 * Receives callbacks from a live capture and republishes them as bindable properties on a WPF
 * dispatcher. onNewText splits the latest segments into pending text from mutable segments,
 * announced through PropertyChanged, and final text from immutable segments. The final text is
 * handed synchronously to the subclass's addFinalText on the dispatcher thread. Statistics are
 * kept in volatile fields and announced through notifyChanged, which posts to the dispatcher when
 * called from another thread. Cancelling is cooperative: stopCapture sets a flag that the capture
 * reads through shouldCancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using WhisperGUI;
using Whisper;
using static System.Net.Mime.MediaTypeNames;
using EngineCommon.ViewModels;
using Whisper.ViewModels;
using Whisper.Capture;

namespace Dictation.ViewModels
{
	public abstract class CaptureSink : iCaptureSink, INotifyPropertyChanged
	{
		readonly Dispatcher dispatcher;

		/// <summary>
		/// Volatile so that a write from the UI thread is seen by the thread polling shouldCancel.
		/// </summary>
		private volatile bool m_cancel;
		private readonly Action<string> pfnFinalText;

		public PendingText pendingText { get; private set; } = new PendingText();
		/// <summary>
		/// Each property's event args object is made once and reused for every notification of that
		/// property.
		/// </summary>
		readonly PropertyChangedEventArgs pceaPending = new( nameof( pendingText ) );

		readonly PropertyChangedEventArgs pceaLatency = new( nameof( latencyInfo ) );

		private volatile float m_gpuUtilisation;
		readonly PropertyChangedEventArgs pceaGpuLoad = new( nameof( gpuUtilisation ) );

		private volatile string m_inferenceTime = "n/a";
		readonly PropertyChangedEventArgs pceaInferenceTime = new( nameof( inferenceTime ) );


		readonly CaptureTextBuilder textBuilder = new();
		protected abstract void addFinalText( string text );


		public CaptureSink( Dispatcher dispatcher )
		{
			this.dispatcher = dispatcher;
			this.liveIndicator = new( dispatcher, 750 );
			this.voiceActivityStatus = new( dispatcher, 64 );
			this.latencyInfo = new();
			// Bound once so that onNewText passes the same delegate to dispatcher.Invoke on every
			// call.
			this.pfnFinalText = addFinalText;
		}

		protected void stopCapture()
		{
			m_cancel = true;
		}

		bool iCaptureSink.shouldCancel()
		{
			return m_cancel;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void notifyChanged( PropertyChangedEventArgs pcea )
		{
			// The handler is copied to a local so the null test and the call see the same
			// delegate.
			var pfn = PropertyChanged;
			if( pfn == null )
				return;
			if( false == dispatcher.CheckAccess() )
				dispatcher.BeginInvoke( pfn, this, pcea );
			else
				pfn( this, pcea );
		}

		void iCaptureSink.onNewText( in LiveCapturePointers pointers )
		{
			// Assigned on the calling thread; only the change notification is moved to the
			// dispatcher.
			pendingText = textBuilder.buildPending( pointers );
			notifyChanged( pceaPending );

			// Runs after buildPending because both share the builder's byte list, and each clears
			// it and turns it into a string before returning. Invoke, unlike BeginInvoke, blocks
			// the caller until addFinalText has run.
			var final = textBuilder.buildFinal( pointers );
			if( false == dispatcher.CheckAccess() )
				dispatcher.Invoke( pfnFinalText, final );
			else
				addFinalText( final );
		}

		void iCaptureSink.onVoiceActivity( ulong bitmap )
		{
			liveIndicator.postUpdate();
			voiceActivityStatus.onVoiceActivity( bitmap );
		}

		void iCaptureSink.latencyInfo( in Whisper.LatencyInfo info )
		{
			latencyInfo = new( info );
			notifyChanged( pceaLatency );
		}

		void iCaptureSink.gpuUtilisation( float percentage )
		{
			setGpuLoad( percentage );
		}

		void iCaptureSink.transcribeTime( long ticks )
		{
			setInferenceTime( ticks );
		}

		Whisper.Capture.iLiveTokensFilter iCaptureSink.liveFilter()
		{
			// Supplies no token filter.
			return null;
		}

		public LiveIndicatorVM liveIndicator { get; }
		public VoiceActivityStatusVM voiceActivityStatus { get; }

		public Whisper.ViewModels.LatencyInfo latencyInfo { get; private set; }

		public float gpuUtilisation => m_gpuUtilisation;

		private void setGpuLoad( float percentage )
		{
			Interlocked.Exchange( ref m_gpuUtilisation, percentage );
			notifyChanged( pceaGpuLoad );
		}

		public string inferenceTime => m_inferenceTime;

		/// <summary>
		/// Formats ticks as seconds with two decimals: 15,000,000 ticks is 1.5 s, which gives
		/// "1.50s". Zero or negative ticks give "n/a".
		/// </summary>
		private void setInferenceTime( long ticks )
		{
			string value;
			if( ticks > 0 ) {
				var seconds = TimeSpan.FromTicks( ticks ).TotalSeconds;
				value = $"{seconds:F2}s";
			}
			else {
				value = "n/a";
			}
			Interlocked.Exchange( ref m_inferenceTime, value );
			notifyChanged( pceaInferenceTime );
		}
	}

	/// <summary>
	/// Gathers the UTF-8 bytes of the selected words into one reused list and decodes them once. A
	/// character whose bytes are split across two words therefore still decodes as one.
	/// </summary>
	sealed class CaptureTextBuilder
	{
		readonly List<byte> bytes = new();
		readonly System.Text.Encoding encoding = System.Text.Encoding.UTF8;

		public PendingText buildPending( LiveCaptureSpans pointers )
		{
			bytes.Clear();

			foreach( ref readonly var segment in pointers.segments ) {
				if( false == segment.mutable )
					continue;
				addWords( pointers, segment );
			}

			var span = Net4Compat.span( bytes );
			bool leadingSpace = false;
			// A single leading space byte is stripped and recorded as a flag instead: the bytes "
			// hello" give "hello" with leadingSpace set to true.
			if( false == span.IsEmpty && span[0] == ' ' ) {
				leadingSpace = true;
				span = span.Slice( 1 );
			}

			return new PendingText( createString( span ), leadingSpace );
		}

		public string buildFinal( LiveCaptureSpans pointers )
		{
			bytes.Clear();

			foreach( ref readonly var segment in pointers.segments ) {
				if( segment.mutable )
					continue;
				addWords( pointers, segment );
			}

			return createString( Net4Compat.span( bytes ) );
		}

		private void addWords( in LiveCaptureSpans pointers, in SegmentMetadata segment )
		{
			var words = pointers.words;
			// Checked arithmetic throws OverflowException instead of wrapping when wordBegin plus
			// wordsCount exceeds int range.
			for( int w = segment.wordBegin, wEnd = checked( segment.wordBegin + segment.wordsCount ); w < wEnd; w = checked( w + 1 ) ) {
				// Only words with Regular status add their text.
				if( words[w].status != WordStatus.Regular )
					continue;
				Net4Compat.AddRange( bytes, pointers.wordText( w ) );
			}
		}

		private string createString( in ReadOnlySpan<byte> span )
		{
			// An empty buffer gives string.Empty without calling the decoder.
			if( span.IsEmpty )
				return string.Empty;
			return Net4Compat.GetString( encoding, span );
		}
	}
}
