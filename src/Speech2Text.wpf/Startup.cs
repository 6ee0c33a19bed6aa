using System;
using System.Reflection;
using System.Windows;

namespace Whisper
{
	/// <summary>Application start-up helpers shared by the programs.</summary>
	public static class Startup
	{
		/// <summary>Routes unhandled exceptions of the dispatcher to handleException.</summary>
		public static void onStartup( StartupEventArgs e )
		{
			var app = Application.Current;
			if( app == null )
				return;
			app.DispatcherUnhandledException += ( sender, args ) => {
				args.Handled = true;
				handleException( args.Exception );
			};
		}

		/// <summary>Shows the message of the exception, then shuts the application down with exit code 1.</summary>
		public static void handleException( Exception ex )
		{
			MessageBox.Show( ex.Message, programName(), MessageBoxButton.OK, MessageBoxImage.Error );
			Application.Current?.Shutdown( 1 );
		}

		/// <summary>Titles the window with the program name, e.g. "Dictation — evaluation version".</summary>
		public static void setEvaluationTitle( Window window )
		{
			window.Title = programName() + " — evaluation version";
		}

		static string programName()
		{
			return Assembly.GetEntryAssembly()?.GetName().Name ?? "Speech2Text";
		}
	}
}
