/*
 * Tests TextOutput.tryAddText on edit controls set as the desktop's focused element: text follows
 * the focus, the focused element has its edit and value patterns, and a destination type removed
 * from DictationConfig's mask is refused. tryAddText returns null on success and otherwise a
 * reason that names the destination type.
 */
using System.Diagnostics;
using Dictation.ViewModels;
using UIAutomationClient;
using Xunit;
using P = UIAutomationClient.UIA_PropertyIds;

namespace Dictation.Tests
{
    /// <summary>Uses the stand-in desktop's focus, which is static: xunit runs one class's tests one at a time.</summary>
    [Collection("UI Automation desktop")]
    public class TextOutputTests
    {
        public TextOutputTests() => ComRelease.apply();

        /// <summary>A focused edit control of this (non-browser) process, without a window handle of its own.</summary>
        internal static CUIAutomationElement edit(string text) => new CUIAutomationElement { value = text }
            .set(P.UIA_FrameworkIdPropertyId, "Win32")
            .set(P.UIA_ProcessIdPropertyId, Process.GetCurrentProcess().Id)
            .set(P.UIA_HasKeyboardFocusPropertyId, true)
            .set(P.UIA_IsValuePatternAvailablePropertyId, true)
            .set(P.UIA_IsTextEditPatternAvailablePropertyId, true);

        [Fact]
        public void textGoesToTheFocusedControlAndFollowsTheFocus()
        {
            // Each control keeps its own value, and added text is appended at its end.
            var first = edit("Hello");
            var second = edit("Bye");
            using (var automation = new Automation())
            using (var output = new TextOutput(new DictationConfig(~0u)))
            {
                CUIAutomation.focusedElement = first;
                // A null result means the text was added, so " big" follows "Hello".
                Assert.Null(output.tryAddText(automation, " big"));
                Assert.Null(output.tryAddText(automation, " world"));
                // Moving the focus sends the next text to the second control with the same
                // TextOutput.
                CUIAutomation.focusedElement = second;
                Assert.Null(output.tryAddText(automation, " now"));
            }
            Assert.Equal("Hello big world", first.value);
            Assert.Equal("Bye now", second.value);
        }

        [Fact]
        public void focusedControlHasItsEditAndValuePatterns()
        {
            CUIAutomation.focusedElement = edit("Hello");
            using (var automation = new Automation())
            using (var element = automation.focused())
            {
                // Both patterns exist because edit sets the value and text-edit availability
                // properties.
                Assert.NotNull(element.createEditPattern());
                Assert.NotNull(element.createValuePattern());
            }
        }

        [Fact]
        public void forbiddenDestinationIsRefused()
        {
            var control = edit("Hello");
            CUIAutomation.focusedElement = control;
            using (var automation = new Automation())
            using (var output = new TextOutput(new DictationConfig(~AutomationUtils.typeBit(eElementType.Win32))))
            {
                var reason = output.tryAddText(automation, " world");
                // The reason contains the Win32 type string from ElementDesc, and the control's
                // value stays unchanged.
                Assert.Contains(new ElementDesc(default, eElementType.Win32, null, null).typeString, reason);
            }
            Assert.Equal("Hello", control.value);
        }
    }
}
