/*
 * Code-behind for the dictation toolbar: a left-button drag moves the owning window, and the
 * buffer buttons forward to the view model; each handler does nothing without a DictationVM
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dictation;
using EngineCommon;
using Voxtral.ViewModels;

namespace Voxtral.Views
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

		DictationVM viewModel => DataContext as DictationVM;

		private void layoutRoot_MouseLeftDown( object sender, MouseButtonEventArgs e )
		{
			DictationVM vm = viewModel;

			if ( vm == null )
			{
				return;
			}

			Window window = vm.window;
			// DragMove returns only after the button is released, so the screen check and the save
			// use the final position.
			window.DragMove();
			WindowScreenHelper.moveIntoScreen( window );
			vm.owner.saveToolbarPosition();
		}

		private void bufferCopy_click( object sender, RoutedEventArgs e )
		{
			viewModel?.actBufferCopy();
		}

		void bufferDiscard_click( object sender, RoutedEventArgs e )
		{
			viewModel?.actBufferDiscard();
		}
	}
}
