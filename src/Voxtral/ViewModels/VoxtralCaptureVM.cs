/*
 * Capture view model whose finished words go into a mutable text segment, with cancellation driven
 * by a token supplied from outside through setCancelToken.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using EngineCommon.ViewModels;

namespace Voxtral.ViewModels
{
	public sealed class VoxtralCaptureVM : CaptureBaseVM
	{
		internal readonly iCaptureSinkInterop sinkInterop;
		/// <summary>
		/// Stays default until setCancelToken is called, so shouldCancel reports false before that.
		/// </summary>
		CancellationToken cancelToken;
		
		internal iMutableTextSegment mutableText { get; }

		internal void setCancelToken( CancellationToken token )
		{
			cancelToken = token;
		}

		internal VoxtralCaptureVM( Dispatcher dispatcher, TextViewPrefsVM textPrefs, 
			LiveIndicatorVM liveIndicator, VoiceActivityStatusVM voiceActivity ) : base( dispatcher, liveIndicator, voiceActivity )
		{
			sinkInterop = CaptureSinkAdapter.interopSink( this );
			mutableText = TextSegments.createSegment( textPrefs, dispatcher );
		}

		/// <summary>
		/// Runs the base reset, then returns an immutable copy of the text so far, or null when it
		/// was empty, and empties the segment.
		/// </summary>
		internal iTextSegmentBase clear()
		{
			base.clear();
			iTextSegmentBase tsb = null;

			if ( false == mutableText.isEmpty )
			{
				tsb = mutableText.immutableCopy();
			}

			mutableText.clear( null );
			return tsb;
		}

		protected override bool shouldCancel => cancelToken.IsCancellationRequested;

		protected override void addWord( ReadOnlySpan<byte> utf8, in WordMetadata meta )
		{
			mutableText.addWord( utf8, meta, null );
		}
	}
}
