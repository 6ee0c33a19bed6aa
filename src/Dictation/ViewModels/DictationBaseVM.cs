/*
 * Registers Ctrl+Alt+D as a global hotkey on the main window's handle and hooks that window's
 * procedure, so each WM_HOTKEY either starts a capture or stops the running one. Each start builds
 * a fresh TextOutput from the settings and hands it to the engine's startCapture. Text that fails
 * to be typed collects in the buffer until the user copies or discards it. Dispose undoes the
 * hotkey and hook, stops any capture, releases the automation and cancels the task.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using EngineCommon.ViewModels;
using WpfHelpers;

namespace Dictation.ViewModels
{
	/// <summary>
	/// Dictation toolbar of either engine: one global hotkey starts and stops the capture, and the
	/// text that could not be typed waits in a buffer. The task ends when the user goes back to the
	/// settings, and is cancelled on Dispose.
	/// </summary>
	public abstract class DictationBaseVM : PropertyChangedBase, iDictationVM, IDisposable
	{
		[DllImport( "user32.dll", SetLastError = true )]
		static extern bool RegisterHotKey( IntPtr hWnd, int id, uint fsModifiers, uint vk );
		[DllImport( "user32.dll" )]
		static extern bool UnregisterHotKey( IntPtr hWnd, int id );

		const int WM_HOTKEY = 0x0312;
		const int hotkeyId = 1;
		/// <summary>
		/// With MOD_NOREPEAT, holding the keys down sends one WM_HOTKEY instead of a stream of
		/// auto-repeats that would start and stop the capture over and over.
		/// </summary>
		const uint MOD_ALT = 1, MOD_CONTROL = 2, MOD_NOREPEAT = 0x4000;
		const uint VK_D = 0x44;
		const int WS_EX_NOACTIVATE = 0x08000000;

		readonly DictationConfig config;
		readonly TaskCompletionSource<bool> tcsResult = new TaskCompletionSource<bool>();
		readonly StringBuilder buffer = new StringBuilder();
		readonly Automation m_automation = new Automation();
		readonly IntPtr hwnd;
		readonly HwndSource hwndSource;
		iToastAnimationView toastView;
		/// <summary>
		/// Set while a stop is being awaited, so hotkey presses in that wait are ignored instead of
		/// starting a second stop or a new capture before the old one is disposed.
		/// </summary>
		bool stopping;

		public MainWindowVM owner { get; }
		public Window window => owner.window;

		protected DictationBaseVM( MainWindowVM owner, in DictationConfig config )
		{
			this.owner = owner;
			this.config = config;
			hwnd = Whisper.WinAPI.handle( window );
			hwndSource = HwndSource.FromHwnd( hwnd );
			hwndSource.AddHook( wndProc );
			hotkeyText = RegisterHotKey( hwnd, hotkeyId, MOD_CONTROL | MOD_ALT | MOD_NOREPEAT, VK_D )
				? "Ctrl+Alt+D starts and stops dictation"
				: "Ctrl+Alt+D is taken by another program";
		}

		internal abstract iCaptureVM startCapture( TextOutput textOutput );

		public Task task => tcsResult.Task;

		public string hotkeyText { get; }

		/// <summary>The running capture, null while idle.</summary>
		public iCaptureVM capture { get; private set; }
		public Visibility idleVisibility => capture == null ? Visibility.Visible : Visibility.Collapsed;
		public Visibility captureVisibility => capture != null ? Visibility.Visible : Visibility.Collapsed;

		public bool textFailed => buffer.Length != 0;

		Automation iDictationVM.automation => m_automation;

		public void addBufferedText( string text )
		{
			buffer.Append( text );
			NotifyOfPropertyChange( nameof( textFailed ) );
		}

		IntPtr wndProc( IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled )
		{
			// wParam carries the id given to RegisterHotKey, so only this hotkey toggles the
			// capture.
			if( msg == WM_HOTKEY && (int)wParam == hotkeyId ) {
				handled = true;
				toggleCapture();
			}
			return IntPtr.Zero;
		}

		async void toggleCapture()
		{
			if( stopping )
				return;
			if( capture == null ) {
				// A new TextOutput for each capture, so a destination kept by an earlier capture
				// is never reused.
				capture = startCapture( new TextOutput( config ) );
				Refresh();
				return;
			}
			var running = capture;
			stopping = true;
			try {
				if( !await running.stopCapture() )
					toast( "The capture did not stop in time" );
			}
			catch( Exception x ) {
				toast( x.Message );
			}
			// Reached after a timeout or an exception as well, because both only show a toast, so
			// the capture is always disposed and the toolbar returns to idle.
			running.Dispose();
			capture = null;
			stopping = false;
			Refresh();
		}

		public void actBufferCopy()
		{
			if( buffer.Length == 0 )
				return;
			Clipboard.SetText( buffer.ToString() );
			// Clearing the buffer also clears textFailed, so later text is typed again instead of
			// being buffered.
			actBufferDiscard();
			toast( "The text was copied to the clipboard" );
		}

		public void actBufferDiscard()
		{
			buffer.Clear();
			NotifyOfPropertyChange( nameof( textFailed ) );
		}

		void toast( string message ) => toastView?.show( message );

		/// <summary>The toolbar shows now: from here on it never takes the focus from the program being dictated into.</summary>
		public void idleViewLoaded( iToastAnimationView view )
		{
			toastView = view;
			// The new bit is ORed into the current style, so the window's other extended styles
			// are kept.
			WindowStateBackup.setExtendedStyle( hwnd, WindowStateBackup.getExtendedStyle( hwnd ) | WS_EX_NOACTIVATE );
		}

		public void backToSetup() => tcsResult.TrySetResult( true );

		public void Dispose()
		{
			UnregisterHotKey( hwnd, hotkeyId );
			hwndSource.RemoveHook( wndProc );
			if( capture != null ) {
				// Dispose cannot wait, so the capture is only asked to stop and is disposed at
				// once.
				_ = capture.stopCapture();
				capture.Dispose();
				capture = null;
			}
			m_automation.Dispose();
			// TrySetCanceled does not throw when backToSetup already completed the task.
			tcsResult.TrySetCanceled();
		}
	}
}
