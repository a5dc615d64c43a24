/*
 * Prepares the database-connection and licensing files a runtime server needs, working on that
 * server through the AdxSadfsqCli remote client: the Oracle oracle_params and tnsnames.ora files,
 * the serial file and its client-number marker, and an ODBC data source written either into
 * /etc/odbc.ini on Linux or imported as a .reg file on Windows. Each step returns a status string,
 * either "OK", a raw CST_RESPONSE result or a WNG_ warning code, and traces its outcome through
 * TraceHelper. GenTnsnamesOra reads the Oracle domain through SqlNetOraAuthent. CreateSqlOdbcLinux
 * takes its driver from GetDefaultLinuxODBCSQLDriver and its section text from the Build helpers.
 * CreateSqlOdbcSQLWin64 picks its driver with GetBestOdbcDriver and gets its encryption lines from
 * ValidateEncryptionParams, which calls CreateDsnRegistryFragment. Both ODBC paths take the server
 * address from GetServerInstanceSQL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using static BeldeLix.Console.ModulesCommons.ModuleCtrl;
using BeldeLix.Console.Resources.Configuration;
using Strings = BeldeLix.Console.Comm.Strings;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class RuntimeHelper : ConfiguratorHelper
    {
        /// <summary>
        /// Reproduction de X3SAdmInstall.genOracleParamsUnix
        /// Creation du fichier oracle_params et du sous dossier .oracle.
        /// </summary>
        /// <returns>String de statut des actions</returns>
        private string GenOracleParamsUnix()
        {
            // The file is written into the local temporary script folder first and only then
            // copied to the server, because StreamWriter can only write locally.
            var localTempScriptPath = GetLocalTempScriptPath();
            string myCmd = "mkdir " + X3RuntimeDir + "/.oracle";
            string strError;
            string _;
            // The mkdir result is overwritten by the copy further down, so an existing .oracle
            // directory does not stop the method, and only the copy decides the return value.
            var result = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(myCmd, out _, out strError);

            // The file is written in ISO-8859-1, and every line ends with an explicit "\n" rather
            // than WriteLine, so the file keeps Unix line endings even when this code runs on
            // Windows.
            using (var writer = new StreamWriter(localTempScriptPath + Config.LocalPlatformSep + "oracle_params", false, Codage_8859_1))
            {
                writer.Write("#" + "\n");
                writer.Write("# Sage X3 database configuration file" + "\n");
                writer.Write("#" + "\n");
                writer.Write("ORACLE_HOME=" + DbHome + "\n");
                writer.Write("ORACLE_SID=" + OraSid + "\n");
                writer.Write("#----- Data server information" + "\n");
                // Server name and platform are upper-cased before writing, so a DbServer of
                // "dbhost" is written as DB_SERVER=DBHOST.
                writer.Write("DB_SERVER=" + Strings.UCase(DbServer) + "\n");
                writer.Write("DB_SERVER_OS=" + Strings.UCase(DbPlatform) + "\n");
                writer.Write("#----- Database files locations on data server" + "\n");
                writer.Write("#'system'" + "\n");
                writer.Write("dbdirsys=" + OraDirSys + "\n");
                writer.Write("#'data'" + "\n");
                writer.Write("dbdirdat=" + OraDirDat + "\n");
                writer.Write("#'index'" + "\n");
                writer.Write("dbdiridx=" + OraDirIdx + "\n");
                writer.Write("#'redolog 1'" + "\n");
                writer.Write("dbdirlog1=" + OraDirLog1 + "\n");
                writer.Write("#'redolog 2'" + "\n");
                writer.Write("dbdirlog2=" + OraDirLog2 + "\n");
                writer.Write("#----- Temporary tablespace" + "\n");
                writer.Write("tmp_ts_name=TMP" + "\n");
                writer.Write("#----- max filesize for datafiles (defaut=1000 Mb))" + "\n");
                writer.Write("dbchunk=1000" + "\n");
            }

            // The local file is overwritten on each call because the StreamWriter is opened with
            // append set to false; the copy then places it at X3RuntimeDir/.oracle/oracle_params.
            result = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(localTempScriptPath + Config.LocalPlatformSep + "oracle_params", X3RuntimeDir + "/.oracle/oracle_params");

            if (result == Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("Creation and transfer of file oracle_params done. (LibAdm.GenOracleParamsUnix)");
            }
            else
            {
                TraceHelper.Error("Error when sending file oracle_params : " + result + ". (LibAdm.GenOracleParamsUnix)");
                // Both branches return the copy result, so a caller sees CST_RESPONSE_OK on
                // success and the raw client error text otherwise.
                return result;
            }

            return result;
        }

        /// <summary>
        /// Conversion du .cmd LibADm.GenSerial
        /// Vérification de la présence du fichier serial
        /// Création du répertoire serialisation sur le serveur
        /// Copie du fichier serial dans le répertoire serialisation
        /// </summary>
        /// <returns>Code de status</returns>
        private string GenSerial()
        {
            var serialPathOnServer = AdxSerialPath;
            // The serial file name depends on the runtime version: V6 runtimes use
            // serial_lornetro, V171 skips serial handling entirely and returns "OK", and any other
            // version uses serial_sage. A backslash is added only when AdxSerialPath does not
            // already end with one.
            if (RuntimeV6(RuntimeVersion))
            {
                serialPathOnServer = serialPathOnServer + (serialPathOnServer.EndsWith("\\") ? "" : "\\") + "serial_lornetro";
            }
            else
            {
                if (RuntimeVersion.Equals("V171"))
                {
                    // Pas de serial à prendre en compte, le serveur ne le gère pas.
                    return "OK";
                }
                serialPathOnServer = serialPathOnServer + (serialPathOnServer.EndsWith("\\") ? "" : "\\") + "serial_sage";
            }
            string result;
            string cmd;
            string strError;
            com.lornetro.x3.comm.client.lornetro.CSplashInfos splashInfo = null;

            // Le séparateur du chemins des fichiers.
            string fileSeparator = Strings.UCase(AdxPlatform) == "UNIX" ? "/" : "\\";

            var homeDir = ((IFSServer)AdxAdmAdxInstall.AdxSadfsqCli).AdxAdminHomeDir;
            string X3ProgFilesTmp = string.Empty;
            // X3ProgFilesTmp is set to X3RuntimeDir only for WIN32 and WIN64 platforms and stays
            // empty for any other platform value; it is used only to build the ae_mkdir command
            // for the .serialisation folder.
            if (Strings.UCase(AdxPlatform) == "WIN32" || Strings.UCase(AdxPlatform) == "WIN64")
            {
                X3ProgFilesTmp = X3RuntimeDir;
            }

            // File.Exists checks the path on the machine running this code, so the serial file is
            // read locally and then pushed to the server.
            if (File.Exists(serialPathOnServer))
            {
                // The comparison ignores case. When AdxSerialPath is not already the runtime's own
                // .serialisation folder, the file is validated and copied there; otherwise the
                // existing server file is reused.
                if (string.Compare(AdxSerialPath, X3RuntimeDir + fileSeparator + ".serialisation", true) != 0)
                {
                    // The serial bytes are copied one at a time into a memory stream, which is
                    // then handed to CSplashInfos so the file is parsed before anything is created
                    // on the server.
                    MemoryStream fileStream = new MemoryStream();
                    FileStream sourceFileStream = File.OpenRead(serialPathOnServer);
                    int size = Convert.ToInt32(sourceFileStream.Length) - 1;
                    for (int i = 0; i <= size; i++)
                    {
                        fileStream.WriteByte((byte)sourceFileStream.ReadByte());
                    }
                    sourceFileStream.Close();
                    try
                    {
                        // CSplashInfos is built with a null tracer; any exception from it is
                        // treated as a rejected serial file and ends the method with
                        // WNG_CANT_SETUP_SERIAL.
                        splashInfo = new com.lornetro.x3.comm.client.lornetro.CSplashInfos(com.lornetro.tracecli.CTracerNull.getInstance(), true, (byte[])fileStream.GetBuffer());
                    }
                    catch (Exception e)
                    {
                        TraceHelper.Warning("Serial file refused : " + e.Message + ". (LibAdm.GenSerial)");
                        return "WNG_CANT_SETUP_SERIAL";
                    }
                    // Création du répertoire de serialisation
                    cmd = "ae_mkdir \"" + X3ProgFilesTmp + fileSeparator + ".serialisation\"";
                    // The ae_mkdir result is not checked; only the following copy result decides
                    // whether the serial setup goes on.
                    result = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(cmd, out _, out strError);
                    // On recopie le fichier serial de l'hôte local vers le répertoire de sérialisation du serveur.
                    if (RuntimeV6(RuntimeVersion))
                    {
                        // The destination file name repeats the version choice made at the top of
                        // the method, so the server copy keeps the same name as the local file.
                        result = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(serialPathOnServer, X3RuntimeDir + fileSeparator + ".serialisation" + fileSeparator + "serial_lornetro");
                    }
                    else
                    {
                        result = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(serialPathOnServer, X3RuntimeDir + fileSeparator + ".serialisation" + fileSeparator + "serial_sage");
                    }
                    if (result != Comm.Client.AdxServer.CST_RESPONSE_OK)
                    {
                        TraceHelper.Warning("Error when copying serial file : " + result + ". (LibAdm.GenSerial)");
                        return "WNG_CANT_SETUP_SERIAL";
                    }
                    TraceHelper.Info("Serial file copied. (LibAdm.GenSerial)");
                }
                else
                {
                    // Reached when AdxSerialPath already names the runtime's .serialisation
                    // folder. If ".serialisation" appears after the first character, nothing is
                    // copied and "OK" is returned at once.
                    if (AdxSerialPath.IndexOf(".serialisation") > 0)
                    {
                        TraceHelper.Info("Serial file path is .serialisation : keeping existing serial file on server. (LibAdm.GenSerial)");
                        return "OK";
                    }
                }
                // Création « compte utilisateur »
                if (RuntimeV6(RuntimeVersion))
                {
                    if (Strings.UCase(AdxPlatform) == "UNIX")
                    {
                        cmd = "ae_mkdir /lornetro";
                    }
                    else
                    {
                        cmd = "ae_mkdir \"C:\\lornetro\"";
                    }
                }
                else
                {
                    if (Strings.UCase(AdxPlatform) == "UNIX")
                    {
                        cmd = "ae_mkdir /sage";
                    }
                    else
                    {
                        cmd = "ae_mkdir \"C:\\sage\"";
                    }
                }
                result = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(cmd, out _, out strError);
                // Fichier contenant le numéro du compte utilisateur
                if (RuntimeV6(RuntimeVersion))
                {
                    // The marker is an empty file named after the client number read from the
                    // serial file: touch on UNIX, and "type NUL >" on Windows, which creates or
                    // empties the file.
                    if (Strings.UCase(AdxPlatform) == "UNIX")
                    {
                        cmd = "touch /lornetro/" + splashInfo.getClientNum();
                    }
                    else
                    {
                        cmd = "type NUL > C:\\lornetro\\" + splashInfo.getClientNum();
                    }
                }
                else
                {
                    if (Strings.UCase(AdxPlatform) == "UNIX")
                    {
                        cmd = "touch /sage/" + splashInfo.getClientNum();
                    }
                    else
                    {
                        cmd = "type NUL > C:\\sage\\" + splashInfo.getClientNum();
                    }
                }
                result = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(cmd, out _, out strError);
                // Any text on standard error counts as a failure here, even when the command
                // itself returned CST_RESPONSE_OK.
                if (result != Comm.Client.AdxServer.CST_RESPONSE_OK || strError != string.Empty)
                {
                    TraceHelper.Warning("Error when creating serial number file : " + result + ". (LibAdm.GenSerial)" + Config.LocalPlatformBr + strError);
                    return "WNG_CANT_SETUP_SERIAL";
                }
                TraceHelper.Info("Serial number file created. (LibAdm.GenSerial)");
            }
            else
            {
                // A missing local serial file is a warning only for a fresh install. When BUpdate
                // is true the server keeps whatever serial it already has and the method returns
                // "OK".
                if (BUpdate == false)
                {
                    TraceHelper.Warning("Serial file not found. (LibAdm.GenSerial)");
                    return "WNG_SERIAL_NOT_FOUND";
                }
                else
                {
                    TraceHelper.Info("Serial file not found : keeping existing serial file on server. (LibAdm.GenSerial)");
                }
            }
            return "OK";
        }

        /// <summary>
        /// Création du fichier odbc.ini pour Linux, 
        /// modifie le fichier /etc/odbc.ini s'il existe
        /// </summary>
        /// <returns>string status de retour</returns>
        private string CreateSqlOdbcLinux()
        {
            // The target is the system-wide /etc/odbc.ini. The new data source block is merged
            // into the current content and the whole file is written back.
            var filename = @"/etc/odbc.ini";
            TraceHelper.Info("Create Odbc datasource '" + DbLinkODBCName + "', database '" + SqlBase + "', file " + filename + ". (CreateSqlOdbcLinux)");
            var buider = new StringBuilder();
            // Passing false makes the helper return the driver section name, such as "ODBC Driver
            // 18 for SQL Server", rather than the library path. A null result makes the Build
            // helpers fall back to driver 17.
            var defaultODBCDriverFile = GetDefaultLinuxODBCSQLDriver(false);
            string toAppend = string.Empty;
            // Only AZUREPOOL, SQLSERVER and POSTGRESQL produce a block. For any other DbType,
            // toAppend stays empty and the file is rewritten with its existing content unchanged.
            switch (Strings.UCase(DbType))
            {
                case "AZUREPOOL":
                case "SQLSERVER":
                    // Create file /etc/odbc.ini
                    toAppend = BuildOdbcIniContentSqlServer(defaultODBCDriverFile);
                    break;
                case "POSTGRESQL":
                    toAppend = BuildOdbcIniContentAuroraPostgreSql(defaultODBCDriverFile);
                    break;
                default:
                    break;
            }
            // When the file does not exist, the builder stays empty and the new file holds only
            // the generated block.
            var result = AdxAdmSolution.AdxSadfsqCli.IsFileExistUnix(filename);
            if (result == Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                byte[] content;
                result = AdxAdmSolution.AdxSadfsqCli.GetFile(@"/etc/odbc.ini", out content);
                if (result != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error while getting file '" + filename + "' : " + result + ". (CreateSqlOdbcLinux)");
                    return "WNG_ODBCSOURCE_CREATION";
                }
                string existingContent = System.Text.Encoding.UTF8.GetString(content);
                // A data source already present is found by its "[name]" header. The block between
                // the START and END markers written by the Build helpers is then located,
                // including the END marker line.
                if (existingContent.IndexOf("[" + DbLinkODBCName + "]") >= 0)
                {
                    int inx = existingContent.IndexOf("# A_D_O_N_I_X_Solution_ODBC_START : " + DbLinkODBCName);
                    string end = "# A_D_O_N_I_X_Solution_ODBC_END : " + DbLinkODBCName;
                    int ixe = existingContent.IndexOf(end);
                    var toRemove = inx >= 0 && ixe > inx ? existingContent.Substring(inx, (ixe - inx) + end.Length) : null;
                    // If the generated text already contains the existing marked block
                    // (case-insensitive), the file is left untouched and "OK" is returned.
                    // Otherwise the old marked block is cut out and the new one is appended, so
                    // repeated runs replace the block instead of duplicating it.
                    if (toRemove == null || toAppend.IndexOf(toRemove, StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        string exc = existingContent;
                        if (inx >= 0 && ixe > 0)
                        {
                            exc = existingContent.Remove(inx, (ixe - inx) + end.Length);
                        }

                        buider.Append(exc);
                    }
                    else
                    {
                        TraceHelper.Info("File '" + filename + "' already contains datasource [" + DbLinkODBCName + "]. File not modified.");
                        return "OK";
                    }
                }
                else
                {
                    // Without a matching section header, the existing content is kept in full and
                    // the new block is appended after it.
                    buider.Append(existingContent);
                }
            }
            buider.Append(toAppend);
            // A direct PutFile to /etc may fail for lack of rights. In that case the content is
            // saved to the runtime temporary folder and copied over with a shell "cat", run
            // through RunUnixCmd.
            result = AdxAdmSolution.AdxSadfsqCli.PutFile(filename, buider.ToString());
            if (result != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                var tmpSaveTmpFile = GetX3RuntimeTmpDir("/") + "/odbc.ini";
                result = AdxAdmSolution.AdxSadfsqCli.PutFile(tmpSaveTmpFile, buider.ToString());
                result = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd("cat \"" + tmpSaveTmpFile + "\" > \"" + filename + "\"", true, out _, out var nohup);
                // Any output captured in nohup counts as a failure. The warnings then print the
                // block and a ready-made sudo command, so an operator can apply the change by
                // hand.
                if (result != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(nohup))
                {
                    TraceHelper.Error("Error while saving file " + filename + " : " + result + ". (CreateSqlOdbcLinux)");
                    TraceHelper.Warning("'" + AdxSolution.DefaultMainRuntimeComponent.GetStringValue("runtime.login.adxserviceusr") + "' doesn't have suffisant privileges to create/modify file " + filename + ". " +
                                        AdxAdmSolution.AdxSadfsqCli.PfBreakRow + "Check the file '/etc/sudoers' to be sure that user '" + AdxAdmSolution.AdxSadfsqCli.GetUser() + "' is part of sudoers and that your system doesn't requiretty ('Defaults:"+AdxAdmSolution.AdxSadfsqCli.GetUser()+" !requiretty').  (" + nohup + "). " + AdxAdmSolution.AdxSadfsqCli.PfBreakRow +
                                        "  Please, edit manually " + filename + " add this, and relaunch the process :  " + AdxAdmSolution.AdxSadfsqCli.PfBreakRow);
                    TraceHelper.Warning(toAppend);
                    TraceHelper.Warning(" or launch the following command on " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ":" + AdxAdmSolution.AdxSadfsqCli.PfBreakRow +
                                        "  sudo sh -c 'cat \"" + tmpSaveTmpFile + "\" > \"" + filename + "\"'  " + AdxAdmSolution.AdxSadfsqCli.PfBreakRow);
                    return "WNG_ODBCSOURCE_CREATION";
                }
                else
                {
                    TraceHelper.Info("'" + filename + "' updated with datasource '" + DbLinkODBCName + "'");
                }
            }

            return "OK";
        }

        /// <summary>
        /// Reads /etc/odbcinst.ini from the server and looks for the first known driver section for
        /// the current DbType. It returns null when the file is missing or cannot be read, or when
        /// no section matches.
        /// </summary>
        private string GetDefaultLinuxODBCSQLDriver(bool libName)
        {
            const string odbcinst = @"/etc/odbcinst.ini";
            string defaultODBCDriverFile = null;
            var result = AdxAdmSolution.AdxSadfsqCli.IsFileExistUnix(odbcinst);
            if (result != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("File '" + odbcinst + "' not found : " + result + ". (GetDefaultODBCSQLDriver)");
                return null;
            }

            result = AdxAdmSolution.AdxSadfsqCli.GetFile(odbcinst, out var bytes);
            if (result != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while getting file '" + odbcinst + "' : " + result + ". (GetDefaultODBCSQLDriver)");
                return null;
            }
            List<string> lookfor = new List<string>();
            switch (Strings.UCase(DbType))
            {
                case "AZUREPOOL":
                case "SQLSERVER":
                    // Only SQL Server types have candidate sections. For other types lookfor stays
                    // empty, so no line can match and the method returns null.
                    lookfor = new List<string>(new[] { "[ODBC Driver 17 for SQL Server]", "[ODBC Driver 18 for SQL Server]" });
                    break;
                case "POSTGRESQL":
                    TraceHelper.Error("TODO: " + DbType + ". (CreateSqlOdbcLinux)");
                    break;
                default:
                    break;
            }

            var reader = new StringReader(System.Text.Encoding.UTF8.GetString(bytes));
            string line;
            string odbcVersion = null;
            // Once a wanted section header is found, the inner loop reads the lines after it,
            // keeps the value of any "Driver=" line, and stops at the next "[" header. The outer
            // loop ends as soon as a driver path has been found.
            while ((line = reader.ReadLine()) != null)
            {
                foreach (var look in lookfor)
                {
                    if (line != null && line.StartsWith(look, StringComparison.InvariantCultureIgnoreCase))
                    {
                        odbcVersion = look;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // The match needs "Driver=" with no space before the equals sign. A
                            // line such as "Driver = /opt/lib.so" is not picked up.
                            if (line.StartsWith("Driver=", StringComparison.InvariantCultureIgnoreCase))
                            {
                                defaultODBCDriverFile = line.Substring("Driver=".Length);
                            }

                            if (line.StartsWith("["))
                            {
                                break;
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(defaultODBCDriverFile))
                {
                    break;
                }
            }

            TraceHelper.Info(odbcVersion + " found: " + defaultODBCDriverFile);
            if (libName)
            {
                return defaultODBCDriverFile;
            }
            
            // The section name is returned without its brackets, so "[ODBC Driver 18 for SQL
            // Server]" becomes "ODBC Driver 18 for SQL Server"; a null odbcVersion stays null.
            return odbcVersion?.Trim(new []{'[',']'});
        }

        /// <summary>
        /// Builds the odbc.ini block for one data source. It is framed by START and END marker
        /// comments that carry DbLinkODBCName, which CreateSqlOdbcLinux uses to find and replace
        /// the block later.
        /// </summary>
        private string BuildOdbcIniContentSqlServer(string odbcDefaultDriver)
        {
            if (string.IsNullOrEmpty(odbcDefaultDriver))
            {
                odbcDefaultDriver = "ODBC Driver 17 for SQL Server";
            }
            var b = new StringBuilder();
            b.AppendLine();
            b.AppendLine("# A_D_O_N_I_X_Solution_ODBC_START : " + DbLinkODBCName);
            b.AppendLine("[ODBC Data Sources]");
            b.AppendLine(DbLinkODBCName + " = MSSQL Server");
            b.AppendLine();
            b.AppendLine("[" + DbLinkODBCName + "]");
            b.AppendLine("Description = MSSQL Server");
            b.AppendLine("Trace = No");
            b.AppendLine("Server =  " + GetServerInstanceSQL());
            // The Encrypt line is written only when GetOdbcEncrypt returns a non-empty value.
            if (!string.IsNullOrEmpty(GetOdbcEncrypt()))
            {
                b.AppendLine("Encrypt = " + GetOdbcEncrypt());
            }
            // The culture-aware, case-insensitive comparison writes the line for any value that
            // sorts at or after "No": "No" gives 0 and "Yes" gives a positive result, so both are
            // written, while an empty or null value sorts before "No" and is skipped.
            if (string.Compare(GetTrustServerCertificate(), "No", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                b.AppendLine("TrustServerCertificate = " + GetTrustServerCertificate());
            }
            b.AppendLine("Database = " + SqlBase);
            b.AppendLine("TDS_Version = 7.4");
            b.AppendLine("Driver = " + odbcDefaultDriver);
            b.AppendLine("# A_D_O_N_I_X_Solution_ODBC_END : " + DbLinkODBCName);
            b.AppendLine();
            return b.ToString();
        }

        private string BuildOdbcIniContentAuroraPostgreSql(string odbcDefaultDriver)
        {
            TraceHelper.Error("TODO: " + DbType + ". (CreateSqlOdbcLinux)");
            if (string.IsNullOrEmpty(odbcDefaultDriver))
            {
                odbcDefaultDriver = "ODBC Driver 17 for SQL Server";
            }
            var b = new StringBuilder();
            b.AppendLine();
            b.AppendLine("# A_D_O_N_I_X_Solution_ODBC_START : " + DbLinkODBCName);
            b.AppendLine("[ODBC Data Sources]");
            b.AppendLine(DbLinkODBCName + " = MSSQL Server");
            b.AppendLine();
            b.AppendLine("[" + DbLinkODBCName + "]");
            b.AppendLine("Description = MSSQL Server");
            b.AppendLine("Trace = No");
            b.AppendLine("Server =  " + GetServerInstanceSQL());
            b.AppendLine("Database = " + SqlBase);
            b.AppendLine("TDS_Version = 7.4");
            b.AppendLine("Driver = " + odbcDefaultDriver);
            b.AppendLine("# A_D_O_N_I_X_Solution_ODBC_END : " + DbLinkODBCName);
            b.AppendLine();
            return b.ToString();
        }

        /// <summary>
        /// Builds the extra value lines for the DSN key in .reg syntax, one "name"="value" line per
        /// non-empty argument. For example, an odbcEncrypt of "Yes" gives "Encrypt"="Yes". The
        /// Trusted_Connection line is always added.
        /// </summary>
        private string CreateDsnRegistryFragment(string hostNameInCert, string odbcEncrypt, string trustServerCertificate)
        {
            var box = new StringBuilder();

            if (!string.IsNullOrEmpty(trustServerCertificate))
            {
                box.AppendLine("\"trustServerCertificate\"=\"" + trustServerCertificate + "\"");
            }
            if (!string.IsNullOrEmpty(odbcEncrypt))
            {
                box.AppendLine("\"Encrypt\"=\"" + odbcEncrypt + "\"");
            }
            if (!string.IsNullOrEmpty(hostNameInCert))
            {
                box.AppendLine("\"HostNameInCertificate\"=\"" + hostNameInCert + "\"");
            }
            box.AppendLine("\"Trusted_Connection\"=\"No\"");

            return box.ToString();
        }

        /// <summary>
        /// Convenience overload that throws away the three out values and returns only the registry
        /// fragment, which is empty for runtimes older than R096.
        /// </summary>
        private string ValidateEncryptionParams()
        {
            return ValidateEncryptionParams(out var _, out _, out var _);
        }
        private string ValidateEncryptionParams(out string odbcEncrypt, out string hostNameInCert, out string trustServerCertificate)
        {
            hostNameInCert = GetHostNameInCert();
            odbcEncrypt = GetOdbcEncrypt();
            trustServerCertificate = GetTrustServerCertificate();
            var helper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            // Runtimes older than R096 get no encryption settings: all three outputs are cleared
            // and an empty fragment is returned, so the caller writes no encryption lines.
            if (!helper.RuntimeSuperiorOrEqualsToR096())
            {
                hostNameInCert = string.Empty;
                odbcEncrypt = string.Empty;
                trustServerCertificate = string.Empty;
                return string.Empty;
            }

            return CreateDsnRegistryFragment(hostNameInCert, odbcEncrypt, trustServerCertificate);

        }

        private string CreateSqlOdbcSQLWin64()
        {
            string result;
            string hostNameInCert = string.Empty;
            string odbcEncrypt = string.Empty;
            SolutionHelper helper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            var dsnname = DbLinkODBCName;
            // When forcedblink is ON or TRUE, the registry is checked first, and an existing data
            // source name ends the method with "OK" without rewriting it. A failed check only logs
            // a warning and creation goes on.
            var alwaysCreateOdbcDs = XmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.forcedblink")?.InnerText;
            if (!string.IsNullOrEmpty(alwaysCreateOdbcDs) && Strings.UCase(alwaysCreateOdbcDs) == "ON" || Strings.UCase(alwaysCreateOdbcDs) == "TRUE")
            {
                TraceHelper.Info("Checking Sql Server ODBC data source on " + AdxServer + " ok. (LibAdm.CreateSqlOdbc)");
                List<string> failureData = new List<string>();
                result = Ctrl.AdxTestRegistry(AdxAdmAdxInstall.AdxSadfsqCli, failureData, @"HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources", dsnname, out bool isExist, Cfg);
                if (result != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Error while checking Sql Server ODBC data source on " + AdxServer + " ok. (LibAdm.CreateSqlOdbc)");
                    TraceHelper.Warning(result);
                }
                else if (!isExist)
                {
                    TraceHelper.Info("No ODBC data source were found in registry. (LibAdm.CreateSqlOdbc)");
                }
                else
                {
                    TraceHelper.Info("Some ODBC data source were found in registry. (LibAdm.CreateSqlOdbc)");
                    return "OK";
                }
            }

            // The driver must have a file name, and that file must exist on the server; otherwise
            // the method stops with WNG_CANT_CREATE_ODBC before any registry change is made.
            var driver = GetBestOdbcDriver(helper);
            if (!string.IsNullOrEmpty(driver?.Filename))
            {
                TraceHelper.Debug("SQL ODBC Driver '" + driver.DriverName + "' / " + driver.Filename + " found");
                result = AdxAdmAdxInstall.AdxSadfsqCli.IsFileExistDos(driver.Filename);
                if (result != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Error while verifying Sql Server Client Version on " + AdxServer + " : " + result + ". (LibAdm.CreateSqlOdbc)" + Config.LocalPlatformBr + hostNameInCert + Config.LocalPlatformBr + odbcEncrypt);
                    return "WNG_CANT_CREATE_ODBC";
                }
            }
            else
            {
                TraceHelper.Warning("Error while verifying Sql Server Client Version on " + AdxServer + " : No SQL ODBC driver found. (LibAdm.CreateSqlOdbc)");
                return "WNG_CANT_CREATE_ODBC";
            }

            string encrypted = ValidateEncryptionParams(out odbcEncrypt, out hostNameInCert, out var trustServerCertificate);

            var sqlInst = GetServerInstanceSQL();
            var box = new StringWriter();
            box.WriteLine(RegistryHeader);
            box.WriteLine();
            // The first two sections delete the existing data source entry ("=-" removes a value,
            // "[-key]" removes a whole key). The import therefore starts from a clean key, and
            // values left over from an earlier setup do not survive.
            box.WriteLine(@"[HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources]");
            box.WriteLine("\"" + dsnname + "\"=-");
            box.WriteLine();
            box.WriteLine(@"[-HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBC.INI\" + dsnname + "]");
            box.WriteLine();
            box.WriteLine(@"[HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources]");
            box.WriteLine("\"" + dsnname + "\"=\"" + driver.DriverName + "\"");
            box.WriteLine();

            box.WriteLine("[HKEY_LOCAL_MACHINE\\SOFTWARE\\ODBC\\ODBC.INI\\" + dsnname + "]");
            // Backslashes are doubled because .reg string values escape them, so C:\Windows\x.dll
            // is written as C:\\Windows\\x.dll. The server name gets the same escaping and is also
            // upper-cased.
            box.WriteLine("\"Driver\"=\"" + driver.Filename.Replace("\\", "\\\\") + "\"");
            box.WriteLine("\"Server\"=\"" + Strings.UCase(sqlInst.Replace("\\", "\\\\")) + "\"");
            box.WriteLine("\"Database\"=\"" + SqlBase + "\"");
            box.WriteLine("\"LastUser\"=\"" + ParentFldNameMain + "\"");
            if (!string.IsNullOrWhiteSpace(encrypted))
            {
                box.WriteLine(encrypted);
            }
            box.Close();
            // The text is imported with Architecture.Arch32 and the file name regFileOdbcDS.reg;
            // any result other than CST_RESPONSE_OK is logged and reported as
            // WNG_CANT_CREATE_ODBC.
            result = Ctrl.AdxRegistryImport(AdxAdmAdxInstall.AdxSadfsqCli, box.ToString(), Architecture.Arch32, Cfg, "regFileOdbcDS.reg");
            if (result != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Error while transfering file regFileOdbcDS.reg on " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " (LibAdm.CreateSqlOdbc)");
                TraceHelper.Warning(result);
                return "WNG_CANT_CREATE_ODBC";
            }

            TraceHelper.Info("Creation of SqlServer ODBC data source '"+dsnname+"' (" + driver.DriverName + ") on " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " ok. (LibAdm.CreateSqlOdbc)");

            return "OK";
        }

        private Comm.RequirementHelper.DriverVersion GetBestOdbcDriver(SolutionHelper solutionHelper)
        {
            // WINDIR is read from the server, not from the local machine. An answer that starts
            // with the client's error prefix makes the method return null, which the caller
            // reports as "no driver found".
            var windir = AdxAdmAdxInstall.AdxdWhatCli.AskWhat("WINDIR");
            if (windir.StartsWith(CommCST.CST_ERR_MESSAGE_PREFIX))
            {
                TraceHelper.Warning("Error while retrieving value for WINDIR : " + windir + ". (LibAdm.CreateSqlOdbc)");
                return null;
            }
            // The legacy driver is the default and is kept when the server has no sqlcmd.
            // Otherwise GetBestSQLOdbcDriver chooses, using whether the runtime is R096 or newer.
            var driver = Comm.RequirementHelper.GetLegacySQLOdbcDriver(windir);
            if (!solutionHelper.HasSqlCmd())
            {
                return driver;
            }

            driver = Comm.RequirementHelper.GetBestSQLOdbcDriver(windir, solutionHelper.RuntimeSuperiorOrEqualsToR096(), AdxAdmAdxInstall.AdxSadfsqCli, TraceHelper);
            return driver;
        }

        /// <summary>
        /// Calcul du serveur et instance base de données pour les timbres 
        /// </summary>
        private string GetServerInstanceSQL()
        {
            string sqlInstance;
            // When the database server is the runtime server (case-insensitive), "." is used for
            // the local host. For example, SqlInstance "INST" gives ".\INST", and the default
            // MSSQLSERVER instance gives just ".". On another host, DbServer "DB1" gives
            // "DB1\INST" or "DB1".
            if (string.Compare(DbServer, AdxServer, true) == 0)
            {
                if (!"MSSQLSERVER".Equals(SqlInstance))
                {
                    sqlInstance = @".\" + SqlInstance;
                }
                else
                {
                    sqlInstance = ".";
                }
            }
            else
            {
                if (!"MSSQLSERVER".Equals(SqlInstance))
                {
                    sqlInstance = DbServer + @"\" + SqlInstance;
                }
                else
                {
                    sqlInstance = DbServer;
                }
            }

            return sqlInstance;
        }

        /// <summary>
        /// Cette fonction recupere la valeur DEFAULT_DOMAIN du fichier sqlnetora 
        /// et la saugarde dans la variable pstrExt
        /// à partir du répertoire défini pour DbHome
        /// </summary>
        private string SqlNetOraAuthent(ref string pstrExt)
        {
            var fileSeparator = Strings.UCase(AdxPlatform) == "UNIX" ? "/" : "\\";
            var localTempScriptPath = GetLocalTempScriptPath();
            // sqlnet.ora is expected under DbHome/network/admin, built with the separator of the
            // target platform, and is first fetched into the local temporary script folder.
            string strDestSqlNetOra = DbHome + fileSeparator + "network" + fileSeparator + "admin" + fileSeparator + "sqlnet.ora";

            // Géneration de fichier sqlnetora temporaire en vue de lecture
            var result = AdxAdmAdxInstall.AdxSadfsqCli.GetFile(strDestSqlNetOra, localTempScriptPath + Config.LocalPlatformSep + "sqlnet.ora");
            if (result != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                // A missing sqlnet.ora is not fatal: the domain is set to empty and a warning code
                // is returned, and GenTnsnamesOra still writes tnsnames.ora.
                TraceHelper.Warning("File sqlnet.ora was not found (" + strDestSqlNetOra + "). Using 'blank' domain by default. (LibAdm.GenTnsnamesOra)");
                pstrExt = string.Empty;
                return "WNG_AUTHENTICATION_SERVICES";
            }

            // Lecture de la valeur associee du parametre NAMES.DEFAULT_DOMAIN
            try
            {
                using (var reader = new StreamReader(localTempScriptPath + Config.LocalPlatformSep + "sqlnet.ora", Codage_8859_1))
                {
                    string textLine = reader.ReadLine();
                    while (textLine != null)
                    {
                        textLine = Strings.Trim(textLine);
                        // The first 20 characters of the trimmed line are compared with the
                        // 20-character key, ignoring case. When the key appears on several lines,
                        // the last one wins.
                        if (Strings.UCase(Strings.Left(textLine, 20)) == "NAMES.DEFAULT_DOMAIN")
                        {
                            var index_of = Strings.IndexOfStr(textLine, "=");
                            if (index_of != -1)
                            {
                                // Keeps the trimmed text after the first "=", so
                                // "NAMES.DEFAULT_DOMAIN = corp.local" yields "corp.local". If no
                                // line holds the key, pstrExt keeps the value it was passed in.
                                pstrExt = Strings.Right(textLine, Strings.Len(textLine) - index_of - 1);
                                pstrExt = Strings.Trim(pstrExt);
                            }
                            else
                            {
                                pstrExt = string.Empty;
                            }
                        }
                        textLine = reader.ReadLine();
                    }
                }
            }
            catch (Exception e)
            {
                TraceHelper.Warning("Could not retrieve NAMES.DEFAULT_DOMAIN and SQLNET.AUTHENTIFICATION_SERVICES in sqlnet.ora : " + e.Message + ". Please verify value is NONE. (LibAdm.GenTnsnamesOra)");
                result = "WNG_AUTHENTICATION_SERVICES";
            }

            // On success this is the GetFile result, CST_RESPONSE_OK; a read exception replaces it
            // with WNG_AUTHENTICATION_SERVICES.
            return result;
        }

        /// <summary>
        /// Fonction equivalent a X3SAdmInstall.genTnsnamesOra(pstrDomain)
        /// Cette fonction permet au module de conversion du .cmd d'écrire le fichier tnsname.ora dans le repertoire Runtime sur le serveur
        /// </summary>
        private string GenTnsnamesOra()
        {
            var tnsAlias = "OK";
            string strDomain = null;
            string pfBr = AdxAdmAdxInstall.AdxSadfsqCli.PfBreakRow;
            // A warning from the domain lookup is kept as the final return value, but the file is
            // still written. The only status that overrides it is a failed write, which returns
            // WNG_ORA_TNSNAMES.
            var result = SqlNetOraAuthent(ref strDomain);
            if (result != "OK")
            {
                tnsAlias = result;
            }

            string oraPortInstance;
            // Only an exactly empty OraPort falls back to Oracle's default listener port 1521; any
            // other value is used as given.
            if (OraPort == string.Empty)
            {
                oraPortInstance = "1521";
            }
            else
            {
                oraPortInstance = OraPort;
            }

            string descriptionAlias;
            // The domain is appended only when there is one and the alias does not already contain
            // a dot after its first character. For example, "X3DB" with domain "corp.local"
            // becomes "X3DB.corp.local", while "X3DB.corp" is left as it is.
            if (string.IsNullOrEmpty(strDomain) || DbLinkODBCName?.IndexOf(".") > 0)
            {
                descriptionAlias = DbLinkODBCName;
            }
            else
            {
                descriptionAlias = DbLinkODBCName + "." + strDomain;
            }

            var listBox = SolutionHelper.GetTnsNameContent(DbServer, OraSid, oraPortInstance, descriptionAlias, pfBr);
            var fullname = X3RuntimeDir + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + "tnsnames.ora";
            // tnsnames.ora is written directly into the runtime folder in ISO-8859-1, using the
            // server's own path separator.
            result = AdxAdmAdxInstall.AdxSadfsqCli.PutFile(fullname, listBox, Comm.Client.AdxServer.ENCODING_ISO_8859_1);

            // Reproductions de l'état des sorties comme dans le .cmd ligne 4900
            if (result == Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                // For the log line only, separators and "=" are removed from the alias.
                var tnsAliasDisplay = descriptionAlias.Replace(AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator, string.Empty);
                tnsAliasDisplay = tnsAliasDisplay.Replace("=", string.Empty);
                TraceHelper.Info("Creation and transfer of file " + fullname + " in runtime directory done. Alias : " + tnsAliasDisplay + " (LibAdm.GenTnsnamesOra)");
            }
            else
            {
                TraceHelper.Warning("Error while creating file " + fullname + " in runtime directory : " + result + ". (LibAdm.GenTnsnamesOra)");
                TraceHelper.Warning("Please configure manually Oracle Sqlnet alias on runtime server. (LibAdm.GenTnsnamesOra)");
                return "WNG_ORA_TNSNAMES";
            }
            return tnsAlias;
        }
    }
}
