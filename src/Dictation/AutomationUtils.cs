using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using UIAutomationClient;

namespace Dictation
{
    /// <summary>
    /// Kinds of text destination. AutomationUtils.typeBit turns each into a bit of
    /// DictationConfig.allowedDestinations, so values must stay below 32.
    /// </summary>
    enum eElementType
    {
        [Description("Desktop programs")]
        Win32,
        [Description("Web pages (http)")]
        BrowserHttp,
        [Description("Web pages (https)")]
        BrowserHttps,
        [Description("Other browser pages")]
        BrowserOther,
        [Description("Browsers embedded in programs")]
        EmbeddedBrowser,
        [Description("Microsoft Office")]
        MsOffice,
        [Description("OpenOffice and LibreOffice")]
        OpenOffice,
    }

    /// <summary>UI framework of an element, from its UIA FrameworkId</summary>
    enum eAutomationFramework
    {
        /// <summary>No FrameworkId at all</summary>
        Unknown,
        /// <summary>A FrameworkId not listed here</summary>
        Other,
        Win32,
        WinForm,
        WPF,
        /// <summary>FrameworkId "Chrome": Chrome, Edge and other Chromium-based programs</summary>
        Chromium,
        /// <summary>Firefox and other Mozilla programs</summary>
        Gecko,
    }

    static class AutomationUtils
    {
        /// <summary>Case-insensitive ordinal comparison; two nulls are equal.</summary>
        public static bool equals(string a, string b)
            => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static uint typeBit(eElementType type) => 1u << (int)type;

        /// <summary>Process names of web browsers, with their friendly names</summary>
        static readonly Dictionary<string, string> browsers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "chrome", "Google Chrome" },
            { "msedge", "Microsoft Edge" },
            { "firefox", "Mozilla Firefox" },
            { "opera", "Opera" },
            { "brave", "Brave" },
            { "vivaldi", "Vivaldi" },
            { "iexplore", "Internet Explorer" },
        };

        static readonly HashSet<string> msOffice = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "winword", "excel", "powerpnt", "outlook", "onenote",
        };

        static readonly HashSet<string> openOffice = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "soffice", "soffice.bin", "swriter", "scalc", "simpress",
        };

        static eAutomationFramework parseFramework(string frameworkId)
        {
            if (string.IsNullOrEmpty(frameworkId))
                return eAutomationFramework.Unknown;
            if (equals(frameworkId, "Win32"))
                return eAutomationFramework.Win32;
            if (equals(frameworkId, "WinForm"))
                return eAutomationFramework.WinForm;
            if (equals(frameworkId, "WPF"))
                return eAutomationFramework.WPF;
            if (equals(frameworkId, "Chrome"))
                return eAutomationFramework.Chromium;
            if (equals(frameworkId, "Gecko"))
                return eAutomationFramework.Gecko;
            return eAutomationFramework.Other;
        }

        /// <summary>A browser page's type by the scheme of its URL; a null URL gives BrowserOther.</summary>
        static eElementType browserType(string url)
        {
            if (url == null)
                return eElementType.BrowserOther;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                return eElementType.BrowserHttp;
            if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return eElementType.BrowserHttps;
            return eElementType.BrowserOther;
        }

        /// <summary>
        /// The rules alone: exe is the process name without ".exe", url is the page's address
        /// (only read for browsers, may be null).
        /// </summary>
        internal static ElementDesc describe(string frameworkId, string exe, string url)
        {
            var framework = parseFramework(frameworkId);
            var description = $"{exe ?? "unknown program"} ({frameworkId ?? "unknown framework"})";
            if (exe != null && browsers.TryGetValue(exe, out var browserName))
                return new ElementDesc(framework, browserType(url), description, exe, browserName, url);
            eElementType type;
            if (exe != null && msOffice.Contains(exe))
                type = eElementType.MsOffice;
            else if (exe != null && openOffice.Contains(exe))
                type = eElementType.OpenOffice;
            else if (framework == eAutomationFramework.Chromium)
                type = eElementType.EmbeddedBrowser;
            else
                type = eElementType.Win32;
            return new ElementDesc(framework, type, description, exe);
        }

        /// <summary>Describes an element: the URL is only looked up for web browsers.</summary>
        public static ElementDesc describe(Element element, Automation automation)
        {
            var exe = processName(element.processId);
            var url = exe != null && browsers.ContainsKey(exe) ? documentUrl(element, automation) : null;
            return describe(element.framework, exe, url);
        }

        /// <returns>null when the process is gone</returns>
        static string processName(int processId)
        {
            try
            {
                using (var process = Process.GetProcessById(processId))
                    return process.ProcessName;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// The Value of the nearest document: the element itself if it is one, else its nearest
        /// document ancestor.
        /// </summary>
        /// <returns>null when there is no document</returns>
        static string documentUrl(Element element, Automation automation)
        {
            if (element.controlType == UIA_ControlTypeIds.UIA_DocumentControlTypeId)
                return element.com.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ValueValuePropertyId) as string;
            var document = automation.treeWalkers.findDocument.GetParentElement(element.com);
            if (document == null)
                return null;
            try
            {
                return document.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ValueValuePropertyId) as string;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(document);
            }
        }
    }

    static class MagicNumbers
    {
        /// <summary>Every property that Element reads from the cache</summary>
        internal static readonly int[] allPropertyIDs = new int[]
        {
            UIA_PropertyIds.UIA_ProcessIdPropertyId,
            UIA_PropertyIds.UIA_FrameworkIdPropertyId,
            UIA_PropertyIds.UIA_ClassNamePropertyId,
            UIA_PropertyIds.UIA_NativeWindowHandlePropertyId,
            UIA_PropertyIds.UIA_ControlTypePropertyId,
            UIA_PropertyIds.UIA_HasKeyboardFocusPropertyId,
            UIA_PropertyIds.UIA_IsTextEditPatternAvailablePropertyId,
            UIA_PropertyIds.UIA_IsValuePatternAvailablePropertyId,
            UIA_PropertyIds.UIA_IsTextPatternAvailablePropertyId,
            UIA_PropertyIds.UIA_IsLegacyIAccessiblePatternAvailablePropertyId,
            UIA_PropertyIds.UIA_LegacyIAccessibleRolePropertyId,
            UIA_PropertyIds.UIA_LegacyIAccessibleStatePropertyId,
        };
    }
}
