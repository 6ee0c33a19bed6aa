/*
 * Checks which text-append strategy AppendTextFactory.create picks for a focused element built
 * from a framework id, a process id and a list of pattern, role and state properties. Each case
 * builds the element, gets its description from AutomationUtils.describe, and asserts the type of
 * the strategy returned, or null when none applies.
 */
using System;
using UIAutomationClient;
using Xunit;
using P = UIAutomationClient.UIA_PropertyIds;

namespace Dictation.Tests
{
    public class AppendTextFactoryTests
    {
        /// <summary>
        /// Touching ComRelease runs its static constructor, which installs the ReleaseComObject
        /// patch; a static constructor runs at most once, so every test class can call this freely.
        /// </summary>
        public AppendTextFactoryTests() => ComRelease.apply();

        /// <summary>
        /// The focused element gets one property per word of <paramref name="traits"/>; "host" puts
        /// it under a window of the same process.
        /// </summary>
        [Theory]
        [InlineData("Win32", "notepad", "value textEdit", typeof(ValuePattern))]
        [InlineData("Win32", "notepad", "legacy textRole", typeof(LegacyTextPattern))]
        [InlineData("Win32", "notepad", "legacy textRole readOnly", null)]
        [InlineData("WPF", "wpfapp", "value textEdit host", null)]
        [InlineData("Chrome", "chrome", "textEdit host", typeof(CharsPattern))]
        [InlineData("Chrome", "chrome", "textEdit", null)]
        [InlineData("Gecko", "firefox", "text legacy textRole host", typeof(CharsPattern))]
        [InlineData("Gecko", "firefox", "text legacy textRole", null)]
        [InlineData("Win32", "winword", "document", typeof(MsOfficePattern))]
        public void createPicksTheStrategy(string framework, string exe, string traits, Type expected)
        {
            // The node and any host window both carry process id 7, and that shared id is what
            // makes the host a window of the same process.
            var node = new CUIAutomationElement()
                .set(P.UIA_FrameworkIdPropertyId, framework)
                .set(P.UIA_ProcessIdPropertyId, 7);
            // Traits are applied one by one; each word sets one property on the node, except
            // "host", which adds a parent.
            foreach (var trait in traits.Split(' '))
            {
                // "host" creates a parent carrying a window handle and process id 7, then puts the
                // node under it.
                if (trait == "host")
                    new CUIAutomationElement().set(P.UIA_NativeWindowHandlePropertyId, 0x1234).set(P.UIA_ProcessIdPropertyId, 7).add(node);
                else
                    node.set(property(trait).id, property(trait).value);
            }
            // No URL is passed, so the description rests on the framework and executable alone.
            var desc = AutomationUtils.describe(framework, exe, null);
            using (var automation = new Automation())
            {
                var strategy = AppendTextFactory.create(new Element(node, fromSubtree: false), desc, automation);
                // Comparing strategy?.GetType() lets a null expected type match a null strategy.
                // For example, Chrome with textEdit gives CharsPattern only when there is a host
                // window, and null without one.
                Assert.Equal(expected, strategy?.GetType());
                (strategy as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// Maps a trait word to a property id and value. An unknown word throws ArgumentException,
        /// so a typo in InlineData fails the case instead of being ignored; textRole and readOnly
        /// use the WinForms AccessibleRole and AccessibleStates numbers cast to int.
        /// </summary>
        static (int id, object value) property(string trait) => trait switch
        {
            "value" => (P.UIA_IsValuePatternAvailablePropertyId, true),
            "textEdit" => (P.UIA_IsTextEditPatternAvailablePropertyId, true),
            "text" => (P.UIA_IsTextPatternAvailablePropertyId, true),
            "legacy" => (P.UIA_IsLegacyIAccessiblePatternAvailablePropertyId, true),
            "textRole" => (P.UIA_LegacyIAccessibleRolePropertyId, (int)System.Windows.Forms.AccessibleRole.Text),
            "readOnly" => (P.UIA_LegacyIAccessibleStatePropertyId, (int)System.Windows.Forms.AccessibleStates.ReadOnly),
            "document" => (P.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_DocumentControlTypeId),
            _ => throw new ArgumentException(trait),
        };
    }
}
