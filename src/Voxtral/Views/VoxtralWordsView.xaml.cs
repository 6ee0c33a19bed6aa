/*
 * Shows finished words as text blocks that fade out and remove themselves, plus a placeholder
 * while nothing is shown. The panel's last child stays at the end: words are inserted before it,
 * clearWords keeps it, and a count of one means no words remain. Placeholder visibility is
 * recomputed from two flags, one for non-blank pending text and one for any final word present.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Voxtral.ViewModels;

namespace Voxtral.Views
{
	/// <summary>
	/// Interaction logic for VoxtralWordsView.xaml
	/// </summary>
	public partial class VoxtralWordsView : UserControl, iVoxtralTextView
	{
		readonly Style styleBuffered;
		readonly Style styleDelivered;
		readonly Storyboard fadeOutTemplate;
		bool pendingWord;
		bool anyFinal;

		public VoxtralWordsView()
		{
			InitializeComponent();

			styleBuffered = ( Style )FindResource( "styleBuffered" );
			styleDelivered = ( Style )FindResource( "styleDelivered" );
			fadeOutTemplate = ( Storyboard )FindResource( "fadeOut" );

			if ( fadeOutTemplate.CanFreeze )
			{
				fadeOutTemplate.Freeze();
			}
		}

		void iVoxtralTextView.addFinalWord( string text, bool buffered )
		{
			TextBlock textBlock = new TextBlock
			{
				Text = text,
				Style = buffered ? styleBuffered : styleDelivered,
			};

			UIElementCollection elements = wordsPanel.Children;
			// Example: with two words plus the last child, Count is 3 and the new block goes to
			// index 2, just before that child.
			elements.Insert( elements.Count - 1, textBlock );

			if ( false == anyFinal )
			{
				anyFinal = true;
				updatePlaceholder();
			}

			// Each word gets its own clone of the frozen template so it can target that block and
			// run independently.
			Storyboard sb = fadeOutTemplate.Clone();
			Storyboard.SetTarget( sb, textBlock );

			sb.Completed += delegate ( object sender, EventArgs argument )
			{
				fadeOutCompleted( textBlock );
			};

			sb.Begin();
		}

		private void pendingWord_TargetUpdated( object sender, DataTransferEventArgs e )
		{
			bool newPendingWord = false == string.IsNullOrWhiteSpace( ( ( TextBlock )sender ).Text );

			if ( newPendingWord == pendingWord )
			{
				return;
			}

			pendingWord = newPendingWord;
			updatePlaceholder();
		}

		void updatePlaceholder()
		{
			Visibility placeholderVisibility = pendingWord || anyFinal ? Visibility.Hidden : Visibility.Visible;

			if ( placeholderVisibility != placeholderText.Visibility )
			{
				placeholderText.Visibility = placeholderVisibility;
			}
		}

		void fadeOutCompleted( TextBlock textBlock )
		{
			UIElementCollection elements = wordsPanel.Children;
			elements.Remove( textBlock );

			// More than one child means another word is still shown, so the placeholder stays
			// hidden.
			if ( elements.Count > 1 )
			{
				return;
			}

			anyFinal = false;
			updatePlaceholder();
		}

		void iVoxtralTextView.clearWords()
		{
			UIElementCollection elements = wordsPanel.Children;
			int count = elements.Count;

			if ( count > 1 )
			{
				elements.RemoveRange( 0, count - 1 );
			}

			anyFinal = false;
			updatePlaceholder();
		}
	}
}
