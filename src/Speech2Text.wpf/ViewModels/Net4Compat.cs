/*
 * Extension helpers that copy bytes between List<byte>, ReadOnlySpan<byte> and Encoding, element
 * by element or through a pinned pointer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EngineCommon.ViewModels
{
	/// <summary>Span helpers that .NET Framework 4.8 lacks.</summary>
	public static class Net4Compat
	{
		/// <summary>A copy of the list's bytes.</summary>
		public static ReadOnlySpan<byte> span( List<byte> list )
		{
			return list.ToArray();
		}

		public static void AddRange( this List<byte> list, ReadOnlySpan<byte> bytes )
		{
			foreach( byte b in bytes )
				list.Add( b );
		}

		public static unsafe string GetString( this Encoding encoding, ReadOnlySpan<byte> bytes )
		{
			// Fixing an empty span yields a null pointer, which Encoding.GetString(byte*, int)
			// rejects.
			if( bytes.IsEmpty )
				return string.Empty;
			fixed( byte* pointer = bytes )
				return encoding.GetString( pointer, bytes.Length );
		}
	}
}
