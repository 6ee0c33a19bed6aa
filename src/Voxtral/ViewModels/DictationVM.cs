/*
 * Dictation view model for this engine: it holds the transcriber, capture options and the two
 * status indicators, creates a CaptureVM for each capture, and records the words view when its UI
 * is created.
 */
using System;
using System.Windows.Automation;
using System.Windows.Controls;
using EngineCommon;
using EngineCommon.ViewModels;
using Dictation;
using Dictation.ViewModels;
using Voxtral.Views;

namespace Voxtral.ViewModels
{
	public sealed class DictationVM : DictationBaseVM, iDictationTask
	{
		readonly iVoxtralTranscribe transcribe;
		readonly VoxtralCaptureOptions captureOptions;
		internal readonly LiveIndicatorVM liveIndicator;
		internal readonly VoiceActivityStatusVM voiceActivity;
		iVoxtralTextView m_textView;

		/// <summary>
		/// Throws until createView has run; the CaptureVM constructor reads it, so the view must
		/// exist before startCapture is called.
		/// </summary>
		internal iVoxtralTextView textView => m_textView ?? throw new InvalidOperationException( "Text view is not available" );

		internal DictationVM( MainWindowVM owner, iVoxtralTranscribe transcribe, in VoxtralCaptureOptions capture, in DictationConfig dict ) 
			: base( owner, dict )
		{
			this.transcribe = transcribe;
			captureOptions = capture;
			liveIndicator = new LiveIndicatorVM( owner.dispatcher, 750 );
			voiceActivity = new VoiceActivityStatusVM( owner.dispatcher, 32 );
		}

		internal override iCaptureVM startCapture( TextOutput textOutput )
		{
			// Uses the window's dispatcher so word updates reach the thread that owns the words
			// view.
			return new CaptureVM( owner.window.Dispatcher, textOutput, transcribe, captureOptions, this );
		}

		UserControl iDictationTask.createView()
		{
			DictationView view = new DictationView();
			m_textView = view.captureView.wordsView;
			return view;
		}
	}
}
