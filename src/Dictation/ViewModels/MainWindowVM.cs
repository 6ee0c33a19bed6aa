/*
 * Holds the main window and the HKCU\Software\Dictation key that every step's view model reads and
 * writes. It picks each engine-specific view model by whether the engine has a Whisper model, and
 * otherwise uses Voxtral. It also stores and restores the toolbar position.
 */
using System;
using System.Windows.Threading;
using EngineCommon;
using Microsoft.Win32;

namespace Dictation.ViewModels
{
	/// <summary>Creates the view model of each step of the main window.</summary>
	public sealed class MainWindowVM : IDisposable
	{
		public MainWindow window { get; }
		public Dispatcher dispatcher => window.Dispatcher;
		/// <summary>HKCU\Software\Dictation</summary>
		public RegistryKey registryKey { get; }

		public MainWindowVM( MainWindow window )
		{
			this.window = window;
			// CreateSubKey opens the key, or creates it, for writing. Dispose closes it, so the
			// step view models are done with it by then.
			registryKey = Registry.CurrentUser.CreateSubKey( @"Software\Dictation" );
		}

		public void Dispose() => registryKey.Dispose();

		internal ModelConfigVM modelConfig() => new ModelConfigVM( registryKey );

		internal iCaptureConfigVM captureConfig( TranscribeEngine engine )
		{
			if( engine.whisper != null )
				return new CaptureConfigVM( this, engine );
			return new Voxtral.ViewModels.VoxtralConfigVM( this, engine );
		}

		internal DictationConfigVM dictationConfig() => new DictationConfigVM( registryKey );

		internal iDictationTask dictation( TranscribeEngine engine, EngineCaptureOptions captureOptions, in DictationConfig config )
		{
			// The cast throws unless captureOptions belongs to the same engine as the view model
			// being created.
			if( engine.whisper != null )
				return new DictationVM( this, engine.whisper, (Whisper.CaptureOptions)captureOptions, config );
			return new Voxtral.ViewModels.DictationVM( this, engine.voxtral, (Voxtral.VoxtralCaptureOptions)captureOptions, config );
		}

		public void loadToolbarPosition()
		{
			// The saved position is used only when both values exist as DWORDs, which read back as
			// int. Otherwise the window keeps its current place.
			if( registryKey.GetValue( "toolbarLeft" ) is int left && registryKey.GetValue( "toolbarTop" ) is int top ) {
				window.Left = left;
				window.Top = top;
				WindowScreenHelper.moveIntoScreen( window );
			}
		}

		public void saveToolbarPosition()
		{
			// Left and Top are doubles and are rounded to fit a DWORD, so 100.6 is saved as 101.
			registryKey.SetValue( "toolbarLeft", (int)Math.Round( window.Left ), RegistryValueKind.DWord );
			registryKey.SetValue( "toolbarTop", (int)Math.Round( window.Top ), RegistryValueKind.DWord );
		}
	}
}
