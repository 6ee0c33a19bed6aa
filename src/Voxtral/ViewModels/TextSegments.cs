using System;
using System.Text;
using System.Windows.Threading;
using EngineCommon.ViewModels;

namespace Voxtral.ViewModels
{
	public enum eWordHighlight
	{
		None,
		/// <summary>The most recent word of the live segment stands out.</summary>
		Recent,
	}

	/// <summary>How text segments are shown.</summary>
	public sealed class TextViewPrefsVM
	{
		public eWordHighlight highlight { get; }

		public TextViewPrefsVM( eWordHighlight highlight )
		{
			this.highlight = highlight;
		}
	}

	/// <summary>A piece of transcribed text in the segments list.</summary>
	public interface iTextSegmentBase
	{
		/// <summary>The text before the highlighted word</summary>
		string text { get; }
		/// <summary>The highlighted word, or empty</summary>
		string recentWord { get; }
	}

	/// <summary>The live segment: words are added from the capture thread.</summary>
	public interface iMutableTextSegment : iTextSegmentBase
	{
		bool isEmpty { get; }
		iTextSegmentBase immutableCopy();
		/// <param name="done">called on the dispatcher thread once applied, when not null</param>
		void clear( Action done );
		/// <param name="done">called on the dispatcher thread once applied, when not null</param>
		void addWord( ReadOnlySpan<byte> utf8, in WordMetadata meta, Action done );
	}

	public static class TextSegments
	{
		public static iMutableTextSegment createSegment( TextViewPrefsVM prefs, Dispatcher dispatcher )
		{
			return new MutableSegment( prefs, dispatcher );
		}

		sealed class ImmutableSegment : iTextSegmentBase
		{
			public string text { get; }
			public string recentWord => string.Empty;

			public ImmutableSegment( string text )
			{
				this.text = text;
			}
		}

		sealed class MutableSegment : PropertyChangedBase, iMutableTextSegment
		{
			readonly TextViewPrefsVM prefs;
			readonly Dispatcher dispatcher;
			readonly StringBuilder words = new StringBuilder();

			public MutableSegment( TextViewPrefsVM prefs, Dispatcher dispatcher )
			{
				this.prefs = prefs;
				this.dispatcher = dispatcher;
			}

			public string text { get; private set; } = string.Empty;
			public string recentWord { get; private set; } = string.Empty;

			public bool isEmpty => words.Length == 0;

			public iTextSegmentBase immutableCopy()
			{
				return new ImmutableSegment( words.ToString() );
			}

			public void clear( Action done )
			{
				apply( () => words.Clear(), string.Empty, done );
			}

			public void addWord( ReadOnlySpan<byte> utf8, in WordMetadata meta, Action done )
			{
				// Decoded here: the span is only valid during this call.
				string word = Encoding.UTF8.GetString( utf8 );
				apply( () => words.Append( word ), word, done );
			}

			void apply( Action change, string lastWord, Action done )
			{
				void run()
				{
					change();
					string all = words.ToString();
					recentWord = prefs.highlight == eWordHighlight.Recent ? lastWord : string.Empty;
					text = all.Substring( 0, all.Length - recentWord.Length );
					Refresh();
					done?.Invoke();
				}
				if( dispatcher.CheckAccess() )
					run();
				else
					dispatcher.BeginInvoke( DispatcherPriority.Normal, (Action)run );
			}
		}
	}
}
