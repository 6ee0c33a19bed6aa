using System.Windows;

namespace Whisper.Views
{
	/// <summary>The common window: sized to its content, centered on the screen.</summary>
	public class WindowBase : Window
	{
		public WindowBase()
		{
			SizeToContent = SizeToContent.WidthAndHeight;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
		}
	}
}
