using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace EngineCommon
{
	public static class EnumDescriptions
	{
		/// <summary>Each value of the enum with the text of its [Description]; values without one are left out.</summary>
		public static Dictionary<T, string> dictionary<T>() where T : struct, Enum
		{
			var result = new Dictionary<T, string>();
			foreach( var field in typeof( T ).GetFields( BindingFlags.Public | BindingFlags.Static ) ) {
				var attribute = field.GetCustomAttribute<DescriptionAttribute>();
				if( attribute != null )
					result.Add( (T)field.GetValue( null ), attribute.Description );
			}
			return result;
		}
	}
}
