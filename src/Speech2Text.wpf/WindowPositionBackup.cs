using System;
using System.Windows;

namespace Whisper
{
	/// <summary>Records the position, size and state of a window; Dispose puts them back.</summary>
	public sealed class WindowPositionBackup : IDisposable
	{
		readonly Window window;
		readonly double left, top, width, height;
		readonly WindowState windowState;

		public WindowPositionBackup( Window window )
		{
			this.window = window;
			left = window.Left;
			top = window.Top;
			width = window.Width;
			height = window.Height;
			windowState = window.WindowState;
		}

		public void Dispose()
		{
			window.WindowState = windowState;
			window.Left = left;
			window.Top = top;
			// A window sized to its content keeps that size.
			if( window.SizeToContent == SizeToContent.Manual ) {
				window.Width = width;
				window.Height = height;
			}
		}
	}
}
