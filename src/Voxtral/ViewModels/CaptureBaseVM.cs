/*
 * Shared base for capture view models that receive transcription callbacks through iCaptureSink,
 * possibly off the UI thread. Token bytes build a live pending word until a finished word arrives,
 * which clears it and goes to the subclass's addWord. Notifications are posted to the dispatcher
 * from other threads, and the latest performance snapshot is kept under a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using EngineCommon;
using EngineCommon.ViewModels;

namespace Voxtral.ViewModels
{
	using Debug = System.Diagnostics.Debug;

	public abstract class CaptureBaseVM : PropertyChangedBase, iCaptureSink, iLivePerformance
	{
		public string pendingWord { get; private set; }
		public LiveIndicatorVM liveIndicator { get; }
		public VoiceActivityStatusVM voiceActivity { get; }

		private readonly Dispatcher dispatcher;
		private readonly object syncRoot;
		/// <summary>
		/// The whole buffer is decoded again on each token, so a character split across two tokens
		/// decodes correctly once both parts arrive.
		/// </summary>
		private readonly List<byte> pendingWordBytes;
		private readonly PropertyChangedEventArgs pceaPendingWord;
		private LiveSessionPerf m_perf;

		internal CaptureBaseVM( Dispatcher dispatcher, LiveIndicatorVM liveIndicator, VoiceActivityStatusVM voiceActivity )
		{
			this.dispatcher = dispatcher;
			this.liveIndicator = liveIndicator;
			this.voiceActivity = voiceActivity;
			syncRoot = new object();
			pendingWordBytes = new List<byte>( 64 );
			pendingWord = string.Empty;
			pceaPendingWord = new PropertyChangedEventArgs( nameof( pendingWord ) );
		}

		// Note: must be implemented in a base class, so it can be called in an interface context.
		bool iCaptureSink.shouldCancel => shouldCancel;
		protected abstract bool shouldCancel { get; }
		protected abstract void addWord( ReadOnlySpan<byte> utf8, in WordMetadata meta );

		/// <summary>
		/// Empties the pending word, stores a default performance value and returns both indicators
		/// to idle.
		/// </summary>
		internal void clear()
		{
			pendingWordBytes.Clear();
			pendingWord = string.Empty;
			notifyPendingWord();
			performanceInfo( new LiveSessionPerf() );

			liveIndicator.resetToIdle();
			voiceActivity.resetToIdle();
		}

		void iCaptureSink.word( ReadOnlySpan<byte> utf8, in WordMetadata meta )
		{
			pendingWordBytes.Clear();
			pendingWord = string.Empty;
			notifyPendingWord();

			addWord( utf8, meta );
		}

		void iCaptureSink.textToken( ReadOnlySpan<byte> utf8, float prob, bool validUTF8 )
		{
			pendingWordBytes.AddRange( utf8 );
			// Example: tokens "he" then "llo" leave five bytes buffered and pendingWord becomes
			// "hello".
			pendingWord = Encoding.UTF8.GetString( Net4Compat.span( pendingWordBytes ) );
			notifyPendingWord();
		}

		void notifyPendingWord()
		{
			var handler = propertyChangedHandler;

			if ( handler == null )
			{
				return;
			}

			// From another thread the handler is queued with BeginInvoke, so the caller does not
			// wait for the UI.
			if ( !dispatcher.CheckAccess() )
			{
				dispatcher.BeginInvoke( handler, this, pceaPendingWord );
				return;
			}

			handler( this, pceaPendingWord );
		}

		void iCaptureSink.onVoiceActivity( ulong bitmap )
		{
			voiceActivity.onVoiceActivity( bitmap );
		}

		void iCaptureSink.performanceInfo( in LiveSessionPerf lsp )
		{
			performanceInfo( lsp );
			liveIndicator.postUpdate();
		}

		void performanceInfo( LiveSessionPerf lsp )
		{
			// The lock pairs with the one in liveSessionPerf so a reader never sees a value
			// mid-write.
			lock ( syncRoot )
			{
				m_perf = lsp;
			}

			Action livePerfUpdated = this.livePerfUpdated;

			if ( livePerfUpdated == null )
			{
				return;
			}

			if ( !dispatcher.CheckAccess() )
			{
				dispatcher.BeginInvoke( livePerfUpdated );
				return;
			}

			livePerfUpdated();
		}

		public LiveSessionPerf liveSessionPerf
		{
			get
			{
				lock ( syncRoot )
				{
					return m_perf;
				}
			}
		}

		public event Action livePerfUpdated;
	}
}
