/*
 * Code-behind for the configuration page: the capture button toggles between starting a capture
 * session and stopping the running one, and the navigation buttons call the view model's actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Voxtral.ViewModels;

namespace Voxtral.Views
{
	/// <summary>
	/// Interaction logic for VoxtralConfigView.xaml
	/// </summary>
	public partial class VoxtralConfigView : UserControl
	{
		public VoxtralConfigView()
		{
			InitializeComponent();
		}

		VoxtralConfigVM viewModel => ( VoxtralConfigVM )DataContext;

		async void capture_click( object sender, RoutedEventArgs e )
		{
			if ( viewModel.session != null )
			{
				viewModel.stopCapture();
				return;
			}

			var session = viewModel.startCapture();

			if ( session == null )
			{
				return;
			}

			try
			{
				// Waits until the session task ends; cancellation ends quietly, and other failures
				// are shown only if the view model is still present and not disposed.
				await session.task;
			}
			catch ( OperationCanceledException ) {}
			catch ( Exception exc )
			{
				if ( viewModel?.disposed == false )
				{
					MessageBox.Show( viewModel.window, exc.Message, "Transcribe capture failed", 
						MessageBoxButton.OK, MessageBoxImage.Warning );
				}
			}
		}

		private void cancel_click( object sender, RoutedEventArgs e )
		{
			viewModel.actCancel();
		}

		private void next_click( object sender, RoutedEventArgs e )
		{
			viewModel.actNext();
		}

		private void back_click( object sender, RoutedEventArgs e )
		{
			viewModel.actBack();
		}
	}
}
