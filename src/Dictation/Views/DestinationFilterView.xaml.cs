/*
 * Links each CheckBox in a panel to one or more bits of the DestinationFilterVM's
 * allowed-destination mask, chosen by the checkbox's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dictation.ViewModels;

namespace Dictation.Views
{
	/// <summary>
	/// Interaction logic for DestinationFilterView.xaml
	/// </summary>
	public partial class DestinationFilterView : UserControl
	{
		public DestinationFilterView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The Tag must name an eElementType or be "Internets", which combines the three browser
		/// types into one mask. Any other tag throws ApplicationException. The box starts from the
		/// view model's current state, and each click writes the new state back.
		/// </summary>
		static void setupFilterCheckbox( DestinationFilterVM viewModel, CheckBox checkBox )
		{
			uint bit;
			var name = (string)checkBox.Tag;
			if( name == "Internets" ) {
				bit = AutomationUtils.typeBit( eElementType.BrowserHttp );
				bit |= AutomationUtils.typeBit( eElementType.BrowserHttps );
				bit |= AutomationUtils.typeBit( eElementType.BrowserOther );
			}
			else {
				if( false == Enum.TryParse<eElementType>( name, out var type ) )
					throw new ApplicationException();
				bit = AutomationUtils.typeBit( type );
			}
			checkBox.IsChecked = viewModel.destinationAllowed( bit );
			checkBox.Click += ( sender, e ) => {
				// An indeterminate (null) state counts as not allowed.
				var allow = ((CheckBox)sender).IsChecked.GetValueOrDefault();
				viewModel.destinationAllow( bit, allow );
			};
		}

		private void panel_Loaded( object sender, RoutedEventArgs e )
		{
			// Does nothing when DataContext is not a DestinationFilterVM.
			if( this.DataContext is not DestinationFilterVM viewModel )
				return;

			foreach( var checkBox in ((Panel)sender).Children.OfType<CheckBox>() )
				setupFilterCheckbox( viewModel, checkBox );
		}
	}
}
