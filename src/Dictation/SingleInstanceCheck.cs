using System.Threading;

namespace Dictation
{
	static class SingleInstanceCheck
	{
		/// <summary>Held for the life of the process.</summary>
		static Mutex mutex;

		/// <summary>False when another copy of the program runs.</summary>
		public static bool ensureSingleInstance()
		{
			mutex = new Mutex( true, @"Local\Dictation.SingleInstance", out bool createdNew );
			return createdNew;
		}
	}
}
