/*
 * Appends each trace line, followed by a newline, to one file whose directory the constructor
 * creates up front.
 */
using System.IO;

namespace BeldeLix.Console.Traces
{
    /// <summary>
    /// Trace appended to a file; its directory is created when missing.
    /// </summary>
    public class FileTrace : Trace
    {
        private readonly string _strFileFullName;

        public FileTrace(string pstrDirectory, string pstrFilename)
        {
            // CreateDirectory does nothing when the directory already exists, so several traces
            // can share one directory.
            Directory.CreateDirectory(pstrDirectory);
            _strFileFullName = Path.Combine(pstrDirectory, pstrFilename);
        }

        public string GetFileFullName()
        {
            return _strFileFullName;
        }

        public override string GetTraceType()
        {
            return "file";
        }

        protected override void Write(int pnLevel, string pstrLine)
        {
            // AppendAllText opens and closes the file on every line and creates the file when it
            // is missing; the base Trace calls Write inside its lock.
            File.AppendAllText(_strFileFullName, pstrLine + System.Environment.NewLine);
        }
    }
}
