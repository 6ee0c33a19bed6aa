using System;
using UIAutomationClient;

namespace Dictation
{
    /// <summary>
    /// Tree walkers whose GetParentElement returns the nearest ancestor matching their condition,
    /// or null. Owns its walkers and conditions until Dispose.
    /// </summary>
    sealed class TreeWalkers : IDisposable
    {
        readonly IUIAutomationCondition condNoHandle;
        readonly IUIAutomationCondition condHasHandle;
        readonly IUIAutomationCondition condDocument;
        readonly IUIAutomationCondition condTextEdit;

        /// <summary>nearest ancestor with a native window handle</summary>
        internal readonly IUIAutomationTreeWalker findHost;
        /// <summary>nearest ancestor of the Document control type</summary>
        internal readonly IUIAutomationTreeWalker findDocument;
        /// <summary>nearest ancestor with the TextEdit pattern</summary>
        internal readonly IUIAutomationTreeWalker findTextEditPattern;

        public TreeWalkers(IUIAutomation uia)
        {
            // The handle property is an Int32, zero for elements without a window of their own.
            condNoHandle = uia.CreatePropertyCondition(UIA_PropertyIds.UIA_NativeWindowHandlePropertyId, 0);
            condHasHandle = uia.CreateNotCondition(condNoHandle);
            findHost = uia.CreateTreeWalker(condHasHandle);

            condDocument = uia.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_DocumentControlTypeId);
            findDocument = uia.CreateTreeWalker(condDocument);

            condTextEdit = uia.CreatePropertyCondition(UIA_PropertyIds.UIA_IsTextEditPatternAvailablePropertyId, true);
            findTextEditPattern = uia.CreateTreeWalker(condTextEdit);
        }

        /// <summary>Releases the walkers before the conditions they were built from.</summary>
        public void Dispose()
        {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(findTextEditPattern);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(findDocument);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(findHost);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(condTextEdit);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(condDocument);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(condHasHandle);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(condNoHandle);
        }
    }
}
