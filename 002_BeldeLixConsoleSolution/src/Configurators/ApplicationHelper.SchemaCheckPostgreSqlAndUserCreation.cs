/*
 * Checks that a database user and its roles exist with the expected privileges on a schema, and
 * launches the remote batch scripts that create that user, choosing the path by DbType: Oracle,
 * SQL Server or Azure pool, or PostgreSQL. For PostgreSQL, a catalog query and a shell or cmd
 * wrapper are uploaded to the runtime's temp directory through AdxSadfsqCli. The wrapper is run,
 * both files are deleted unless GDEBUG is set, and the psql output is parsed for CREATE and USAGE
 * grants. The creation methods run a FILPLAT batch that writes its output to a .tra file, then
 * call RunVerifSchemaBase on ParentFldNameMain to decide success. Results are string codes such as
 * "OK", the server's OK or NOK constant, or error codes like "ERR_USER_CREATION".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security;

using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;
using System.Diagnostics;
using System.Linq;

namespace BeldeLix.Console.Solution.Configurators
{
    ///<summary>Class ApplicationHelper - Helping class for configuring applications</summary>
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        /// <summary>
        /// Returns "ERR_CHECK_FILEGROUP" when the query upload or the remote run fails and
        /// "ERR_CHECK_ROLES" when the wrapper upload fails. Otherwise it returns the result of
        /// parsing psql's output. parentFolder is passed through so the parser also requires the
        /// grants on the _adx_sys role.
        /// </summary>
        private string RunVerifSchemaBaseAuroraPostgreSQL(string schemaName, bool parentFolder)
        {
            // The temp directory path gets a trailing separator, so the file names below can be
            // appended to it directly.
            string remoteTmpDir = GetX3RuntimeTmpDir(AdxAdmSolution.PfSeparator) + AdxAdmSolution.PfSeparator;
            string remoteCreateUserScript = remoteTmpDir + GetTestUserFileName(schemaName, ".sql");
            // The wrapper's extension follows the remote platform: ".sh" on Unix and ".cmd"
            // otherwise.
            string remoteCreateUserBat = remoteTmpDir + GetTestUserFileName(schemaName, AdxAdmSolution.Platform == ConfigCST.CST_UNIX ? ".sh" : ".cmd");
            string wBuffer;
            string remoteError;

            var solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);

            var content = GetSchemaScriptPostGreSQL(schemaName);
            // The SQL file is uploaded first because the wrapper refers to its remote path through
            // psql's -f option.
            string rsp = AdxAdmSolution.AdxSadfsqCli.PutFile(remoteCreateUserScript, content);
            if (rsp != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while sending sql file for storage checking (" + remoteCreateUserScript + ") : " + rsp + " (RunVerifSchemaBaseAuroraPostgreSQL)");
                return "ERR_CHECK_FILEGROUP";
            }

            // The variable is reused to build the wrapper script, so it must start empty.
            content = string.Empty;

            // On Unix the runtime's .profile is sourced; on Windows bin\env.bat is called, so that
            // the runtime environment is loaded before psql starts.
            var profileFileName = X3RuntimeDir + AdxAdmSolution.PfSeparator + (AdxAdmSolution.Platform == ConfigCST.CST_UNIX ? ".profile" : "bin" + AdxAdmSolution.PfSeparator + "env.bat");

            if (AdxAdmSolution.Platform == ConfigCST.CST_UNIX)
            {
                content = "#!/bin/sh\n";
                content = content + ". " + profileFileName + "\n";
                // psql reads the password from PGPASSWORD, so it does not prompt. The value is
                // quoted in the Unix export but not in the Windows set command.
                content = content + "export PGPASSWORD=\"" + SqlInternalPwd + "\"\n";
            }
            else
            {
                content += "call " + profileFileName + "\r\n";
                content += "set PGPASSWORD=" + SqlInternalPwd + "\r\n";
            }

            var serverName = solutionHelper.GetPostgreSQLDb(DatabaseServer);

            var sqlPort = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlport");

            // On Unix, "exec" replaces the shell with psql, so the script's output and exit status
            // are psql's own. Each argument is quoted. The -p option is left out when the
            // configured port is empty, and psql then uses its default port.
            content = content + (AdxAdmSolution.Platform == ConfigCST.CST_UNIX ? "exec " : string.Empty) +
                       "\"" + solutionHelper.GetPSQLCmd() + "\" ";
            content = content + " -h \"" + serverName + "\" ";
            if (!string.IsNullOrEmpty(sqlPort))
            {
                content += " -p " + sqlPort + " ";
            }
            content = content + " -d \"" + SqlBase + "\" ";
            content = content + " -U \"" + solutionHelper.GetAuroraPostgreSQLLogin() + "\" ";

            content = content + " -f \"" + remoteCreateUserScript + "\"";
            // The command line ends with "\n" on both platforms, while the earlier Windows lines
            // end with "\r\n".
            content += "\n";

            // Command debug logging is turned off while the wrapper is uploaded because its
            // content holds the password. Afterwards it is set to true, not restored to its
            // earlier value.
            AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = false;
            rsp = AdxAdmSolution.AdxSadfsqCli.PutFile(remoteCreateUserBat, content);
            AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = true;
            if (rsp != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error sending command file for roles verification. " + rsp + " (RunVerifSchemaBaseAuroraPostgreSQL)");
                // In debug mode the wrapper is kept on the server for inspection, and its content
                // is logged with the password shown as "<hidden>". The replacement is skipped for
                // an empty password because String.Replace throws on an empty search value.
                if (Config.GDEBUG)
                {
                    TraceHelper.Error("Error while sending file: " + remoteCreateUserBat + "  command: " + (string.IsNullOrEmpty(SqlInternalPwd) ? content : content.Replace(SqlInternalPwd, "<hidden>")) + ". Check SQL file " + remoteCreateUserScript + ". (LibAdm.RunVerifSchemaBaseAuroraPostgreSQL)");
                }
                else
                {
                    AdxAdmSolution.AdxSadfsqCli.DelFile(remoteCreateUserBat);
                }
                return "ERR_CHECK_ROLES";
            }

            // chmod makes the wrapper executable; its response is overwritten by RunScriptFile's
            // response and is never checked.
            if (AdxAdmSolution.Platform == ConfigCST.CST_UNIX)
            {
                rsp = AdxAdmSolution.AdxSadfsqCli.RunCmd("chmod 755 " + remoteCreateUserBat, out wBuffer, out remoteError);
            }
            rsp = AdxAdmSolution.AdxSadfsqCli.RunScriptFile(remoteCreateUserBat, out wBuffer, out remoteError);

            // The cleanup runs before the result check, so the files are removed after both
            // success and failure unless GDEBUG keeps them.
            if (!Config.GDEBUG)
            {
                AdxAdmSolution.AdxSadfsqCli.DelFile(remoteCreateUserScript);
                AdxAdmSolution.AdxSadfsqCli.DelFile(remoteCreateUserBat);
            }

            // Any text on the remote error stream counts as a failure, even when the response code
            // is OK.
            if (rsp != AdxServer.CST_RESPONSE_OK ||
                !string.IsNullOrEmpty(remoteError))
            {
                TraceHelper.Error("Error launching sql file for storage checking. " + rsp + " (RunVerifSchemaBaseAuroraPostgreSQL)" + Config.LocalPlatformBr + remoteError);
                TraceHelper.Error(wBuffer);
                TraceHelper.Error(remoteError);
                if (Config.GDEBUG)
                {
                    TraceHelper.Error(remoteCreateUserBat);
                    TraceHelper.Error(remoteCreateUserScript);
                }
                return "ERR_CHECK_FILEGROUP";
            }

            // On success, the captured standard output is what gets parsed for grants.
            return SchemaBaseAuroraPostgreSQLOK(schemaName, wBuffer, parentFolder);
        }

        /// <summary>
        /// Reads psql's aligned table output row by row. Each row is split on '|' and spaces, so
        /// "x3 | x3_adx | CREATE | x3" becomes ["x3","x3_adx","CREATE","x3"]. Header and separator
        /// lines fail the first-field match and are skipped. Rows with no permission from the LEFT
        /// JOIN, such as "x3 | x3_adx | |", have only two parts and are skipped as well.
        /// </summary>
        private string SchemaBaseAuroraPostgreSQLOK(string schemaName, string sqlResultOutput, bool parentFolder)
        {
            // The comparisons use lowercase because the query embeds and returns lowercased role
            // names.
            var userLogin = schemaName.ToLower();

            // The text is read again through a UTF-8 stream. fromStream keeps the whole output so
            // it can be logged when the check fails.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(sqlResultOutput)))
            {
                var fromStream = new StreamReader(stream).ReadToEnd();
                var sr = new StringReader(fromStream);
                var createOk = false;
                var controlOk = false;
                var createOk2 = false;
                var controlOk2 = false;

                while (true)
                {
                    var line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    line = line.Trim();
                    var lineParts = line.Split(new[] { '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Rows need at least four parts: user, role, permission and schema. The schema
                    // column is matched against the login because the user and the schema share
                    // the same name.
                    if (lineParts.Length > 3)
                    {
                        if (lineParts[0] == userLogin)
                        {
                            // Four flags are tracked: CREATE and USAGE granted to role
                            // <login>_adx, and CREATE and USAGE granted to role <login>_adx_sys,
                            // each on schema <login>.
                            if (lineParts[1] == userLogin + "_adx" && lineParts[2] == "CREATE" && lineParts[3] == userLogin)
                            {
                                if (Config.GDEBUG)
                                {
                                    TraceHelper.Info("found CREATE: " + line);
                                }
                                createOk = true;
                            }
                            else if (lineParts[1] == userLogin + "_adx" && lineParts[2] == "USAGE" && lineParts[3] == userLogin)
                            {
                                if (Config.GDEBUG)
                                {
                                    TraceHelper.Info("found CONTROL: " + line);
                                }
                                controlOk = true;
                            }
                            else if (lineParts[1] == userLogin + "_adx_sys" && lineParts[2] == "CREATE" && lineParts[3] == userLogin)
                            {
                                if (Config.GDEBUG)
                                {
                                    TraceHelper.Info("found CREATE: " + line);
                                }
                                createOk2 = true;
                            }
                            else if (lineParts[1] == userLogin + "_adx_sys" && lineParts[2] == "USAGE" && lineParts[3] == userLogin)
                            {
                                if (Config.GDEBUG)
                                {
                                    TraceHelper.Info("found CONTROL: " + line);
                                }
                                controlOk2 = true;
                            }
                        }
                    }
                }

                // Both _adx grants are always required; the _adx_sys grants are required only when
                // parentFolder is true. For example, with parentFolder false and only the x3_adx
                // CREATE and USAGE rows found, the result is "OK".
                if (!createOk || !controlOk || (parentFolder && (!createOk2 || !controlOk2)))
                {
                    TraceHelper.Info("Database user '" + userLogin + "' and roles are not available.  (SchemaBaseAuroraPostgreSQLOK)");
                    // A per-flag summary and the raw psql output are written at debug level to
                    // show which grants were missing.
                    var upInfo = _MainFldName + "_adx CREATE : " + (createOk ? "OK" : "Not found") + " \n";
                    upInfo = upInfo + userLogin + "_adx  USAGE : " + (controlOk ? "OK" : "Not found") + " \n";
                    upInfo = upInfo + userLogin + "_adx  CREATE : " + (createOk2 ? "OK" : "Not found") + " \n";
                    upInfo = upInfo + userLogin + "_adx  USAGE : " + (controlOk2 ? "OK" : "Not found") + " \n";
                    TraceHelper.Info("Database schema checked : user '" + userLogin + "' and roles '" + userLogin + "_adx' not found (SchemaBaseAuroraPostgreSQLOK)");
                    TraceHelper.Debug(fromStream);
                    TraceHelper.Debug(upInfo);

                    return "ERR_USER_CREATION";
                }
            }
            TraceHelper.Info("Database schema " + userLogin + " is available (SchemaBaseAuroraPostgreSQLOK)");

            return "OK";
        }

        /// <summary>
        /// Builds a PostgreSQL query that finds the login role named like the schema, the roles it
        /// belongs to, and each privilege those roles hold on the schema. The name is lowercased to
        /// match the parser, and single quotes are doubled so it can sit inside SQL string
        /// literals. For example, O'Brien becomes o''brien.
        /// </summary>
        private string GetSchemaScriptPostGreSQL(string schema)
        {
            TraceHelper.Info("Generating PostgreSQL schema check script for schema: " + schema);
            string lowercasedSchema = schema.ToLowerInvariant().Replace("'", "''");

            // The four output columns come in the order the parser checks: user, role, permission,
            // schema. USAGE and CREATE come from has_schema_privilege; routine and table grants
            // come from information_schema. DISTINCT removes duplicates the UNIONs may leave.
            string scriptPGSchema = @"
WITH UserRoles AS (
    -- Find the specific user ('" + lowercasedSchema + @"') and the database roles they are members of
    SELECT
        member_principal.rolname AS sql_user_name,
        role_principal.rolname AS database_role_name
    FROM
        pg_auth_members am
    JOIN
        pg_roles member_principal ON am.member = member_principal.oid
    JOIN
        pg_roles role_principal ON am.roleid = role_principal.oid
    WHERE
        member_principal.rolcanlogin = true
        AND member_principal.rolname = '" + lowercasedSchema + @"' -- Filter: Only include user whose name matches schema
),
RoleSchemaPermissions AS (
    -- Gather permissions granted to roles on the specified schema ('" + lowercasedSchema + @"')

    -- Schema privileges: USAGE (using function check)
    SELECT
        r.rolname AS role_name,
        '" + lowercasedSchema + @"' AS schema_name, -- Use the input schema name
        'USAGE' AS permission_name
    FROM
        pg_catalog.pg_roles r
    WHERE
        has_schema_privilege(r.rolname, '" + lowercasedSchema + @"', 'USAGE') -- Check USAGE privilege using function

    UNION

    -- Schema privileges: CREATE (using function check)
    SELECT
        r.rolname AS role_name,
        '" + lowercasedSchema + @"' AS schema_name,
        'CREATE' AS permission_name
    FROM
        pg_catalog.pg_roles r
    WHERE
        has_schema_privilege(r.rolname, '" + lowercasedSchema + @"', 'CREATE') -- Check CREATE privilege using function

    UNION

    -- Routine (function/procedure) privileges: EXECUTE (still using info schema)
    -- Note: This part likely won't return results until functions exist in schema '" + lowercasedSchema + @"'
    SELECT grantee AS role_name, routine_schema AS schema_name, privilege_type AS permission_name
    FROM information_schema.routine_privileges
    WHERE routine_schema = '" + lowercasedSchema + @"'

    UNION

    -- Table privileges (still using info schema)
    -- Note: This part likely won't return results until tables exist and have grants
    SELECT grantee AS role_name, table_schema AS schema_name, privilege_type AS permission_name
    FROM information_schema.table_privileges
    WHERE table_schema = '" + lowercasedSchema + @"'
    -- Add other object types like sequences if needed
)
-- Combine the specific user's role info with the permissions those roles have on the schema
SELECT DISTINCT
    ur.sql_user_name,
    ur.database_role_name,
    rsp.permission_name, -- The specific permission
    rsp.schema_name      -- The schema where the permission applies
FROM
    UserRoles ur
LEFT JOIN
    RoleSchemaPermissions rsp ON ur.database_role_name = rsp.role_name AND rsp.schema_name = '" + lowercasedSchema + @"'
ORDER BY
    ur.sql_user_name, ur.database_role_name, rsp.permission_name;
";
            if (Config.GDEBUG)
            {
                TraceHelper.Debug(scriptPGSchema);
            }
            return scriptPGSchema;
        }

        /// <summary>
        /// Scans the sqlcmd output for known failure messages in a fixed order. The first match
        /// logs its diagnosis and returns "ERR_USER_CREATION"; if nothing matches, it returns "OK".
        /// The connection and "Invalid object" checks ignore case, while the ODBC driver message
        /// must match exactly, including case.
        /// </summary>
        private string AnalyzeTestUserLogs(string wBuffer, SolutionHelper solutionHelper, string spoolFile)
        {
            // Each of these three messages means the database could not be reached, so the schema
            // was never checked.
            if (wBuffer.IndexOf("DBNETLIB", StringComparison.InvariantCultureIgnoreCase) > -1 ||
                wBuffer.IndexOf("Login failed for user ", StringComparison.InvariantCultureIgnoreCase) > -1 ||
                wBuffer.IndexOf("Server Is Not found Or Not accessible", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                TraceHelper.Error("Could not connect to database : (RunVerifSchemaBaseSqlServer)");
                TraceHelper.Error(wBuffer);
                TraceHelper.Error("Please check server and database are running and network protocols are enabled in database instance");
                TraceHelper.Error("Could not check database schema creation.  (RunVerifSchemaBaseSqlServer)");
                return "ERR_USER_CREATION";
            }
            // "Invalid object" means the query ran but referenced an object that did not exist;
            // the spool file holds the details.
            if (wBuffer.IndexOf("Invalid object", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                TraceHelper.Error(wBuffer);
                TraceHelper.Error("Check logs in " + spoolFile);
                return "ERR_USER_CREATION";
            }
            if (wBuffer.IndexOf(
                    "Sqlcmd: Error: Microsoft ODBC Driver 17 for SQL Server :  Data source name not found and no default driver specified") >=
                0)
            {
                TraceHelper.Error("Could not connect to database with sqlcmd.  (RunVerifSchemaBaseSqlServer)");
                TraceHelper.Warning("Odbc tools (SqlCmd, Bcp): " + solutionHelper.GetOdbcToolsDirectory() + ")");
                // The server and version line is logged only when the configured dbver parses as
                // an integer. A missing instance defaults to MSSQLSERVER, which keeps the bare
                // server name. A named instance is appended, so server DB1 with instance SQL2 is
                // shown as DB1\SQL2.
                if (int.TryParse(AdxSolution.ComponentDatabase.GetStringValue("database.software.dbver"), out int dbver))
                {
                    string instance = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlinstance") ?? "MSSQLSERVER";
                    string serverName = AdxSolution.ComponentDatabase.ServerName + (instance.Equals("MSSQLSERVER") ? String.Empty : ("\\" + instance));
                    TraceHelper.Warning($"Database : {serverName},  Microsoft SQLServer {RequirementHelper.GetPublicSQLVersion(new Version(dbver, 0))} ");
                }
                TraceHelper.Error(wBuffer);
                // If the runtime servername node is absent, the null-conditional yields null, and
                // the message ends without a host name.
                TraceHelper.Warning(
                    "It seems that you haven't installed Microsoft ODBC driver 17 for SQLServer on the host " +
                    XmlComposantRuntime.SelectSingleNode("/module/component.runtime.servername")?.InnerText);
                TraceHelper.Warning(
                    "SqlCmd and Bcp tools need to be compliant with the Odbc driver.");
                return "ERR_USER_CREATION";
            }

            return "OK";
        }

        /// <summary>
        /// Builds a sqlcmd batch that starts with USE [database], doubling any ']' for bracket
        /// quoting, then a "go" separator. AZUREPOOL gets only the contained-database query.
        /// SQLSERVER chooses at run time between the contained and login-based queries and may add
        /// a filegroup listing. Any other or null DbType produces only the USE statement.
        /// </summary>
        private string GetSchemaScriptSQLServer(string schema, string groupFile)
        {
            string content = "USE [" + SqlBase?.Replace("]", "]]") + "]\r\n";

            content += "go \r\n";

            switch (DbType?.ToUpper())
            {
                case "AZUREPOOL":
                    content += GetSchemaScriptSQLContainedDb(schema);
                    break;
                case "SQLSERVER":
                    // The IF tests whether the current database is contained (containment = 1).
                    // Users in a contained database have no server login, so only that branch
                    // skips the syslogins lookup.
                    content += @"IF EXISTS (SELECT 1 FROM sys.databases WHERE database_id = DB_ID() AND containment = 1)
                BEGIN
                    -- Do not check sql logins
                    " + GetSchemaScriptSQLContainedDb(schema) + @"
                END
                ELSE
                    BEGIN
                        -- SQL Logins are concerned
                        " + GetUncontainedSchemaScript(schema) + @"
                    END ";

                    content = content + string.Empty + "\r\n";

                    content += "go\t\t\t\r\n";

                    content = content + string.Empty + "\r\n";

                    // Only the exact value "YES" adds the listing of filegroups and their physical
                    // files; it is case-sensitive.
                    if (groupFile == "YES")
                    {
                        content = content + string.Empty + "\r\n";
                        content += "select aa.name, bb.physical_name, state_desc from sys.filegroups aa, sys.database_files bb where aa.data_space_id = bb.data_space_id\r\n";
                        content += "go\t\t\t\t\t\t\t\t\r\n";

                        content = content + string.Empty + "\r\n";
                    }
                    break;
            }

            if (Config.GDEBUG)
            {
                TraceHelper.Debug(content);
            }

            return content;
        }

        /// <summary>
        /// Returns a query over users that map by SID to a server login named like the schema and
        /// are SQL users with database access. For each such user it lists the roles the user
        /// belongs to, with a LEFT OUTER JOIN to those roles' permissions on the schema. Roles
        /// without a permission on the schema still appear, with NULL permission columns.
        /// </summary>
        private string GetUncontainedSchemaScript(string schema)
        {
            schema = schema?.Replace("'", "''");
            return string.Empty + string.Empty + "\r\n" +
                   "select " + "\r\n" +
                   "\too.name," + "\r\n" +
                   "\tyy3.name," + "\r\n" +
                   "\tvv2.permission_name," + "\r\n" +
                   "\tvv2.name" + "\r\n" +
                   "from " + "\r\n" +
                   "\tsys.sysusers as tt, " + "\r\n" +
                   "\tsys.syslogins as oo, " + "\r\n" +
                   "\tsys.database_principals as yy, " + "\r\n" +
                   "\tsys.database_principals as yy3 " + "\r\n" +
                   "\tLEFT OUTER JOIN (select dd.name as name, vv.grantee_principal_id as grantee_principal_id, vv.permission_name as permission_name" + " from sys.database_permissions as vv," + "sys.schemas as dd where " +
                   " vv.major_id = dd.schema_id" + " and dd.name = '" + schema + "'" + ") as vv2" +
                   " on yy3.principal_id=vv2.grantee_principal_id, " + "\r\n" +
                   "\tsys.database_role_members as ff " + "\r\n" +
                   "where " + "\r\n" +
                   "\tff.role_principal_id = yy3.principal_id" + "\r\n" +
                   "\tand ff.member_principal_id = yy.principal_id" + "\r\n" +
                   "\tand tt.sid = yy.sid " + "\r\n" +

                   "\tand tt.sid = oo.sid " + "\r\n" +
                   "\tand oo.name='" + schema + "'" + "\r\n" +
                   "\tand tt.hasdbaccess=1" + "\r\n" +
                   "\tand tt.islogin=1" + "\r\n" +
                   "\tand tt.issqluser=1" + "\r\n" +
                   string.Empty + "\r\n";
        }

        /// <summary>
        /// For contained databases, the user is matched by its database principal name and its
        /// default schema, both equal to the schema name, with no server login involved. Quotes are
        /// doubled as in the other builders.
        /// </summary>
        private string GetSchemaScriptSQLContainedDb(string schema)
        {
            schema = schema?.Replace("'", "''");
            return @" 
            WITH ctePermissionsBySchema(schema_name, grantee_principal_id, permission_name, major_id)
            AS 
            (
            SELECT s.name SchemaName, dperm.grantee_principal_id, dperm.permission_name, dperm.major_id
            FROM sys.database_permissions dperm
                INNER JOIN sys.schemas s  
                    ON dperm.major_id = s.schema_id  
            WHERE s.name = '" + schema + @"'  
            ) 
 
            SELECT dprinc1.name sql_user_name, dprinc2.name database_role_name, ctePermissionsBySchema.permission_name, ctePermissionsBySchema.schema_name 
            FROM sys.database_role_members drole_mem 
                INNER JOIN sys.database_principals dprinc1 
                    ON drole_mem.member_principal_id = dprinc1.principal_id     -- type_desc = SQL_USER 
                INNER JOIN sys.database_principals dprinc2
                    ON drole_mem.role_principal_id = dprinc2.principal_id       -- type_desc = DATABASE_ROLE 
                LEFT JOIN ctePermissionsBySchema 
                    ON dprinc2.principal_id = ctePermissionsBySchema.grantee_principal_id 
                INNER JOIN sys.sysusers u 
                    ON u.sid = dprinc1.sid 
            WHERE 
                u.hasdbaccess = 1  
                AND u.issqluser = 1 
                AND dprinc1.default_schema_name = '" + schema + @"'  
                AND u.sid = dprinc1.sid 
                AND dprinc1.name = '" + schema + @"' 
            ";
        }
        /// <summary>
        /// Dispatches on DbType, case-insensitively. For PostgreSQL the name is lowercased, and
        /// parentFolder is true only for "x3" and "gx", which then also need the _adx_sys grants. A
        /// null or unlisted DbType logs an error and returns "ERR_UNKNOWN_DATABASE_TYPE".
        /// </summary>
        private string RunVerifSchemaBase(string schemaName)
        {
            switch (DbType?.ToUpper())
            {
                case "ORACLE":
                    return RunVerifSchemaBaseOracle(schemaName);
                case "AZUREPOOL":
                case "SQLSERVER":
                    return RunVerifSchemaBaseMSSqlServer(schemaName, DbType);
                case "POSTGRESQL":
                    schemaName = schemaName.ToLowerInvariant();
                    var parentFolder = schemaName.Equals("x3") || schemaName.Equals("gx");
                    return RunVerifSchemaBaseAuroraPostgreSQL(schemaName, parentFolder);
            }

            TraceHelper.Error("Unknown database type: " + DbType + ". (LibAdm.RunVerifSchemaBase)");
            return "ERR_UNKNOWN_DATABASE_TYPE";
        }

        /// <summary>
        /// The script name is derived from ParentFldNameMain, and the client timeout is reset
        /// before dispatching. SQL Server, Azure pool and PostgreSQL share one runner. For any
        /// other DbType the result stays at the NOK constant.
        /// </summary>
        private string RunCreateUserMainNT()
        {
            var wRetCode = AdxServer.CST_RESPONSE_NOK;
            var scriptName = GetCreateUserScriptName(ParentFldNameMain);

            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
            switch (DbType?.ToUpper())
            {
                case "ORACLE":
                    wRetCode = RunCreateUserMainNTOracle(scriptName);
                    break;
                case "AZUREPOOL":
                case "SQLSERVER":
                    wRetCode = RunCreateUserPGAndSQLNT(scriptName);
                    break;
                case "POSTGRESQL":
                    wRetCode = RunCreateUserPGAndSQLNT(scriptName);
                    break;
            }
            return wRetCode;
        }

        /// <summary>
        /// Runs &lt;main folder&gt;\FILPLAT\&lt;script&gt;.bat with the Oracle system password, the
        /// Oracle internal password and the folder password as arguments, and redirects its output
        /// to the .tra file. Log warnings do not stop the method; success is decided by the schema
        /// check that follows.
        /// </summary>
        private string RunCreateUserMainNTOracle(string adxCreateX3)
        {
            var solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);

            TraceHelper.Info("Launching " + adxCreateX3 + ".bat from " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + " ... (LibAdm.RunCreateUserMainNT)");

            var remoteTraFile = RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "FILPLAT" + AdxAdmSolution.AdxSadfsqCli.PfSeparator + adxCreateX3 + ".tra";

            var wOraLogFile = XmlComposantRuntime.SelectSingleNode("/module/component.runtime.path").InnerText + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "tmp" + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "adcrapora_X3.log";

            string wSybCmd = RemoteMainFolderdDir + "\\FILPLAT\\" +
                            adxCreateX3 + ".bat " +
                            solutionHelper.GetOracleSystemPwd() + " " +
                            solutionHelper.GetOracleInternalPwd() + " " +
                            solutionHelper.GetSqlServerDbFolderPwd() +
                            " > " + remoteTraFile;

            string wBuffer;
            string remoteError;
            // A failure response or any remote error text resets the timeout and returns the
            // response code unchanged.
            var wRetCode = AdxAdmSolution.AdxSadfsqCli.RunCmd(wSybCmd, out wBuffer, out remoteError);
            if (wRetCode != AdxServer.CST_RESPONSE_OK ||
                !string.IsNullOrEmpty(remoteError))
            {
                AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                TraceHelper.Error("Error while executing " + adxCreateX3 + ".bat : " + wRetCode + ". (LibAdm.RunCreateUserMainNT)" + Config.LocalPlatformBr + remoteError);
                return wRetCode;
            }

            TraceHelper.Info("Execution of " + adxCreateX3 + ".bat done. (LibAdm.RunCreateUserMainNT)");
            // The .tra file is scanned for "Error" and "ORA-1017:". Any hit triggers guidance for
            // running the script manually and checking the Oracle log.
            if (new AdxAdmFileHelper(AdxAdmAdxInstall, TraceHelper).AnalyzeLogsShowWarning(remoteTraFile, new List<string> { "Error", "ORA-1017:" }, 1) > 0)
            {
                TraceHelper.Warning("Please check the above error(s), file " + remoteTraFile + ", or launch manually this script: " + RemoteMainFolderdDir + "\\FILPLAT\\" + adxCreateX3 + ".bat [system password] [SYS SYSDBA password] [Db Folder password]");
                TraceHelper.Warning("Check file '" + wOraLogFile + "' also, if needed.");
                // The remote DBA and password-file hints are added only when BNTiers is set.
                if (BNTiers)
                {
                    TraceHelper.Warning("Remote connections require the database to be configured to allow remote DBA operations.");
                    TraceHelper.Warning("Concerning the error 'ORA-01017: invalid username/password; logon denied' ");
                    TraceHelper.Warning("This is a fairly general error that indicates one of the following:");
                    TraceHelper.Warning("- REMOTE_LOGIN_PASSWORDFILE Is set to NONE");
                    TraceHelper.Warning("- The password file does Not exist");
                    TraceHelper.Warning("- The password supplied does Not match the one in the password file");
                    TraceHelper.Warning("- The password file been changed since the instance was started");
                }
            }

            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();

            // The verification result, upper-cased, must equal the OK constant; otherwise the .tra
            // content is shown and the verification's code is returned.
            wRetCode = RunVerifSchemaBase(ParentFldNameMain);
            if (wRetCode?.ToUpper() != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while creating tablespace. Please check file '" + remoteTraFile + "' on server, and '" + wOraLogFile + "'. (LibAdm.RunCreateUserMainNT)");
                new AdxAdmFileHelper(AdxAdmAdxInstall, TraceHelper).ShowFileContains(remoteTraFile);
                return wRetCode;
            }

            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Builds a cmd script that turns echo off and switches to code page 65001 (UTF-8). It then
        /// calls the FILPLAT batch with the internal password and a folder password chosen by
        /// DbType, and redirects the output to &lt;script&gt;.tra. An unknown DbType returns NOK
        /// before anything runs.
        /// </summary>
        private string RunCreateUserPGAndSQLNT(string adxCreateUsr)
        {
            var solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            TraceHelper.Info("Launching " + adxCreateUsr + ".bat ... (LibAdm.RunCreateUserPGAndSQLNT)");

            solutionHelper.DiagnoseErrorCompliancy(TraceHelper);

            string scriptContent = "@echo off\r\n";
            scriptContent += "chcp 65001>nul\r\n";
            string internalPassword = SqlInternalPwd;
            string folderPassword = null;
            switch (DbType?.ToUpper())
            {
                case "AZUREPOOL":
                case "SQLSERVER":
                    folderPassword = solutionHelper.GetSqlServerDbFolderPwd();
                    break;
                case "POSTGRESQL":
                    folderPassword = solutionHelper.GetAuroraDbFolderPwd();
                    break;
                default:
                    TraceHelper.Error("Unknown database type " + DbType + " in RunCreateUserPGAndSQLNT.");
                    return AdxServer.CST_RESPONSE_NOK;
            }

            scriptContent += RemoteMainFolderdDir + "\\FILPLAT\\" +
                            adxCreateUsr + ".bat " +
                            internalPassword + "  " +
                            folderPassword +
                            " > " + RemoteMainFolderdDir + "\\FILPLAT\\" + adxCreateUsr + ".tra";

            string wBuffer;
            string remoteError;
            // The whole multi-line script content is passed to RunCmd as the command.
            var wRetCode = AdxAdmSolution.AdxSadfsqCli.RunCmd(scriptContent, out wBuffer, out remoteError);
            if (wRetCode != AdxServer.CST_RESPONSE_OK ||
                !string.IsNullOrEmpty(remoteError))
            {
                // In debug mode the failing command is logged with both passwords masked. Each is
                // masked only when it is non-empty, because Replace cannot take an empty search
                // value.
                if (Config.GDEBUG)
                {
                    var hiddenContent = scriptContent;
                    if (!string.IsNullOrEmpty(internalPassword))
                    {
                        hiddenContent = hiddenContent.Replace(internalPassword, "<hidden>");
                    }
                    if (!string.IsNullOrEmpty(folderPassword))
                    {
                        hiddenContent = hiddenContent.Replace(folderPassword, "<hidden>");
                    }
                    TraceHelper.Debug("Error while launching : " + hiddenContent + "  Error: " + remoteError);
                }

                TraceHelper.Error("Error while executing " + adxCreateUsr + ".bat : " + wRetCode + ". (LibAdm.RunCreateUserPGAndSQLNT)" + Config.LocalPlatformBr + remoteError);
                return wRetCode;
            }

            TraceHelper.Info("Execution of " + adxCreateUsr + ".bat done.");

            // Success is confirmed by checking the schema, not by the batch's own response.
            wRetCode = RunVerifSchemaBase(ParentFldNameMain);
            if (wRetCode?.ToUpper() != "OK")
            {
                TraceHelper.Error("Error while creating user. Please check file " + RemoteMainFolderdDir + "\\FILPLAT\\" + adxCreateUsr + ".tra on server. (LibAdm.RunCreateUserPGAndSQLNT)");
                return wRetCode;
            }

            // When userAlreadyExists is set and sqlcmd is available, the adx file is created with
            // the folder password. For PostgreSQL the pgs files are also generated, and that
            // result overwrites the first. Neither result changes the return value, which is "OK"
            // once verification has passed.
            if (userAlreadyExists)
            {
                if (solutionHelper.HasSqlCmd())
                {
                    switch (DbType?.ToUpper())
                    {
                        case "AZUREPOOL":
                        case "SQLSERVER":
                            wRetCode = solutionHelper.CreateAdxFile(ParentFldNameMain, solutionHelper.GetSqlServerDbFolderPwd(), TraceHelper);
                            break;
                        case "POSTGRESQL":
                            wRetCode = solutionHelper.CreateAdxFile(ParentFldNameMain, solutionHelper.GetAuroraDbFolderPwd(), TraceHelper);
                            wRetCode = GeneratePgsFiles("\\");
                            break;
                    }
                }
            }
            return "OK";
        }

        /// <summary>
        /// Lowercases the folder name behind a fixed prefix: "X3" gives "_adxcreatex3", and a null
        /// name gives "_adxcreate".
        /// </summary>
        private string GetCreateUserScriptName(string folderName)
        {
            return "_adxcreate" + folderName?.ToLower();
        }
    }
}
