using System;
using UIAutomationClient;

namespace Dictation
{
    /// <summary>
    /// UI Automation
    /// </summary>
    sealed class Automation : IDisposable
    {
        /// <summary>
        /// Released last in Dispose, after every cache request and condition it created.
        /// </summary>
        readonly IUIAutomation uia; //main object
        readonly IUIAutomationCacheRequest cacheFocused; //to get a focused element with its properties
        readonly IUIAutomationCacheRequest cacheHwndAndPid; //to get process id and window handle from parent elements
        readonly IUIAutomationCondition condFocus; //used when current element isn't the focused one
        internal readonly TreeWalkers treeWalkers;
        private IDisposable screenReaderSetting;

        /// <summary>
        /// Every COM object built here is released in Dispose, so adding one means adding its
        /// release there too.
        /// </summary>
        public Automation()
        {
            uia = new CUIAutomation();

            //our general cache request, used to get currently focused element and its general properties
            cacheFocused = uia.CreateCacheRequest();
            // Caching all properties up front lets Element read them later without a cross-process
            // call per property.
            foreach (var id in MagicNumbers.allPropertyIDs)
                cacheFocused.AddProperty(id);
            // The patterns must be cached here, because Element reads them only through
            // GetCachedPattern.
            cacheFocused.AddPattern(UIA_PatternIds.UIA_LegacyIAccessiblePatternId);
            cacheFocused.AddPattern(UIA_PatternIds.UIA_ValuePatternId);
            cacheFocused.AddPattern(UIA_PatternIds.UIA_TextEditPatternId);
            // Element scope keeps the cached fetch to the focused node alone, without its
            // children.
            cacheFocused.TreeScope = TreeScope.TreeScope_Element; //only the focused element

            //condition where we find the real focus if the UIA focused element isn't the real one
            condFocus = uia.CreatePropertyCondition(UIA_PropertyIds.UIA_HasKeyboardFocusPropertyId, true);

            //cache request where we find the host element and only get its window handle and process id
            cacheHwndAndPid = uia.CreateCacheRequest();
            // Only these two properties are read from a host parent, so nothing else is cached for
            // it.
            cacheHwndAndPid.AddProperty(UIA_PropertyIds.UIA_NativeWindowHandlePropertyId);
            cacheHwndAndPid.AddProperty(UIA_PropertyIds.UIA_ProcessIdPropertyId);

            //we find some parents with some TreeWalkers, and the final pattern might be found from a Condition
            treeWalkers = new TreeWalkers(uia);
        }

        /// <summary>
        /// Restores the screen reader setting first, while the automation objects are still alive.
        /// After this call no member may be used.
        /// </summary>
        public void Dispose()
        {
            // Setting the field to null makes a second Dispose skip the restore instead of running
            // it twice.
            screenReaderSetting?.Dispose(); screenReaderSetting = null;
            treeWalkers?.Dispose();
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(cacheHwndAndPid);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(condFocus);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(cacheFocused);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(uia);
        }

        /// <summary>gets focused element (zero overhead)</summary>
        private Element getFocusedElement()
        {
            // Any COM failure, such as the focused window closing mid-call, counts as no focus
            // rather than an error.
            try
            {
                var e = uia.GetFocusedElementBuildCache(cacheFocused);
                if (e == null)
                    return null;
                return new Element(e, fromSubtree: false);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Gets focused element (sometimes needs to search its subtree)</summary>
        public Element focused()
        {
            // The result may be null; callers must check before use.
            var orig = getFocusedElement();
            // If UIA already reports keyboard focus, no subtree search is needed.
            if (orig == null || orig.hasKeyboardFocus)
                return orig;
            //The UIA focused element isn't a keyboard focus. We find the real keyboard focus, with similar properties  (even same RuntimeID)
            IUIAutomationElement child;
            try
            {
                child = orig.com.FindFirstBuildCache(TreeScope.TreeScope_Subtree, condFocus, cacheFocused);
            }
            catch
            {
                orig.Dispose();
                throw;
            }
            // If no descendant has keyboard focus, the original element is still the best answer
            // and stays undisposed.
            if (child == null)
                return orig;
            // The original is released only once it has been replaced by the child.
            orig.Dispose();
            return new Element(child, fromSubtree: true);
        }

        /// <summary>gets focused element's runtime ID, possibly its subtree (zero overhead)</summary>
        public int[] focusedRuntimeId(bool fromSubtree)
        {
            // This call fetches no cache, so it is cheaper than focused() when only the runtime ID
            // is compared.
            var orig = uia.GetFocusedElement();
            if (orig == null)
                return null;
            IUIAutomationElement child = null;
            try
            {
                // fromSubtree should match the value Element.fromSubtree had, so the two IDs come
                // from the same kind of lookup.
                if (!fromSubtree)
                    return Element.getRuntimeId(orig);
                child = orig.FindFirst(TreeScope.TreeScope_Subtree, condFocus);
                // Null means no descendant has keyboard focus now, which callers can treat as
                // changed focus.
                if (child == null)
                    return null;
                return Element.getRuntimeId(child);
            }
            finally
            {
                // Both COM objects are released on every path, including early returns and
                // exceptions.
                if (child != null)
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(child);
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(orig);
            }
        }

        /// <summary>
        /// slow method to get host process (usually browser but it might still fail)
        /// </summary>
        /// <returns>host window handle else zero</returns>
        private IntPtr findHost(IUIAutomationElement element, Int32 processId)
        {
            // The findHost walker decides which ancestor is returned; only its handle and process
            // ID are cached.
            IUIAutomationElement parent = treeWalkers.findHost.GetParentElementBuildCache(element, cacheHwndAndPid);
            if (parent == null)
                return IntPtr.Zero;
            // The parent is released in finally, so a failed property read does not leak it.
            try
            {
                //first we must verify that the window belongs to the same process id
                object oProcessId = parent.GetCachedPropertyValue(UIA_PropertyIds.UIA_ProcessIdPropertyId);
                // A missing or unsupported property comes back as a non-Int32 value, which leads
                // to a zero handle.
                if (oProcessId is Int32 parentProcessId)
                {
                    // A matching process ID keeps a window from another process from being taken
                    // as the host.
                    if (parentProcessId == processId)
                    {
                        oProcessId = parent.GetCachedPropertyValue(UIA_PropertyIds.UIA_NativeWindowHandlePropertyId);
                        // Returns zero if the handle property has an unexpected type.
                        return Element.makeHandle(oProcessId);
                    }
                }
                return IntPtr.Zero;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(parent);
            }
        }

        /// <summary>slow method to get host process (usually browser but it might still fail)</summary>
        /// <returns>host window handle else zero</returns>
        public IntPtr findHost(Element element) => findHost(element.com, element.processId);

        /// <summary>OpenOffice case only</summary>
        public IntPtr openOfficeWindow(Element element)
        {
            // Walks up to a document-level ancestor first, then searches for the host from there.
            IUIAutomationElement parent = treeWalkers.findDocument.GetParentElement(element.com);
            if (parent == null)
                return IntPtr.Zero;
            try
            {
                // The process ID comes from the original element, because the parent was fetched
                // without a cache.
                return findHost(parent, element.processId);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(parent);
            }
        }

        /// <summary>OpenOffice bad case</summary>
        public void openOfficeFix(Element element)
        {
            // The original setting is captured only once, so repeated fixes still restore the
            // first value on Dispose.
            if (screenReaderSetting == null) //initial setup
                screenReaderSetting = InputUtils.screenReader();
            // Notifies only the target window, while the system-wide setting was changed above.
            InputUtils.setupScreenReader(element.windowHandle);
            // Always throws, so that the caller aborts this attempt and the user retries after the
            // window has reacted.
            throw new ApplicationException("Applied OpenOffice workaround, please retry");
        }

        /// <summary>
        /// Reports whether any ancestor matches the findTextEditPattern walker. The parent is
        /// released at once, since only its existence matters.
        /// </summary>
        public bool hasParentEditor(Element element)
        {
            IUIAutomationElement parent = treeWalkers.findTextEditPattern.GetParentElement(element.com);
            if (parent == null)
                return false;
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(parent);
            return true;
        }
    }


    /// <summary>
    /// Wraps a COM element fetched with the cacheFocused request. Its getters read cached values
    /// only. Owns the COM object until Dispose.
    /// </summary>
    sealed class Element : IDisposable
    {
        internal readonly IUIAutomationElement com;
        /// <summary>
        /// True when the element was found by the subtree search in Automation.focused().
        /// </summary>
        internal readonly bool fromSubtree; //whether child of focused (yes in website edit)

        public Element(IUIAutomationElement com, bool fromSubtree)
        {
            this.com = com;
            this.fromSubtree = fromSubtree;
        }

        public void Dispose()
        {
            // After this, every getter on this instance fails.
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(com);
        }

        /// <summary>
        /// Only valid when ProcessId was in the cache request.
        /// </summary>
        public int processId => com.CachedProcessId;

        private Boolean getBool(Int32 id)
        {
            var o = com.GetCachedPropertyValue(id);
            // A missing or non-boolean value reads as false.
            return o is Boolean value && value;
        }

        private String getString(Int32 id)
        {
            return com.GetCachedPropertyValue(id) as String;
        }

        /// <summary>
        /// The native handle property can come back as Int32 or IntPtr. Anything else, including
        /// null, gives zero.
        /// </summary>
        internal static IntPtr makeHandle(object obj)
        {
            if (obj is IntPtr handle)
                return handle;
            if (obj is Int32 value)
                return (IntPtr)value;
            return IntPtr.Zero;
        }

        private IntPtr getHandle(Int32 id)
        {
            return makeHandle(com.GetCachedPropertyValue(id));
        }

        public Boolean textEditPatternAvailable
            => getBool(UIA_PropertyIds.UIA_IsTextEditPatternAvailablePropertyId);

        public Boolean hasKeyboardFocus
            => getBool(UIA_PropertyIds.UIA_HasKeyboardFocusPropertyId);

        public IUIAutomationTextEditPattern createEditPattern()
        {
            return (IUIAutomationTextEditPattern)com.GetCachedPattern(UIA_PatternIds.UIA_TextEditPatternId);
        }

        public Boolean valuePatternAvailable
            => getBool(UIA_PropertyIds.UIA_IsValuePatternAvailablePropertyId);

        public IUIAutomationValuePattern createValuePattern()
        {
            // cannot be null, because it's a cached pattern we asked for
            return (IUIAutomationValuePattern)com.GetCachedPattern(UIA_PatternIds.UIA_ValuePatternId);
        }

        public Boolean legacyPatternAvailable
            => getBool(UIA_PropertyIds.UIA_IsLegacyIAccessiblePatternAvailablePropertyId);

        private Int32? getInt32(Int32 id)
        {
            var o = com.GetCachedPropertyValue(id);
            if (o is Int32 value)
                return value;
            return null;
        }

        public Int32? controlType => getInt32(UIA_PropertyIds.UIA_ControlTypePropertyId);

        public System.Windows.Forms.AccessibleRole legacyRole
        {
            get
            {
                var n = getInt32(UIA_PropertyIds.UIA_LegacyIAccessibleRolePropertyId);
                if (!n.HasValue)
                    return System.Windows.Forms.AccessibleRole.None;
                // The raw MSAA role value is cast unchanged.
                return (System.Windows.Forms.AccessibleRole)(Int32)n;
            }
        }

        public System.Windows.Forms.AccessibleStates legacyState
        {
            get
            {
                var n = getInt32(UIA_PropertyIds.UIA_LegacyIAccessibleStatePropertyId);
                if (!n.HasValue)
                    return System.Windows.Forms.AccessibleStates.None;
                // The state is a bit set, so several flags can be present at once.
                return (System.Windows.Forms.AccessibleStates)(Int32)n;
            }
        }

        public Boolean textPatternAvailable
            => getBool(UIA_PropertyIds.UIA_IsTextPatternAvailablePropertyId);


        public IUIAutomationLegacyIAccessiblePattern createLegacyPattern()
        {
            // cannot be null, because it's a cached pattern we asked for
            return (IUIAutomationLegacyIAccessiblePattern)com.GetCachedPattern(UIA_PatternIds.UIA_LegacyIAccessiblePatternId);
        }

        public String className => getString(UIA_PropertyIds.UIA_ClassNamePropertyId);

        public IntPtr windowHandle => getHandle(UIA_PropertyIds.UIA_NativeWindowHandlePropertyId);

        /// <summary>
        /// GetRuntimeId returns an Array that may not be Int32[]. In that case it is copied element
        /// by element.
        /// </summary>
        internal static Int32[] getRuntimeId(IUIAutomationElement element)
        {
            var obj = element.GetRuntimeId();
            var arr = obj as Int32[];
            if (arr == null)
            {
                arr = new Int32[obj.Length];
                obj.CopyTo(arr, 0);
            }
            return arr;
        }

        public Int32[] getRuntimeId() => getRuntimeId(com);

        public String framework => getString(UIA_PropertyIds.UIA_FrameworkIdPropertyId);

        /// <summary>
        /// True only for Win32 elements that own a window. Callers then use the handle with Win32
        /// messages.
        /// </summary>
        public Boolean isWin32Control()
        {
            if (!AutomationUtils.equals(framework, "Win32"))
                return false;
            //child element of edit has null handle
            return windowHandle != IntPtr.Zero;
        }
    }
}
