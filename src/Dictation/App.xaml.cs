/*
 * Starts the WPF application: runs Whisper startup, exits with code 1 when the single-instance
 * check fails, and passes any startup exception to the Whisper handler.
 */
using System;
using System.Windows;

namespace Dictation
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                Whisper.Startup.onStartup(e);
                if (!SingleInstanceCheck.ensureSingleInstance())
                {
                    Environment.Exit(1);
                }
                base.OnStartup(e);
            }
            catch (Exception x)
            {
                Whisper.Startup.handleException(x);
            }
        }
    }
}
