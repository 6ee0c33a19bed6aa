namespace WpfHelpers
{
	/// <summary>A view that briefly shows a message.</summary>
	public interface iToastAnimationView
	{
		void show( string message );
	}
}
