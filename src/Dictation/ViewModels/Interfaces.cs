using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using EngineCommon;

namespace Dictation.ViewModels
{
	/// <summary>A capture setup page, for either engine.</summary>
	public interface iCaptureConfigVM : IDisposable
	{
		/// <summary>The options on Next, null on Back; cancelled on Cancel or Dispose.</summary>
		Task<EngineCaptureOptions> task { get; }
		/// <summary>Whether the saved options can be used without showing the page.</summary>
		bool canSkip();
		EngineCaptureOptions result();
		UserControl createView();
	}

	/// <summary>The dictation toolbar, for either engine: the task ends when the user goes back to the settings.</summary>
	public interface iDictationTask : IDisposable
	{
		UserControl createView();
		Task task { get; }
	}

	/// <summary>A running dictation capture.</summary>
	public interface iCaptureVM : IDisposable
	{
		/// <summary>False when the capture did not end within the timeout.</summary>
		Task<bool> stopCapture();
	}

	/// <summary>What a dictation capture needs from its toolbar.</summary>
	interface iDictationVM
	{
		/// <summary>True while the buffer holds text that could not be typed; later text goes there too.</summary>
		bool textFailed { get; }
		void addBufferedText( string text );
		Automation automation { get; }
	}
}
