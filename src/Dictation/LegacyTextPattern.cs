/*
 * Appends text either through the legacy IAccessible value or, for a native Edit control, through
 * edit messages; tryAddText returns null on success and an exception message on failure.
 */
using System;
using static System.Windows.Forms.AccessibleStates;
using UIAutomationClient;

namespace Dictation
{
    /// <summary>slow and bad for its lack of undo history</summary>
    sealed class LegacyTextPattern : iAppendText, IDisposable
    {
        readonly IUIAutomationLegacyIAccessiblePattern pattern;
        readonly IntPtr hwndEdit;

        public LegacyTextPattern(Element element)
        {
            pattern = element.createLegacyPattern();
            // Zero unless the element is a native Win32 Edit; this value chooses the branch in
            // tryAddText.
            hwndEdit = InputUtils.win32Edit(element);
        }

        public void Dispose() => System.Runtime.InteropServices.Marshal.FinalReleaseComObject(pattern);

        String iAppendText.tryAddText(String newText)
        {
            try
            {
                if (hwndEdit == IntPtr.Zero)
                {
                    var currentText = pattern.CurrentValue;
                    // The whole value is rewritten: for "ab" with "c" appended, the value is set
                    // to "abc".
                    pattern.SetValue(currentText + newText);
                }
                else
                {
                    // A native edit inserts at its end instead, keeping its undo history.
                    InputUtils.editMoveCursorToEnd(hwndEdit);
                    InputUtils.editReplaceSelection(hwndEdit, newText);
                }
                return null;
            }
            catch (Exception e)
            {
                // An exception from either branch is reported as its message instead of being
                // thrown.
                return e.Message;
            }
        }

    }

}
