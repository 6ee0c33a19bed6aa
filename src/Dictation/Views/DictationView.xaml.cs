/*
 * Code-behind for the dictation toolbar: dragging it with the left mouse button moves the window,
 * and the buffer buttons forward to the DictationVM in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dictation.ViewModels;

namespace Dictation.Views
{
	/// <summary>
	/// Interaction logic for DictationView.xaml
	/// </summary>
	public partial class DictationView : UserControl
	{
		public DictationView()
		{
			InitializeComponent();
		}

		DictationVM viewModel {
			get => this.DataContext as DictationVM;
		}

		private void layoutRoot_MouseLeftDown( object sender, MouseButtonEventArgs e )
		{
			DictationVM vm = viewModel;
			if( vm == null )
				return;
			Window window = vm.window;
			// DragMove returns only when the button is released. The window is then pulled back
			// onto a screen, and its final position is saved.
			window.DragMove();
			EngineCommon.WindowScreenHelper.moveIntoScreen( window );
			vm.owner.saveToolbarPosition();
		}

		private void bufferCopy_click( object sender, RoutedEventArgs e )
		{
			viewModel?.actBufferCopy();
		}

		private void bufferDiscard_click( object sender, RoutedEventArgs e )
		{
			viewModel?.actBufferDiscard();
		}
	}
}
