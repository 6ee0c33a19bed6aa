// Stand-in for the audio capture of the maker's native speech engines, which can't be had here.
// A "microphone" is a UTF-8 .txt file in the folder of the loaded model file; capturing from it
// yields its words in order, paced like speech.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace EngineCommon
{
	/// <summary>The interface both engines' capture options implement.</summary>
	public interface EngineCaptureOptions { }

	/// <summary>The .txt files next to a model file, read as microphones.</summary>
	internal sealed class Microphones
	{
		/// <summary>Time between two words, as a speaker would pause.</summary>
		internal static readonly TimeSpan wordInterval = TimeSpan.FromMilliseconds( 150 );

		readonly string folder;

		/// <summary>Throws FileNotFoundException when the model file is missing.</summary>
		public Microphones( string modelPath )
		{
			if( !File.Exists( modelPath ) )
				throw new FileNotFoundException( $"Model file not found: {modelPath}", modelPath );
			folder = Path.GetDirectoryName( Path.GetFullPath( modelPath ) );
		}

		public string[] list() => Directory.GetFiles( folder, "*.txt" )
			.Select( Path.GetFileNameWithoutExtension ).OrderBy( n => n, StringComparer.OrdinalIgnoreCase ).ToArray();

		/// <summary>The words of one source, each with its leading space, the way speech engines emit them.</summary>
		public IEnumerable<string> words( string source )
		{
			if( string.IsNullOrEmpty( source ) )
				throw new ArgumentException( "No capture source was selected" );
			var path = Path.Combine( folder, source + ".txt" );
			if( !File.Exists( path ) )
				throw new FileNotFoundException( $"Capture source not found: {source}", path );
			foreach( var line in File.ReadLines( path, System.Text.Encoding.UTF8 ) )
				foreach( var w in line.Split( (char[])null, StringSplitOptions.RemoveEmptyEntries ) )
					yield return " " + w;
		}

		/// <summary>Waits until the word is due; false when the caller asked to stop meanwhile.</summary>
		public static bool pace( DateTime due, Func<bool> cancelled )
		{
			while( !cancelled() ) {
				var left = due - DateTime.UtcNow;
				if( left <= TimeSpan.Zero )
					return true;
				Thread.Sleep( left < TimeSpan.FromMilliseconds( 20 ) ? left : TimeSpan.FromMilliseconds( 20 ) );
			}
			return false;
		}
	}
}
