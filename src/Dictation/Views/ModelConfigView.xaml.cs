/*
 * Code-behind of the model settings panel; its buttons forward to the ModelConfigVM set as
 * DataContext, and Browse writes the chosen file into modelPath before refreshing the bindings.
 */
using System.Windows;
using System.Windows.Controls;
using Dictation.ViewModels;
using Microsoft.Win32;

namespace Dictation.Views
{
	/// <summary>
	/// Interaction logic for ModelConfigView.xaml
	/// </summary>
	public partial class ModelConfigView : UserControl
	{
		public ModelConfigView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Cast on every use, so it throws when the DataContext is not a ModelConfigVM.
		/// </summary>
		ModelConfigVM viewModel => (ModelConfigVM)DataContext;

		private void browse_click( object sender, RoutedEventArgs e )
		{
			var dlg = new OpenFileDialog() { Filter = "Model files|*.bin;*.gguf|All files|*.*", FileName = viewModel.modelPath };
			// Cancelling the dialog leaves modelPath unchanged.
			if( dlg.ShowDialog( Window.GetWindow( this ) ) != true )
				return;
			viewModel.modelPath = dlg.FileName;
			viewModel.Refresh();
		}

		private void load_click( object sender, RoutedEventArgs e )
		{
			viewModel.actLoad();
		}

		private void cancel_click( object sender, RoutedEventArgs e )
		{
			viewModel.actCancel();
		}
	}
}
