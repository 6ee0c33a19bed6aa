/*
 * Win32 helpers over user32 and oleacc: they recognise native Edit controls, move an edit's caret
 * to the end and replace its selection, read a window's style, send text as one WM_CHAR per UTF-16
 * unit, fetch an application's native object model from a window, and switch on the system screen
 * reader flag. The ScreenReader object records the flag's earlier value and puts it back when
 * disposed.
 */
using System;
using System.Runtime.InteropServices;

namespace Dictation
{
    internal static class InputUtils
    {
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SendMessageW", ExactSpelling = true)]
        private static extern IntPtr SendMessageW(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetWindowLongW", ExactSpelling = true)]
        internal static extern Int32 GetWindowLongW(IntPtr hWnd, Int32 index);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetWindowLongW", ExactSpelling = true)]
        internal static extern Int32 SetWindowLongW(IntPtr hWnd, Int32 index, Int32 val);


        [DllImport("oleacc.dll")]
        private static extern int AccessibleObjectFromWindow(
          IntPtr hwnd,
          int objectId,
          in Guid iid,
          [MarshalAs(UnmanagedType.IDispatch)] out Object ppvObject);

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "SystemParametersInfoW", ExactSpelling = true)]
        private static extern Boolean SystemParametersInfoW(UInt32 uiAction, Int32 uiParam, IntPtr pv, UInt32 fWinIni);

        const Int32 OBJID_WINDOW = 0x00000000;
        const Int32 OBJID_CLIENT = unchecked((int)0xFFFFFFFC);
        const Int32 OBJID_NATIVEOM = unchecked((int)0xFFFFFFF0);
        const Int32 GWL_STYLE = -16;

        const Int32 WM_GETTEXTLENGTH = 0x000E;
        const Int32 WM_SETTINGCHANGE = 0x001A;
        const Int32 WM_CHAR = 0x0102;
        const Int32 EM_SETSEL = 0x00B1;
        const Int32 EM_REPLACESEL = 0x00C2;
        const Int32 SPI_SETSCREENREADER = 0x0047;


        /// <summary>gets a win32 edit element if it is one</summary>
        /// <returns>window handle else zero</returns>
        public static IntPtr win32Edit(Element element)
        {
            // Zero is returned unless the framework is Win32, the handle is nonzero and the class
            // is Edit, so a RICHEDIT50W control also gives zero.
            var framework = element.framework;
            if (framework == null || !AutomationUtils.equals(framework, "Win32"))
                return IntPtr.Zero;
            var hwnd = element.windowHandle;
            if (hwnd == IntPtr.Zero)
                return IntPtr.Zero;
            var className = element.className;
            if (className == null || !AutomationUtils.equals(className, "Edit"))
                return IntPtr.Zero;
            return hwnd;
        }

        public static void editMoveCursorToEnd(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
                return;
            // Using the length as both the start and the end of the selection leaves an empty
            // selection at the end; for 5 characters the selection is (5,5), so a following
            // EM_REPLACESEL inserts text instead of overwriting it.
            var length = (Int32)SendMessageW(hwnd, WM_GETTEXTLENGTH, IntPtr.Zero, IntPtr.Zero);
            SendMessageW(hwnd, EM_SETSEL, (IntPtr)length, (IntPtr)length);
        }

        public static unsafe void editReplaceSelection(IntPtr hwnd, String text)
        {
            // fixed pins the string so the pointer stays valid for the synchronous SendMessage; a
            // wParam of 1 lets the replacement be undone.
            fixed (char* p = text)
            {
                SendMessageW(hwnd, EM_REPLACESEL, (IntPtr)1, (IntPtr)p);
            }
        }

        internal static Boolean isSpecialChar(UInt32 c) => 0xFFF0 <= c && c <= 0xFFFF;

        public static Int32 getStyle(IntPtr hwnd) => GetWindowLongW(hwnd, GWL_STYLE);

        public static void sendChars(IntPtr hwnd, String text)
        {
            // Characters in 0xFFF0–0xFFFF are dropped silently; a surrogate pair goes as two
            // separate WM_CHAR messages, and lParam 1 is the repeat count.
            Boolean isSpecial(char e) => 0xFFF0 <= e && e <= 0xFFFF;
            //not worried about SendMessageCallback
            //WM_CHAR is simpler as it is utf-16
            foreach (var ch in text)
            {
                if (!isSpecial(ch))
                    SendMessageW(hwnd, WM_CHAR, (IntPtr)ch, (IntPtr)1);
            }
        }

        public static Object officeObjectFromWindow(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
                throw new ArgumentException();
            // A failing HRESULT is turned into an exception; OBJID_NATIVEOM asks the window for
            // its native object model as IDispatch.
            Marshal.ThrowExceptionForHR(AccessibleObjectFromWindow(hwnd, OBJID_NATIVEOM, IID_IDispatch, out var ret));
            return ret;
        }
        private static readonly Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");

        /// <summary>resets screen reader feature setting</summary>
        public static IDisposable screenReader() => new ScreenReader();

        /// <summary>
        /// Only this one window is notified; the system setting itself is changed by the
        /// ScreenReader class.
        /// </summary>
        public static void setupScreenReader(IntPtr hwnd)
        {
            //tells the window that the screen reader setting has changed
            SendMessageW(hwnd, WM_SETTINGCHANGE, (IntPtr)SPI_SETSCREENREADER, IntPtr.Zero);
        }

        private sealed class ScreenReader : IDisposable
        {
            const UInt32 SPI_GETSCREENREADER = 0x0046;
            const UInt32 SPI_SETSCREENREADER = 0x0047;
            const UInt32 SPIF_SENDCHANGE = 0x0002;

            const UInt32 setFlags = SPIF_SENDCHANGE;

            private readonly Boolean originalState;

            public unsafe ScreenReader()
            {
                var orig = 0;
                // On failure the last Win32 error becomes an exception, so no object exists and
                // nothing needs restoring.
                if (!SystemParametersInfoW(SPI_GETSCREENREADER, 0, (IntPtr)(&orig), 0))
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                originalState = orig != 0;
                // SPIF_SENDCHANGE broadcasts the change; if this step throws, the flag read above
                // is never restored.
                if (!SystemParametersInfoW(SPI_SETSCREENREADER, 1, IntPtr.Zero, setFlags))
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            public void Dispose()
            {
                var reset = originalState ? 1 : 0;
                // The result of the restore call is ignored, so Dispose never throws on failure.
                SystemParametersInfoW(SPI_SETSCREENREADER, reset, IntPtr.Zero, setFlags);
            }
        }
    }
}
