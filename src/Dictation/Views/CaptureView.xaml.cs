using System.Windows;
using System.Windows.Controls;
using Dictation.ViewModels;

namespace Dictation.Views
{
	/// <summary>
	/// Interaction logic for CaptureView.xaml
	/// </summary>
	public partial class CaptureView : UserControl
	{
		/// <summary>
		/// The layout holds an empty grid and no controls.
		/// </summary>
		public CaptureView()
		{
			InitializeComponent();
		}
	}
}
