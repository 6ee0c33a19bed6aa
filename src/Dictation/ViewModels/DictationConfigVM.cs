using System.Threading.Tasks;
using Microsoft.Win32;

namespace Dictation.ViewModels
{
	/// <summary>The allowed-destination mask, one bit per AutomationUtils.typeBit.</summary>
	public sealed class DestinationFilterVM
	{
		public uint mask { get; private set; }

		public DestinationFilterVM( uint mask )
		{
			this.mask = mask;
		}

		public bool destinationAllowed( uint bit ) => ( mask & bit ) == bit;

		public void destinationAllow( uint bit, bool allow )
		{
			mask = allow ? mask | bit : mask & ~bit;
		}
	}

	/// <summary>
	/// Dictation settings page. The task gets the settings on Next, null on Back, and is cancelled on
	/// Cancel or Dispose.
	/// </summary>
	public sealed class DictationConfigVM : System.IDisposable
	{
		const string valueName = "allowedDestinations";
		readonly RegistryKey registryKey;
		readonly TaskCompletionSource<DictationConfig?> tcsResult = new TaskCompletionSource<DictationConfig?>();

		public DictationConfigVM( RegistryKey registryKey )
		{
			this.registryKey = registryKey;
			// All destinations are allowed when nothing is saved.
			filter = new DestinationFilterVM( unchecked( (uint)(int)registryKey.GetValue( valueName, -1 ) ) );
		}

		public DestinationFilterVM filter { get; }

		public Task<DictationConfig?> task => tcsResult.Task;

		internal void actNext()
		{
			registryKey.SetValue( valueName, unchecked( (int)filter.mask ), RegistryValueKind.DWord );
			tcsResult.TrySetResult( new DictationConfig( filter.mask ) );
		}

		internal void actBack() => tcsResult.TrySetResult( null );

		internal void actCancel() => tcsResult.TrySetCanceled();

		public void Dispose() => tcsResult.TrySetCanceled();
	}
}
