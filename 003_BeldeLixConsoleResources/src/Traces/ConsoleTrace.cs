/*
 * Writes each trace line to the console, switching the console's foreground colour to the one
 * chosen for the line's level before writing and setting it back afterwards.
 */
using System;

namespace BeldeLix.Console.Traces
{
    /// <summary>
    /// Trace written on the console, in the colour of its level.
    /// </summary>
    public class ConsoleTrace : Trace
    {
        public override string GetTraceType()
        {
            return "console";
        }

        protected override void Write(int pnLevel, string pstrLine)
        {
            // Error and fatal (levels 3 and 4) share the error colour, while debug (level 0) falls
            // through to the default colour.
            ConsoleColor color = pnLevel >= CSTERRORLEVEL ? ForegroundColorError
                : pnLevel == CSTWARNINGLEVEL ? ForegroundColorWarning
                : pnLevel == CSTINFOLEVEL ? ForegroundColorInfo : ForegroundColorDefault;
            System.Console.ForegroundColor = color;
            System.Console.WriteLine(pstrLine);
            // Setting the default colour back keeps any later console output out of this level's
            // colour.
            System.Console.ForegroundColor = ForegroundColorDefault;
        }
    }
}
