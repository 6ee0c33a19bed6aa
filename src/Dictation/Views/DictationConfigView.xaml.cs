/*
 * Forwards the Cancel, Next and Back clicks to the DictationConfigVM in DataContext. Because the
 * as cast yields null for any other type, such clicks then do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Dictation.ViewModels;

namespace Dictation.Views
{
	///<summary>
	/// Interaction logic for DictationConfigView.xaml
	///</summary>
	public partial class DictationConfigView : UserControl
	{
		public DictationConfigView()
		{
			InitializeComponent();
		}

		DictationConfigVM viewModel {
			get => this.DataContext as DictationConfigVM;
		}

		private void cancel_click( object sender, RoutedEventArgs e )
		{
			viewModel?.actCancel();
		}

		private void next_click( object sender, RoutedEventArgs e )
		{
			viewModel?.actNext();
		}

		private void back_click( object sender, RoutedEventArgs e )
		{
			viewModel?.actBack();
		}
	}
}
