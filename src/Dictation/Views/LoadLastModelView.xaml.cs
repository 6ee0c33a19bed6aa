/*
 * A user control whose setMessage replaces the text of its message element.
 */
using System.Windows.Controls;

namespace Dictation.Views
{
	/// <summary>
	/// Interaction logic for LoadLastModelView.xaml
	/// </summary>
	public partial class LoadLastModelView : UserControl
	{
		public LoadLastModelView()
		{
			InitializeComponent();
		}

		public void setMessage( string text )
		{
			message.Text = text;
		}
	}
}
