/*
 * Idle view that returns the user to setup and shows toast messages on request of the view model
 * through a storyboard from its resources.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WpfHelpers;
using Dictation.ViewModels;

namespace Dictation.Views
{
	/// <summary>
	/// Interaction logic for DictationIdleView.xaml
	/// </summary>
	public partial class DictationIdleView : UserControl, iToastAnimationView
	{
		private Storyboard animToast;

		public DictationIdleView()
		{
			InitializeComponent();
		}

		private void config_click( object sender, RoutedEventArgs e )
		{
			( this.DataContext as DictationBaseVM )?.backToSetup();
		}

		private void control_Loaded( object sender, RoutedEventArgs e )
		{
			// Fetched before the view registers with the view model, so show can use it right
			// away.
			animToast = (Storyboard)this.Resources["animToast"];
			( this.DataContext as DictationBaseVM )?.idleViewLoaded( this );
		}

		void iToastAnimationView.show( string message )
		{
			// Removing first stops a toast that is still animating; Begin with true makes it
			// controllable so that Remove works next time.
			animToast.Remove( this );
			tbToast.Text = message;
			animToast.Begin( this, true );
		}
	}
}
