using System;
using System.Windows;

namespace EngineCommon
{
	public static class WindowScreenHelper
	{
		/// <summary>Moves the window so it lies inside the work area of the screen.</summary>
		public static void moveIntoScreen( Window window )
		{
			Rect area = SystemParameters.WorkArea;
			window.Left = Math.Max( area.Left, Math.Min( window.Left, area.Right - window.ActualWidth ) );
			window.Top = Math.Max( area.Top, Math.Min( window.Top, area.Bottom - window.ActualHeight ) );
		}
	}
}
