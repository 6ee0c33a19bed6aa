/*
 * Snapshots a window's WPF layout and style properties plus its Win32 extended style when
 * constructed, and writes all of them back on Dispose. A using block can therefore change the
 * window temporarily and have it restored on exit.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Windows;

namespace Dictation
{
	readonly struct WindowStateBackup : IDisposable
	{
		readonly Window window;
		readonly ResizeMode resizeMode;
		readonly SizeToContent sizeToContent;
		/// <summary>
		/// Read with GetValue and kept as object so that SetValue puts back exactly the stored
		/// value.
		/// </summary>
		readonly object minWidth, minHeight;
		readonly WindowStyle windowStyle;
		readonly bool topmost;
		readonly bool showInTaskbar;
		readonly bool hitTestVisible;

		readonly IntPtr hwnd;
		readonly int extendedStyle;
		/// <summary>
		/// The GetWindowLong/SetWindowLong index that selects the extended window style.
		/// </summary>
		const int GWL_EXSTYLE = (-20);

		public WindowStateBackup( Window window )
		{
			this.window = window;

			hwnd = Whisper.WinAPI.handle( window );
			extendedStyle = getExtendedStyle( hwnd );

			resizeMode = window.ResizeMode;
			sizeToContent = window.SizeToContent;
			minWidth = window.GetValue( FrameworkElement.MinWidthProperty );
			minHeight = window.GetValue( FrameworkElement.MinHeightProperty );
			windowStyle = window.WindowStyle;
			topmost = window.Topmost;
			showInTaskbar = window.ShowInTaskbar;
			hitTestVisible = window.IsHitTestVisible;
		}

		public void Dispose()
		{
			window.ResizeMode = resizeMode;
			window.SizeToContent = sizeToContent;
			window.SetValue( FrameworkElement.MinWidthProperty, minWidth );
			window.SetValue( FrameworkElement.MinHeightProperty, minHeight );
			window.WindowStyle = windowStyle;
			window.Topmost = topmost;
			window.ShowInTaskbar = showInTaskbar;
			window.IsHitTestVisible = hitTestVisible;
			// Applied after the WPF properties, whose setters can alter the extended style, so the
			// saved bits are what remains.
			setExtendedStyle( hwnd, extendedStyle );
		}

		public static int getExtendedStyle( IntPtr hwnd )
		{
			return InputUtils.GetWindowLongW( hwnd, GWL_EXSTYLE );
		}

		public static void setExtendedStyle( IntPtr hwnd, int style )
		{
			InputUtils.SetWindowLongW( hwnd, GWL_EXSTYLE, style );
		}
	}
}
