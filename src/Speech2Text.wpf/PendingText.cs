namespace WhisperGUI
{
	/// <summary>Text that may still change, with its leading space kept apart.</summary>
	public sealed class PendingText
	{
		public string text { get; } = string.Empty;
		public bool leadingSpace { get; }

		public PendingText()
		{
		}

		public PendingText( string text, bool leadingSpace )
		{
			this.text = text ?? string.Empty;
			this.leadingSpace = leadingSpace;
		}
	}
}
