namespace Dictation.ViewModels
{
	/// <summary>Dictation settings: where dictated text may go.</summary>
	public readonly struct DictationConfig
	{
		/// <summary>Bits of AutomationUtils.typeBit for the destination types that may receive text.</summary>
		public readonly uint allowedDestinations;

		public DictationConfig( uint allowedDestinations )
		{
			this.allowedDestinations = allowedDestinations;
		}
	}
}
