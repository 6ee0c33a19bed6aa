namespace Voxtral.Views
{
	/// <summary>The toolbar's view of dictated words.</summary>
	public interface iVoxtralTextView
	{
		void addFinalWord( string text, bool buffered );
		void clearWords();
	}
}
