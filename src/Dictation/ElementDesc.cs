/*
 * Immutable description of an element: its framework, element type, display text, executable, and
 * an optional browser name and URL; ToString returns the description.
 */
using System;
using System.Collections.Generic;
using EngineCommon;

namespace Dictation
{
    /// <summary>great description of an element</summary>
    readonly struct ElementDesc
    {
        /// <summary>
        /// Built once for the type; typeString indexes this Dictionary, so a type with no entry
        /// throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<eElementType, String> dictTypeStrings = EnumDescriptions.dictionary<eElementType>();

        public readonly eAutomationFramework framework;
        public readonly eElementType type;
        public readonly String description;
        public readonly String exe;
        public readonly String browserName; //if eElementType is a browser, it's the friendly name or null
        public readonly String browserUrl;  //perhaps null for locked-down browsers

        public String typeString => dictTypeStrings[type];

        public override string ToString() => description;

        public ElementDesc(eAutomationFramework framework, eElementType type, String description, String exe, String browserName = null, String browserUrl = null)
        {
            this.framework = framework;
            this.type = type;
            this.description = description;
            this.exe = exe;
            this.browserName = browserName;
            this.browserUrl = browserUrl;
        }
    }
}
