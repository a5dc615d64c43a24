using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// Shows and scans remote text files (logs, traces) in a trace.
    /// </summary>
    public class AdxAdmFileHelper
    {
        private const int CST_EXCERPT_LENGTH = 2000;

        private readonly ISadFsq _sadFsq;
        private readonly ITrace _trace;

        /// <summary>Helper on an admin session's host.</summary>
        public AdxAdmFileHelper(IAdxAdmin pAdxAdmin, ITrace pTrace) : this(pAdxAdmin.AdxSadfsqCli, pTrace)
        {
        }

        /// <summary>Helper on a file client's host.</summary>
        public AdxAdmFileHelper(ISadFsq pSadFsq, ITrace pTrace)
        {
            _sadFsq = pSadFsq;
            _trace = pTrace;
        }

        /// <summary>Content of a remote text file; empty when it cannot be read.</summary>
        public string GetFileContains(string pstrRemote)
        {
            return _sadFsq.ReadFile(pstrRemote, out string strText) == AdxServer.CST_RESPONSE_OK ? strText : string.Empty;
        }

        /// <summary>
        /// Writes a remote text file to the trace; returns its number of non-empty lines.
        /// </summary>
        public int ShowFileContains(string pstrRemote)
        {
            string strText = GetFileContains(pstrRemote);
            int nLines = ReadLines(strText).Count(l => l.Trim().Length > 0);
            if (nLines > 0)
            {
                _trace.Info(pstrRemote + ":" + Environment.NewLine + strText);
            }
            return nLines;
        }

        /// <summary>
        /// Writes as warnings the lines of a remote file holding one of the patterns, each with the
        /// lines after it up to pnLines lines in all; returns the number of such lines.
        /// </summary>
        public int AnalyzeLogsShowWarning(string pstrRemote, List<string> pPatterns, int pnLines)
        {
            return AnalyzeLogsShowWarning(pstrRemote, pPatterns, new List<string>(), pnLines);
        }

        /// <summary>
        /// As AnalyzeLogsShowWarning, ignoring the lines that also hold one of the excluded patterns.
        /// </summary>
        public int AnalyzeLogsShowWarning(string pstrRemote, List<string> pPatterns, List<string> pExcluded, int pnLines)
        {
            List<string> lines = ReadLines(GetFileContains(pstrRemote));
            int nFound = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                if (pPatterns.Any(p => lines[i].IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0)
                    && !pExcluded.Any(p => lines[i].IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    nFound++;
                    _trace.Warning(string.Join(Environment.NewLine, lines.Skip(i).Take(Math.Max(pnLines, 1))));
                }
            }
            return nFound;
        }

        /// <summary>The start of a long message.</summary>
        public string Excerpt(string pstrMessage)
        {
            return pstrMessage == null || pstrMessage.Length <= CST_EXCERPT_LENGTH ? pstrMessage : pstrMessage.Substring(0, CST_EXCERPT_LENGTH) + " ...";
        }

        private static List<string> ReadLines(string pstrText)
        {
            List<string> lines = new List<string>();
            using (StringReader reader = new StringReader(pstrText))
            {
                string strLine;
                while ((strLine = reader.ReadLine()) != null)
                {
                    lines.Add(strLine);
                }
            }
            return lines;
        }
    }
}
