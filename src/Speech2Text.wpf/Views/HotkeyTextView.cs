using System.Windows.Controls;
using System.Windows.Data;

namespace Whisper.Views
{
	/// <summary>Shows the hotkeyText of the DataContext.</summary>
	public class HotkeyTextView : TextBlock
	{
		public HotkeyTextView()
		{
			SetBinding( TextProperty, new Binding( "hotkeyText" ) );
		}
	}
}
