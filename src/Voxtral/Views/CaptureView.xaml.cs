using System.Windows;
using System.Windows.Controls;

namespace Voxtral.Views
{
	/// <summary>
	/// Interaction logic for CaptureView.xaml
	/// </summary>
	public partial class CaptureView : UserControl
	{
		/// <summary>
		/// Code-behind only; the layout and bindings are all in XAML.
		/// </summary>
		public CaptureView()
		{
			InitializeComponent();
		}
	}
}
