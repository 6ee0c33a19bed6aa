using System;
using System.Reflection;
using System.Runtime.InteropServices;
using UIAutomationClient;

namespace Dictation
{
    /// <summary>a way to append text to the focused control</summary>
    interface iAppendText
    {
        /// <returns>null on success, else the reason it failed</returns>
        String tryAddText(String newText);
    }

    /// <summary>appends to a native Edit or RichEdit control through its window messages</summary>
    sealed class Win32EditPattern : iAppendText, IDisposable
    {
        /// <summary>
        /// Not owned, so Dispose releases nothing.
        /// </summary>
        readonly IntPtr hwnd;
        readonly bool richEdit;

        public Win32EditPattern(IntPtr hwnd, bool richEdit)
        {
            this.hwnd = hwnd;
            this.richEdit = richEdit;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Inserts at the end, keeping the control's undo. A plain Edit shows line breaks only as
        /// CR LF, so its new lines are converted.
        /// </summary>
        String iAppendText.tryAddText(String newText)
        {
            try
            {
                if (!richEdit)
                    newText = newText.Replace("\r\n", "\n").Replace("\n", "\r\n");
                InputUtils.editMoveCursorToEnd(hwnd);
                InputUtils.editReplaceSelection(hwnd, newText);
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }

    /// <summary>types through the object model of an Office document window</summary>
    sealed class MsOfficePattern : iAppendText, IDisposable
    {
        /// <summary>
        /// The document window. Its object model is fetched for each text, so nothing is held
        /// between calls.
        /// </summary>
        readonly IntPtr hwnd;

        public MsOfficePattern(IntPtr hwnd)
        {
            this.hwnd = hwnd;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Window.Selection.TypeText(text), late bound through IDispatch. Returns the message of
        /// any failure, such as an application whose Selection has no TypeText.
        /// </summary>
        String iAppendText.tryAddText(String newText)
        {
            Object window = null;
            Object selection = null;
            try
            {
                window = InputUtils.officeObjectFromWindow(hwnd);
                selection = window.GetType().InvokeMember("Selection", BindingFlags.GetProperty, null, window, null);
                selection.GetType().InvokeMember("TypeText", BindingFlags.InvokeMethod, null, selection, new Object[] { newText });
                return null;
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                return e.InnerException.Message;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                release(selection);
                release(window);
            }
        }

        static void release(Object o)
        {
            if (o != null && Marshal.IsComObject(o))
                Marshal.FinalReleaseComObject(o);
        }
    }

    /// <summary>
    /// Rewrites the whole value with the text appended. The control's undo history sees a new
    /// value, not an insertion.
    /// </summary>
    sealed class ValuePattern : iAppendText, IDisposable
    {
        /// <summary>
        /// Owns the cached value pattern and releases it in Dispose.
        /// </summary>
        readonly IUIAutomationValuePattern pattern;

        public ValuePattern(Element element)
        {
            pattern = element.createValuePattern();
        }

        public void Dispose() => Marshal.FinalReleaseComObject(pattern);

        String iAppendText.tryAddText(String newText)
        {
            try
            {
                pattern.SetValue(pattern.CurrentValue + newText);
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }
}
