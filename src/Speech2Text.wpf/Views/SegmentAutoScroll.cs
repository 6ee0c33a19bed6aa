using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EngineCommon.Views
{
	public static class SegmentAutoScroll
	{
		/// <summary>Keeps the scroll viewer at its end as its content grows.</summary>
		public static void setupView( ScrollViewer scrollViewer, Dispatcher dispatcher )
		{
			scrollViewer.ScrollChanged += ( sender, e ) => {
				if( e.ExtentHeightChange != 0 )
					dispatcher.BeginInvoke( (Action)scrollViewer.ScrollToEnd );
			};
		}
	}
}
