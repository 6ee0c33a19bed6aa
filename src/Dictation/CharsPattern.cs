using System;

namespace Dictation
{
    /// <summary>sends the text as unicode characters to a window</summary>
    sealed class UnicodeCharsPattern : iAppendText, IDisposable
    {
        /// <summary>
        /// Characters are sent straight to this handle. It is not owned, so Dispose releases
        /// nothing.
        /// </summary>
        readonly IntPtr hwnd;

        public UnicodeCharsPattern(IntPtr hwnd)
        {
            this.hwnd = hwnd;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Always reports success with null. Delivery is not confirmed.
        /// </summary>
        String iAppendText.tryAddText(String newText)
        {
            InputUtils.sendChars(hwnd, newText);
            return null;
        }
    }

    /// <summary>sends the text as WM_CHAR messages to a window</summary>
    sealed class CharsPattern : iAppendText, IDisposable
    {
        readonly IntPtr hwnd;

        public CharsPattern(IntPtr hwnd)
        {
            this.hwnd = hwnd;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Null means success under iAppendText.
        /// </summary>
        String iAppendText.tryAddText(String newText)
        {
            InputUtils.sendChars(hwnd, newText);
            return null;
        }
    }
}
