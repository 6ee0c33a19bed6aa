/*
 * Forwards the view's buttons to the CaptureConfigVM taken from DataContext. The capture button
 * toggles: it either stops the running session or starts one and awaits it so that failures can be
 * reported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dictation.ViewModels;
using EngineCommon.Views;
using EngineCommon.ViewModels;
using Whisper.ViewModels;

namespace Dictation.Views
{
	///<summary>
	/// Interaction logic for CaptureConfigView.xaml
	///</summary>
	public partial class CaptureConfigView : UserControl
	{
		public CaptureConfigView()
		{
			InitializeComponent();
		}

		CaptureConfigVM viewModel
		{
			get => (CaptureConfigVM)this.DataContext;
		}

		private async void capture_click( object sender, RoutedEventArgs e )
		{
			// A non-null session means a capture is running, so the click means stop.
			if( viewModel.session != null ) {
				viewModel.stopCapture();
				return;
			}

			var session = viewModel.startCapture();
			if( session == null )
				return;
			try {
				await session.task;
			}
			catch( OperationCanceledException ) {
				// normal termination
			}
			catch( Exception ex ) {
				// `false == null` is false, so nothing is shown when DataContext is null, nor
				// after the view model is disposed.
				if( false == viewModel?.disposed )
					MessageBox.Show( viewModel.window, ex.Message, "Transcribe capture failed", MessageBoxButton.OK, MessageBoxImage.Warning );
			}
		}

		private void scrollViewer_Loaded( object sender, RoutedEventArgs e )
		{
			SegmentAutoScroll.setupView( (ScrollViewer)sender, this.Dispatcher );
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
