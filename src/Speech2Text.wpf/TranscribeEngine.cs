using System;

namespace EngineCommon
{
	/// <summary>A loaded model of one of the engines; the other member is null.</summary>
	public sealed class TranscribeEngine : IDisposable
	{
		public Whisper.iWhisperTranscribe whisper { get; }
		public Voxtral.iVoxtralTranscribe voxtral { get; }

		public TranscribeEngine( Whisper.iWhisperTranscribe whisper )
		{
			this.whisper = whisper ?? throw new ArgumentNullException( nameof( whisper ) );
		}

		public TranscribeEngine( Voxtral.iVoxtralTranscribe voxtral )
		{
			this.voxtral = voxtral ?? throw new ArgumentNullException( nameof( voxtral ) );
		}

		public void Dispose()
		{
			whisper?.Dispose();
			voxtral?.Dispose();
		}
	}
}
