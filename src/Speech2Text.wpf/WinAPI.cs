using System;
using System.Windows;
using System.Windows.Interop;

namespace Whisper
{
	public static class WinAPI
	{
		/// <summary>The native handle of the window; zero while it has none.</summary>
		public static IntPtr handle( Window window )
		{
			return new WindowInteropHelper( window ).Handle;
		}
	}
}
