/*
 * Writes a trace line prefixed "LOG: ". Calls to Log, including evaluation of their arguments, are
 * compiled away unless DEBUG is defined.
 */
using System.Diagnostics;

namespace GARMEREL.Response.HardwareShims.Easirespond.Helpers
{
    public static class LoggingHelper
    {
        [Conditional("DEBUG")]
        public static void Log(string logMessage)
        {
            Trace.WriteLine(string.Format("LOG: {0}", logMessage));
        }
    }
}
