using System.ComponentModel;

namespace EngineCommon.ViewModels
{
	public class PropertyChangedBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>The current handler, null when nobody listens.</summary>
		protected PropertyChangedEventHandler propertyChangedHandler => PropertyChanged;

		/// <summary>Raises the event for all properties.</summary>
		public void Refresh()
		{
			NotifyOfPropertyChange( string.Empty );
		}

		public void NotifyOfPropertyChange( string propertyName )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}
	}
}
