/*
 * Chooses how dictated text will be written into the focused UI element, returning an iAppendText
 * writer or null when the element can't take text. create tries cases in a fixed order, and the
 * first one that matches wins: native Win32 edit classes, then the Chromium and Gecko frameworks,
 * then OpenOffice and MS Office documents, then legacy IAccessible text checks, WPF, and finally
 * the UIA Value pattern or the legacy value. The checks read properties cached on Element, and
 * Automation is asked to walk up to a host window when text must be sent as characters. create can
 * also throw, through the OpenOffice path.
 */
using System;
using UIAutomationClient;
using static System.Windows.Forms.AccessibleRole;
using static System.Windows.Forms.AccessibleStates;

namespace Dictation
{

    static class AppendTextFactory
    {
        /// <summary>legacy states that rule out editing</summary>
        const System.Windows.Forms.AccessibleStates badLegacyStates = Unavailable | ReadOnly | Busy | Invisible | Protected;

        public static iAppendText create(Element focused, in ElementDesc desc, Automation aut)
        {
            var className = focused.className;
            //rare win32
            if (eElementType.Win32 == desc.type && focused.isWin32Control())
            {
                // A style rejection returns null at once instead of falling through to the later
                // framework checks; Edit and RICHEDIT50W differ only in the second
                // Win32EditPattern argument.
                if (AutomationUtils.equals(className, "Edit"))
                {
                    if (checkWin32EditStyle(focused))
                        return new Win32EditPattern(focused.windowHandle, false);
                    return null;
                }
                if (AutomationUtils.equals(className, "RICHEDIT50W"))
                {
                    if (checkWin32EditStyle(focused))
                        return new Win32EditPattern(focused.windowHandle, true);
                    return null;
                }
                // Scintilla is accepted without a style check; any other Win32 class falls through
                // to the checks below.
                if (AutomationUtils.equals(className, "Scintilla"))
                    return new UnicodeCharsPattern(focused.windowHandle);
            }
            // The Chromium and Gecko helpers' results are returned even when null, so the later
            // checks never apply to those frameworks.
            if (desc.framework == eAutomationFramework.Chromium)
                return createChromium(focused, in desc, aut);
            if (desc.framework == eAutomationFramework.Gecko)
                return createGecko(focused, in desc, aut);
            // For an element whose class is SALFRAME this call throws rather than returns, because
            // openOfficeFix applies its setting and then raises an exception asking for a retry.
            var hwndOpenOffice = detectOpenOffice(focused, in desc, aut);
            if (hwndOpenOffice != IntPtr.Zero)
                return new UnicodeCharsPattern(hwndOpenOffice);
            if (detectMsOffice(focused, in desc))
                return new MsOfficePattern(focused.windowHandle);
            var isLegacyText = AppendTextFactory.isLegacyText(focused);
            // The bad state rejects only legacy text elements; a non-text element in a bad legacy
            // state can still reach ValuePattern below.
            if (isLegacyText && isLegacyBadState(focused))
                return null;
            // WPF elements are written only as legacy text, through their host window, and never
            // through ValuePattern.
            if (desc.framework == eAutomationFramework.WPF)
            {
                if (!isLegacyText)
                    return null;
                var hwnd = aut.findHost(focused);
                if (hwnd == IntPtr.Zero)
                    return null;
                return new CharsPattern(hwnd);
            }

            // TextEdit availability alone is not enough; the Value pattern must also be present.
            if (focused.textEditPatternAvailable && focused.valuePatternAvailable)
            {
                return new ValuePattern(focused);
            }
            if (isLegacyText)
                return new LegacyTextPattern(focused);
            return null;
        }

        private static iAppendText createChromium(Element focused, in ElementDesc desc, Automation aut)
        {
            //not expected to fail
            var hwnd = aut.findHost(focused);
            if (hwnd == IntPtr.Zero)
                return null;
            // The host window is resolved first, so a missing host rejects even an element that
            // has TextEdit.
            if (focused.textEditPatternAvailable)
                return new CharsPattern(hwnd);
            //other times, it's editor associated
            if (!focused.fromSubtree || eElementType.EmbeddedBrowser != desc.type)
                return null;
            if (aut.hasParentEditor(focused))
                return new CharsPattern(hwnd);
            return null;
        }

        private static iAppendText createGecko(Element focused, in ElementDesc desc, Automation aut)
        {
            if (!detectGeckoTextEdit(focused))
                return null;
            var hwnd = aut.findHost(focused);
            if (hwnd == IntPtr.Zero)
                return null;
            return new CharsPattern(hwnd);
        }

        private static Boolean checkWin32EditStyle(Element focused)
        {
            //rejects ES_PASSWORD, ES_READONLY and ES_NUMBER, requires ES_MULTILINE
            var style = InputUtils.getStyle(focused.windowHandle);
            // Example: style 0x0804 has a rejected bit set and fails; 0x0004 passes; 0x0000 fails
            // because bit 4 is missing.
            const Int32 rejectedStyles = 0x00000020 | 0x00000800 | 0x00002000;
            if ((style & rejectedStyles) != 0)
                return false;
            return 4 == (style & 4);
        }

        /// <summary>The element must support legacy and be in the text role</summary>
        private static Boolean isLegacyText(Element focused)
        {
            if (!focused.legacyPatternAvailable)
                return false;
            return focused.legacyRole == Text;
        }

        /// <summary>whether the legacy state rules out editing</summary>
        private static Boolean isLegacyBadState(Element focused)
        {
            var state = focused.legacyState;
            return (state & badLegacyStates) != 0;
        }

        private static Boolean detectGeckoTextEdit(Element focused)
        {
            if (!focused.textPatternAvailable)
                return false;
            if (!focused.legacyPatternAvailable)
                return false;
            var state = focused.legacyState;
            if ((state & badLegacyStates) != 0)
                return false;
            // A non-text role is still accepted when both Focusable and Focused are set; a state
            // holding only Focused fails.
            if (focused.legacyRole == Text)
                return true;
            const System.Windows.Forms.AccessibleStates focusableAndFocused = Focusable | Focused;
            return (state & focusableAndFocused) == focusableAndFocused;
        }

        private static Boolean detectMsOffice(Element focused, in ElementDesc desc)
        {
            if (desc.type != eElementType.MsOffice)
                return false;
            // controlType is nullable, so a missing control type compares unequal and gives false.
            return focused.controlType == UIA_ControlTypeIds.UIA_DocumentControlTypeId;
        }

        /// <returns>host window handle else zero</returns>
        private static IntPtr detectOpenOffice(Element focused, in ElementDesc desc, Automation aut)
        {
            if (desc.type != eElementType.OpenOffice)
                return IntPtr.Zero;
            if (!focused.legacyPatternAvailable)
                return IntPtr.Zero;
            if (AutomationUtils.equals(focused.className, "SALFRAME"))
                aut.openOfficeFix(focused);
            // A SALFRAME element never reaches this line, because openOfficeFix always throws.
            if (focused.legacyRole != Client)
                return IntPtr.Zero;
            return aut.openOfficeWindow(focused);
        }
    }
}
