/*
 * Builds, for a folder being imported on a Unix application server, the shell and SQL scripts that
 * recreate its table sequences, then rewrites the folder's APL.ini and creates its .users and
 * .passwd files. GenScriptsImportFolderUnix runs every step in a fixed order. Each helper returns
 * CST_RESPONSE_OK or an error string, and the first failure is passed back unchanged. Remote
 * commands and file transfers go through AdxAdmSolution.AdxSadfsqCli and are usually retried as
 * sudoer. Files are produced or downloaded in a local scripts directory, then copied to the remote
 * import data folder (GetSVGFolderPath), where the generated shell script changes directory and
 * runs the SQL file.
 */
using System;
using System.Collections;
using System.IO;
using log4net;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution;
using BeldeLix.Console.Traces;
using static BeldeLix.Console.Comm.Client.AdxServer;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        /// <summary>
        /// Creates the sequences, syndic, error and statistics scripts for importing a given folder as root.
        /// </summary>
        private string GenScriptsImportFolderUnix()
        {
            // Local directory that receives every generated and downloaded file; the generators
            // and the transfer step below all read from or write to it.
            string scriptsPath = GetLocalTempScriptPath(false);
            // Base name of the user script; the same value goes to the generator and to the
            // transfer step, so the uploaded file is the one written locally.
            string filplatDirectory = "_adxcreateuser";
            // Remote import data folder built with "/" separators; its *.dat and *.seq files are
            // listed, and the generated scripts are copied into it.
            string adxFolderSeqWithoutExt = GetSVGFolderPath("/");
            string LstFilPlat = GetFilPlatFileName(FoldernameToImport);
            // Folder root rather than the data folder: APL.ini, .users and .passwd live here.
            string folderPath = RemoteFoldersDir + "/" + FoldernameToImport;
            string wMsg = "", wLcAns, wOut;
            string wLstFilSeq = GetListSequencesFilename(FoldernameToImport);

            // create folders
            wMsg = GenerateUserScriptImportFolderUnix(scriptsPath, filplatDirectory);
            // Any result other than CST_RESPONSE_OK is returned as is and no later step runs.
            if (wMsg != CST_RESPONSE_OK)
            {
                return wMsg;
            }

            // create list of files
            wMsg = GenerateFilplatImportFolderUnix(scriptsPath, LstFilPlat);
            if (wMsg != CST_RESPONSE_OK)
            {
                return wMsg;
            }

            // Generate list of tables
            wLcAns = "cd " + adxFolderSeqWithoutExt + "\n" +
                "grep -n \"[0-9]\" *.seq > " + wLstFilSeq;
            // With several .seq files, grep -n writes every line containing a digit as
            // "file.seq:line:text" into the list file inside the data folder; with a single .seq
            // file grep drops the file prefix. Text on stderr counts as failure even when the call
            // returns OK.
            wMsg = AdxAdmSolution.AdxSadfsqCli.RunCmd(wLcAns, out wOut, out string error);
            // Retry as sudoer
            if ((wMsg != CST_RESPONSE_OK) || (error != string.Empty))
            {
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                // Same command again with the sudo flag set, as the warning says; if this also
                // fails or writes to stderr the method stops.
                wMsg = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(wLcAns, true, out wOut, out error);
                // Error existing sequence file
                if ((wMsg != CST_RESPONSE_OK) || (error != string.Empty))
                {
                    TraceHelper.Error("Error while creating tables list for folder to import : " + wMsg + ". (LibAdm.GenScriptsImportFolderUnix)" + Config.LocalPlatformBr + error);
                    return wMsg;
                }
            }
            else
            {
                // Success is logged only for the first attempt; a successful sudo retry continues
                // without a log line.
                TraceHelper.Info("Tables sequences list for folder to import created. ");
            }
            // The download runs under the long timeout and the default timeout is restored on both
            // outcomes, so later commands never inherit a changed timeout.
            AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
            // Retrieve list of tables
            wMsg = AdxAdmSolution.AdxSadfsqCli.GetFile(adxFolderSeqWithoutExt + AdxAdmSolution.AdxSadfsqCli.PfSeparator + wLstFilSeq, scriptsPath + Config.LocalPlatformSep + wLstFilSeq);
            // Compared with the literal "OK" after upper-casing, so "ok" also passes while a null
            // result fails.
            if (wMsg?.ToUpper() != "OK")
            {
                AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                TraceHelper.Error("Error while retrieving tables sequences list for folder to import : " + wMsg + ". (LibAdm.GenScriptsImportFolderUnix)");
                return wMsg;
            }

            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
            // Generate sql script to create sequences for tables listed in AdxFoldersSeq
            wMsg = GenerateSequencesSqlScriptImportFolder(scriptsPath);
            if (wMsg != CST_RESPONSE_OK)
            {
                return wMsg;
            }

            // Generate script to create sequences
            wMsg = GenerateSequencesScriptImportFolderUnix(scriptsPath, GetSequenceFilename(FoldernameToImport));
            if (wMsg != CST_RESPONSE_OK)
            {
                return wMsg;
            }

            // Transfer scripts from user folder to FILPLAT folder of runtime
            wMsg = TransferScriptsImportFolderUnix(
                scriptsPath, adxFolderSeqWithoutExt, filplatDirectory,
                GetSequenceFilename(FoldernameToImport));
            // The data folder path is passed in the callee's destination-directory position and
            // "_adxcreateuser" as its user-script name, so all three files land in the data folder
            // beside the .seq and .dat files.
            if (wMsg != CST_RESPONSE_OK)
            {
                return wMsg;
            }

            // Grant rights to the generated scripts
            wLcAns = "chmod 775 " + adxFolderSeqWithoutExt + "/" + GetSequenceFilename(FoldernameToImport, ".sh");
            // The transfer step copies the sequence .sh without changing its mode, so it is made
            // executable here; a failure is only logged and the method carries on.
            wMsg = AdxAdmSolution.AdxSadfsqCli.RunCmd(wLcAns, out wOut, out error);
            if ((wMsg != CST_RESPONSE_OK) || (error != string.Empty))
            {
                TraceHelper.Error("Error while granting rights on file " + GetSequenceFilename(FoldernameToImport, ".sh") + " : " + wMsg + ". (LibAdm.GenScriptsImportFolderUnix)" + Config.LocalPlatformBr + error);
            }

            // Generate APL.ini
            wMsg = GenerateAplIniImportFolder(AdxAdmSolution.AdxSadfsqCli.PfSeparator, folderPath);
            if (wMsg != CST_RESPONSE_OK)
            {
                return wMsg;
            }

            // Create files .users (.passwd forced with root user) of this data folder specified
            wLcAns = "touch " + folderPath + "/.users\n";
            wLcAns += "touch " + folderPath + "/.passwd\n";
            // touch creates each file empty when missing and leaves existing content alone. The
            // first attempt is judged on the return code only; stderr is checked once, after
            // whichever attempt ran last.
            wMsg = AdxAdmSolution.AdxSadfsqCli.RunCmd(wLcAns, out wOut, out error);
            if (wMsg != CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                wMsg = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(wLcAns, true, out wOut, out error);
            }
            if (wMsg != CST_RESPONSE_OK || !string.IsNullOrEmpty(error))
            {
                TraceHelper.Error("Error while creating files .users and .passwd : " + wMsg + ". (LibAdm.GenScriptsImportFolderUnix)" + Config.LocalPlatformBr + error);
                // When the command returned OK but wrote to stderr, NOK is returned so the caller
                // never sees success for this step.
                return wMsg != CST_RESPONSE_OK ? wMsg : AdxServer.CST_RESPONSE_NOK;
            }
            return CST_RESPONSE_OK;
        }
        /// <summary>
        /// GetSVGFolderPath
        /// </summary>
        private string GetSVGFolderPath(string pfSeparator)
        {
            // A null or empty separator falls back to a backslash.
            if (string.IsNullOrEmpty(pfSeparator))
                pfSeparator = "\\";
            //This is the directory path which should be changed using FolderSVGDefaultDir 
            string adxFolderSeqWithoutExt = RemoteFoldersDir + pfSeparator + FoldernameToImport + pfSeparator + FolderImportData;
            //Or using the specific path set in FolderFullPath via config.ini
            if (!string.IsNullOrEmpty(FolderFullPath))
            {
                // Example: RemoteFoldersDir "/apps/folders", FoldernameToImport "DEMO",
                // FolderImportData "IMPORT" gives "/apps/folders/DEMO/IMPORT"; a non-empty
                // FolderFullPath replaces the whole result.
                adxFolderSeqWithoutExt = FolderFullPath;
            }
            return adxFolderSeqWithoutExt;
        }
        /// <summary>
        /// GenerateAplIniImportFolder
        /// </summary>
        private string GenerateAplIniImportFolder(string plSep, string wFldDirImport)
        {
            string wTxt = string.Empty;
            string wToPut = string.Empty;
            // wFldDirImport is the folder root passed by the caller, so this targets the folder's
            // own APL.ini.
            string wFilPath = wFldDirImport + plSep + "APL.ini";

            TraceHelper.Info("Reading file '" + wFilPath + "'. (LibAdm.GenerateAplIniImportFolder)");
            string wRes = AdxAdmSolution.AdxSadfsqCli.ReadFile(wFilPath, out wTxt);
            // The whole file is read into wTxt before any change; a read failure returns before
            // anything is written.
            if (wRes == CST_RESPONSE_OK)
            {
                TraceHelper.Info("File " + wFilPath + " read from server.");
            }
            else
            {
                TraceHelper.Error("Error when reading file '" + wFilPath + "' on application server : " + wRes + ". (LibAdm.GenerateAplIniImportFolder)");
                return wRes;
            }
            // wTxt contains the original APL.ini file
            TraceHelper.Info("Processing file " + wFilPath + ".");
            // The file is rebuilt as: first line, new adxmother entries, then every line after the
            // existing adxmother block.
            using (StringReader wTxtReader = new StringReader(wTxt))
            {
                ArrayList wOtherFolderLines = new ArrayList();

                // Headers
                wToPut = (wTxtReader.ReadLine()) + "\n";

                // An empty file makes ReadLine return null, and the header then becomes a bare
                // "\n".
                string wLine = wTxtReader.ReadLine();
                // Other Folders
                while (wLine != null && wLine.StartsWith("adxmother"))
                {
                    // The existing leading adxmother lines are read past and kept out of the
                    // output, so the entries written below replace them.
                    wOtherFolderLines.Add(wLine);
                    wLine = wTxtReader.ReadLine();
                }
                // Example: importing DEMO with DosDos "BASE" writes adxmother(0)="BASE", then
                // ReferenceFolder and _MainFldName as (1) and (2); importing BASE itself writes
                // only the last two, starting at index 0, so the folder never names itself.
                if (FoldernameToImport != DosDos)
                {
                    wToPut = wToPut + "adxmother(0) = \"" + DosDos + "\"" + "\n";
                    wToPut = wToPut + "adxmother(1) = \"" + ReferenceFolder + "\"" + "\n";
                    wToPut = wToPut + "adxmother(2) = \"" + _MainFldName + "\"" + "\n";
                }
                else
                {
                    wToPut = wToPut + "adxmother(0) = \"" + ReferenceFolder + "\"" + "\n";
                    wToPut = wToPut + "adxmother(1) = \"" + _MainFldName + "\"" + "\n";
                }
                // wLine is the first line after the adxmother block; if the file ended there it is
                // null and concatenates as an empty line.
                wToPut = wToPut + wLine + "\n";
                // Footer content after other folders
                while (wTxtReader.Peek() > -1)
                {
                    // Every copied line is ended with "\n", whatever line endings the original
                    // used.
                    wToPut = wToPut + wTxtReader.ReadLine() + "\n";
                }
            }

            // Written back in ISO-8859-1.
            wRes = AdxAdmSolution.AdxSadfsqCli.PutFile(wFilPath, wToPut, AdxServer.ENCODING_ISO_8859_1);

            if (wRes != CST_RESPONSE_OK)
            {
                // Send file in user directory
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    // The fallback runs only on a UNIX runtime and when the connection user is not
                    // root; otherwise the first write failure is returned.
                    if (!AdxAdmSolution.AdxSadfsqCli.GetExecutionUser().Equals("root"))
                    {
                        TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                        // The content is staged in the runtime temp directory and moved into place
                        // with sudo; the staging result is overwritten, so only the mv result
                        // decides success.
                        string wApliniWritable = GetX3RuntimeTmpDir(plSep) + plSep + "APL.ini";
                        wRes = AdxAdmSolution.AdxSadfsqCli.PutFile(wApliniWritable, wToPut, AdxServer.ENCODING_ISO_8859_1);
                        wRes = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(
                            "mv \"" + wApliniWritable + "\"" +
                            "  \"" + wFilPath + "\"",
                            true, out string _, out string _);
                    }
                }
                if (wRes != CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error when sending file '" + wFilPath + "' on application server : " + wRes + ". (LibAdm.GenerateAplIniImportFolder)");
                    return wRes;
                }
            }
            return CST_RESPONSE_OK;
        }
        /// <summary>
        /// TransferScriptsImportFolderUnix
        /// </summary>
        private string TransferScriptsImportFolderUnix(string scriptsPath, string filplatDirectory, string adxCreateUserWithoutExt, string adxFolderSeq)
        {
            // All destination paths are joined with "/", as on the Unix server.
            string wCopyDir = "/";
            // Send files in FILPLAT directory of runtime

            // Create adxcreateuser.sh (on FILLPLAT)
            string wSubDirDest = filplatDirectory + wCopyDir + adxCreateUserWithoutExt + ".sh";
            // Copies the local user script to the destination; on failure the copy is repeated
            // with the third argument true, logged as a sudoer retry.
            string wRes = AdxAdmSolution.AdxSadfsqCli.CopyFile(scriptsPath + Config.LocalPlatformSep + adxCreateUserWithoutExt + ".sh", wSubDirDest);
            if (wRes != CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                wRes = AdxAdmSolution.AdxSadfsqCli.CopyFile(scriptsPath + Config.LocalPlatformSep + adxCreateUserWithoutExt + ".sh", wSubDirDest, true);
                if (wRes != CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error when sending file '" + adxCreateUserWithoutExt + ".sh' on application server : " + wRes + ". (LibAdm.TransferScriptsImportFolderUnix)");
                    return wRes;
                }
            }
            else
            {
                TraceHelper.Info("File '" + wSubDirDest + "' sent on application server.");
            }
            // chmod is tried first without sudo (false) and then with it; a failure on this file
            // aborts the transfer.
            string wLcAns = "chmod 775 " + wSubDirDest;
            string wOut;
            string wError;
            wRes = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(wLcAns, false, out wOut, out wError);
            if ((wRes != CST_RESPONSE_OK) || !string.IsNullOrEmpty(wError))
            {
                TraceHelper.Warning(wError);
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                wRes = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(wLcAns, true, out wOut, out wError);
                if ((wRes != CST_RESPONSE_OK) || !string.IsNullOrEmpty(wError))
                {
                    TraceHelper.Error("Error while granting rights on file '" + wSubDirDest + "' : " + wRes + ". (LibAdm.TransferScriptsImportFolderUnix)" + Config.LocalPlatformBr + wError);
                    return wRes;
                }
            }

            // Create AdxFolderSeq.sql (on FILLPLAT)
            wSubDirDest = filplatDirectory + wCopyDir + adxFolderSeq + ".sql";
            wRes = AdxAdmSolution.AdxSadfsqCli.CopyFile(scriptsPath + Config.LocalPlatformSep + adxFolderSeq + ".sql", wSubDirDest);
            if (wRes != CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                wRes = AdxAdmSolution.AdxSadfsqCli.CopyFile(scriptsPath + Config.LocalPlatformSep + adxFolderSeq + ".sql", wSubDirDest, true);
                if (wRes != CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error when sending file '" + adxFolderSeq + ".sql' on application server : " + wRes + ". (LibAdm.TransferScriptsImportFolderUnix)");
                    return wRes;
                }
            }
            else
            {
                TraceHelper.Info("File '" + wSubDirDest + "' sent on application server.");
            }
            // Unlike the first file, a chmod failure on the .sql is only logged and the copy of
            // the .sh still runs.
            wLcAns = "chmod 775 " + wSubDirDest;
            wRes = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(wLcAns, false, out wOut, out wError);
            if ((wRes != CST_RESPONSE_OK) || !string.IsNullOrEmpty(wError))
            {
                TraceHelper.Warning(wError);
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                wRes = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(wLcAns, true, out wOut, out wError);
                if ((wRes != CST_RESPONSE_OK) || !string.IsNullOrEmpty(wError))
                {
                    TraceHelper.Error("Error while granting rights on file " + wSubDirDest + " : " + wRes + ". (LibAdm.TransferScriptsImportFolderUnix)" + Config.LocalPlatformBr + wError);
                }
            }

            // Create AdxFolderSeq.sh (on FILLPLAT)
            wSubDirDest = filplatDirectory + wCopyDir + adxFolderSeq + ".sh";
            // No chmod follows this copy; GenScriptsImportFolderUnix sets the mode of this .sh
            // after the transfer.
            wRes = AdxAdmSolution.AdxSadfsqCli.CopyFile(scriptsPath + Config.LocalPlatformSep + adxFolderSeq + ".sh", wSubDirDest);
            if (wRes != CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                wRes = AdxAdmSolution.AdxSadfsqCli.CopyFile(scriptsPath + Config.LocalPlatformSep + adxFolderSeq + ".sh", wSubDirDest, true);
                if (wRes != CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error when sending file '" + wSubDirDest + "' on application server : " + wRes + ". (LibAdm.TransferScriptsImportFolderUnix)");
                    return wRes;
                }
            }
            else
            {
                TraceHelper.Info("File '" + wSubDirDest + "' sent on application server.");
            }
            // Success means all three copies succeeded; only the .sql chmod may have failed.
            return CST_RESPONSE_OK;
        }
        /// <summary>
        /// GenerateSequencesScriptImportFolderUnix
        /// </summary>
        private string GenerateSequencesScriptImportFolderUnix(string scriptsPath, string adxFolderSeqWithoutExt)
        {
            // Provides the database logins, client tool paths and server strings written into the
            // script.
            SolutionHelper solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            // The same data folder the transfer step copies the .sql into, so the script's cd lets
            // the bare .sql name resolve.
            var curDir = GetSVGFolderPath("/");
            string Answer = "# Create sequences, database " + SqlBase + ", schema " + adxFolderSeqWithoutExt + " \n";

            string wLogin = string.Empty;
            // wLogin only feeds the usage header; an unknown type leaves it empty, and the method
            // then fails in the second switch.
            switch (DbType?.ToUpper())
            {
                case "ORACLE":
                    wLogin = solutionHelper.GetOracleSystemLogin();
                    break;
                case "POSTGRESQL":
                    wLogin = solutionHelper.GetAuroraPostgreSQLLogin();
                    break;
                case "AZUREPOOL":
                case "SQLSERVER":
                    wLogin = solutionHelper.GetSqlServerLogin();
                    break;
                default:
                    break;
            }
            // The usage line documents that the password is the script's first argument, read
            // below as $1.
            Answer = Answer + "# Usage: " + adxFolderSeqWithoutExt + ".sh [Password " + wLogin + "]\n";
            Answer = Answer + "\n";

            string wStep = "Creation of " + adxFolderSeqWithoutExt + ".sh. ";
            TraceHelper.Info(wStep);

            // Creates script
            using (StreamWriter Script = new StreamWriter(scriptsPath + Config.LocalPlatformSep + adxFolderSeqWithoutExt + ".sh", false, Codage_8859_1))
            {
                // The StreamWriter has already created or truncated the .sh, so the default case
                // returns with an empty script left on disk.
                switch (DbType?.ToUpper())
                {
                    case "ORACLE":
                        Script.Write(Answer);
                        // Loads the runtime's .profile so the database client and environment are
                        // available before the command runs.
                        Script.Write(". {0}/.profile\n", X3RuntimeDir);
                        Script.Write("ORACLE_SID={0} ; export ORACLE_SID\n", OraSid);
                        Script.Write("cd " + curDir + "\n");
                        // Example: login "system" and sequence name "SEQ" give "sqlplus system/$1
                        // @SEQ.sql".
                        Script.Write("sqlplus " + solutionHelper.GetOracleSystemLogin() + "/$1 @" + adxFolderSeqWithoutExt + ".sql\n");
                        break;
                    case "SQLSERVER":
                    case "AZUREPOOL":
                        Script.Write(Answer);
                        Script.Write(". " + X3RuntimeDir + "/.profile\n");
                        Script.Write("cd " + curDir + "\n");
                        // could have multiple sqlcmd installed
                        // sqlcmd.exe is in the path (after ./.profile)
                        Script.Write("\"" + solutionHelper.GetSqlCmdPath() + "\" -S " + solutionHelper.GetSqlInstanceString(DatabaseServer, SqlInstance, false) + " ");
                        Script.Write(" -U " + solutionHelper.GetSqlServerLogin() + " -P $1 ");
                        Script.Write(" -d " + SqlBase + " ");
                        // -C makes sqlcmd trust the server certificate without validating it.
                        Script.Write(" -C ");
                        Script.Write(" -i " + adxFolderSeqWithoutExt + ".sql\n");
                        break;
                    case "POSTGRESQL":
                        Script.Write(Answer);
                        Script.Write(". " + X3RuntimeDir + "/.profile\n");
                        Script.Write("cd " + curDir + "\n");
                        // Port from the database component configuration; when empty the -p option
                        // is left out and psql uses its default.
                        string wPort = this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlport");
                        // Setting PGPASSWORD as a prefix passes the $1 password to this psql call
                        // only.
                        Script.Write("PGPASSWORD=$1 \"" + solutionHelper.GetPSQLCmd() + "\" ");
                        Script.Write("-h " + solutionHelper.GetPostgreSQLDb(DatabaseServer) + " ");
                        Script.Write((string.IsNullOrEmpty(wPort) ? "" : " -p " + wPort + " "));
                        Script.Write("-U " + solutionHelper.GetAuroraPostgreSQLLogin() + " ");
                        Script.Write("-d " + SqlBase + " ");
                        Script.Write("-f " + adxFolderSeqWithoutExt + ".sql\n");
                        break;
                    default:
                        TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.GenerateAdxSequencesScriptImportFolderUnix)");
                        // Returned instead of CST_RESPONSE_OK, so the caller stops before any
                        // transfer.
                        return "ERR_UNKNOWN_DATABASE_TYPE";
                }
                wStep = "Creation of " + adxFolderSeqWithoutExt + ".sh done. ";
                TraceHelper.Info(wStep);
            }
            return CST_RESPONSE_OK;
        }

        /// <summary>
        /// Lists the *.dat files of the data folder into a remote file named wLstFilPlat, then
        /// downloads it under the same name into scriptsPath.
        /// </summary>
        private string GenerateFilplatImportFolderUnix(string scriptsPath, string wLstFilPlat)
        {
            string wCopyDir = "/";
            string wFldDirImport = GetSVGFolderPath(wCopyDir);
            // Generate list of patterns
            string wFltFilPatsFilPath = wFldDirImport + wCopyDir + wLstFilPlat;
            string wLcAns = "cd " + wFldDirImport + "\n" + "ls *.dat > \"" + wFltFilPatsFilPath + "\"";
            // ls -S lists files by size, largest first; -h changes only long listings, so plain
            // names are written either way.
            if (MultiThreadsMode)
            {
                wLcAns = "cd " + wFldDirImport + "\n" + "ls -hS *.dat  > \"" + wFltFilPatsFilPath + "\"";
            }
            string wRes = AdxAdmSolution.AdxSadfsqCli.RunCmd(wLcAns, out string wOut, out string wError);
            // Text on stderr counts as failure; for example, with no *.dat file the shell passes
            // the pattern unchanged and ls reports an error on stderr.
            if ((wRes != CST_RESPONSE_OK) || (wError != string.Empty))
            {
                // The sudo retry runs only on a UNIX runtime as a non-root user; otherwise the
                // first failure is returned.
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    if (!AdxAdmSolution.AdxSadfsqCli.GetExecutionUser().Equals("root"))
                    {
                        TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") .....");
                        wRes = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(wLcAns, true, out wOut, out wError);
                    }
                }
                if ((wRes != CST_RESPONSE_OK) || (wError != string.Empty))
                {
                    TraceHelper.Error("Error while creating tables list for folder to import: " + wRes + " - file: " + wFltFilPatsFilPath + ". (LibAdm.GenerateFilplatImportFolderUnix)" + Config.LocalPlatformBr + wError);
                    return wRes;
                }
            }
            else
            {
                TraceHelper.Info("Tables list for folder to import created (" + wFltFilPatsFilPath + ")");
            }
            // The long timeout covers only the download and is reset to the default on both
            // outcomes.
            AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
            // Retrieve list of tables
            wRes = AdxAdmSolution.AdxSadfsqCli.GetFile(wFltFilPatsFilPath, scriptsPath + Config.LocalPlatformSep + wLstFilPlat);
            // The result is upper-cased before the comparison; null fails it.
            if (wRes?.ToUpper() != CST_RESPONSE_OK)
            {
                AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                TraceHelper.Error("Error while retrieving tables list for folder to import : " + wRes + ". (LibAdm.GenerateFilplatImportFolderUnix)");
                return wRes;
            }
            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
            TraceHelper.Info("Creation of " + wLstFilPlat + " done. ");
            // Returns the download result that passed the check above.
            return wRes;
        }
    }
}
