/*
 * Loads a Whisper or Voxtral model on the thread pool, either from the saved path or from the file
 * and engine the user picks. The path and engine kind are saved only after a load succeeds.
 * loadLastModel returns the engine to its caller. actLoad completes the task instead, and disposes
 * the engine when the task has already ended.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EngineCommon;
using EngineCommon.ViewModels;
using Microsoft.Win32;

namespace Dictation.ViewModels
{
	/// <summary>
	/// Model step: loads the last model, or the model file and engine the user picks. The task gets
	/// the loaded engine, and is cancelled on Cancel or Dispose.
	/// </summary>
	public sealed class ModelConfigVM : PropertyChangedBase, IDisposable
	{
		readonly RegistryKey registryKey;
		readonly string lastModelPath;
		readonly TaskCompletionSource<TranscribeEngine> tcsResult = new TaskCompletionSource<TranscribeEngine>();

		internal ModelConfigVM( RegistryKey registryKey )
		{
			this.registryKey = registryKey;
			lastModelPath = registryKey.GetValue( "modelPath" ) as string;
			// Empty when no path has been saved, so the file box starts blank.
			modelPath = lastModelPath ?? string.Empty;
			voxtral = RegistryExt.getBool( registryKey, "modelVoxtral" );
		}

		public Task<TranscribeEngine> task => tcsResult.Task;

		public bool hasLastModel => !string.IsNullOrEmpty( lastModelPath );
		public string lastModelName => Path.GetFileName( lastModelPath );

		public string modelPath { get; set; }
		/// <summary>The engine kind: Voxtral, else Whisper.</summary>
		public bool voxtral { get; set; }
		public bool whisper
		{
			get => !voxtral;
			set => voxtral = !value;
		}
		public string errorMessage { get; private set; }
		public bool canLoad { get; private set; } = true;

		public async Task<TranscribeEngine> loadLastModel()
		{
			try {
				var engine = await load( lastModelPath );
				// The window closed meanwhile.
				if( tcsResult.Task.IsCanceled ) {
					engine.Dispose();
					throw new TaskCanceledException();
				}
				return engine;
			}
			catch( Exception x ) {
				showError( x.Message );
				// The error is shown on the page and is also rethrown, so the caller knows the
				// saved model failed.
				throw;
			}
		}

		internal async void actLoad()
		{
			if( string.IsNullOrWhiteSpace( modelPath ) ) {
				showError( "Please choose a model file" );
				return;
			}
			// Cleared while the model loads; it is set back and announced at the end, whether the
			// load worked or failed.
			canLoad = false;
			showError( null );
			try {
				var engine = await load( modelPath );
				// TrySetResult is false when Cancel or Dispose already ended the task, so the
				// engine nobody will take is disposed.
				if( !tcsResult.TrySetResult( engine ) )
					engine.Dispose();
			}
			catch( Exception x ) {
				showError( x.Message );
			}
			canLoad = true;
			NotifyOfPropertyChange( nameof( canLoad ) );
		}

		async Task<TranscribeEngine> load( string path )
		{
			// The engine kind is read once, so the loader and the saved setting use the same kind
			// even if the user changes the choice during the load.
			bool isVoxtral = voxtral;
			var engine = await Task.Run( () => isVoxtral ? new TranscribeEngine( Voxtral.Library.loadModel( path ) ) : new TranscribeEngine( Whisper.Library.loadModel( path ) ) );
			// These lines run only after the model loaded, so a file that fails to load never
			// replaces the saved path.
			registryKey.SetValue( "modelPath", path );
			RegistryExt.setBool( registryKey, "modelVoxtral", isVoxtral );
			return engine;
		}

		void showError( string message )
		{
			errorMessage = message;
			Refresh();
		}

		internal void actCancel() => tcsResult.TrySetCanceled();

		public void Dispose() => tcsResult.TrySetCanceled();
	}
}
