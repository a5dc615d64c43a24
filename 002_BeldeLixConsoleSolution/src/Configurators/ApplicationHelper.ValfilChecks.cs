/*
 * Runs a remote valfil check for one table of a folder and reads back its trace. CheckValfilCommon
 * takes the table name from the local filplat listing and builds shell scripts for the target
 * platform: Unix scripts source .profile, Windows scripts call env.bat. It sends each script
 * through AdxSadfsqCli.RunCmd, and on Unix it retries with RunUnixCmd as sudoer when the output
 * shows "Permission denied". Three batches run in a fixed order: a valfil -n/-d pair, then a copy
 * from the save folder followed by valfilCmd writing to _valfiltest.tra, then a final valfil -d
 * writing to the same trace. After each of the last two batches, CheckValFilTrace reads the trace
 * and the method checks which table files exist in FIL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Configurators
{
    /// <summary>
    /// Manage SEED structure
    /// </summary>
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        #region Internal methods

        /// <summary>
        /// Returns "WNG_VALFIL_TEST" when the trace cannot be sized or downloaded, and
        /// CST_RESPONSE_OK when the trace or its text is empty. Otherwise it returns "ERR_VALFIL"
        /// if the text contains "Error" and "WNG_VALFIL" if it does not. Callers test only for the
        /// "ERR_" prefix, so both warning codes let the check go on.
        /// </summary>
        private string CheckValFilTrace(string remoteFile)
        {
            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
            ulong traceFileSize;
            string res = AdxAdmSolution.AdxSadfsqCli.GetFileSize(remoteFile, out traceFileSize);
            // The size query gets exactly one retry after a 5 second pause. A second failure
            // yields a warning code rather than an error, so the caller does not stop.
            if (res != AdxServer.CST_RESPONSE_OK)  //probably bypassed by antivirus
            {
                System.Threading.Thread.Sleep(5000);
                res = AdxAdmSolution.AdxSadfsqCli.GetFileSize(remoteFile, out traceFileSize);
                if (res != AdxServer.CST_RESPONSE_OK)  //probably bypassed by antivirus
                {
                    TraceHelper.Warning("Error while checking valfil traces in '" + remoteFile + "' : " + res + ". (LibAdm.CheckValFilTrace)");
                    return "WNG_VALFIL_TEST";
                }
            }

            // The size is unsigned, so this branch means the trace holds at least one byte; a
            // zero-byte trace counts as success without being downloaded.
            if (traceFileSize > 0)
            {
                byte[] binaryContent;
                res = AdxAdmSolution.AdxSadfsqCli.GetFile(remoteFile, out binaryContent);

                if (res != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error while checking valfil result file " + remoteFile + " : " + res + ". (LibAdm.CheckValFilTrace)");
                    return "WNG_VALFIL_TEST";
                }

                // StreamReader decodes the bytes as UTF-8 unless a byte order mark says otherwise.
                // Disposing the reader also disposes the MemoryStream.
                MemoryStream ms = new MemoryStream(binaryContent);
                StringBuilder sbW = new StringBuilder();
                using (StreamReader sr = new StreamReader(ms))
                {
                    sbW.Append(sr.ReadToEnd());
                }

                if (sbW.Length > 0)
                {
                    string outputStr = sbW.ToString();

                    // This is a case-insensitive substring test over the whole trace. For example,
                    // a trace containing "ERROR: table ABC" gives ERR_VALFIL, and the full text is
                    // logged as an error.
                    if (outputStr?.IndexOf("Error", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        TraceHelper.Error(outputStr);
                        return "ERR_VALFIL"; // Error Valfil
                    }
                    else
                    {
                        // A non-empty trace with no "Error" in it is logged as info and reported
                        // as a warning.
                        TraceHelper.Info(outputStr);
                        return "WNG_VALFIL"; //Warning Valfil
                    }
                }
            }
            // Reached when the trace file is empty or its decoded text is empty.
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Valfil from ReFolder folder (_ENC , _PRD...) 
        /// </summary>
        private string CheckValfilCommon(string folderName, string remoteFolderPath, string filplatOrSvgFoldername, string svgRemoteFullPath)
        {
            // Returns CST_RESPONSE_OK only when all three stages pass. Any failed stage returns
            // "ERR_VALFIL_TEST", and an unrecognised DbType returns "ERR_UNKNOWN_DATABASE_TYPE".
            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
            // The separator is used for the remote paths built below. RuntimePlatform is
            // upper-cased before the compare, so the test ignores case, and a null platform falls
            // back to the Windows backslash.
            string slash = "\\";
            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                slash = "/";
            }

            //MD.XML -> MD.filplat

            string filplat = GetFilPlatFileName(folderName);
            string tempFolderPath = GetLocalTempScriptPath(false);
            string table = null;

            // The candidate tables are the ".dat" entries of the filplat file in the local temp
            // script folder; the remote server is not touched yet.
            List<string> tables = GetTableList(tempFolderPath + Config.LocalPlatformSep + filplat, ".dat");
            if (tables.Count > 0)
            {
                // With tables [A, B, C], A is used normally and C in multi-thread mode.
                table = tables[0];
                if (MultiThreadsMode)
                {
                    table = tables[tables.Count - 1];
                }
            }

            // An empty list or an empty name stops the check before any remote command runs.
            if (string.IsNullOrEmpty(table))
            {
                TraceHelper.Error("Error reading file " + tempFolderPath + Config.LocalPlatformSep + filplat + " : No table found. (LibAdm.CheckValfilCommon)");
                return "ERR_VALFIL_TEST";
            }

            // Every script opens by loading the runtime environment. Windows lines end in "\r\n"
            // and Unix lines in "\n".
            string profileLoader = "call \"" + X3RuntimeDir + "\\bin\\env.bat\"\r\n";
            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                profileLoader = ". " + X3RuntimeDir + "/.profile\n";
            }

            // Placed in /RemotePlatform/FolderName/fil/ Directory
            string commandLine = profileLoader + "cd " + remoteFolderPath + slash + "FIL" + (RuntimePlatform?.ToUpper() == "UNIX" ? "\n" : "\r\n");

            //Copy the fde et dat files to the directory of the web application (environnement) => NAN SVG pour fichier Main

            if (folderName == ParentFldNameMain)
            {
                // The main folder copies the database-specific file (.ora, .ss7 or .pgs) into FIL
                // as .srf; other folders copy the .sr_ file from the save folder.
                commandLine += CopySrfFilesToFilDirCommon(svgRemoteFullPath, remoteFolderPath, table);

            }
            else
            {
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    commandLine += "cp -f " + svgRemoteFullPath + "/" + table + ".sr_ " + remoteFolderPath + "/FIL/" + table + ".srf\n";
                }
                else
                {
                    commandLine += "copy \"" + svgRemoteFullPath + "\\" + table + ".sr_\" \"" + remoteFolderPath + "\\FIL\\" + table + ".srf\"\r\n";
                }
            }
            bool valfilVerbose = SolutionHelper.ValfilVerbose();
            // Both valfil lines end in "\n" even on Windows, and "-h" is added only when verbose
            // valfil is enabled.
            commandLine += "valfil " + (valfilVerbose ? "-h" : string.Empty) + " -n " + folderName + " " + table + "\n"; // -n pour la base 0
            commandLine += "valfil " + (valfilVerbose ? "-h" : string.Empty) + " -d " + folderName + " " + table + "\n"; // -d pour la base X3

            string strOut = null;
            string error = null;
            // This first batch's result only triggers the Unix sudo retry. Neither a failure here
            // nor the retry's return value stops the method.
            String resRun = AdxAdmSolution.AdxSadfsqCli.RunCmd(commandLine, out strOut, out error);

            if (resRun != AdxServer.CST_RESPONSE_OK)
            {
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    if (error.IndexOf("Permission denied") >= 0 || strOut.IndexOf("Permission denied") >= 0)
                    {
                        TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                        AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(commandLine, true, out strOut, out error);
                    }

                }
            }

            const string x3DBLogin = "Login failed For user ";

            // A database login failure in the output is logged from the matched text to the end,
            // as a warning only; the check continues.
            if (strOut?.IndexOf(x3DBLogin, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                TraceHelper.Warning(strOut.Substring(strOut.IndexOf(x3DBLogin, StringComparison.CurrentCultureIgnoreCase)) + ". If user already exists, Please, check the entered password. ");
            }

            string adxodbcPath;

            // AZUREPOOL uses the same adxodbc file as SQLSERVER. An unknown type returns here,
            // after the first batch has already run on the server.
            switch (DbType?.ToUpper())
            {
                case "ORACLE":
                    adxodbcPath = remoteFolderPath + slash + "adxora"; break;
                case "AZUREPOOL":
                case "SQLSERVER":
                    adxodbcPath = remoteFolderPath + slash + "adxodbc"; break;
                case "POSTGRESQL":
                    adxodbcPath = remoteFolderPath + slash + "adxpgs"; break;
                default:
                    TraceHelper.Error("Unknown database type: " + DbType + ". (LibAdm.CheckValfilCommon)"); return "ERR_UNKNOWN_DATABASE_TYPE";
            }

            // The existence check runs only when the target runtime version has SQL command
            // support. A missing file produces warnings with the manual command to generate it,
            // never a failure.
            if (SolutionHelper.HasSqlCmd(AdxTargetRuntimeVersion))
            {

                if (AdxAdmSolution.AdxSadfsqCli.IsFileExist(adxodbcPath) != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Warning : file '" + adxodbcPath + "' is missing on server " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ". ");
                    TraceHelper.Warning("Please generate this file manually with the command :");
                    TraceHelper.Warning(adxodbcPath + " -b [database - Ex: " + DatabaseName + "] -u [folder - Ex:" + folderName + "] -p password [folder password]");
                    TraceHelper.Warning("-");
                }
            }

            //Copy to remove the fde and dat files which will be recreated by the valfil (we need to retrieve the trace tables and the trace in destroy_tables !)

            string filPath = remoteFolderPath + slash + "FIL" + slash;

            // The delete results are not checked. Removing the files first means the later
            // existence tests reflect only what this run's copy and valfil produce.
            String resLocal = AdxAdmSolution.AdxSadfsqCli.IsFileExist(filPath + table + ".srf");
            if (resLocal == AdxServer.CST_RESPONSE_OK)
            {
                AdxAdmSolution.AdxSadfsqCli.DelFile(filPath + table + ".srf");
            }

            resLocal = AdxAdmSolution.AdxSadfsqCli.IsFileExist(filPath + table + ".fde");
            if (resLocal == AdxServer.CST_RESPONSE_OK)
            {
                AdxAdmSolution.AdxSadfsqCli.DelFile(filPath + table + ".fde");
            }

            //copydata

            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                // The second script is rebuilt from scratch, and here the Windows cd path is
                // quoted.
                profileLoader = ". " + X3RuntimeDir + "/.profile\n";
                commandLine = profileLoader + "cd " + remoteFolderPath + "/FIL\n";
            }
            else
            {
                profileLoader = "call \"" + X3RuntimeDir + "\\bin\\env.bat\"\r\n";
                commandLine = profileLoader + "cd \"" + remoteFolderPath + "\\FIL\"\r\n";
            }

            if (folderName == ParentFldNameMain)
            {
                commandLine += CopySrfFilesToFilDirCommon(svgRemoteFullPath, remoteFolderPath, table);

            }
            else
            {
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    commandLine += "cp -f " + svgRemoteFullPath + "/" + table + ".sr_ " + remoteFolderPath + "/FIL/" + table + ".srf\n";
                }
                else
                {
                    // "/Y" lets copy overwrite an existing target without prompting.
                    commandLine += "copy /Y \"" + svgRemoteFullPath + "\\" + table + ".sr_\" \"" + remoteFolderPath + "\\FIL\\" + table + ".srf\"\r\n";
                }
            }

            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                commandLine += "cp -f " + svgRemoteFullPath + "/" + table + ".fde " + remoteFolderPath + "/FIL/" + table + ".fde\n";
            }
            else
            {
                commandLine += "copy /Y \"" + svgRemoteFullPath + "\\" + table + ".fde\" \"" + remoteFolderPath + "\\FIL\\" + table + ".fde\"\r\n";
            }

            // With NoSVGData, Unix writes only a comment line, so no .dat reaches FIL; Windows
            // instead creates an empty .dat with "type NUL".
            if (NoSVGData)
            {
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    commandLine += "# NODATA\n";
                }
                else
                {
                    commandLine += "rem #NODATA\r\n";
                    commandLine += "type NUL > \"" + remoteFolderPath + "\\FIL\\" + table + ".dat\"\r\n";
                }
            }
            else
            {
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    commandLine += "cp -f " + svgRemoteFullPath + "/" + table + ".dat " + remoteFolderPath + "/FIL/" + table + ".dat\n";
                }
                else
                {
                    commandLine += "copy /Y \"" + svgRemoteFullPath + "\\" + table + ".dat\" \"" + remoteFolderPath + "\\FIL\\" + table + ".dat\"\r\n";
                }
            }

            //valfile

            commandLine += "    " + valfilCmd + (Config.GDEBUG ? " -h " : " -s ") + folderName + " " + table +
                           " > " + svgRemoteFullPath + "/_valfiltest.tra" + (RuntimePlatform?.ToUpper() == "UNIX" ? "\n" : "\r\n");

            //Excecute command line   

            AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
            // This heavy batch runs under the long timeout. The default is restored right after,
            // so the trace read and later calls use the default timeout again.
            resLocal = AdxAdmSolution.AdxSadfsqCli.RunCmd(commandLine, out strOut, out error);
            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();

            if (Config.GDEBUG)
            {
                TraceHelper.Debug("Launching command in CheckValfilCommon(). Command: " + commandLine + "  Result: " + resLocal + "  StrOut: " + strOut + "  Error: " + error);
            }

            // Any text on the error stream counts as failure even when the call itself returns OK.
            if (resLocal != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(error))
            {
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    if (error.IndexOf("Permission denied") >= 0 || strOut.IndexOf("Permission denied") >= 0)
                    {
                        TraceHelper.Debug("Error while performing valfil -d test on " + table + " : " + resLocal + ". " + Config.LocalPlatformBr + " " + error);
                        TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                        AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
                        // The retry overwrites resLocal, strOut and error, so the test below
                        // judges the retry and not the first attempt.
                        resLocal = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(commandLine, true, out strOut, out error);
                        AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                    }
                }

                if (resLocal != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(error))

                {

                    TraceHelper.Error("Error while performing valfil test on " + table + " : " + resLocal + ". (LibAdm.CheckValfilCommon) Executing vafil error !" + Config.LocalPlatformBr + error);

                    // These two checks only add hints for known shared-library messages in the
                    // error text: an Oracle client version hint and a PostgreSQL library hint. The
                    // method returns the same error either way.
                    if (error?.IndexOf("so.19") >= 0)
                    {
                        TraceHelper.Warning("Your Runtime is in version " + RuntimeVersion + ". Please check the version of your Oracle Client");
                    }

                    if (error?.IndexOf("libpq.so.5") >= 0)
                    {
                        TraceHelper.Warning("It seems that PostgreSQL client library is not installed. " + Config.LocalPlatformBr +
                                                 " Please launch the command 'sudo yum install postgresql-libs' on your server " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ".");
                    }

                    return "ERR_VALFIL_TEST";
                }
            }

            // The trace was written through a "/" path while it is read here with the platform
            // separator. Only an "ERR_" result stops the check; "WNG_" results pass.
            resLocal = CheckValFilTrace(svgRemoteFullPath + slash + "_valfiltest.tra");
            if (resLocal.StartsWith("ERR_"))
            {
                TraceHelper.Error("Error while checking valfil test on " + table + " : " + resLocal + ". (LibAdm.CheckValfilCommon)");
                return "ERR_VALFIL_TEST";
            }


            // After valfilCmd, both .srf and .fde must exist in FIL and the .dat must be gone. For
            // example, a leftover ABC.dat fails the check.
            resLocal = AdxAdmSolution.AdxSadfsqCli.IsFileExist(filPath + table + ".srf");
            if (resLocal != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while checking valfil test on " + table + " : " + resLocal + ". (LibAdm.CheckValfilCommon) " + table + ".srf not Found !");
                return "ERR_VALFIL_TEST";
            }

            resLocal = AdxAdmSolution.AdxSadfsqCli.IsFileExist(filPath + table + ".fde");
            if (resLocal != AdxServer.CST_RESPONSE_OK)
            {
                // This failure is logged at info level but still returns the error code.
                TraceHelper.Info("Error while checking valfil test on " + table + " : " + resLocal + ". (LibAdm.CheckValfilCommon) " + table + ".fde not Found !");
                return "ERR_VALFIL_TEST";
            }

            resLocal = AdxAdmSolution.AdxSadfsqCli.IsFileExist(filPath + table + ".dat");
            if (resLocal == AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("Error while checking valfil test on " + table + ". (LibAdm.CheckValfilCommon) " + table + ".dat still exist !");
                return "ERR_VALFIL_TEST";
            }

            //valfile -d (X3)

            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                // The third script only runs valfil -d, and its output overwrites the same trace
                // file.
                profileLoader = ". " + X3RuntimeDir + "/.profile\n";
                commandLine = profileLoader + "cd " + remoteFolderPath + "/FIL\n";
            }
            else
            {
                profileLoader = "call \"" + X3RuntimeDir + "\\bin\\env.bat\"\r\n";
                commandLine = profileLoader + "cd \"" + remoteFolderPath + "\\FIL\"\r\n";
            }



            // This line calls plain "valfil" rather than valfilCmd, and passes no -h or -s flag.
            commandLine += "valfil -d " + folderName + " " + table + " > " + svgRemoteFullPath + "/_valfiltest.tra" + (RuntimePlatform?.ToUpper() == "UNIX" ? "\n" : "\r\n");

            //valfil(_ORA, _ODBC), valfil 

            resLocal = AdxAdmSolution.AdxSadfsqCli.RunCmd(commandLine, out strOut, out error);
            // Unlike the second batch, this run keeps the default timeout.
            if (resLocal != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(error))
            {
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    if (error.IndexOf("Permission denied") >= 0 || strOut.IndexOf("Permission denied") >= 0)
                    {

                        TraceHelper.Debug("Error while performing valfil -d test on " + table + " : " + resLocal + ". " + error);
                        TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                        resLocal = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(commandLine, true, out strOut, out error);
                    }

                }

                if (resLocal != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(error))
                {
                    TraceHelper.Error("Error while performing valfil -d test on " + table + " : " + resLocal + ". (LibAdm.CheckValfilCommon)");
                    return "ERR_VALFIL_TEST";
                }
            }

            resLocal = CheckValFilTrace(svgRemoteFullPath + slash + "_valfiltest.tra");
            if (resLocal.StartsWith("ERR_"))
            {
                TraceHelper.Error("Error while checking valfil test on " + table + " : " + resLocal + ". (LibAdm.CheckValfilCommon)");
                return "ERR_VALFIL_TEST";
            }

            // After valfil -d, both .srf and .fde must be absent from FIL, and either one still
            // present fails the check.
            resLocal = AdxAdmSolution.AdxSadfsqCli.IsFileExist(filPath + table + ".srf");
            if (resLocal == AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while checking valfil -d test on " + table + ". (LibAdm.CheckValfilCommon) " + table + ".srf not Found !");
                return "ERR_VALFIL_TEST";
            }

            resLocal = AdxAdmSolution.AdxSadfsqCli.IsFileExist(filPath + table + ".fde");
            if (resLocal == AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while checking valfil -d test on " + table + ". (LibAdm.CheckValfilCommon) " + table + ".fde not Found !");
                return "ERR_VALFIL_TEST";
            }



            // All three stages and both trace reads have passed.
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Copy Srf files to FIL directory
        /// </summary>
        private string CopySrfFilesToFilDirCommon(string svgOrfilplatDirectory, string remoteMainFolderdDir, string tableName)
        {
            // Builds one copy command line and does not run it; the caller appends it to its
            // script. Both paths are quoted on both platforms.
            string resultAsString = string.Empty;
            // For DbType "ORACLE" and table ABC, this builds a copy from "<dir>/ABC.ora" to
            // "<main>/FIL/ABC.srf".
            string dbFileExtension = GetSrfExtension();
            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                resultAsString += "cp  -f  \"" + svgOrfilplatDirectory + "/" + tableName + dbFileExtension +
                                  "\"  \"" + remoteMainFolderdDir + "/FIL/" + tableName + ".srf\"\n";
            }
            else
            {
                resultAsString += "Copy \"" + svgOrfilplatDirectory + "\\" + tableName + dbFileExtension +
                                  "\" \"" + remoteMainFolderdDir + "\\FIL\\" + tableName + ".srf\"\r\n";
            }

            return resultAsString;
        }

        /// <summary>
        /// Get srf file extention of differents types of database
        /// </summary>
        private string GetSrfExtension()
        {
            string dbFileExtension = string.Empty;
            // The DbType compare ignores case, and AZUREPOOL and SQLSERVER both map to ".ss7". An
            // unknown type returns the error code in place of an extension.
            switch (DbType?.ToUpper())
            {
                case "ORACLE":
                    {
                        dbFileExtension = ".ora";
                        break;
                    }
                case "AZUREPOOL": //.ss7
                case "SQLSERVER":
                    {
                        dbFileExtension = ".ss7";
                        break;
                    }
                case "POSTGRESQL":
                    {
                        dbFileExtension = ".pgs";
                        break;
                    }
                default:
                    {
                        TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.CopySrfFilesToFilDirCommon)");
                        return "ERR_UNKNOWN_DATABASE_TYPE";
                    }
            }

            return dbFileExtension;
        }
        #endregion

        /// <summary>
        /// SQLSERVER and AZUREPOOL share the value 5, so the two members compare equal and cannot
        /// be told apart by value.
        /// </summary>
        public enum DatabaseType
        {
            ORACLE = 3,
            SQLSERVER = 5,
            AZUREPOOL = 5,
            POSTGRESQL = 8
        }
    }
}
