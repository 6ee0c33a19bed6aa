/*
 * Once a second on the dispatcher, samples this process and publishes the engine name, the CPU
 * share since the previous sample and the working set as one line. subscribe records the starting
 * CPU time and clock and starts the timer; Dispose stops it.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace EngineCommon.ViewModels
{
	/// <summary>Once a second, the CPU share and memory of this process, where the engine runs.</summary>
	public sealed class PerformanceStatsVM : PropertyChangedBase, IDisposable
	{
		readonly Dispatcher dispatcher;
		DispatcherTimer timer;
		string engineName;
		TimeSpan lastCpu;
		DateTime lastTime;

		public PerformanceStatsVM( Dispatcher dispatcher )
		{
			this.dispatcher = dispatcher;
		}

		public string text { get; private set; } = string.Empty;

		public void subscribe( TranscribeEngine engine )
		{
			// Stops the timer of an earlier subscribe, so only one keeps sampling.
			timer?.Stop();
			engineName = engine.whisper != null ? "Whisper" : "Voxtral";
			using( var process = Process.GetCurrentProcess() )
				lastCpu = process.TotalProcessorTime;
			lastTime = DateTime.UtcNow;
			setText( engineName );

			timer = new DispatcherTimer( DispatcherPriority.Normal, dispatcher );
			timer.Interval = TimeSpan.FromSeconds( 1 );
			timer.Tick += ( sender, e ) => update();
			timer.Start();
		}

		void update()
		{
			TimeSpan cpu;
			long memory;
			using( var process = Process.GetCurrentProcess() ) {
				cpu = process.TotalProcessorTime;
				memory = process.WorkingSet64;
			}
			DateTime now = DateTime.UtcNow;
			// The CPU time all cores could give: 1000 ms on 8 cores is 8000 ms, so 2000 ms of new
			// process time reads as 25.0%.
			double elapsed = ( now - lastTime ).TotalMilliseconds * Environment.ProcessorCount;
			// Zero elapsed time gives 0% rather than a division by zero.
			double cpuPercent = elapsed > 0 ? ( cpu - lastCpu ).TotalMilliseconds * 100 / elapsed : 0;
			lastCpu = cpu;
			lastTime = now;
			setText( $"{engineName}: CPU {cpuPercent:F1}%, memory {memory / ( 1024.0 * 1024.0 ):F1} MB" );
		}

		void setText( string newText )
		{
			text = newText;
			NotifyOfPropertyChange( nameof( text ) );
		}

		public void Dispose()
		{
			timer?.Stop();
			timer = null;
		}
	}
}
