using System;
using System.Windows.Threading;

namespace EngineCommon.ViewModels
{
	/// <summary>The voice activity of the last n audio chunks as text, '|' for voice and '·' for silence, newest last.</summary>
	public sealed class VoiceActivityStatusVM : PropertyChangedBase
	{
		readonly Dispatcher dispatcher;
		readonly int n;

		public VoiceActivityStatusVM( Dispatcher dispatcher, int n )
		{
			this.dispatcher = dispatcher;
			this.n = n;
			text = format( 0 );
		}

		public string text { get; private set; }

		/// <summary>May be called from any thread; bit 0 is the latest chunk.</summary>
		public void onVoiceActivity( ulong bitmap )
		{
			string newText = format( bitmap );
			if( dispatcher.CheckAccess() )
				setText( newText );
			else
				dispatcher.BeginInvoke( DispatcherPriority.Normal, (Action)( () => setText( newText ) ) );
		}

		public void resetToIdle()
		{
			onVoiceActivity( 0 );
		}

		string format( ulong bitmap )
		{
			var chars = new char[ n ];
			for( int i = 0; i < n; i++ ) {
				bool voice = i < 64 && ( ( bitmap >> i ) & 1 ) != 0;
				chars[ n - 1 - i ] = voice ? '|' : '·';
			}
			return new string( chars );
		}

		void setText( string newText )
		{
			if( text == newText )
				return;
			text = newText;
			NotifyOfPropertyChange( nameof( text ) );
		}
	}
}
