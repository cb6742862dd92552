/*
 * Writes exceptions and text lines through a MessageViewer.Helpers.Log named "Tracer", which is
 * opened and disposed around each single write.
 */
using System;

namespace Zaltenor.Toys
{
    public enum ErrorLevel { Info, Warning, Alert }

    /// <summary>Writes errors and lines to the program's log; it never shows them.</summary>
    public static class Tracer
    {
        public static void TraceException(Exception e, bool withStack, ErrorLevel level)
        {
            // Every level is written as a warning, and the level only appears as a prefix, such as
            // "Alert: ". withStack chooses e.ToString(), which includes the stack trace, over
            // e.Message alone.
            using (MessageViewer.Helpers.Log log = new MessageViewer.Helpers.Log("Tracer"))
                log.Warning(level + ": " + (withStack ? e.ToString() : e.Message));
        }

        public static void TraceLine(string text)
        {
            using (MessageViewer.Helpers.Log log = new MessageViewer.Helpers.Log("Tracer"))
                log.Info(text);
        }
    }
}
