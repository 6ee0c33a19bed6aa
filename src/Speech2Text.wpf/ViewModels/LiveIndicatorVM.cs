/*
 * Each postUpdate sets isLive and restarts a countdown of ms milliseconds, and a tick with no
 * newer update clears it. Every change runs on the dispatcher thread, directly or posted there.
 */
using System;
using System.Windows.Threading;

namespace EngineCommon.ViewModels
{
	/// <summary>Live while updates keep coming; back to idle after the given time without one.</summary>
	public sealed class LiveIndicatorVM : PropertyChangedBase
	{
		readonly Dispatcher dispatcher;
		readonly DispatcherTimer timer;

		public LiveIndicatorVM( Dispatcher dispatcher, int ms )
		{
			this.dispatcher = dispatcher;
			timer = new DispatcherTimer( DispatcherPriority.Normal, dispatcher );
			timer.Interval = TimeSpan.FromMilliseconds( ms );
			timer.Tick += ( sender, e ) => setLive( false );
		}

		public bool isLive { get; private set; }

		/// <summary>May be called from any thread.</summary>
		public void postUpdate()
		{
			invoke( () => setLive( true ) );
		}

		public void resetToIdle()
		{
			invoke( () => setLive( false ) );
		}

		void invoke( Action action )
		{
			if( dispatcher.CheckAccess() )
				action();
			else
				dispatcher.BeginInvoke( DispatcherPriority.Normal, action );
		}

		void setLive( bool live )
		{
			// Stopping before starting restarts the countdown: with ms = 500 and an update every
			// 300 ms the timer never ticks, and a tick calls setLive(false), which stops it.
			timer.Stop();
			if( live )
				timer.Start();
			if( isLive == live )
				return;
			isLive = live;
			NotifyOfPropertyChange( nameof( isLive ) );
		}
	}
}
