using System.Runtime.InteropServices;
using HarmonyLib;

namespace Dictation.Tests
{
    /// <summary>
    /// The code under test releases its UI Automation objects with Marshal.FinalReleaseComObject,
    /// and on Mono that throws ArgumentException ("Value must be a Com object") for the stand-in
    /// objects, which are plain .NET objects. This makes Marshal.ReleaseComObject return 0 for
    /// them instead. FinalReleaseComObject itself is not patched: it is a tiny loop on
    /// ReleaseComObject that the JIT may inline into its callers, where a patch would not reach.
    /// </summary>
    static class ComRelease
    {
        static ComRelease()
        {
            var original = typeof(Marshal).GetMethod(nameof(Marshal.ReleaseComObject), new[] { typeof(object) });
            new Harmony("Dictation.Tests.ComRelease").Patch(original, prefix: new HarmonyMethod(typeof(ComRelease), nameof(prefix)));
        }

        /// <summary>Applies the patch, once per test run.</summary>
        internal static void apply()
        {
        }

        /// <summary>Runs the original only for real COM objects.</summary>
        static bool prefix(object o, ref int __result)
        {
            if (o == null || Marshal.IsComObject(o))
                return true;
            __result = 0;
            return false;
        }
    }
}
