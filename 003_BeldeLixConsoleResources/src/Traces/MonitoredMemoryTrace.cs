using System.Text;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Traces
{
    /// <summary>
    /// Trace kept in memory: each message raises TraceWrited and is copied to the global trace.
    /// </summary>
    public class MonitoredMemoryTrace : Trace, IMonitoredTrace
    {
        private readonly StringBuilder _sbText = new StringBuilder();

        public event EventTraceWriteHandler TraceWrited;

        public MonitoredMemoryTrace()
        {
            _nLevel = Config.GDEBUG ? CSTDEBUGLEVEL : CSTINFOLEVEL;
        }

        public override string GetTraceType()
        {
            return "memory";
        }

        protected override void Write(int pnLevel, string pstrLine)
        {
            _sbText.AppendLine(pstrLine);
            Config.GLOBALTRACE?.Info(pstrLine);
            TraceWrited?.Invoke(this, new TraceWriteEventArgs(pstrLine));
        }

        /// <summary>
        /// All the text written.
        /// </summary>
        public override string ToString()
        {
            return _sbText.ToString();
        }
    }
}
