using System;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Comm.Client
{
    /// <summary>
    /// File transfer and command execution on one host. Methods return "OK" or an ERR_ code;
    /// "OK" for a command means it ran, whatever its output.
    /// </summary>
    public interface ISadFsq : IFSServer, IDisposable
    {
        /// <summary>Configuration of the client.</summary>
        Config ConfigContext { get; }

        /// <summary>Logs the commands in debug mode when true.</summary>
        bool LogCommandDebug { get; set; }

        /// <summary>Path of the PowerShell Core program.</summary>
        string PowerShellCorePath { get; set; }

        /// <summary>Version of PowerShell Core found on the host.</summary>
        string PowerShellCoreVersion { get; set; }

        /// <summary>Runs a script text with the host's shell.</summary>
        string RunCmd(string pstrCmd, out string pstrStdOut, out string pstrStdErr);

        /// <summary>Runs a command with the Windows shell of the host.</summary>
        string RunDosCmd(string pstrCmd, out string pstrStdOut, out string pstrStdErr);

        /// <summary>Runs a command with the UNIX shell of the host, as super user when asked.</summary>
        string RunUnixCmd(string pstrCmd, bool pbAsSudo, out string pstrStdOut, out string pstrStdErr);

        /// <summary>Runs a script file of the host.</summary>
        string RunScriptFile(string pstrScript, out string pstrStdOut, out string pstrStdErr);

        /// <summary>Runs a Windows PowerShell script file.</summary>
        string RunPsScriptFile(string pstrScript, string pstrArgs, out string pstrStdOut, out string pstrStdErr);

        /// <summary>Runs a PowerShell Core script file.</summary>
        string RunPsCoreScriptFile(string pstrScript, string pstrArgs, out string pstrStdOut, out string pstrStdErr);

        /// <summary>Runs a PowerShell Core script file, as super user when asked.</summary>
        string RunPsCoreScriptFile(string pstrScript, bool pbAsSudo, string pstrArgs, ref string pstrStdOut, ref string pstrStdErr);

        /// <summary>Runs a PowerShell Core script file after a command.</summary>
        string RunPsCoreScriptFile(string pstrScript, string pstrArgs, string pstrPreCommand, out string pstrStdOut, out string pstrStdErr);

        /// <summary>Runs a PowerShell Core command.</summary>
        string RunPsCoreCommand(string pstrCmd, out string pstrStdOut, out string pstrStdErr);

        /// <summary>Runs a Windows PowerShell command.</summary>
        string RunPsScriptCommand(string pstrCmd, out string pstrStdOut, out string pstrStdErr);

        /// <summary>Reads a remote file.</summary>
        string GetFile(string pstrRemote, out byte[] pContent);

        /// <summary>Downloads a remote file to a local file.</summary>
        string GetFile(string pstrRemote, string pstrLocal);

        /// <summary>Reads a remote text file (UTF-8).</summary>
        string ReadFile(string pstrRemote, out string pstrText);

        /// <summary>Reads a remote text file in an encoding.</summary>
        string ReadFile(string pstrRemote, out string pstrText, string pstrEncoding);

        /// <summary>Writes a remote text file (UTF-8 without BOM).</summary>
        string PutFile(string pstrRemote, string pstrContent);

        /// <summary>Writes a remote text file in an encoding.</summary>
        string PutFile(string pstrRemote, string pstrContent, string pstrEncoding);

        /// <summary>Uploads a local file.</summary>
        string CopyFile(string pstrLocal, string pstrRemote);

        /// <summary>Uploads a local file, written as super user when asked.</summary>
        string CopyFile(string pstrLocal, string pstrRemote, bool pbAsSudo);

        /// <summary>Uploads a local file, then deletes it.</summary>
        string MoveFile(string pstrLocal, string pstrRemote);

        /// <summary>Deletes a remote file.</summary>
        string DelFile(string pstrRemote);

        /// <summary>Size of a remote file.</summary>
        string GetFileSize(string pstrRemote, out ulong pnSize);

        /// <summary>"OK" when the remote file or folder exists.</summary>
        string IsFileExist(string pstrRemote);

        /// <summary>"OK" when the remote file or folder exists (Windows host).</summary>
        string IsFileExistDos(string pstrRemote);

        /// <summary>"OK" when the remote file or folder exists (UNIX host).</summary>
        string IsFileExistUnix(string pstrRemote);

        /// <summary>"OK" when the remote file or folder exists (PowerShell path).</summary>
        string IsFileExistPs1(string pstrRemote);

        /// <summary>Replies wait the short timeout.</summary>
        void SetDefaultTimeout();

        /// <summary>Replies wait the long timeout.</summary>
        void SetLongTimeout();

        /// <summary>Sets the long timeout (ms), and replies wait it.</summary>
        void SetLongTimeout(int pnTimeout);

        /// <summary>Long timeout (ms).</summary>
        int GetLongTimeout();

        /// <summary>Current reply timeout (ms).</summary>
        int GetReplyTimeout();

        /// <summary>Timeout of opening a connection (ms).</summary>
        int GetSequenceTimeout();

        /// <summary>Large transfer buffers.</summary>
        void SetBufferSizeLong();

        /// <summary>Small transfer buffers.</summary>
        void SetBufferSizeShort();
    }
}
