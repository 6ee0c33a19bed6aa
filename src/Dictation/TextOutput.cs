using System;
using System.Linq;
using Dictation.ViewModels;

namespace Dictation
{
    /// <summary>
    /// Types dictated text into the focused control. The strategy for a control is kept while that
    /// control keeps the focus, and rebuilt when the focus moves.
    /// </summary>
    sealed class TextOutput : IDisposable
    {
        /// <summary>mask of AutomationUtils.typeBit bits</summary>
        readonly uint allowedDestinations;

        /// <summary>null until a control took text, and after a failed lookup</summary>
        iAppendText strategy;
        /// <summary>runtime ID of the control the strategy writes to</summary>
        int[] runtimeId;
        /// <summary>how that control was found, so its runtime ID is read back the same way</summary>
        bool fromSubtree;

        public TextOutput(in DictationConfig config)
        {
            allowedDestinations = config.allowedDestinations;
        }

        public void Dispose() => drop();

        /// <returns>null when the text was typed, else the reason it wasn't</returns>
        public string tryAddText(Automation automation, string text)
        {
            try
            {
                if (!stillFocused(automation))
                {
                    var reason = pickDestination(automation);
                    if (reason != null)
                        return reason;
                }
                return strategy.tryAddText(text);
            }
            catch (Exception e)
            {
                // UIA calls fail when the focused window goes away meanwhile, and the OpenOffice
                // workaround throws on purpose, asking for a retry.
                return e.Message;
            }
        }

        private bool stillFocused(Automation automation)
        {
            if (strategy == null)
                return false;
            var id = automation.focusedRuntimeId(fromSubtree);
            return id != null && id.SequenceEqual(runtimeId);
        }

        /// <summary>Drops the kept strategy, and keeps a new one for the focused control if it fits.</summary>
        /// <returns>null on success, else the reason</returns>
        private string pickDestination(Automation automation)
        {
            drop();
            using (var element = automation.focused())
            {
                if (element == null)
                    return "No control has the keyboard focus";
                var desc = AutomationUtils.describe(element, automation);
                if ((allowedDestinations & AutomationUtils.typeBit(desc.type)) == 0)
                    return $"Typing into {desc.typeString} is turned off ({desc.description})";
                var id = element.getRuntimeId();
                // Throws on purpose for the OpenOffice workaround; tryAddText returns the message.
                var created = AppendTextFactory.create(element, in desc, automation);
                if (created == null)
                    return $"The focused control does not take text ({desc.description})";
                strategy = created;
                runtimeId = id;
                fromSubtree = element.fromSubtree;
                return null;
            }
        }

        private void drop()
        {
            (strategy as IDisposable)?.Dispose();
            strategy = null;
            runtimeId = null;
        }
    }
}
