using Microsoft.Win32;

namespace EngineCommon
{
	public static class RegistryExt
	{
		/// <summary>A DWORD value read as a bool; false when missing.</summary>
		public static bool getBool( RegistryKey key, string name )
		{
			return key.GetValue( name ) is int value && value != 0;
		}

		/// <summary>Writes the bool as a DWORD 0 or 1.</summary>
		public static void setBool( RegistryKey key, string name, bool value )
		{
			key.SetValue( name, value ? 1 : 0, RegistryValueKind.DWord );
		}
	}
}
