using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Dictation.Tests
{
	/// <summary>Registry keys, model folders and dispatcher threads for the tests.</summary>
	static class TestEnv
	{
		/// <summary>A new empty key under HKCU\Software\Dictation.Tests.</summary>
		public static RegistryKey registryKey() => Registry.CurrentUser.CreateSubKey( @"Software\Dictation.Tests\" + Guid.NewGuid().ToString( "N" ) );

		/// <summary>A model file in a new folder, with one .txt "microphone" per (name, text).</summary>
		public static string model( params (string name, string text)[] microphones )
		{
			var folder = Path.Combine( Path.GetTempPath(), "dictation-tests-" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( folder );
			foreach( var (name, text) in microphones )
				File.WriteAllText( Path.Combine( folder, name + ".txt" ), text );
			var path = Path.Combine( folder, "model.bin" );
			File.WriteAllBytes( path, new byte[ 1 ] );
			return path;
		}

		/// <summary>
		/// A dispatcher running on its own thread, as the program's UI thread. One for all tests:
		/// Mono runs only one dispatcher loop per process.
		/// </summary>
		public static Dispatcher dispatcherThread() => dispatcher.Value;

		static readonly Lazy<Dispatcher> dispatcher = new Lazy<Dispatcher>( () => {
			var ready = new TaskCompletionSource<Dispatcher>();
			var thread = new Thread( () => {
				ready.SetResult( Dispatcher.CurrentDispatcher );
				Dispatcher.Run();
			} ) { IsBackground = true };
			thread.Start();
			return ready.Task.Result;
		} );

		/// <summary>
		/// Runs on the dispatcher thread after what the capture posted there. Mono's dispatcher has
		/// only the priority overloads, and its cross-thread Invoke never returns.
		/// </summary>
		public static T invoke<T>( Dispatcher dispatcher, Func<T> func )
		{
			var result = new TaskCompletionSource<T>();
			dispatcher.BeginInvoke( DispatcherPriority.Normal, (Action)( () => {
				try { result.SetResult( func() ); }
				catch( Exception x ) { result.SetException( x ); }
			} ) );
			return result.Task.GetAwaiter().GetResult();
		}
	}
}
