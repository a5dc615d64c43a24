namespace BeldeLix.Console.Traces
{
    /// <summary>
    /// Trace of the console: every message is an object written with its level.
    /// </summary>
    public interface ITrace
    {
        void Debug(object pMessage);
        void Info(object pMessage);
        void Warning(object pMessage);
        void Error(object pMessage);
        void Fatal(object pMessage);

        /// <summary>
        /// Fixes the lowest level written (Trace.CSTDEBUGLEVEL writes everything).
        /// </summary>
        void SetLevel(int pnLevel);

        /// <summary>
        /// Type of the trace: "console", "file" or "memory".
        /// </summary>
        string GetTraceType();
    }

    /// <summary>
    /// Trace raising an event for each message written.
    /// </summary>
    public interface IMonitoredTrace : ITrace
    {
        event EventTraceWriteHandler TraceWrited;
    }

    public delegate void EventTraceWriteHandler(object sender, TraceWriteEventArgs e);

    /// <summary>
    /// Message written in a monitored trace.
    /// </summary>
    public class TraceWriteEventArgs : System.EventArgs
    {
        public string StrMessage { get; private set; }

        public TraceWriteEventArgs(string pstrMessage)
        {
            StrMessage = pstrMessage;
        }
    }
}
