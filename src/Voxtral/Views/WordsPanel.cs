/*
 * Border that clips its child and, when the child is wider than the space given, right-aligns it
 * so the overflowing part is cut off on the left.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Voxtral.Views
{
	public sealed class WordsPanel : Border
	{
		double overflow;

		public WordsPanel()
		{
			ClipToBounds = true;
		}

		protected override Size MeasureOverride( Size constraint )
		{
			Size size = base.MeasureOverride( constraint );

			if ( size.Width <= constraint.Width )
			{
				overflow = 0;
			}
			else
			{
				// Example: constraint width 300 and desired width 420 give overflow 120, and the
				// panel reports 300 to its parent.
				overflow = size.Width - constraint.Width;
				size.Width = constraint.Width;
			}

			return size;
		}

		static Rect deflateRect( Rect rt, Thickness thick )
		{
			return new Rect( rt.Left + thick.Left, rt.Top + thick.Top,
				Math.Max( 0, rt.Width - thick.Left - thick.Right ),
				Math.Max( 0, rt.Height - thick.Top - thick.Bottom ) );
		}

		static Rect moveRect( Rect rt, double x )
		{
			return new Rect( rt.Left + x, rt.Top, rt.Width, rt.Height );
		}

		protected override Size ArrangeOverride( Size finalSize )
		{
			Thickness borderThickness = BorderThickness;
			// deflateRect clamps width and height at zero when border or padding exceed the size.
			Rect rect = deflateRect( new Rect( finalSize ), borderThickness );

			UIElement child = Child;

			if ( child != null )
			{
				Rect childRect = deflateRect( rect, Padding );
				// The child gets its full width, and the negative shift hides the oldest content on
				// the left past the clip.
				childRect.Width += overflow;
				childRect = moveRect( childRect, -overflow );

				child.Arrange( childRect );
			}

			return finalSize;
		}
	}
}
