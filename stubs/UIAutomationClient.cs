// Stand-in for Windows' UI Automation client (the UIAutomationClient COM library), which can't run
// here. It works over an in-memory tree of stand-in elements: CUIAutomation.focusedElement plays the
// desktop's keyboard focus, and cached values are read live from the tree. An element fetched with a
// cache request has only the patterns that the request asked for.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UIAutomationClient
{
	public enum TreeScope
	{
		TreeScope_Element = 1,
		TreeScope_Subtree = 7,
	}

	public static class UIA_PropertyIds
	{
		public const int UIA_ProcessIdPropertyId = 30002;
		public const int UIA_ControlTypePropertyId = 30003;
		public const int UIA_HasKeyboardFocusPropertyId = 30008;
		public const int UIA_ClassNamePropertyId = 30012;
		/// <summary>An Int32, as Windows reports it.</summary>
		public const int UIA_NativeWindowHandlePropertyId = 30020;
		public const int UIA_FrameworkIdPropertyId = 30024;
		public const int UIA_IsTextPatternAvailablePropertyId = 30040;
		public const int UIA_IsValuePatternAvailablePropertyId = 30043;
		/// <summary>Reads the element's value.</summary>
		public const int UIA_ValueValuePropertyId = 30045;
		public const int UIA_IsLegacyIAccessiblePatternAvailablePropertyId = 30090;
		public const int UIA_LegacyIAccessibleRolePropertyId = 30095;
		public const int UIA_LegacyIAccessibleStatePropertyId = 30096;
		public const int UIA_IsTextEditPatternAvailablePropertyId = 30149;
	}

	public static class UIA_PatternIds
	{
		public const int UIA_ValuePatternId = 10002;
		public const int UIA_LegacyIAccessiblePatternId = 10018;
		public const int UIA_TextEditPatternId = 10032;
	}

	public static class UIA_ControlTypeIds
	{
		public const int UIA_DocumentControlTypeId = 50030;
	}

	public interface IUIAutomation
	{
		IUIAutomationCacheRequest CreateCacheRequest();
		IUIAutomationCondition CreatePropertyCondition( int propertyId, object value );
		IUIAutomationCondition CreateNotCondition( IUIAutomationCondition condition );
		IUIAutomationTreeWalker CreateTreeWalker( IUIAutomationCondition condition );
		IUIAutomationElement GetFocusedElement();
		IUIAutomationElement GetFocusedElementBuildCache( IUIAutomationCacheRequest cacheRequest );
	}

	public interface IUIAutomationCacheRequest
	{
		void AddProperty( int propertyId );
		void AddPattern( int patternId );
		TreeScope TreeScope { get; set; }
	}

	public interface IUIAutomationCondition { }

	public interface IUIAutomationElement
	{
		IUIAutomationElement FindFirst( TreeScope scope, IUIAutomationCondition condition );
		IUIAutomationElement FindFirstBuildCache( TreeScope scope, IUIAutomationCondition condition, IUIAutomationCacheRequest cacheRequest );
		object GetCurrentPropertyValue( int propertyId );
		object GetCachedPropertyValue( int propertyId );
		int CachedProcessId { get; }
		/// <summary>Null when the element lacks the pattern.</summary>
		object GetCachedPattern( int patternId );
		Array GetRuntimeId();
	}

	public interface IUIAutomationTreeWalker
	{
		IUIAutomationElement GetParentElement( IUIAutomationElement element );
		IUIAutomationElement GetParentElementBuildCache( IUIAutomationElement element, IUIAutomationCacheRequest cacheRequest );
	}

	public interface IUIAutomationValuePattern
	{
		string CurrentValue { get; }
		void SetValue( string val );
	}

	public interface IUIAutomationLegacyIAccessiblePattern
	{
		string CurrentValue { get; }
		void SetValue( string szValue );
	}

	public interface IUIAutomationTextEditPattern { }

	public class CUIAutomation : IUIAutomation
	{
		/// <summary>The element that has the focus on the stand-in desktop.</summary>
		public static CUIAutomationElement focusedElement;

		public IUIAutomationCacheRequest CreateCacheRequest() => new CacheRequest();

		/// <summary>A property missing from an element counts as the default of the value's type.</summary>
		public IUIAutomationCondition CreatePropertyCondition( int propertyId, object value )
		{
			var missing = value != null && value.GetType().IsValueType ? Activator.CreateInstance( value.GetType() ) : null;
			return new Condition( e => Equals( e.get( propertyId ) ?? missing, value ) );
		}

		public IUIAutomationCondition CreateNotCondition( IUIAutomationCondition condition )
			=> new Condition( e => !( (Condition)condition ).matches( e ) );

		public IUIAutomationTreeWalker CreateTreeWalker( IUIAutomationCondition condition ) => new TreeWalker( (Condition)condition );

		public IUIAutomationElement GetFocusedElement() => focusedElement;

		public IUIAutomationElement GetFocusedElementBuildCache( IUIAutomationCacheRequest cacheRequest ) => focusedElement?.cachedWith( cacheRequest );

		internal sealed class CacheRequest : IUIAutomationCacheRequest
		{
			public readonly HashSet<int> patterns = new HashSet<int>();
			/// <summary>
			/// Ignores the property id, so every property stays readable through
			/// GetCachedPropertyValue, unlike UI Automation, which caches only the properties added
			/// to the request.
			/// </summary>
			public void AddProperty( int propertyId ) { }
			public void AddPattern( int patternId ) => patterns.Add( patternId );
			public TreeScope TreeScope { get; set; }
		}

		sealed class Condition : IUIAutomationCondition
		{
			public readonly Func<CUIAutomationElement, bool> matches;
			public Condition( Func<CUIAutomationElement, bool> matches ) { this.matches = matches; }
		}

		/// <summary>Its parent is the nearest ancestor matching the condition.</summary>
		sealed class TreeWalker : IUIAutomationTreeWalker
		{
			readonly Condition condition;
			public TreeWalker( Condition condition ) { this.condition = condition; }

			public IUIAutomationElement GetParentElement( IUIAutomationElement element )
			{
				for( var e = ( (CUIAutomationElement)element ).parent; e != null; e = e.parent )
					if( condition.matches( e ) )
						return e;
				return null;
			}

			public IUIAutomationElement GetParentElementBuildCache( IUIAutomationElement element, IUIAutomationCacheRequest cacheRequest )
				=> GetParentElement( element );
		}

		internal static CUIAutomationElement findFirst( CUIAutomationElement element, TreeScope scope, IUIAutomationCondition condition )
		{
			if( ( (Condition)condition ).matches( element ) )
				return element;
			if( scope != TreeScope.TreeScope_Subtree )
				return null;
			foreach( var child in element.children ) {
				var found = findFirst( child, scope, condition );
				if( found != null )
					return found;
			}
			return null;
		}
	}

	/// <summary>An element of the stand-in tree.</summary>
	public class CUIAutomationElement : IUIAutomationElement
	{
		static int lastId;

		readonly Dictionary<int, object> properties = new Dictionary<int, object>();
		readonly int id = Interlocked.Increment( ref lastId );
		public CUIAutomationElement parent { get; private set; }
		public readonly List<CUIAutomationElement> children = new List<CUIAutomationElement>();
		/// <summary>What the Value and LegacyIAccessible patterns read and write.</summary>
		public string value;
		/// <summary>The patterns of the last cache request it was fetched with; null gives them all.</summary>
		HashSet<int> cachedPatterns;

		internal CUIAutomationElement cachedWith( IUIAutomationCacheRequest cacheRequest )
		{
			cachedPatterns = ( (CUIAutomation.CacheRequest)cacheRequest ).patterns;
			// Returns the same element with its pattern set replaced, so every earlier reference
			// follows the newest request; UI Automation returns a separate element holding its own
			// cache.
			return this;
		}

		public CUIAutomationElement set( int propertyId, object value )
		{
			properties[ propertyId ] = value;
			return this;
		}

		public CUIAutomationElement add( CUIAutomationElement child )
		{
			child.parent = this;
			children.Add( child );
			return this;
		}

		internal object get( int propertyId )
		{
			if( propertyId == UIA_PropertyIds.UIA_ValueValuePropertyId )
				return value;
			return properties.TryGetValue( propertyId, out var v ) ? v : null;
		}

		public IUIAutomationElement FindFirst( TreeScope scope, IUIAutomationCondition condition )
			=> CUIAutomation.findFirst( this, scope, condition );

		public IUIAutomationElement FindFirstBuildCache( TreeScope scope, IUIAutomationCondition condition, IUIAutomationCacheRequest cacheRequest )
			=> CUIAutomation.findFirst( this, scope, condition )?.cachedWith( cacheRequest );

		public object GetCurrentPropertyValue( int propertyId ) => get( propertyId );

		/// <summary>
		/// Reads the live value, not the snapshot taken when the element was fetched, as UI
		/// Automation does.
		/// </summary>
		public object GetCachedPropertyValue( int propertyId ) => get( propertyId );

		public int CachedProcessId => get( UIA_PropertyIds.UIA_ProcessIdPropertyId ) as int? ?? 0;

		/// <summary>A pattern is there when its availability property is true.</summary>
		public object GetCachedPattern( int patternId )
		{
			if( cachedPatterns != null && !cachedPatterns.Contains( patternId ) )
				throw new InvalidOperationException( "The pattern is not in the cache request" );
			switch( patternId ) {
				case UIA_PatternIds.UIA_ValuePatternId:
					return true.Equals( get( UIA_PropertyIds.UIA_IsValuePatternAvailablePropertyId ) ) ? new Pattern( this ) : null;
				case UIA_PatternIds.UIA_LegacyIAccessiblePatternId:
					return true.Equals( get( UIA_PropertyIds.UIA_IsLegacyIAccessiblePatternAvailablePropertyId ) ) ? new Pattern( this ) : null;
				case UIA_PatternIds.UIA_TextEditPatternId:
					return true.Equals( get( UIA_PropertyIds.UIA_IsTextEditPatternAvailablePropertyId ) ) ? new Pattern( this ) : null;
				default:
					return null;
			}
		}

		public Array GetRuntimeId() => new[] { 42, id };

		sealed class Pattern : IUIAutomationValuePattern, IUIAutomationLegacyIAccessiblePattern, IUIAutomationTextEditPattern
		{
			readonly CUIAutomationElement element;
			public Pattern( CUIAutomationElement element ) { this.element = element; }
			public string CurrentValue => element.value;
			public void SetValue( string val ) => element.value = val;
		}
	}
}
