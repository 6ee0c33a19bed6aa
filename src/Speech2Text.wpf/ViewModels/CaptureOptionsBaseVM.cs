using System;
using Microsoft.Win32;

namespace EngineCommon.ViewModels
{
	/// <summary>Capture options common to both engines: the capture source, saved in the registry.</summary>
	public class CaptureOptionsBaseVM : PropertyChangedBase
	{
		const string regValue = "captureSource";
		readonly RegistryKey registryKey;
		string m_selectedCaptureSource;
		eLiveCaptureState m_state;

		public CaptureOptionsBaseVM( RegistryKey key )
		{
			registryKey = key;
		}

		public string[] captureSources { get; private set; } = new string[ 0 ];

		public string selectedCaptureSource
		{
			get => m_selectedCaptureSource;
			set {
				if( m_selectedCaptureSource == value )
					return;
				m_selectedCaptureSource = value;
				NotifyOfPropertyChange( nameof( selectedCaptureSource ) );
			}
		}

		public eLiveCaptureState state
		{
			get => m_state;
			set {
				m_state = value;
				NotifyOfPropertyChange( nameof( state ) );
				NotifyOfPropertyChange( nameof( canChangeSource ) );
			}
		}

		public bool canChangeSource => state == eLiveCaptureState.Ready;

		/// <summary>Sets the list and selects the saved source when listed, else the first one.</summary>
		protected void setCaptureSources( string[] sources )
		{
			captureSources = sources ?? new string[ 0 ];
			NotifyOfPropertyChange( nameof( captureSources ) );
			string saved = registryKey?.GetValue( regValue ) as string;
			if( saved != null && Array.IndexOf( captureSources, saved ) >= 0 )
				selectedCaptureSource = saved;
			else
				selectedCaptureSource = captureSources.Length > 0 ? captureSources[ 0 ] : null;
		}

		/// <summary>Null when the options can be used, else the message for the user.</summary>
		public string validate()
		{
			if( string.IsNullOrEmpty( selectedCaptureSource ) )
				return "Please select a capture source";
			return null;
		}

		public void save()
		{
			if( selectedCaptureSource != null )
				registryKey?.SetValue( regValue, selectedCaptureSource );
		}
	}
}
